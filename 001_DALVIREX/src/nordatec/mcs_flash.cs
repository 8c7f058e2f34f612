using System;
using System.Collections.Generic;

namespace nordatec
{
    /// <summary>
    /// A zone of the download image: where it starts and what it holds.
    /// </summary>
    public class flash_zone
    {
        public uint Addr;
        public string Ident;

        public flash_zone(uint addr, string ident)
        {
            Addr = addr;
            Ident = ident;
        }
    }

    /// <summary>
    /// The 1 MiB image of the device's flash. Bytes 0-2 hold the size of the configuration, and
    /// the configuration records follow, each framed as a 2-byte length, the record and the
    /// CRC-CCITT of the record, all low byte first. Erased flash reads 0xFF.
    /// </summary>
    public class mcs_flash
    {
        public byte[] flash = new byte[0x100000];
        public byte[] last_flash;
        public uint Used;
        public uint configOnlyUsed;
        public uint PktCount;
        public List<flash_zone> Zones = new List<flash_zone>();

        public static ushort crc_ccitt_update(ushort crc, byte data)
        {
            return PacketSerial.crc_ccitt_update(crc, data);
        }

        public void new_mem()
        {
            for (int i = 0; i < flash.Length; i++)
                flash[i] = 0xFF;
            Used = 3;
            configOnlyUsed = 0;
            PktCount = 0;
            Zones = new List<flash_zone>();
        }

        public void add_to_flash(byte[] record)
        {
            ushort crc = 0;
            flash[Used++] = (byte)record.Length;
            flash[Used++] = (byte)(record.Length >> 8);
            foreach (byte b in record)
            {
                crc = crc_ccitt_update(crc, b);
                flash[Used++] = b;
            }
            flash[Used++] = (byte)crc;
            flash[Used++] = (byte)(crc >> 8);
            PktCount++;
        }

        public void copy_last_flash()
        {
            last_flash = (byte[])flash.Clone();
        }

        /// <summary>
        /// Finds the next record from position i within the configuration that bytes 0-2 size.
        /// Returns false at the end, at erased flash or at a record whose CRC fails.
        /// </summary>
        public bool srch_mem(ref byte[] buf, uint len, ref uint i, out uint pkt_loc, out uint pkt_len, ref uint opt_toggle)
        {
            pkt_loc = 0;
            pkt_len = 0;
            if (len < 3)
                return false;
            uint end = Math.Min(len, (uint)(buf[0] | buf[1] << 8 | buf[2] << 16));
            if (i < 3)
                i = 3;
            if (i + 2 > end)
                return false;
            uint size = (uint)(buf[i] | buf[i + 1] << 8);
            if (size == 0xFFFF || i + 4 + size > end)
                return false;
            ushort crc = 0;
            for (uint n = i + 2; n < i + 2 + size; n++)
                crc = crc_ccitt_update(crc, buf[n]);
            if (buf[i + 2 + size] != (byte)crc || buf[i + 3 + size] != (byte)(crc >> 8))
                return false;
            pkt_loc = i + 2;
            pkt_len = size;
            i += 4 + size;
            return true;
        }
    }
}
