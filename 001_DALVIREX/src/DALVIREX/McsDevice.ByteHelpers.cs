/*
 * Static helpers that read little-endian 16-bit values from byte packets, write fixed-width text
 * into them, test bit masks and read a stream into an array.
 */
using System;
using System.IO.Compression;
using System.Windows.Forms;

namespace DALVIREX
{
    public partial class McsDevice
    {
        private static bool check_bit(byte src_data, byte mask)
        {              
            // True when any bit of mask is set, so a mask such as 0x06 passes if either bit is
            // set.
            return (src_data & mask) > 0;
        }

        private static UInt16 u16_from_array(ref byte[] src_data, UInt16 idx)
        {
            try
            {                
                // Low byte comes first: bytes 0x34, 0x12 at idx give 0x1234.
                return (UInt16)((src_data[idx + 1] << 8) + src_data[idx]);
            }
            catch
            {
                // Reached when idx + 1 is past the array end, so callers get 0, the same as a
                // stored zero.
                return 0;
            }
        }

        /// <summary>
        /// Copies the text into len bytes at offset, one byte per char, padded with spaces and
        /// cut at len.
        /// </summary>
        private static void fixed_copy(string s, int len, ref byte[] pkt, int offset)
        {
            for (int i = 0; i < len; i++)
            {
                // The cast keeps only the low byte of each char.
                pkt[offset + i] = (byte)(i < s.Length ? s[i] : ' ');
            }
        }

        private byte[] ReadFully(System.IO.Stream input)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                // Copies from the stream's current position to its end.
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static mcs_bit mcs_bit_from_array(ref byte[] src_data, UInt16 idx)
        {
            try
            {
                // Same byte order as u16_from_array; an out-of-range index shows a message box and
                // returns mcs_bit.sys.
                return (mcs_bit)((src_data[idx + 1] << 8) + src_data[idx]);
            }
            catch
            {
                MessageBox.Show("Error 324234: Index Err");
                return mcs_bit.sys;
            }
        }
    }
}
