/*
 * Serialises the device's configuration into the shared FlashMemory image, whose Used field is the
 * write cursor for every builder here. Standard record headers are read back and written, notes
 * and audio clips are appended as small id-tagged records, and the audio tables, firmware images
 * and data-terminal configuration each go into their own chunk. A chunk reserves three bytes at
 * the cursor, writes its payload, appends a two-byte CRC, and then fills the three reserved bytes
 * with the address just past that CRC. Because each builder starts at the current Used, the order
 * in which they are called fixes the layout of the image.
 */
using System.Windows.Forms;
using System;
using System.Linq;
using System.Linq.Expressions;



namespace DALVIREX
{
    public partial class McsDevice
    {
        /// <summary>
        /// Reads a standard record header back into mcsr: the 32-byte user name at offsets 3 to 34
        /// and the enable bit from byte 35. Bytes 0 to 2 (record id and index) are not read, and
        /// from_data must hold at least 36 bytes.
        /// </summary>
        void from_std_hdr(ref byte[] from_data, mcs_root mcsr)
        {

           


            // Each byte becomes the char with the same code, so bytes 0 to 255 map one to one and
            // any padding is kept as part of userName.
            string tmp = "";
            for( byte i = 0; i < 32; i++)
            {
                tmp += ((char)from_data[3+i]).ToString();
            }
            mcsr.info.userName = tmp;

            // A title node that is not yet attached to a tree view gets no text update here; the
            // name is still stored in info.
            if (mcsr.TitleNode.TreeView != null)
            {
                // The node belongs to a UI control, so a call from a worker thread is sent to the
                // control's thread through Invoke, which waits for it to run.
                if (mcsr.TitleNode.TreeView.InvokeRequired)
                {
                    mcsr.TitleNode.TreeView.Invoke((MethodInvoker)delegate {

                        mcsr.TitleNode.Text = mcsr.info.fullName;

                    });
                }
                else
                {
                    mcsr.TitleNode.Text = mcsr.info.fullName;
                }
            }
            

            

            // Only bit 0 of the option byte is used; the other bits are ignored.
            mcsr.enable = (from_data[35] & 0x01) > 0;



        }

        /// <summary>
        /// The standard record header: the record id (low byte first), the index, the user name
        /// in 32 space-padded bytes, and the enable in bit 0 of the option byte 35.
        /// </summary>
        void to_std_hdr(nordatec.mcs_rec id, byte index, ref byte[] packet, mcs_root mcsr)
        {
            // The 16-bit record id is stored low byte first, so an id of 0x0102 gives bytes 0x02,
            // 0x01.
            packet[0] = (byte)id;
            packet[1] = (byte)((UInt16)id >> 8);
            packet[2] = index;
            fixed_copy(mcsr.info.userName, 32, ref packet, 3);
            // The whole option byte is overwritten, so every bit other than bit 0 ends up zero.
            packet[35] = (byte)(mcsr.enable ? 0x01 : 0x00);
        }

        /// <summary>
        /// Appends one raw audio record through FlashMemory.add_to_flash: the audio_v1 record id in
        /// two bytes, the data length in three bytes with the low byte first, then the data itself.
        /// </summary>
        void add_aud2(byte[] aud, mcsaudio.aud_id ID)
        {
            byte[] db;

            uint i = 0;
            // The buffer holds five header bytes, the data, and one final byte that stays zero.
            db = new byte[aud.Length + 6];
            db[i++] = byte0(nordatec.mcs_rec.audio_v1);
            db[i++] = byte1(nordatec.mcs_rec.audio_v1);
         
            // Only 24 bits of the length are stored, so a length of 70000 (0x011170) is written as
            // 0x70, 0x11, 0x01, and any higher bits are lost.
            db[i++] = (byte)(aud.Length);
            db[i++] = (byte)(aud.Length >> 8);
            db[i++] = (byte)(aud.Length >> 16);
            
            for (uint b = 0; b < aud.Length; b++)
            {
                db[i++] = aud[b];
            }

            FlashMemory.add_to_flash(db);
            
        }

