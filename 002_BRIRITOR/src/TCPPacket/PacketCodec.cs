using System;
using System.Collections.Generic;

namespace TCPPacket
{
    /// <summary>
    /// Frame: PadCount x 0xFF, 0x02, frame, length low, length high, header CRC low, header CRC
    /// high, data, packet CRC low, packet CRC high, 0x03, PadCount x 0xFF. The length counts from
    /// 0x02 through 0x03, which is data + 9.
    /// </summary>
    public class PacketCodec
    {
        /// <summary>
        /// One byte step of the reflected CRC-CCITT, starting from 0. Appending the CRC low byte
        /// then high byte makes the CRC over the whole run come out 0, which rx_search relies on.
        /// </summary>
        static ushort crc_ccitt_update(ushort crc, byte data)
        {
            data ^= (byte)crc;
            data ^= (byte)(data << 4);
            return (ushort)(((data << 8) | (crc >> 8)) ^ ((byte)(data >> 4)) ^ (data << 3));
        }


        public static byte[] SendPacket(byte[] Data, byte PadCount, byte Resend, ref byte Frame)
        {
            // For example, 4 data bytes give 13, so the low byte is 0x0D and the high byte is
            // 0x00.
            byte count = (byte)(Data.Length + 9);
            byte countL1 = (byte)((Data.Length + 9) >> 8);
            string Pad = "";
            string Data1 = "";


            // The strings serve as byte buffers. Every char is 0..255 and is cast back to byte at
            // the end.
            for (byte i = 0; i < PadCount; i++)
                Pad += ((char)0xFF).ToString();
            Pad += ((char)2).ToString();


            Data1 += ((char)(Frame++)).ToString();
            Data1 += ((char)(count)).ToString();
            Data1 += ((char)(countL1)).ToString();
            UInt16 crc = 0;
            int x;
            // The header CRC covers the frame byte and both length bytes, but not the 0x02.
            for (x = 0; x < (UInt16)(Data1.Length); x++)
            {
                crc = crc_ccitt_update(crc, (byte)Data1[x]);
            }
            Data1 += ((char)((byte)(crc))).ToString();
            Data1 += ((char)((byte)(crc >> 8))).ToString();
            for (x = 0; x < Data.Length; x++)
                Data1 += ((char)(Data[x])).ToString();

            crc = 0;
            // The packet CRC covers everything from the frame byte through the data, including the
            // header CRC.
            for (x = 0; x < Data1.Length; x++)
            {
                crc = crc_ccitt_update(crc, (byte)Data1[x]);
            }
            Data1 += ((char)((byte)(crc))).ToString();
            Data1 += ((char)((byte)(crc >> 8))).ToString();

            Data1 += ((char)(3)).ToString();

            for (byte i = 0; i < PadCount; i++)
                Data1 += ((char)(0xFF)).ToString();

            // The leading pad is added after the CRCs are computed, so no CRC covers it.
            Data1 = Pad + Data1;

            // The whole frame, pads included, is repeated Resend+1 times back to back.
            byte[] packet = new byte[Data1.Length * (Resend + 1)];
            for (int i = 0; i < Resend + 1; i++)
                for (int j = 0; j < Data1.Length; j++)
                    packet[j + (Data1.Length * i)] = (byte)Data1[j];

            return packet;
        }


        public static byte[] rx_search(ref List<byte> rx_data)
        {
            UInt16 sz = 0;
            byte frame;

            bool NoRestart = true;

            // The minimum is 6 bytes: 0x02, frame, two length bytes and two header CRC bytes.
            while (rx_data.Count > 5 & NoRestart)
            {                 //start only when we have at least 6 bytes
                if (rx_data[0] == 0x02)       //found the head!
                {
                    UInt16 crc = 0;
                    for (byte i = 1; i < 6; i++)
                    {
                        byte Temp = rx_data[i];
                        crc = crc_ccitt_update(crc, Temp);
                    }
                    // The running CRC over frame, lengths and their CRC is 0 only when the header
                    // is intact.
                    if (crc == 0)    //head is valid
                    {
                        frame = rx_data[1];
                        sz = (UInt16)(rx_data[2] + rx_data[3] * 256);   //from packet get message size
                        // 9 is the framing overhead, so any smaller length cannot be a packet.
                        if (sz < (3 + 6))           //size smaller than an empty packet
                            rx_data.RemoveAt(0);    //skip over header and search again
                        else if (rx_data.Count >= sz)    //wait until we have full message
                        {
                            if (rx_data[sz - 1] == 3)   //end of packet must be 3
                            {
                                crc = 0;
                                for (int i = 1; i < sz - 1; i++)
                                {
                                    byte Temp = rx_data[i];
                                    crc = crc_ccitt_update(crc, Temp);
                                }
                                if (crc == 0)     //whole packet is valid
                                {
                                    // Result is the frame number followed by the data, e.g. sz 13
                                    // gives 13 - 9 + 1 = 5 bytes.
                                    byte[] packet = new byte[sz - (3 + 6) + 1];
                                    packet[0] = frame;
                                    for (UInt16 i = 0; i < (sz - (3 + 6)); i++)     //retain valid data only
                                        packet[i + 1] = rx_data[6 + i];

                                    // Bytes before the 0x02 were already dropped, so removing sz
                                    // bytes consumes exactly this packet. The trailing pad is
                                    // discarded later one byte at a time.
                                    rx_data.RemoveRange(0, sz); //remove from rx queue
                                    NoRestart = false;        //don't start again, we have found a packet
                                    return packet;       //process packet          
                                }
                                else                          //format error, step on
                                    rx_data.RemoveAt(0);   //crc for whole packet not valid
                            }
                            else                              //no end of packet found - skip over header and restart search
                                rx_data.RemoveAt(0);  //this will force a re-search, even though our last search maybe good 
                        }
                        else                                    //packet not fully loaded yet
                            NoRestart = false;                     //therefore no need to restart
                    }
                    else                     //crc not valid
                        rx_data.RemoveAt(0);  //remove first value and search for another header
                }
                else                        //not a header!
                    rx_data.RemoveAt(0);  //step through the data one byte at a time
            }
            return null;
        }
    }
}
