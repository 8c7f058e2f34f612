using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mcs32ehex
{
    /// <summary>
    /// A controller firmware file in the eHex format that the downloader reads: "[O]" option
    /// lines give the product and the application version, "[L]" (plain) and "[E]" (encrypted)
    /// lines 16 image bytes at an address. Image holds the lines' bytes from the lowest address
    /// on, with 0xFF in any gap, as they go to the device.
    /// </summary>
    public class eHex
    {
        public byte Product;
        public byte AppMajor;
        public byte AppMinor;
        public byte[] Image;

        public ushort Version
        {
            get { return (ushort)((AppMajor << 8) | AppMinor); }
        }

        public static eHex Read(string filename)
        {
            eHex file = new eHex();
            SortedDictionary<uint, byte[]> lines = new SortedDictionary<uint, byte[]>();
            foreach (string line in File.ReadAllLines(filename))
            {
                if (line.Length == 0 || line[0] == ';')
                    continue;
                uint address = Convert.ToUInt32(line.Substring(4, 8), 16);
                if (line.StartsWith("[O]"))
                {
                    byte value = Convert.ToByte(line.Substring(15, 2), 16);
                    if (address == 0x0A) file.Product = value;
                    if (address == 0x0D) file.AppMajor = value;
                    if (address == 0x0E) file.AppMinor = value;
                }
                else
                {
                    byte[] data = new byte[16];
                    for (int i = 0; i < 16; i++)
                        data[i] = Convert.ToByte(line.Substring(15 + i * 3, 2), 16);
                    lines[address] = data;
                }
            }
            file.Image = new byte[0];
            if (lines.Count > 0)
            {
                uint first = lines.Keys.First(), last = lines.Keys.Last();
                file.Image = new byte[last + 16 - first];
                for (int i = 0; i < file.Image.Length; i++)
                    file.Image[i] = 0xFF;
                foreach (KeyValuePair<uint, byte[]> line in lines)
                    Array.Copy(line.Value, 0, file.Image, line.Key - first, 16);
            }
            return file;
        }

        /// <summary>
        /// One finished download to a device, as the device link reports it.
        /// </summary>
        public class firmHistItem
        {
            public uint Serial;
            public DateTime When;
            public string Desc;
        }
    }
}