        /// <summary>
        /// Gathers every non-empty note from the direct I/O points, the serial I/O modules, the LBC
        /// modules, the siren and car_can, and appends each one to flash as its own record. A
        /// record is the two-byte note record id, one index byte and the note text.
        /// </summary>
        public void build_mem_notes()
        {
            int i = 0;
           
            System.Collections.Generic.List<note_item> in_list = new System.Collections.Generic.List<note_item>();
            
            //Scan Io Points
            in_list.Clear();
            
            // Direct I/O points use their own position as the index: 12 positive and 12 negative
            // inputs, then 16 high-power and 16 low-power outputs.
            for (byte b = 0; b < 12; b++)
            {
                
                if (DigitalIo.inp_pos[b].info.Notes.Length>0)
                {
                    in_list.Add(new note_item(DigitalIo.inp_pos[b].info.Notes,nordatec.mcs_rec.dio_in_pos_notes_v1,b));
                    
                }
            }
            for (byte b = 0; b < 12; b++)
            {

                if (DigitalIo.inp_neg[b].info.Notes.Length > 0)
                {
                    in_list.Add(new note_item(DigitalIo.inp_neg[b].info.Notes, nordatec.mcs_rec.dio_in_neg_notes_v1, b));

                }
            }
            for (byte b = 0; b < 16; b++)
            {

                if (DigitalIo.highpow[b].info.Notes.Length > 0)
                {
                    in_list.Add(new note_item(DigitalIo.highpow[b].info.Notes, nordatec.mcs_rec.dio_out_pri_notes_v1, b));

                }
            }

            for (byte b = 0; b < 16; b++)
            {

                if (DigitalIo.lowpow[b].info.Notes.Length > 0)
                {
                    in_list.Add(new note_item(DigitalIo.lowpow[b].info.Notes, nordatec.mcs_rec.dio_out_sec_notes_v1, b));

                }
            }



            // Serial I/O points pack the module number into the high nibble and the point number
            // into the low nibble of the index byte.
            for (byte b = 0; b < SerialIo.Length; b++)
            {
                for (byte a = 0; a < 12; a++)
                {

                    if (SerialIo[b].inp_pos[a].info.Notes.Length > 0)
                    {

                        // For example, module 2 and point 5 give 0x25; a module number of 16 or
                        // more does not fit in the high nibble once the value is cast to byte.
                        byte io_point = (byte)((b << 4) | (a & 0x0F));
                        in_list.Add(new note_item(SerialIo[b].inp_pos[a].info.Notes, nordatec.mcs_rec.sio_in_pos_notes_v1, io_point));
                    }
                }

                for (byte a = 0; a < 12; a++)
                {

                    if (SerialIo[b].inp_neg[a].info.Notes.Length > 0)
                    {

                        byte io_point = (byte)((b << 4) | (a & 0x0F));
                        in_list.Add(new note_item(SerialIo[b].inp_neg[a].info.Notes, nordatec.mcs_rec.sio_in_neg_notes_v1, io_point));
                    }
                }

                for (byte a = 0; a < 16; a++)
                {

                    if (SerialIo[b].highpow[a].info.Notes.Length > 0)
                    {

                        byte io_point = (byte)((b << 4) | (a & 0x0F));
                        in_list.Add(new note_item(SerialIo[b].highpow[a].info.Notes, nordatec.mcs_rec.sio_out_pri_notes_v1, io_point));
                    }
                }
                for (byte a = 0; a < 16; a++)
                {

                    if (SerialIo[b].lowpow[a].info.Notes.Length > 0)
                    {

                        byte io_point = (byte)((b << 4) | (a & 0x0F));
                        in_list.Add(new note_item(SerialIo[b].lowpow[a].info.Notes, nordatec.mcs_rec.sio_out_sec_notes_v1, io_point));
                    }
                }



            }
            // LBC indexes swap the nibbles compared with serial I/O: the output or input number
            // goes high and the module number goes low.
            for (byte d = 0; d < LbcModules.Length; d++)
            {
                for (byte e = 0; e < LbcModules[d].outs.Length; e++)
                {
                    if (LbcModules[d].outs[e].info.Notes.Length > 0)
                    {

                        // Output 1 on module 3 gives (1 << 4) | 3 = 0x13; the masks keep each part
                        // within its nibble.
                        byte b = (byte)((e << 4) & 0xf0);
                        b |= (byte)(d & 0x0F);
                        in_list.Add(new note_item(LbcModules[d].outs[e].info.Notes, nordatec.mcs_rec.lbc_out_notes_v1, b));
                    }
                }
            }

            for (byte d = 0; d < LbcModules.Length; d++)
            {
                for (byte e = 0; e < LbcModules[d].ins.Length; e++)
                {
                    if (LbcModules[d].ins[e].info.Notes.Length > 0)
                    {

                        byte b = (byte)((e << 4) & 0xf0);
                        b |= (byte)(d & 0x0F);
                        in_list.Add(new note_item(LbcModules[d].ins[e].info.Notes, nordatec.mcs_rec.lbc_in_notes_v1, b));
                    }
                }
            }

            // The siren and car_can each have only one note, so their index is always 0.
            if (siren.info.Notes.Length > 0)
            {
                in_list.Add(new note_item(siren.info.Notes, nordatec.mcs_rec.siren_notes_v1, 0));
            }

            if (car_can.info.Notes.Length > 0)
            {
                in_list.Add(new note_item(car_can.info.Notes, nordatec.mcs_rec.car_can_notes_v1, 0));
            }


            // The space check counts each note as its text length plus 11 bytes, while the record
            // actually built below is 3 bytes plus the text.
            uint note_bytes = 0;
            foreach (note_item item in in_list)
            {

                note_bytes += (uint)(item.Note.Length+3+8);

                

            }


            // It is all or nothing: if the estimated total does not fit below the flash size, no
            // note is written at all.
            if ((FlashMemory.Used + note_bytes) < mcs_config_comms.mcs_flash_size)
            {

                foreach (note_item item in in_list)
                {
                    

                    i = 0;
                    byte[] tmp = new byte[3 + item.Note.Length];
                    // The record id is split low byte first, followed by the index byte that was
                    // packed above.
                    tmp[i++] = (byte)item.ID;
                    tmp[i++] = (byte)(item.ID >> 8);
                    tmp[i++] = item.Index;

                    string str = item.Note;
                    foreach (char c in str)
                    {
                        // Each char is cut to its low 8 bits, so characters above U+00FF do not
                        // survive.
                        tmp[i++] = (byte)c;
                    }

                    FlashMemory.add_to_flash(tmp);
                }

            }


        }

        /// <summary>
        /// Builds the audio chunk. It first marks which phrases are in use and which clips those
        /// phrases need. It then writes a phrase table, an audio offset table and the clip data,
        /// each table ending in an XOR byte, and closes the chunk with a CRC and the next-chunk
        /// address.
        /// </summary>
        public void build_mem_audio()
        {
            System.Collections.Generic.List<mcsaudio.aud_id> in_list;

            // The used flags are shared state on mcsaudio.phrases, so they are cleared first to
            // stop marks from an earlier build from adding phrases.
            foreach (mcsaudio.phrase p in mcsaudio.phrases) {
                p.used = false;
            }

            // Gateway and battery-monitor announcements mark their phrases only while the matching
            // feature is enabled.
            if (gateway.enable)
            {
                if(gateway.ann_apply.Option)
                {
                    mcsaudio.use(mcsaudio.phrase_id.ApplyHandbrake);
                }
                if (gateway.ann_deact.Option)
                {
                    mcsaudio.use(mcsaudio.phrase_id.GatewayDisabled);
                }
                if (gateway.ann_enable.Option)
                {
                    mcsaudio.use(mcsaudio.phrase_id.GatewayEnabled);
                }
            }

            if (battmon.enable)
            {
                if (battmon.ann_pri_fault.Option)
                {
                    mcsaudio.use(mcsaudio.phrase_id.PrimaryBatteryFault);
                }
                if (battmon.ann_pri_warn.Option)
                {
                    mcsaudio.use(mcsaudio.phrase_id.PrimaryBatteryWarning);
                }
                if (battmon.ann_sec_fault.Option)
                {
                    mcsaudio.use(mcsaudio.phrase_id.SecondaryBatteryFault);
                }
                if (battmon.ann_sec_warn.Option)
                {
                    mcsaudio.use(mcsaudio.phrase_id.SecondaryBatteryWarning);
                }
            }

            // Each enabled audio trigger marks its chosen phrase; the same phrase marked twice is
            // still stored once.
            for(int i = 0; i < AudioTriggers.Length; i++)
            {
                if(AudioTriggers[i].enable)
                {
                    mcsaudio.use(AudioTriggers[i].phrase);
                }
            }


            // Collects the clip ids of all used phrases without duplicates, so a clip shared by
            // several phrases is stored only once.
            in_list = new System.Collections.Generic.List<mcsaudio.aud_id>();

            for (int i = 0; i < mcsaudio.phrases.Length; i++)
            {
                if (mcsaudio.phrases[i].used)
                {
                    foreach (mcsaudio.aud_id aud in mcsaudio.phrases[i].aud)
                    {
                        if (!in_list.Contains(aud))
                        {
                            in_list.Add(aud);
                        }
                    }
                }
            }
              

            byte phrase = 0;

            System.Collections.Generic.List<byte> tmp_table_bytes = new System.Collections.Generic.List<byte>();

            uint tmp_audio_size = 0;

            // These two bytes hold the phrase count and are filled in once the loop has counted
            // the phrases.
            tmp_table_bytes.Add(0);
            tmp_table_bytes.Add(0);

            // The phrase ids must run 0, 1, 2 and so on in enum order, because an entry's position
            // in the table is its id; any gap shows an error box and stops the whole build before
            // anything is written to flash.
            foreach (mcsaudio.phrase_id id in System.Enum.GetValues(typeof(mcsaudio.phrase_id)))
            {
                if ((byte)id != phrase)
                {
                    MessageBox.Show("Error 241242341A");
                    return;
                }
                else
                {
                    
                    phrase++;
                    for (int i = 0; i < mcsaudio.phrases.Length; i++)
                    {
                        if (mcsaudio.phrases[i].id == id)
                        {
                            if (mcsaudio.phrases[i].used)
                            {
                                // Each phrase entry has room for only 15 clip ids, so a longer
                                // phrase stops the build.
                                if (mcsaudio.phrases[i].aud.Length > 15)
                                {
                                    MessageBox.Show("Error 241242341C");
                                    return;
                                }

                                System.Console.WriteLine("Phrase Added: " + mcsaudio.phrases[i].id.ToString());
                                // A used phrase takes 16 bytes: its clip count, its clip ids, then
                                // zeros up to 15 ids. For example, 3 clips give the count 3, three
                                // ids and 12 zeros.
                                tmp_table_bytes.Add((byte)(mcsaudio.phrases[i].aud.Length));
                                tmp_audio_size+= 1;



                                for (int a = 0; a < mcsaudio.phrases[i].aud.Length; a++)
                                {
                                    tmp_table_bytes.Add((byte)(mcsaudio.phrases[i].aud[a]));
                                    tmp_audio_size += 1;
                                }
                                for (byte a = 0; a < (15 - mcsaudio.phrases[i].aud.Length); a++)
                                {
                                    tmp_table_bytes.Add(0);
                                    tmp_audio_size += 1;
                                }


                            }else
                            {
                                // An unused phrase still takes 16 zero bytes, which keeps each
                                // entry at a fixed offset from its id.
                                for (byte a = 0; a < 16; a++)
                                {
                                    tmp_table_bytes.Add(0);
                                    tmp_audio_size += 1;
                                }
                            }
                        }
                    }



                }
             }

            // phrase is a byte, so the count fits in the low byte and the high byte is always
            // zero.
            tmp_table_bytes[0] = phrase;
            tmp_table_bytes[1] = (byte)(phrase >> 8);

            // The XOR check byte covers the count and every entry and is appended after them.
            byte xor = 0;
            for (int i = 0; i < tmp_table_bytes.Count; i++)
            {
                xor ^= tmp_table_bytes[i];
            }
            tmp_table_bytes.Add(xor);







            System.Collections.Generic.List<byte> tmp_table_bytes2 = new System.Collections.Generic.List<byte>();
            System.Collections.Generic.List<byte> tmp_word_bytes2 = new System.Collections.Generic.List<byte>();


            phrase = 0;

            uint tmp_audio_size2 = 0;


            tmp_table_bytes2.Add(0);
            tmp_table_bytes2.Add(0);

            // The audio table needs clip ids that are contiguous from 0 in the same way. For each
            // id it holds a 3-byte offset into the clip data, or FF FF FF for a clip that is not
            // needed.
            foreach (mcsaudio.aud_id id in System.Enum.GetValues(typeof(mcsaudio.aud_id)))
            {
                if ((byte)id != phrase)
                {
                    MessageBox.Show("Error 241242341B");
                    return;
                }
                else
                {
                    if (in_list.Contains(id))
                    {
                        
                        System.Console.WriteLine("Audio Added: " + id.ToString());

                        // The offset is where this clip's header will start in tmp_word_bytes2,
                        // counted from the start of the clip data.
                        tmp_table_bytes2.Add((byte)(tmp_audio_size2));
                        tmp_table_bytes2.Add((byte)(tmp_audio_size2 >> 8));
                        tmp_table_bytes2.Add((byte)(tmp_audio_size2 >> 16));
                        
                        System.Console.WriteLine("Table Pos Entry " + id.ToString() + " " + (byte)id + " : " + tmp_audio_size2);

                        // Clip files are found in Files/Audio next to the executable by the prefix
                        // SND plus a three-digit id, so id 7 matches the first SND007*.* file.
                        // Directory.GetFiles throws if that folder is missing.
                        string wave_folder = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "Files"), "Audio");
                        string wav = "SND" + phrase.ToString("000");
                        string wav_name = "";
                        var file = System.IO.Directory.GetFiles(wave_folder, wav + "*.*", System.IO.SearchOption.TopDirectoryOnly).FirstOrDefault();
                        if (file != null) {
                            wav_name = file;
                            System.Console.WriteLine("Audio File: " + file);

                        }
                         
                        byte[] phrase_aud = new byte[0];


                        ushort audSampleRate = 8000;

                        // The sample-rate option picks 8000, 11050 or 16000 Hz, and any other
                        // value falls back to 8000.
                        switch (system.audOpts.Option)
                        {
                            default:
                            case 0:
                                audSampleRate = 8000;break;
                            case 1:
                                audSampleRate = 11050; break;
                            case 2:
                                audSampleRate = 16000; break;

                        }

                        // Every clip is converted to 16-bit mono at the chosen rate, whatever
                        // format the source file has.
                        NAudio.Wave.WaveFormat resampledInfo = new NAudio.Wave.WaveFormat(audSampleRate, 16, 1);


                        if (System.IO.File.Exists(wav_name))
                        {
                            using (NAudio.Wave.WaveFileReader WAV_reader = new NAudio.Wave.WaveFileReader(wav_name))
                            {
                                // The whole converted stream is read in one Read call into a
                                // buffer sized from the stream's Length.
                                using (NAudio.Wave.WaveFormatConversionStream resampled = new NAudio.Wave.WaveFormatConversionStream(resampledInfo, WAV_reader))
                                {
                                    byte[] tmp_wav_buf = new byte[resampled.Length];
                                    int resampledBytesRead = resampled.Read(tmp_wav_buf, 0, tmp_wav_buf.Length);
                                    short[] sampleBuffer = new short[resampledBytesRead / 2];
                                    System.Buffer.BlockCopy(tmp_wav_buf, 0, sampleBuffer, 0, resampledBytesRead);
                                   

                                    phrase_aud = new byte[resampledBytesRead];
                                    
                                    int byteCount = 0;

                                    for (int i = 0; i < resampledBytesRead / 2; i++)
                                    {
                                        // Adding 32768 turns signed samples into unsigned ones:
                                        // -32768 becomes 0x0000, 0 becomes 0x8000 and 32767
                                        // becomes 0xFFFF. Each sample is stored low byte first.
                                        ushort tmp16 = (ushort)(sampleBuffer[i] + 32768);

                                        phrase_aud[byteCount++] = (byte)(tmp16);
                                        phrase_aud[byteCount++] = (byte)(tmp16 >> 8);

                                    }





                                }
                            }
                        }

                        // Each clip's data starts with a 3-byte byte length and a 2-byte sample
                        // rate. When no file is found the length is 0 and only these five bytes
                        // are written.
                        tmp_word_bytes2.Add((byte)phrase_aud.Length);
                        tmp_audio_size2++;
                        tmp_word_bytes2.Add((byte)(phrase_aud.Length>>8));
                        tmp_audio_size2++;
                        tmp_word_bytes2.Add((byte)(phrase_aud.Length >> 16));
                        tmp_audio_size2++;


                        
                        

                        System.Console.WriteLine("Length: " + phrase_aud.Length.ToString("X8"));

                        
                        tmp_word_bytes2.Add((byte)(ushort)resampledInfo.SampleRate);
                        tmp_audio_size2++;
                        tmp_word_bytes2.Add((byte)((ushort)resampledInfo.SampleRate >> 8));
                        tmp_audio_size2++;


                        for (uint a = 0; a < phrase_aud.Length; a++)
                        {
                            tmp_word_bytes2.Add(phrase_aud[a]);
                            tmp_audio_size2++;
                        }


                    }else
                    {
                        // FF FF FF marks a clip that is not needed and has no data.
                        tmp_table_bytes2.Add(0xFF);
                        tmp_table_bytes2.Add(0xFF);
                        tmp_table_bytes2.Add(0xFF);
                    }
                    phrase++;
                }
            }

            tmp_table_bytes2[0] = phrase;
            tmp_table_bytes2[1] = (byte)(phrase >> 8);

            xor = 0;
            for (int i = 0; i < tmp_table_bytes2.Count; i++)
            {
                xor ^= tmp_table_bytes2[i];
            }
            tmp_table_bytes2.Add(xor);

            // Reserves the three next-chunk address bytes at the current cursor; they are filled
            // in only after the CRC is written.
            uint tmp_audio_start = FlashMemory.Used;
            FlashMemory.Used+=3;
            
            // The +2 leaves room for the CRC. If the tables do not fit, nothing is copied, but the
            // CRC and the next-chunk address are still written below.
            if ((FlashMemory.Used + tmp_table_bytes2.Count + tmp_word_bytes2.Count + tmp_table_bytes.Count + 2) < mcs_config_comms.mcs_flash_size)
            {
                System.Console.WriteLine("Phrase Table Start: " + FlashMemory.Used);
                for (int i = 0; i < tmp_table_bytes.Count; i++)
                {
                    FlashMemory.flash[FlashMemory.Used++] = tmp_table_bytes[i];
                }

                System.Console.WriteLine("Audio Table Start: " + FlashMemory.Used);
                for (int i = 0; i < tmp_table_bytes2.Count; i++)
                {
                    FlashMemory.flash[FlashMemory.Used++] = tmp_table_bytes2[i];
                }

                
                System.Console.WriteLine("Audio Word Start: " + FlashMemory.Used);
                for (int i  = 0; i < tmp_word_bytes2.Count; i++)
                {
                    FlashMemory.flash[FlashMemory.Used++] = tmp_word_bytes2[i];
                }

                
                

            }

            // The CRC covers everything from the first reserved byte up to the last byte copied,
            // so it includes the three address bytes as they stand at this point.
            ushort crc = 0;

            for (uint i = tmp_audio_start; i < FlashMemory.Used; i++)
            {
                crc = nordatec.mcs_flash.crc_ccitt_update(crc, FlashMemory.flash[i]);
            }

            // The CRC goes in low byte first, and Used then points just past it, which is the
            // address written back into the three reserved bytes.
            FlashMemory.flash[FlashMemory.Used++] = (byte)crc;
            FlashMemory.flash[FlashMemory.Used++] = (byte)(crc>>8);
           

            FlashMemory.flash[tmp_audio_start++] = (byte)FlashMemory.Used; //Start Address of next chunk
            FlashMemory.flash[tmp_audio_start++] = (byte)(FlashMemory.Used >> 8);
            FlashMemory.flash[tmp_audio_start++] = (byte)(FlashMemory.Used >> 16);




        }



        /// <summary>
        /// Writes one chunk made of the requested firmware images joined end to end in the order
        /// MCS8, MCS16, MCS32, MCSH16, with no lengths or separators between them, followed by a
        /// CRC and the next-chunk address.
        /// </summary>
        void build_mem_update(bool getMCS32Firmware, bool getMCS16Firmware, bool getMCS8Firmware, bool getMCSH16Firmware)
        {


                uint tmp_fw_start = FlashMemory.Used;
                FlashMemory.Used += 3;

                
            // An image is copied only if it was requested, is loaded, and fits with two bytes left
            // for the CRC; an image that is skipped leaves no gap.
            if ((getMCS8Firmware)&&(mcs8_update_flash != null))
                {
                    if ((FlashMemory.Used + mcs8_update_flash.Length+ 2) < mcs_config_comms.mcs_flash_size)
                    {
                        for (uint i = 0; i < mcs8_update_flash.Length; i++)
                        {
                            FlashMemory.flash[FlashMemory.Used++] = mcs8_update_flash[i];
                        }
                    }
                }

            if ((getMCS16Firmware) && (mcs16_update_flash != null))
            {
                if ((FlashMemory.Used + mcs16_update_flash.Length + 2) < mcs_config_comms.mcs_flash_size)
                {
                    for (uint i = 0; i < mcs16_update_flash.Length; i++)
                    {
                        FlashMemory.flash[FlashMemory.Used++] = mcs16_update_flash[i];
                    }
                }
            }

            if ((getMCS32Firmware) && (mcs32_update_flash != null))
                {



                    if ((FlashMemory.Used + mcs32_update_flash.Length + 2) < mcs_config_comms.mcs_flash_size)
                    {

                        for (uint i = 0; i < mcs32_update_flash.Length; i++)
                        {
                            FlashMemory.flash[FlashMemory.Used++] = mcs32_update_flash[i];
                        }
                    }
                }

            if ((getMCSH16Firmware) && (mcsh16_update_flash != null))
            {
                if ((FlashMemory.Used + mcsh16_update_flash.Length + 2) < mcs_config_comms.mcs_flash_size)
                {
                    for (uint i = 0; i < mcsh16_update_flash.Length; i++)
                    {
                        FlashMemory.flash[FlashMemory.Used++] = mcsh16_update_flash[i];
                    }
                }
            }




            // The CRC runs from the chunk's first reserved byte up to the end of the last image
            // copied.
            ushort crc = 0;

                for (uint i = tmp_fw_start; i < FlashMemory.Used; i++)
                {
                    crc = nordatec.mcs_flash.crc_ccitt_update(crc, FlashMemory.flash[i]);
                }

                FlashMemory.flash[FlashMemory.Used++] = (byte)crc;
                FlashMemory.flash[FlashMemory.Used++] = (byte)(crc >> 8);


                FlashMemory.flash[tmp_fw_start++] = (byte)FlashMemory.Used; //Start Address of next chunk
                FlashMemory.flash[tmp_fw_start++] = (byte)(FlashMemory.Used >> 8);
                FlashMemory.flash[tmp_fw_start++] = (byte)(FlashMemory.Used >> 16);




            
        }

        /// <summary>
        /// Writes the data-terminal configuration as its own chunk. When the terminal is disabled
        /// or has no configuration, the chunk is just the three address bytes and the CRC.
        /// </summary>
        void build_mdt_update()
        {
            

            uint tmp_mdt_start = FlashMemory.Used;
            FlashMemory.Used += 3;

            // Config bytes are written through tmp_mdt; Used moves to its end before the CRC.
            uint tmp_mdt = FlashMemory.Used;

            

            if (DataTerminal.enable)
            {
                // The configuration bytes come from DataTerminal.xmlbytes, and a null result means
                // nothing is copied.
                byte[] mdt_config = DataTerminal.xmlbytes();


                if (mdt_config != null)
                {
                    // This size check does not count the two CRC bytes that are appended
                    // afterwards.
                    if ((tmp_mdt + mdt_config.Length) < mcs_config_comms.mcs_flash_size)
                    {
                        for (uint i = 0; i < mdt_config.Length; i++)
                        {
                            FlashMemory.flash[tmp_mdt++] = mdt_config[i];
                        }
                    }
                }
            }

            // The cursor moves to the end of the configuration so that the CRC and the next-chunk
            // address follow it directly.
            FlashMemory.Used = tmp_mdt;
            ushort crc = 0;
            for (uint i = tmp_mdt_start; i < FlashMemory.Used; i++)
            {
                crc = nordatec.mcs_flash.crc_ccitt_update(crc, FlashMemory.flash[i]);
            }

            FlashMemory.flash[FlashMemory.Used++] = (byte)crc;
            FlashMemory.flash[FlashMemory.Used++] = (byte)(crc >> 8);


            FlashMemory.flash[tmp_mdt_start++] = (byte)FlashMemory.Used; //Start Address of next chunk
            FlashMemory.flash[tmp_mdt_start++] = (byte)(FlashMemory.Used >> 8);
            FlashMemory.flash[tmp_mdt_start++] = (byte)(FlashMemory.Used >> 16);



            }



        


        






    }


   


    

   





}
