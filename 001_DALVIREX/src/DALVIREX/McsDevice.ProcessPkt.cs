/*
 * Decodes one configuration record, given as a byte array, into the in-memory model of the device:
 * digital and serial I/O channels, siren, lighting, logic blocks, handsets and system settings.
 * Byte 0 selects the record kind. The reader delegates in lstReadSet get the first chance to claim
 * the record, and the built-in switch runs only when none of them does. Each case copies fields at
 * fixed offsets into shared objects, and many older record versions fill the fields they lack with
 * fixed defaults. An id with no case shows a warning and asks the application to exit.
 */
using System;
using System.Windows.Forms;

namespace DALVIREX
{
    public partial class McsDevice
    {
    /// <summary>
    /// Applies a single record to the model. Byte 0 is the record id, and no switch case reads byte
    /// 1. Most cases read an index or flag byte at byte 2 and type-specific fields after it. The
    /// caller must pass a record long enough for every offset its case reads; for example,
    /// dio_out_pri_v2 reads up to byte 137. Where a case checks an index, the check comes before
    /// any assignment, so an out-of-range index leaves the model unchanged.
    /// </summary>
    public void process_pkt(byte[] data)
        {
            // The id comes from a single byte, so only values 0 to 255 reach the enum cast in the
            // switch below.
            ushort r_id = data[0];
            // Becomes true when a delegate claims the record; that skips the built-in decoding
            // entirely.
            bool handled = false;
            // These are scratch values shared by all cases. idx and idx2 hold indexes unpacked
            // from byte 2. type_net holds an LBC module number or an assembled button mode.
            // temp_idx holds 16-bit values built from byte pairs.
            byte idx, idx2, type_net;
            ushort temp_idx;

            // Delegates run in list order and the first one to return true wins. The break stops
            // later delegates from also seeing a record that has already been applied. With an
            // empty list, handled stays false and every record goes to the switch.
            foreach (del_read_set i in lstReadSet)
            {
                // i is a delegate here, not a counter. It receives the whole record and reports
                // whether it applied it.
                if (i(data))
                {
                    handled = true;
                    break;
                }
            }
            // A delegate that returns true fully replaces the switch's handling for that id, even
            // if the switch has a case for it.
            if (!handled)
            {
                switch ((nordatec.mcs_rec)r_id)
                {
                    // These ids are recognised and consumed without storing anything. As a result
                    // they neither change the model nor trigger the newer-version warning in the
                    // default case.
                    case nordatec.mcs_rec.in_pwm_v1:
                    case nordatec.mcs_rec.aud_battmon_pri_warn_v1:
                    case nordatec.mcs_rec.aud_battmon_pri_fault_v1:
                    case nordatec.mcs_rec.aud_battmon_sec_warn_v1:
                    case nordatec.mcs_rec.aud_battmon_sec_fault_v1:
                    case nordatec.mcs_rec.aud_gateway_gd_v1:
                    case nordatec.mcs_rec.aud_gateway_ah_v1:
                    case nordatec.mcs_rec.aud_gateway_ge_v1:
                    case nordatec.mcs_rec.exp_out_notes_v1:
                    case nordatec.mcs_rec.exp_in_notes_v1:
                    case nordatec.mcs_rec.aud_data_v1:
                    case nordatec.mcs_rec.mdt_cfg_v1:
                        break;
                    case nordatec.mcs_rec.rvn_v1:
                        // The three bytes at offsets 2 to 4 are copied verbatim, in order, into
                        // rvn_data.
                        rvn_data[0] = data[2];
                        rvn_data[1] = data[3];
                        rvn_data[2] = data[4];
                        break;
                    // Primary digital output. Byte 2 is the output number, 0 to 15. After the
                    // standard header, byte 35 carries flags: 0x02 is allow_sleep, 0x40 is
                    // tele_name and 0x80 is tele_data. Bit 0x01 is not read by this case.
                    case nordatec.mcs_rec.dio_out_pri_v1:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        // The header is decoded into the same object that the following lines
                        // fill. The type-specific fields of this record start at byte 35.
                        from_std_hdr(ref data, DigitalIo.highpow[idx]);
                        DigitalIo.highpow[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        DigitalIo.highpow[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        DigitalIo.highpow[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        // Two-byte fields here are assembled little-endian. For example, byte 36 =
                        // 0x2C and byte 37 = 0x01 give 0x2C + 0x100 = 300.
                        DigitalIo.highpow[idx].VDrop.Limit = (ushort)(data[36] + (data[37] << 8));
                        DigitalIo.highpow[idx].ILim.Limit = (ushort)(data[38] + (data[39] << 8));
                        // Three mode blocks start 32 bytes apart, at offsets 40, 72 and 104. Each
                        // block is read by its own from_array_v1 starting at that offset.
                        DigitalIo.highpow[idx].mode[0].from_array_v1(ref data, 40);
                        DigitalIo.highpow[idx].mode[1].from_array_v1(ref data, 72);
                        DigitalIo.highpow[idx].mode[2].from_array_v1(ref data, 104);
                        // A version 1 record has no debounce field, so VDeb gets the fixed default
                        // 9 rather than keeping a value from an earlier load. Version 2 reads it
                        // from bytes 136 and 137.
                        DigitalIo.highpow[idx].VDeb.Limit = 9;
                        break;
                    // Same layout as version 1, plus the VDeb limit in bytes 136 to 137. This
                    // record must therefore be at least 138 bytes long.
                    case nordatec.mcs_rec.dio_out_pri_v2:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        from_std_hdr(ref data, DigitalIo.highpow[idx]);
                        DigitalIo.highpow[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        DigitalIo.highpow[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        DigitalIo.highpow[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        DigitalIo.highpow[idx].VDrop.Limit = (ushort)(data[36] + (data[37] << 8));
                        DigitalIo.highpow[idx].ILim.Limit = (ushort)(data[38] + (data[39] << 8));
                        DigitalIo.highpow[idx].mode[0].from_array_v1(ref data, 40);
                        DigitalIo.highpow[idx].mode[1].from_array_v1(ref data, 72);
                        DigitalIo.highpow[idx].mode[2].from_array_v1(ref data, 104);
                        DigitalIo.highpow[idx].VDeb.Limit = (ushort)(data[136] + (data[137] << 8));
                        break;
                    // Secondary outputs use the primary layout except that ILim is not read; bytes
                    // 38 and 39 are skipped and the first mode block still starts at 40.
                    case nordatec.mcs_rec.dio_out_sec_v1:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        from_std_hdr(ref data, DigitalIo.lowpow[idx]);
                        DigitalIo.lowpow[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        DigitalIo.lowpow[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        DigitalIo.lowpow[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        DigitalIo.lowpow[idx].VDrop.Limit = (ushort)(data[36] + (data[37] << 8));
                        DigitalIo.lowpow[idx].mode[0].from_array_v1(ref data, 40);
                        DigitalIo.lowpow[idx].mode[1].from_array_v1(ref data, 72);
                        DigitalIo.lowpow[idx].mode[2].from_array_v1(ref data, 104);
                        DigitalIo.lowpow[idx].VDeb.Limit = 9;
                        break;
                    // Version 2 of the secondary output adds the VDeb limit at 136 to 137, exactly
                    // as the primary version 2 does.
                    case nordatec.mcs_rec.dio_out_sec_v2:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        from_std_hdr(ref data, DigitalIo.lowpow[idx]);
                        DigitalIo.lowpow[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        DigitalIo.lowpow[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        DigitalIo.lowpow[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        DigitalIo.lowpow[idx].VDrop.Limit = (ushort)(data[36] + (data[37] << 8));
                        DigitalIo.lowpow[idx].mode[0].from_array_v1(ref data, 40);
                        DigitalIo.lowpow[idx].mode[1].from_array_v1(ref data, 72);
                        DigitalIo.lowpow[idx].mode[2].from_array_v1(ref data, 104);
                        DigitalIo.lowpow[idx].VDeb.Limit = (ushort)(data[136] + (data[137] << 8));
                        break;
                    // Digital inputs accept only channels 0 to 11. Byte 35 bit 0x02 sets activeLow
                    // and bit 0x04 sets enPullup; no other bits of that byte are read here.
                    case nordatec.mcs_rec.dio_in_pos_v1:
                        idx = data[2];
                        if (idx >= 12)
                            break;
                        from_std_hdr(ref data, DigitalIo.inp_pos[idx]);
                        DigitalIo.inp_pos[idx].activeLow = (data[35] & 0x02) > 0;
                        DigitalIo.inp_pos[idx].enPullup = (data[35] & 0x04) > 0;
                        break;
                    // Negative-side inputs decode exactly like positive ones, but into inp_neg,
                    // with the same 0 to 11 range.
                    case nordatec.mcs_rec.dio_in_neg_v1:
                        idx = data[2];
                        if (idx >= 12)
                            break;
                        from_std_hdr(ref data, DigitalIo.inp_neg[idx]);
                        DigitalIo.inp_neg[idx].activeLow = (data[35] & 0x02) > 0;
                        DigitalIo.inp_neg[idx].enPullup = (data[35] & 0x04) > 0;
                        break;
                    // Serial I/O records pack two indexes into byte 2: the high nibble picks the
                    // SerialIo unit (0 or 1) and the low nibble picks the channel. For byte 2 =
                    // 0x13 that is unit 1, channel 3. For 0x23, unit 2 fails the check and the
                    // record is dropped.
                    case nordatec.mcs_rec.sio_out_pri_v2:
                        // After the shift the value has at most four bits, so the 0xF mask leaves
                        // it unchanged.
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 16 || idx2 >= 2)
                            break;
                        // Apart from the unit index, primary serial outputs use the same offsets
                        // as dio_out_pri_v2: flags at 35, limits at 36 and 38, modes at 40, 72 and
                        // 104, and VDeb at 136.
                        from_std_hdr(ref data, SerialIo[idx2].highpow[idx]);
                        SerialIo[idx2].highpow[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        SerialIo[idx2].highpow[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        SerialIo[idx2].highpow[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        SerialIo[idx2].highpow[idx].VDrop.Limit = (ushort)(data[36] + (data[37] << 8));
                        SerialIo[idx2].highpow[idx].ILim.Limit = (ushort)(data[38] + (data[39] << 8));
                        SerialIo[idx2].highpow[idx].mode[0].from_array_v1(ref data, 40);
                        SerialIo[idx2].highpow[idx].mode[1].from_array_v1(ref data, 72);
                        SerialIo[idx2].highpow[idx].mode[2].from_array_v1(ref data, 104);
                        SerialIo[idx2].highpow[idx].VDeb.Limit = (ushort)(data[136] + (data[137] << 8));
                        break;
                    // Secondary serial outputs follow the primary serial layout without ILim,
                    // matching dio_out_sec_v2.
                    case nordatec.mcs_rec.sio_out_sec_v2:
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 16 || idx2 >= 2)
                            break;
                        from_std_hdr(ref data, SerialIo[idx2].lowpow[idx]);
                        SerialIo[idx2].lowpow[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        SerialIo[idx2].lowpow[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        SerialIo[idx2].lowpow[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        SerialIo[idx2].lowpow[idx].VDrop.Limit = (ushort)(data[36] + (data[37] << 8));
                        SerialIo[idx2].lowpow[idx].mode[0].from_array_v1(ref data, 40);
                        SerialIo[idx2].lowpow[idx].mode[1].from_array_v1(ref data, 72);
                        SerialIo[idx2].lowpow[idx].mode[2].from_array_v1(ref data, 104);
                        SerialIo[idx2].lowpow[idx].VDeb.Limit = (ushort)(data[136] + (data[137] << 8));
                        break;
                    // Serial inputs accept channels 0 to 11 and read only activeLow from byte 35
                    // bit 0x02. The pull-up bit that digital inputs use is not decoded for them.
                    case nordatec.mcs_rec.sio_in_pos_v1:
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 12 || idx2 >= 2)
                            break;
                        from_std_hdr(ref data, SerialIo[idx2].inp_pos[idx]);
                        SerialIo[idx2].inp_pos[idx].activeLow = (data[35] & 0x02) > 0;
                        break;
                    case nordatec.mcs_rec.sio_in_neg_v1:
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 12 || idx2 >= 2)
                            break;
                        from_std_hdr(ref data, SerialIo[idx2].inp_neg[idx]);
                        SerialIo[idx2].inp_neg[idx].activeLow = (data[35] & 0x02) > 0;
                        break;
                    // Byte 2 picks SerialIo unit 0 or 1, and byte 3 is passed to setDeviceType
                    // unchanged.
                    case nordatec.mcs_rec.slaveType_v1:
                        idx = data[2];
                        if (idx >= 2)
                            break;
                        SerialIo[idx].setDeviceType(data[3]);
                        break;
                    // in_rs485_v1 records carry only the standard header, for HandsetButtons 0 to
                    // 15.
                    case nordatec.mcs_rec.in_rs485_v1:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        from_std_hdr(ref data, HandsetButtons[idx]);
                        break;
                    // Siren records are cumulative. Each later version keeps the earlier offsets
                    // and appends fields, and the case ends by setting fixed defaults for fields
                    // that version lacks. Byte 2 holds flags with masks 1, 2, 4 and 8 here. A
                    // limit starts at byte 3, five input bits follow at 7, 9, 11, 13 and 15, and
                    // four one-byte tones sit at 18 to 21.
                    case nordatec.mcs_rec.siren_v1:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        // No siren version reads bytes 5 and 6; the next field starts at byte 7.
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        // Each tone is a single byte, stored directly as the tone option of
                        // tones[0] to tones[3].
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        // Fields introduced by later versions get fixed values: airhorn tone 50,
                        // double-tap time 600, second airhorn sys and its tone 50, and the scroll
                        // options off. Setting these here stops them from keeping values from an
                        // earlier load. Fields such as bench, test, city and autostart are not
                        // touched by a version 1 record.
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 2 adds the bench flag (mask 16) and the test input at byte 22.
                    case nordatec.mcs_rec.siren_v2:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        // city is optional in version 2. A record of 24 bytes or fewer has no
                        // field there, and the input falls back to sys. Version 3 and later always
                        // read it.
                        if (data.Length > 24)
                            siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        else
                            siren.city.InputBit = mcs_bit.sys;
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 3 adds autostart (mask 32) and the airhorn enable input at byte 26,
                    // and city is no longer optional.
                    case nordatec.mcs_rec.siren_v3:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 4 appends the Power2, Inhibit1 and Inhibit2 input bits at 28, 30 and
                    // 32. The earlier offsets are unchanged.
                    case nordatec.mcs_rec.siren_v4:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.Power2.InputBit = mcs_bit_from_array(ref data, 28);
                        siren.Inhibit1.InputBit = mcs_bit_from_array(ref data, 30);
                        siren.Inhibit2.InputBit = mcs_bit_from_array(ref data, 32);
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 5 appends one activate input per tone, at 34, 36, 38 and 40, after
                    // the version 4 fields.
                    case nordatec.mcs_rec.siren_v5:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.Power2.InputBit = mcs_bit_from_array(ref data, 28);
                        siren.Inhibit1.InputBit = mcs_bit_from_array(ref data, 30);
                        siren.Inhibit2.InputBit = mcs_bit_from_array(ref data, 32);
                        siren.tones[0].activate.InputBit = mcs_bit_from_array(ref data, 34);
                        siren.tones[1].activate.InputBit = mcs_bit_from_array(ref data, 36);
                        siren.tones[2].activate.InputBit = mcs_bit_from_array(ref data, 38);
                        siren.tones[3].activate.InputBit = mcs_bit_from_array(ref data, 40);
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 6 appends the Ignition input at byte 42; everything before it
                    // matches version 5.
                    case nordatec.mcs_rec.siren_v6:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.Power2.InputBit = mcs_bit_from_array(ref data, 28);
                        siren.Inhibit1.InputBit = mcs_bit_from_array(ref data, 30);
                        siren.Inhibit2.InputBit = mcs_bit_from_array(ref data, 32);
                        siren.tones[0].activate.InputBit = mcs_bit_from_array(ref data, 34);
                        siren.tones[1].activate.InputBit = mcs_bit_from_array(ref data, 36);
                        siren.tones[2].activate.InputBit = mcs_bit_from_array(ref data, 38);
                        siren.tones[3].activate.InputBit = mcs_bit_from_array(ref data, 40);
                        siren.Ignition.InputBit = mcs_bit_from_array(ref data, 42);
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 7 appends the test_vol limit at byte 44.
                    case nordatec.mcs_rec.siren_v7:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.Power2.InputBit = mcs_bit_from_array(ref data, 28);
                        siren.Inhibit1.InputBit = mcs_bit_from_array(ref data, 30);
                        siren.Inhibit2.InputBit = mcs_bit_from_array(ref data, 32);
                        siren.tones[0].activate.InputBit = mcs_bit_from_array(ref data, 34);
                        siren.tones[1].activate.InputBit = mcs_bit_from_array(ref data, 36);
                        siren.tones[2].activate.InputBit = mcs_bit_from_array(ref data, 38);
                        siren.tones[3].activate.InputBit = mcs_bit_from_array(ref data, 40);
                        siren.Ignition.InputBit = mcs_bit_from_array(ref data, 42);
                        siren.test_vol.Limit = u16_from_array(ref data, 44);
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 8 adds ext_sync (mask 64) and the double_time input at byte 46.
                    // intercom_en stays sys until version 10 supplies it.
                    case nordatec.mcs_rec.siren_v8:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.ext_sync.Option = check_bit(data[2], 64);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.Power2.InputBit = mcs_bit_from_array(ref data, 28);
                        siren.Inhibit1.InputBit = mcs_bit_from_array(ref data, 30);
                        siren.Inhibit2.InputBit = mcs_bit_from_array(ref data, 32);
                        siren.tones[0].activate.InputBit = mcs_bit_from_array(ref data, 34);
                        siren.tones[1].activate.InputBit = mcs_bit_from_array(ref data, 36);
                        siren.tones[2].activate.InputBit = mcs_bit_from_array(ref data, 38);
                        siren.tones[3].activate.InputBit = mcs_bit_from_array(ref data, 40);
                        siren.Ignition.InputBit = mcs_bit_from_array(ref data, 42);
                        siren.test_vol.Limit = u16_from_array(ref data, 44);
                        siren.double_time.InputBit = mcs_bit_from_array(ref data, 46);
                        siren.intercom_en.InputBit = mcs_bit.sys;
                        siren.airhornTone1.tone.Option = 50;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 9 stops defaulting the first airhorn tone and reads it as a single
                    // byte at offset 48. The second airhorn still gets defaults.
                    case nordatec.mcs_rec.siren_v9:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.ext_sync.Option = check_bit(data[2], 64);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.Power2.InputBit = mcs_bit_from_array(ref data, 28);
                        siren.Inhibit1.InputBit = mcs_bit_from_array(ref data, 30);
                        siren.Inhibit2.InputBit = mcs_bit_from_array(ref data, 32);
                        siren.tones[0].activate.InputBit = mcs_bit_from_array(ref data, 34);
                        siren.tones[1].activate.InputBit = mcs_bit_from_array(ref data, 36);
                        siren.tones[2].activate.InputBit = mcs_bit_from_array(ref data, 38);
                        siren.tones[3].activate.InputBit = mcs_bit_from_array(ref data, 40);
                        siren.Ignition.InputBit = mcs_bit_from_array(ref data, 42);
                        siren.test_vol.Limit = u16_from_array(ref data, 44);
                        siren.double_time.InputBit = mcs_bit_from_array(ref data, 46);
                        // Unlike the two-byte fields before it, this tone is a single byte, which
                        // is why intercom_en in version 10 starts at 49.
                        siren.airhornTone1.tone.Option = data[48];
                        siren.intercom_en.InputBit = mcs_bit.sys;
                        siren.hrt_scrollonly.Option = false;
                        siren.scroll_to_off.Option = false;//version 10 has inverted scroll process, so disable inversion
                        siren.hrt_dtap_time.Limit = 600;
                        siren.airhorn2.InputBit = mcs_bit.sys;
                        siren.airhornTone2.tone.Option = 50;
                        break;
                    // Version 10 uses all eight flag bits of byte 2; mask 128 now carries
                    // hrt_scrollonly instead of the fixed false of older versions. intercom_en is
                    // read from byte 49. Two optional tails follow, each guarded by the record
                    // length, so a short version 10 record still loads with the older defaults.
                    case nordatec.mcs_rec.siren_v10:
                        siren.enable = check_bit(data[2], 1);
                        siren.hrt_doubletaps.Option = check_bit(data[2], 2);
                        siren.autoscroll.Option = check_bit(data[2], 4);
                        siren.autoscroll_airhorn.Option = check_bit(data[2], 8);
                        siren.bench.Option = check_bit(data[2], 16);
                        siren.autostart.Option = check_bit(data[2], 32);
                        siren.ext_sync.Option = check_bit(data[2], 64);
                        siren.hrt_scrollonly.Option = check_bit(data[2], 128);
                        siren.VLim.Limit = u16_from_array(ref data, 3);
                        siren.Power1.InputBit = mcs_bit_from_array(ref data, 7);
                        siren.HornRingTransfer.InputBit = mcs_bit_from_array(ref data, 9);
                        siren.PttEnable.InputBit = mcs_bit_from_array(ref data, 11);
                        siren.radio.InputBit = mcs_bit_from_array(ref data, 13);
                        siren.airhorn1.InputBit = mcs_bit_from_array(ref data, 15);
                        siren.tones[0].tone.Option = data[18];
                        siren.tones[1].tone.Option = data[19];
                        siren.tones[2].tone.Option = data[20];
                        siren.tones[3].tone.Option = data[21];
                        siren.test.InputBit = mcs_bit_from_array(ref data, 22);
                        siren.city.InputBit = mcs_bit_from_array(ref data, 24);
                        siren.airhorn_en.InputBit = mcs_bit_from_array(ref data, 26);
                        siren.Power2.InputBit = mcs_bit_from_array(ref data, 28);
                        siren.Inhibit1.InputBit = mcs_bit_from_array(ref data, 30);
                        siren.Inhibit2.InputBit = mcs_bit_from_array(ref data, 32);
                        siren.tones[0].activate.InputBit = mcs_bit_from_array(ref data, 34);
                        siren.tones[1].activate.InputBit = mcs_bit_from_array(ref data, 36);
                        siren.tones[2].activate.InputBit = mcs_bit_from_array(ref data, 38);
                        siren.tones[3].activate.InputBit = mcs_bit_from_array(ref data, 40);
                        siren.Ignition.InputBit = mcs_bit_from_array(ref data, 42);
                        siren.test_vol.Limit = u16_from_array(ref data, 44);
                        siren.double_time.InputBit = mcs_bit_from_array(ref data, 46);
                        siren.airhornTone1.tone.Option = data[48];
                        siren.intercom_en.InputBit = mcs_bit_from_array(ref data, 49);
                        // The first tail holds the scroll_to_off flag (bit 1 of byte 51) and the
                        // double-tap time at 52. It is read only when the record is longer than 51
                        // bytes; otherwise the pre-version-10 values, false and 600, apply.
                        if (data.Length > 51)
                        {
                            siren.scroll_to_off.Option = check_bit(data[51], 1);
                            siren.hrt_dtap_time.Limit = u16_from_array(ref data, 52);
                        }
                        else
                        {
                            siren.scroll_to_off.Option = false;
                            siren.hrt_dtap_time.Limit = 600;
                        }
                        // The second tail holds the second airhorn input at 54 and its one-byte
                        // tone at 56. Shorter records get sys and tone 50, the same values older
                        // versions use.
                        if (data.Length > 54)
                        {
                            siren.airhorn2.InputBit = mcs_bit_from_array(ref data, 54);
                            siren.airhornTone2.tone.Option = data[56];
                        }
                        else
                        {
                            siren.airhorn2.InputBit = mcs_bit.sys;
                            siren.airhornTone2.tone.Option = 50;
                        }
                        break;
                    // Run-lock: byte 2 mask 1 enables it and mask 2 allows toggling. Five input
                    // bits follow at the odd offsets 3 to 11.
                    case nordatec.mcs_rec.runlock_v1:
                        runlock.enable = check_bit(data[2], 1);
                        runlock.toggleEn.Option = check_bit(data[2], 2);
                        runlock.start.InputBit = mcs_bit_from_array(ref data, 3);
                        runlock.handbrake.InputBit = mcs_bit_from_array(ref data, 5);
                        runlock.ignition.InputBit = mcs_bit_from_array(ref data, 7);
                        runlock.reset1.InputBit = mcs_bit_from_array(ref data, 9);
                        runlock.reset2.InputBit = mcs_bit_from_array(ref data, 11);
                        break;
                    // Extended LBC version 1: model and mode at 3 and 5, then 16 control inputs
                    // two bytes apart. Entry i sits at 7 + 2i, so the last one is at 37.
                    case nordatec.mcs_rec.elbc_v1:
                        ExtendedLbc.enable = check_bit(data[2], 1);
                        ExtendedLbc.Model.Option = u16_from_array(ref data, 3);
                        ExtendedLbc.Mode.Option = u16_from_array(ref data, 5);
                        for (byte i = 0; i < 16; i++)
                            ExtendedLbc.ctrl[i].InputBit = mcs_bit_from_array(ref data, (byte)(7 + (i * 2)));
                        break;
                    // Version 2 inserts the flash and director order limits at 7 and 9, which
                    // moves the controls to start at 11, and reads 40 of them. Entry 39 is at 11 +
                    // 78 = 89, which still fits the byte cast used for the offset.
                    case nordatec.mcs_rec.elbc_v2:
                        ExtendedLbc.enable = check_bit(data[2], 1);
                        ExtendedLbc.Model.Option = u16_from_array(ref data, 3);
                        ExtendedLbc.Mode.Option = u16_from_array(ref data, 5);
                        ExtendedLbc.FlashOrder.Limit = u16_from_array(ref data, 7);
                        ExtendedLbc.DirectorOrder.Limit = u16_from_array(ref data, 9);
                        for (byte i = 0; i < 40; i++)
                            ExtendedLbc.ctrl[i].InputBit = mcs_bit_from_array(ref data, (byte)(11 + (i * 2)));
                        break;
                    // Gateway flags in byte 2: 1 is enable, 2 is ann_deact, 4 is ann_apply and 8
                    // is ann_enable; ann_apply is assigned first even though it uses the higher
                    // bit. The start and handbrake inputs follow at 3 and 5.
                    case nordatec.mcs_rec.gateway_v1:
                        gateway.enable = check_bit(data[2], 1);
                        gateway.ann_apply.Option = check_bit(data[2], 4);
                        gateway.ann_deact.Option = check_bit(data[2], 2);
                        gateway.ann_enable.Option = check_bit(data[2], 8);
                        gateway.start.InputBit = mcs_bit_from_array(ref data, 3);
                        gateway.handbrake.InputBit = mcs_bit_from_array(ref data, 5);
                        break;
                    // Versions 1 and 2 of the gateway record are decoded identically.
                    case nordatec.mcs_rec.gateway_v2:
                        gateway.enable = check_bit(data[2], 1);
                        gateway.ann_apply.Option = check_bit(data[2], 4);
                        gateway.ann_deact.Option = check_bit(data[2], 2);
                        gateway.ann_enable.Option = check_bit(data[2], 8);
                        gateway.start.InputBit = mcs_bit_from_array(ref data, 3);
                        gateway.handbrake.InputBit = mcs_bit_from_array(ref data, 5);
                        break;
                    // Split charge version 1 covers only the secondary battery. The tertiary
                    // charge is turned off, and its force input, charged limit and low limit get
                    // the fixed values sys, 13800 and 13200.
                    case nordatec.mcs_rec.split_v1:
                        split.enable = check_bit(data[2], 1);
                        split.Force2.InputBit = mcs_bit_from_array(ref data, 3);
                        split.SecondaryChargedVoltage.Limit = u16_from_array(ref data, 5);
                        split.SecondaryLowVoltage.Limit = u16_from_array(ref data, 7);
                        split.Charge3En.Option = false;
                        split.Force3.InputBit = mcs_bit.sys;
                        split.TertiaryChargedVoltage.Limit = 13800;
                        split.TertiaryLowVoltage.Limit = 13200;
                        break;
                    // Version 2 adds the Charge3En flag (mask 2) and reads the tertiary force
                    // input and limits from 9, 11 and 13.
                    case nordatec.mcs_rec.split_v2:
                        split.enable = check_bit(data[2], 1);
                        split.Charge3En.Option = check_bit(data[2], 2);
                        split.Force2.InputBit = mcs_bit_from_array(ref data, 3);
                        split.SecondaryChargedVoltage.Limit = u16_from_array(ref data, 5);
                        split.SecondaryLowVoltage.Limit = u16_from_array(ref data, 7);
                        split.Force3.InputBit = mcs_bit_from_array(ref data, 9);
                        split.TertiaryChargedVoltage.Limit = u16_from_array(ref data, 11);
                        split.TertiaryLowVoltage.Limit = u16_from_array(ref data, 13);
                        break;
                    // Tele option name: byte 2 is the option number, 0 to 15. Exactly 32 bytes at
                    // offsets 3 to 34 become the name, one char per byte with no trimming, so any
                    // trailing fill bytes stay in the string.
                    case nordatec.mcs_rec.teleOptsNames_v1:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        string opt_name = "";
                        for (byte i = 0; i < 32; i++)
                            opt_name += ((char)data[3 + i]).ToString();
                        system.teleOpts[idx].info.userName = opt_name;
                        // The tree node's text is refreshed from info.fullName only when the node
                        // is attached to a TreeView. Off the UI thread, the update goes through
                        // Invoke, which waits for the delegate to finish. The captured idx
                        // therefore still holds this record's value when the lambda runs.
                        if (system.teleOpts[idx].Node.TreeView != null)
                        {
                            if (system.teleOpts[idx].Node.TreeView.InvokeRequired)
                                system.teleOpts[idx].Node.TreeView.Invoke(new MethodInvoker(() => { system.teleOpts[idx].Node.Text = system.teleOpts[idx].info.fullName; }));
                            else
                                system.teleOpts[idx].Node.Text = system.teleOpts[idx].info.fullName;
                        }
                        break;
                    // Telemetry status: bit 0 of byte 2 enables it, then 16 input bits follow as
                    // two-byte pairs starting at offset 3.
                    case nordatec.mcs_rec.teleStats_v1:
                        system.teleStatEn.Option = (data[2] & 0x1) > 0;
                        for (byte i = 0; i < 16; i++)
                        {
                            // Entry i takes data[4 + 2i] as the high byte and data[3 + 2i] as the
                            // low byte. For i = 1 with data[5] = 0x10 and data[6] = 0x02, the
                            // result is 0x0210.
                            temp_idx = data[(i * 2) + 4];
                            temp_idx <<= 8;
                            temp_idx |= temp_idx |= data[(i * 2) + 3];
                            system.teleStat[i].InputBit = (mcs_bit)temp_idx;
                        }
                        break;
                    // Bytes 2 and 3 form a 16-bit little-endian mask, and bit i turns teleOpts[i]
                    // on or off. For example, 0x0005 turns options 0 and 2 on and the other 14
                    // off.
                    case nordatec.mcs_rec.teleOpts_v1:
                        temp_idx = (ushort)(data[2] + (data[3] << 8));
                        for (int i = 0; i < 16; i++)
                            if ((temp_idx & (1 << i)) > 0)
                                system.teleOpts[i].Option = true;
                            else
                                system.teleOpts[i].Option = false;
                        break;
                    // System version 1: idle time and the awake option are two-byte fields at 3
                    // and 5. Byte 2 is not read.
                    case nordatec.mcs_rec.system_v1:
                        system.IdleTime = u16_from_array(ref data, 3);
                        system.AwakeOpt = u16_from_array(ref data, 5);
                        break;
                    // Version 3 also derives the device type and the audio option from flag byte
                    // 2.
                    case nordatec.mcs_rec.system_v3:
                        system.IdleTime = u16_from_array(ref data, 3);
                        system.AwakeOpt = u16_from_array(ref data, 5);
                        // The checks run in priority order, so only the first set bit counts. For
                        // example, 0x12 gives MCS8 because 0x10 is tested before 0x02. A byte with
                        // none of 0x10, 0x20 or 0x02 set means MCS32.
                        if (check_bit(data[2], 0x10))
                            DigitalIo.DeviceType = mcs_device.MCS8;
                        else if (check_bit(data[2], 0x20))
                            DigitalIo.DeviceType = mcs_device.MCSH16;
                        else if (check_bit(data[2], 0x02))
                            DigitalIo.DeviceType = mcs_device.MCS16;
                        else
                            DigitalIo.DeviceType = mcs_device.MCS32;
                        // Audio option: 0x04 gives 1, otherwise 0x08 gives 2, otherwise 0. With
                        // both bits set, the result is 1.
                        if (check_bit(data[2], 0x04))
                            system.audOpts.Option = 1;
                        else if (check_bit(data[2], 0x08))
                            system.audOpts.Option = 2;
                        else
                            system.audOpts.Option = 0;
                        break;
                    // System version 2: mask 1 inhibits editing and mask 2 inhibits uploading.
                    // Bytes 3 and 4 are not read.
                    case nordatec.mcs_rec.system_v2:
                        system.EditInhibit = check_bit(data[2], 1);
                        system.UploadInhibit = check_bit(data[2], 2);
                        // Byte 5 is a character count and the characters start at byte 6; a count
                        // of 4 reads bytes 6 to 9. A count of 0 leaves Hashbrown unchanged rather
                        // than clearing it.
                        if (data[5] > 0)
                        {
                            string temp2 = string.Empty;
                            for (byte i = 0; i < data[5]; i++)
                                temp2 += ((char)data[6 + i]).ToString();
                            system.Hashbrown = temp2;
                        }
                        break;
                    // Arrow: flags in byte 2, a one-byte lamp count at 3, then the interval at 4
                    // and three inputs at 6, 8 and 10. The one-byte count shifts the later fields
                    // onto even offsets, unlike most records.
                    case nordatec.mcs_rec.arrow_v1:
                        arrow.enable = check_bit(data[2], 1);
                        arrow.Build.Option = check_bit(data[2], 2);
                        arrow.Break.Option = check_bit(data[2], 4);
                        arrow.Lamps.Limit = data[3];
                        arrow.Interval.Limit = u16_from_array(ref data, 4);
                        arrow.Left.InputBit = mcs_bit_from_array(ref data, 6);
                        arrow.Down.InputBit = mcs_bit_from_array(ref data, 8);
                        arrow.Outwards.InputBit = mcs_bit_from_array(ref data, 10);
                        break;
                    // Battery monitor: five flags in byte 2 (masks 1 to 16) and six two-byte
                    // limits at 3 to 13. These are the primary nominal, warn and fault values,
                    // then the secondary ones in the same order.
                    case nordatec.mcs_rec.battmon_v1:
                        battmon.enable = check_bit(data[2], 1);
                        battmon.ann_pri_warn.Option = check_bit(data[2], 2);
                        battmon.ann_pri_fault.Option = check_bit(data[2], 4);
                        battmon.ann_sec_warn.Option = check_bit(data[2], 8);
                        battmon.ann_sec_fault.Option = check_bit(data[2], 16);
                        battmon.PrimaryNominalVoltage.Limit = u16_from_array(ref data, 3);
                        battmon.pri_warn.Limit = u16_from_array(ref data, 5);
                        battmon.pri_fault.Limit = u16_from_array(ref data, 7);
                        battmon.sec_nom.Limit = u16_from_array(ref data, 9);
                        battmon.sec_warn.Limit = u16_from_array(ref data, 11);
                        battmon.sec_fault.Limit = u16_from_array(ref data, 13);
                        break;
                    // Version 2 appends the announcement enable input at 15. Version 1 does not
                    // reset it, so it keeps whatever value it had before.
                    case nordatec.mcs_rec.battmon_v2:
                        battmon.enable = check_bit(data[2], 1);
                        battmon.ann_pri_warn.Option = check_bit(data[2], 2);
                        battmon.ann_pri_fault.Option = check_bit(data[2], 4);
                        battmon.ann_sec_warn.Option = check_bit(data[2], 8);
                        battmon.ann_sec_fault.Option = check_bit(data[2], 16);
                        battmon.PrimaryNominalVoltage.Limit = u16_from_array(ref data, 3);
                        battmon.pri_warn.Limit = u16_from_array(ref data, 5);
                        battmon.pri_fault.Limit = u16_from_array(ref data, 7);
                        battmon.sec_nom.Limit = u16_from_array(ref data, 9);
                        battmon.sec_warn.Limit = u16_from_array(ref data, 11);
                        battmon.sec_fault.Limit = u16_from_array(ref data, 13);
                        battmon.EnableAnnouncements.InputBit = mcs_bit_from_array(ref data, 15);
                        break;
                    // Version 3 adds the debounce time at 17 on top of the version 2 fields.
                    case nordatec.mcs_rec.battmon_v3:
                        battmon.enable = check_bit(data[2], 1);
                        battmon.ann_pri_warn.Option = check_bit(data[2], 2);
                        battmon.ann_pri_fault.Option = check_bit(data[2], 4);
                        battmon.ann_sec_warn.Option = check_bit(data[2], 8);
                        battmon.ann_sec_fault.Option = check_bit(data[2], 16);
                        battmon.PrimaryNominalVoltage.Limit = u16_from_array(ref data, 3);
                        battmon.pri_warn.Limit = u16_from_array(ref data, 5);
                        battmon.pri_fault.Limit = u16_from_array(ref data, 7);
                        battmon.sec_nom.Limit = u16_from_array(ref data, 9);
                        battmon.sec_warn.Limit = u16_from_array(ref data, 11);
                        battmon.sec_fault.Limit = u16_from_array(ref data, 13);
                        battmon.EnableAnnouncements.InputBit = mcs_bit_from_array(ref data, 15);
                        battmon.DebounceTime.Limit = u16_from_array(ref data, 17);
                        break;
                    // Saloon: two flags, then ten two-byte fields from 3 to 21, ending with the
                    // door time. Version 1 has no inhibit input, so it is set to sys; version 2
                    // reads it at 23.
                    case nordatec.mcs_rec.saloon_v1:
                        saloon.enable = check_bit(data[2], 1);
                        saloon.FullOnDim.Option = check_bit(data[2], 2);
                        saloon.Master.InputBit = mcs_bit_from_array(ref data, 3);
                        saloon.Saloon1.InputBit = mcs_bit_from_array(ref data, 5);
                        saloon.Saloon2.InputBit = mcs_bit_from_array(ref data, 7);
                        saloon.Dimmed.InputBit = mcs_bit_from_array(ref data, 9);
                        saloon.Trauma.InputBit = mcs_bit_from_array(ref data, 11);
                        saloon.DoorSwitch1.InputBit = mcs_bit_from_array(ref data, 13);
                        saloon.DoorSwitch2.InputBit = mcs_bit_from_array(ref data, 15);
                        saloon.DoorButton1.InputBit = mcs_bit_from_array(ref data, 17);
                        saloon.DoorButton2.InputBit = mcs_bit_from_array(ref data, 19);
                        saloon.DoorTime.Limit = u16_from_array(ref data, 21);
                        saloon.Inhibit.InputBit = mcs_bit.sys;
                        break;
                    case nordatec.mcs_rec.saloon_v2:
                        saloon.enable = check_bit(data[2], 1);
                        saloon.FullOnDim.Option = check_bit(data[2], 2);
                        saloon.Master.InputBit = mcs_bit_from_array(ref data, 3);
                        saloon.Saloon1.InputBit = mcs_bit_from_array(ref data, 5);
                        saloon.Saloon2.InputBit = mcs_bit_from_array(ref data, 7);
                        saloon.Dimmed.InputBit = mcs_bit_from_array(ref data, 9);
                        saloon.Trauma.InputBit = mcs_bit_from_array(ref data, 11);
                        saloon.DoorSwitch1.InputBit = mcs_bit_from_array(ref data, 13);
                        saloon.DoorSwitch2.InputBit = mcs_bit_from_array(ref data, 15);
                        saloon.DoorButton1.InputBit = mcs_bit_from_array(ref data, 17);
                        saloon.DoorButton2.InputBit = mcs_bit_from_array(ref data, 19);
                        saloon.DoorTime.Limit = u16_from_array(ref data, 21);
                        saloon.Inhibit.InputBit = mcs_bit_from_array(ref data, 23);
                        break;
                    // Tamper: 16 inputs, with entry i at 2i + 3 (3, 5, ... 33). Then come the
                    // clear-all input at 35 and the clear and debounce limits at 37 and 39.
                    case nordatec.mcs_rec.tamper_v1:
                        tamper.enable = check_bit(data[2], 1);
                        for (byte i = 0; i < 16; i++)
                        {
                            ushort index = (ushort)((i * 2) + 3);
                            tamper.Tamper[i].InputBit = mcs_bit_from_array(ref data, index);
                        }
                        tamper.ClearAll.InputBit = mcs_bit_from_array(ref data, 35);
                        tamper.ClearTime.Limit = u16_from_array(ref data, 37);
                        tamper.DebTime.Limit = u16_from_array(ref data, 39);
                        break;
                    // Opti: 15 outputs at 3 to 31, and the transmit enable directly after the last
                    // one, at 33.
                    case nordatec.mcs_rec.opti_v1:
                        opti.enable = check_bit(data[2], 1);
                        for (byte i = 0; i < 15; i++)
                        {
                            ushort index = (ushort)((i * 2) + 3);
                            opti.OptiOut[i].InputBit = mcs_bit_from_array(ref data, index);
                        }
                        opti.EnTx.InputBit = mcs_bit_from_array(ref data, 33);
                        break;
                    // Stream version 1: bytes 3 to 6 form a 32-bit flag field. Byte 3 covers flags
                    // 0 to 7 and byte 6 covers flags 24 to 31.
                    case nordatec.mcs_rec.stream_v1:
                        tx_stream.enable = check_bit(data[2], 1);
                        for (byte i = 0; i < 8; i++)
                        {
                            tx_stream.TransmitFlags[i].Option = (data[3] & (byte)(1 << i)) > 0;
                            tx_stream.TransmitFlags[i + 8].Option = (data[4] & (byte)(1 << i)) > 0;
                            tx_stream.TransmitFlags[i + 16].Option = (data[5] & (byte)(1 << i)) > 0;
                            // Entries 24 to 31 may be null and are then skipped, so byte 6 can be
                            // present without matching flag objects.
                            if (tx_stream.TransmitFlags[i + 24] != null)
                                tx_stream.TransmitFlags[i + 24].Option = (data[6] & (byte)(1 << i)) > 0;
                        }
                        // Thirty-two monitor inputs follow as little-endian pairs from 7 to 70.
                        // The left idx++ is evaluated first, so data[7] is the low byte and
                        // data[8] the high; 0x34 then 0x12 gives 0x1234. There is no format byte
                        // in version 1, so Format is set to 0.
                        idx = 7;
                        for (byte i = 0; i < 32; i++)
                            tx_stream.monitors[i].InputBit = (mcs_bit)(ushort)(data[idx++] + (data[idx++] * 256));
                        tx_stream.Format.Option = 0;
                        break;
                    case nordatec.mcs_rec.stream_v2:
                        tx_stream.enable = check_bit(data[2], 1);
                        for (byte i = 0; i < 8; i++)
                        {
                            tx_stream.TransmitFlags[i].Option = (data[3] & (byte)(1 << i)) > 0;
                            tx_stream.TransmitFlags[i + 8].Option = (data[4] & (byte)(1 << i)) > 0;
                            tx_stream.TransmitFlags[i + 16].Option = (data[5] & (byte)(1 << i)) > 0;
                            if (tx_stream.TransmitFlags[i + 24] != null)
                                tx_stream.TransmitFlags[i + 24].Option = (data[6] & (byte)(1 << i)) > 0;
                        }
                        // Same layout as version 1, plus a one-byte format read after the loop has
                        // left idx2 at 71.
                        idx2 = 7;
                        for (byte i = 0; i < 32; i++)
                            tx_stream.monitors[i].InputBit = (mcs_bit)(ushort)(data[idx2++] + (data[idx2++] * 256));
                        tx_stream.Format.Option = data[idx2++];
                        break;
                    // Special function version 1 accepts functions 0 to 7. Byte 35 bit 0x02 gives
                    // Type 1, otherwise 0, and bit 0x04 sets the Units flag.
                    case nordatec.mcs_rec.sfunc_v1:
                        idx = data[2];
                        if (idx >= 8)
                            break;
                        from_std_hdr(ref data, sfuncs[idx]);
                        if ((data[35] & 0x02) == 0)
                            sfuncs[idx].Type.Option = 0;
                        else
                            sfuncs[idx].Type.Option = 1;
                        sfuncs[idx].Units.Option = (data[35] & 0x04) > 0;
                        // The on-time field is divided by 10 using integer division, so a raw 1234
                        // becomes 123 and the remainder is lost.
                        temp_idx = (ushort)(data[36] + (data[37] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OnTime.Limit = temp_idx;
                        // All four set, reset and toggle inputs are cleared to sys first. This
                        // version carries only the first set input, which is then written from
                        // bytes 38 and 39.
                        for (int i = 0; i < 4; i++)
                        {
                            sfuncs[idx].Set[i].InputBit = mcs_bit.sys;
                            sfuncs[idx].Reset[i].InputBit = mcs_bit.sys;
                            sfuncs[idx].Toggle[i].InputBit = mcs_bit.sys;
                        }
                        sfuncs[idx].Set[0].InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        break;
                    // Version 2 bounds the index by the length of sfuncs instead of 8, and adds
                    // the first reset input at 40.
                    case nordatec.mcs_rec.sfunc_v2:
                        idx = data[2];
                        if (idx >= sfuncs.Length)
                            break;
                        from_std_hdr(ref data, sfuncs[idx]);
                        if ((data[35] & 0x02) == 0)
                            sfuncs[idx].Type.Option = 0;
                        else
                            sfuncs[idx].Type.Option = 1;
                        sfuncs[idx].Units.Option = (data[35] & 0x04) > 0;
                        temp_idx = (ushort)(data[36] + (data[37] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OnTime.Limit = temp_idx;
                        for (int i = 0; i < 4; i++)
                        {
                            sfuncs[idx].Set[i].InputBit = mcs_bit.sys;
                            sfuncs[idx].Reset[i].InputBit = mcs_bit.sys;
                            sfuncs[idx].Toggle[i].InputBit = mcs_bit.sys;
                        }
                        sfuncs[idx].Set[0].InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        sfuncs[idx].Reset[0].InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        break;
                    // Version 3 takes Type from the high nibble of byte 35, so 0x35 gives type 3.
                    // It also adds an off time at 42, again divided by 10.
                    case nordatec.mcs_rec.sfunc_v3:
                        idx = data[2];
                        if (idx >= sfuncs.Length)
                            break;
                        from_std_hdr(ref data, sfuncs[idx]);
                        byte temp = data[35];
                        temp >>= 4;
                        sfuncs[idx].Type.Option = temp;
                        sfuncs[idx].Units.Option = (data[35] & 0x04) > 0;
                        temp_idx = (ushort)(data[36] + (data[37] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OnTime.Limit = temp_idx;
                        for (int i = 0; i < 4; i++)
                        {
                            sfuncs[idx].Set[i].InputBit = mcs_bit.sys;
                            sfuncs[idx].Reset[i].InputBit = mcs_bit.sys;
                            sfuncs[idx].Toggle[i].InputBit = mcs_bit.sys;
                        }
                        sfuncs[idx].Set[0].InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        sfuncs[idx].Reset[0].InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        temp_idx = (ushort)(data[42] + (data[43] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OffTime.Limit = temp_idx;
                        break;
                    // Version 4 reads sequentially with ix: the on and off times at 36 and 38,
                    // then four groups of set, reset and toggle inputs. Each group is six bytes,
                    // covering 40 to 63. No sys defaults are needed because every input is
                    // present.
                    case nordatec.mcs_rec.sfunc_v4:
                        idx = data[2];
                        if (idx >= sfuncs.Length)
                            break;
                        from_std_hdr(ref data, sfuncs[idx]);
                        temp = data[35];
                        temp >>= 4;
                        sfuncs[idx].Type.Option = temp;
                        sfuncs[idx].Units.Option = (data[35] & 0x04) > 0;
                        int ix = 36;
                        // Each ix++ pair reads the low byte then the high byte and moves ix
                        // forward by two.
                        temp_idx = (ushort)(data[ix++] + (data[ix++] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OnTime.Limit = temp_idx;
                        temp_idx = (ushort)(data[ix++] + (data[ix++] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OffTime.Limit = temp_idx;
                        for (int l = 0; l < 4; l++)
                        {
                            temp_idx = (ushort)(data[ix++] + (data[ix++] << 8));
                            sfuncs[idx].Set[l].InputBit = (mcs_bit)temp_idx;
                            temp_idx = (ushort)(data[ix++] + (data[ix++] << 8));
                            sfuncs[idx].Reset[l].InputBit = (mcs_bit)temp_idx;
                            temp_idx = (ushort)(data[ix++] + (data[ix++] << 8));
                            sfuncs[idx].Toggle[l].InputBit = (mcs_bit)temp_idx;
                        }
                        break;
                    // Version 5 matches version 4 and appends two trigger bytes at 64 and 65.
                    case nordatec.mcs_rec.sfunc_v5:
                        idx = data[2];
                        if (idx >= sfuncs.Length)
                            break;
                        from_std_hdr(ref data, sfuncs[idx]);
                        temp = data[35];
                        temp >>= 4;
                        sfuncs[idx].Type.Option = temp;
                        sfuncs[idx].Units.Option = (data[35] & 0x04) > 0;
                        int iy = 36;
                        temp_idx = (ushort)(data[iy++] + (data[iy++] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OnTime.Limit = temp_idx;
                        temp_idx = (ushort)(data[iy++] + (data[iy++] << 8));
                        temp_idx /= 10;
                        sfuncs[idx].OffTime.Limit = temp_idx;
                        for (int l = 0; l < 4; l++)
                        {
                            temp_idx = (ushort)(data[iy++] + (data[iy++] << 8));
                            sfuncs[idx].Set[l].InputBit = (mcs_bit)temp_idx;
                            temp_idx = (ushort)(data[iy++] + (data[iy++] << 8));
                            sfuncs[idx].Reset[l].InputBit = (mcs_bit)temp_idx;
                            temp_idx = (ushort)(data[iy++] + (data[iy++] << 8));
                            sfuncs[idx].Toggle[l].InputBit = (mcs_bit)temp_idx;
                        }
                        byte theTrig1 = data[iy++];
                        byte theTrig2 = data[iy++];
                        // Bit l (0 to 3) of the first byte sets setTriggers[l], and bit l of the
                        // second sets resetTriggers[l]. A first byte of 0x05 turns on set triggers
                        // 0 and 2; higher bits are not read.
                        for (int l = 0; l < 4; l++)
                        {
                            sfuncs[idx].setTriggers[l].Option = (theTrig1 & (byte)(1 << l)) > 0;
                            sfuncs[idx].resetTriggers[l].Option = (theTrig2 & (byte)(1 << l)) > 0;
                        }
                        break;
                    // The program-name record carries only the standard header, which is decoded
                    // into progname.
                    case nordatec.mcs_rec.name_v1:
                        from_std_hdr(ref data, progname);
                        break;
                    // Warning tone: the interval at 36 divided by 10, then the trigger, frequency
                    // and repeat at 38, 40 and 42.
                    case nordatec.mcs_rec.warn_v1:
                        idx = data[2];
                        if (idx >= warn.Length)
                            break;
                        from_std_hdr(ref data, warn[idx]);
                        temp_idx = (ushort)(data[36] + (data[37] << 8));
                        temp_idx /= 10;
                        warn[idx].Interval.Limit = temp_idx;
                        warn[idx].Trigger.InputBit = mcs_bit_from_array(ref data, 38);
                        warn[idx].Frequency.Limit = u16_from_array(ref data, 40);
                        warn[idx].Repeat.Limit = u16_from_array(ref data, 42);
                        break;
                    // Audio trigger: the interval at 36 divided by 10, and the trigger input at
                    // 38.
                    case nordatec.mcs_rec.audio_v1:
                        idx = data[2];
                        if (idx >= AudioTriggers.Length)
                            break;
                        from_std_hdr(ref data, AudioTriggers[idx]);
                        temp_idx = (ushort)(data[36] + (data[37] << 8));
                        temp_idx /= 10;
                        AudioTriggers[idx].Interval.Limit = temp_idx;
                        AudioTriggers[idx].Trigger.InputBit = mcs_bit_from_array(ref data, 38);
                        break;
                    // The external audio flags in byte 35 are inverted: a clear 0x10 bit turns
                    // PlayLeft on and a clear 0x20 bit turns PlayRight on. A flags byte of 0x00
                    // therefore plays on both sides.
                    case nordatec.mcs_rec.aic_fixed_v1:
                        idx = data[2];
                        if (idx >= ExternalAudio.Length)
                            break;
                        from_std_hdr(ref data, ExternalAudio[idx]);
                        ExternalAudio[idx].PlayLeft.Option = (data[35] & 0x10) == 0;
                        ExternalAudio[idx].PlayRight.Option = (data[35] & 0x20) == 0;
                        temp_idx = (ushort)(data[36] + (data[37] << 8));
                        temp_idx /= 10;
                        ExternalAudio[idx].Interval.Limit = temp_idx;
                        ExternalAudio[idx].Trigger.InputBit = mcs_bit_from_array(ref data, 38);
                        break;
                    // Fans 0 to 3: six inputs as little-endian pairs at 36 to 47, then a one-byte
                    // time and a one-byte mode at 48 and 49. Version 1 has no tap inputs, so both
                    // are set to sys.
                    case nordatec.mcs_rec.fan_v1:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, Fans[idx]);
                        Fans[idx].ForwardInput1.InputBit = (mcs_bit)(ushort)(data[36] + (data[37] << 8));
                        Fans[idx].ReverseInput1.InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        Fans[idx].Stop1.InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        Fans[idx].ForwardInput2.InputBit = (mcs_bit)(ushort)(data[42] + (data[43] << 8));
                        Fans[idx].ReverseInput2.InputBit = (mcs_bit)(ushort)(data[44] + (data[45] << 8));
                        Fans[idx].Stop2.InputBit = (mcs_bit)(ushort)(data[46] + (data[47] << 8));
                        Fans[idx].Time.Limit = data[48];
                        Fans[idx].mode = data[49];
                        Fans[idx].TapInput1.InputBit = mcs_bit.sys;
                        Fans[idx].TapInput2.InputBit = mcs_bit.sys;
                        break;
                    // Version 2 adds the two tap inputs at 50 and 52.
                    case nordatec.mcs_rec.fan_v2:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, Fans[idx]);
                        Fans[idx].ForwardInput1.InputBit = (mcs_bit)(ushort)(data[36] + (data[37] << 8));
                        Fans[idx].ReverseInput1.InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        Fans[idx].Stop1.InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        Fans[idx].ForwardInput2.InputBit = (mcs_bit)(ushort)(data[42] + (data[43] << 8));
                        Fans[idx].ReverseInput2.InputBit = (mcs_bit)(ushort)(data[44] + (data[45] << 8));
                        Fans[idx].Stop2.InputBit = (mcs_bit)(ushort)(data[46] + (data[47] << 8));
                        Fans[idx].Time.Limit = data[48];
                        Fans[idx].mode = data[49];
                        Fans[idx].TapInput1.InputBit = (mcs_bit)(ushort)(data[50] + (data[51] << 8));
                        Fans[idx].TapInput2.InputBit = (mcs_bit)(ushort)(data[52] + (data[53] << 8));
                        break;
                    // OR logic version 1 accepts blocks 0 to 7. It reads four source inputs as
                    // little-endian pairs at 36, 38, 40 and 42.
                    case nordatec.mcs_rec.orl_v1:
                        idx = data[2];
                        if (idx >= 8)
                            break;
                        from_std_hdr(ref data, OrLogic[idx]);
                        OrLogic[idx].src[0].InputBit = (mcs_bit)(ushort)(data[36] + (data[37] << 8));
                        OrLogic[idx].src[1].InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        OrLogic[idx].src[2].InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        OrLogic[idx].src[3].InputBit = (mcs_bit)(ushort)(data[42] + (data[43] << 8));
                        break;
                    // Version 2 widens the block range to 0 to 15 and keeps the same source
                    // offsets.
                    case nordatec.mcs_rec.orl_v2:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        from_std_hdr(ref data, OrLogic[idx]);
                        OrLogic[idx].src[0].InputBit = (mcs_bit)(ushort)(data[36] + (data[37] << 8));
                        OrLogic[idx].src[1].InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        OrLogic[idx].src[2].InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        OrLogic[idx].src[3].InputBit = (mcs_bit)(ushort)(data[42] + (data[43] << 8));
                        break;
                    // AND logic mirrors the OR records, with the same ranges and source offsets,
                    // but writes into AndLogic.
                    case nordatec.mcs_rec.andl_v1:
                        idx = data[2];
                        if (idx >= 8)
                            break;
                        from_std_hdr(ref data, AndLogic[idx]);
                        AndLogic[idx].src[0].InputBit = (mcs_bit)(ushort)(data[36] + (data[37] << 8));
                        AndLogic[idx].src[1].InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        AndLogic[idx].src[2].InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        AndLogic[idx].src[3].InputBit = (mcs_bit)(ushort)(data[42] + (data[43] << 8));
                        break;
                    case nordatec.mcs_rec.andl_v2:
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        from_std_hdr(ref data, AndLogic[idx]);
                        AndLogic[idx].src[0].InputBit = (mcs_bit)(ushort)(data[36] + (data[37] << 8));
                        AndLogic[idx].src[1].InputBit = (mcs_bit)(ushort)(data[38] + (data[39] << 8));
                        AndLogic[idx].src[2].InputBit = (mcs_bit)(ushort)(data[40] + (data[41] << 8));
                        AndLogic[idx].src[3].InputBit = (mcs_bit)(ushort)(data[42] + (data[43] << 8));
                        break;
                    // RS-485 status version 1: the illumination and run-status inputs at 2 and 4.
                    // The combo-change input and the type flag are absent in this version and get
                    // sys and false.
                    case nordatec.mcs_rec.in_rs485_stat_v1:
                        rs485_Illum.InputBit = (mcs_bit)(ushort)(data[2] + (data[3] << 8));
                        rs485_RunStat.InputBit = (mcs_bit)(ushort)(data[4] + (data[5] << 8));
                        rs485_Combo_Change.InputBit = mcs_bit.sys;
                        rs485_Type.Option = false;
                        break;
                    // Version 2 adds the combo-change input at 6 but still sets the type flag to
                    // false.
                    case nordatec.mcs_rec.in_rs485_stat_v2:
                        rs485_Illum.InputBit = (mcs_bit)(ushort)(data[2] + (data[3] << 8));
                        rs485_RunStat.InputBit = (mcs_bit)(ushort)(data[4] + (data[5] << 8));
                        rs485_Combo_Change.InputBit = (mcs_bit)(ushort)(data[6] + (data[7] << 8));
                        rs485_Type.Option = false;
                        break;
                    // Version 3 also reads the type flag from bit 0 of byte 8.
                    case nordatec.mcs_rec.in_rs485_stat_v3:
                        rs485_Illum.InputBit = (mcs_bit)(ushort)(data[2] + (data[3] << 8));
                        rs485_RunStat.InputBit = (mcs_bit)(ushort)(data[4] + (data[5] << 8));
                        rs485_Combo_Change.InputBit = (mcs_bit)(ushort)(data[6] + (data[7] << 8));
                        rs485_Type.Option = (data[8] & 0x1) > 0;
                        break;
                    // Data terminal: an enable flag, the type at 3, then six inputs at 5 to 15.
                    // The page table starts at 17.
                    case nordatec.mcs_rec.mdt_v0:
                        DataTerminal.enable = check_bit(data[2], 1);
                        DataTerminal.type.Option = u16_from_array(ref data, 3);
                        DataTerminal.Illum.InputBit = mcs_bit_from_array(ref data, 5);
                        DataTerminal.Show.InputBit = mcs_bit_from_array(ref data, 7);
                        DataTerminal.Hide.InputBit = mcs_bit_from_array(ref data, 9);
                        DataTerminal.ShowHide.InputBit = mcs_bit_from_array(ref data, 11);
                        DataTerminal.NavNext.InputBit = mcs_bit_from_array(ref data, 13);
                        DataTerminal.NavPrev.InputBit = mcs_bit_from_array(ref data, 15);
                        temp_idx = 17;
                        // Each of the 8 page entries takes three bytes: a two-byte select input,
                        // then a one-byte page number. Entry 0 uses bytes 17 to 19 and entry 7
                        // uses 38 to 40, which leaves temp_idx at 41.
                        for (byte i = 0; i < 8; i++)
                        {
                            DataTerminal.NavPageSel[i].InputBit = mcs_bit_from_array(ref data, temp_idx);
                            temp_idx += 2;
                            DataTerminal.NavPageNum[i].Limit = data[temp_idx++];
                        }
                        // The eight aux inputs at 41 to 56 are read only when the record is longer
                        // than 45 bytes. Shorter records leave Aux unchanged.
                        if (data.Length > 45)
                            for (byte i = 0; i < 8; i++)
                            {
                                DataTerminal.Aux[i].InputBit = mcs_bit_from_array(ref data, temp_idx);
                                temp_idx += 2;
                            }
                        break;
                    // Notes records: byte 2 selects the target, and every byte from offset 3 to
                    // the end becomes one char of the notes. Each byte maps to the char with the
                    // same code, 0 to 255. A 3-byte record sets empty notes.
                    case nordatec.mcs_rec.dio_out_pri_notes_v1:
                        #region crud
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        string temp3 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp3 += ((char)data[i]).ToString();
                        DigitalIo.highpow[idx].info.Notes = temp3;
                        #endregion
                        break;
                    // Notes for secondary outputs, index 0 to 15, decoded the same way.
                    case nordatec.mcs_rec.dio_out_sec_notes_v1:
                        #region crud
                        idx = data[2];
                        if (idx >= 16)
                            break;
                        string temp4 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp4 += ((char)data[i]).ToString();
                        DigitalIo.lowpow[idx].info.Notes = temp4;
                        #endregion
                        break;
                    // Notes for positive-side inputs, index 0 to 11.
                    case nordatec.mcs_rec.dio_in_pos_notes_v1:
                        #region crud
                        idx = data[2];
                        if (idx >= 12)
                            break;
                        string temp5 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp5 += ((char)data[i]).ToString();
                        DigitalIo.inp_pos[idx].info.Notes = temp5;
                        #endregion
                        break;
                    // Notes for negative-side inputs, index 0 to 11.
                    case nordatec.mcs_rec.dio_in_neg_notes_v1:
                        #region crud
                        idx = data[2];
                        if (idx >= 12)
                            break;
                        string temp6 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp6 += ((char)data[i]).ToString();
                        DigitalIo.inp_neg[idx].info.Notes = temp6;
                        #endregion
                        break;
                    // Serial notes use the same packed byte 2 as the serial config records: the
                    // high nibble is the unit (0 or 1) and the low nibble is the channel.
                    case nordatec.mcs_rec.sio_out_pri_notes_v1:
                        #region crud
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 16 || idx2 >= 2)
                            break;
                        string temp7 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp7 += ((char)data[i]).ToString();
                        SerialIo[idx2].highpow[idx].info.Notes = temp7;
                        #endregion
                        break;
                    // Secondary serial output notes, with channels 0 to 15.
                    case nordatec.mcs_rec.sio_out_sec_notes_v1:
                        #region crud
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 16 || idx2 >= 2)
                            break;
                        string temp8 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp8 += ((char)data[i]).ToString();
                        SerialIo[idx2].lowpow[idx].info.Notes = temp8;
                        #endregion
                        break;
                    // Serial input notes accept channels 0 to 11, as the serial input config
                    // records do.
                    case nordatec.mcs_rec.sio_in_pos_notes_v1:
                        #region crud
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 12 || idx2 >= 2)
                            break;
                        string temp9 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp9 += ((char)data[i]).ToString();
                        SerialIo[idx2].inp_pos[idx].info.Notes = temp9;
                        #endregion
                        break;
                    case nordatec.mcs_rec.sio_in_neg_notes_v1:
                        #region crud
                        idx2 = (byte)((byte)(data[2] >> 4) & 0xF);
                        idx = (byte)(data[2] & 0xF);
                        if (idx >= 12 || idx2 >= 2)
                            break;
                        string temp10 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp10 += ((char)data[i]).ToString();
                        SerialIo[idx2].inp_neg[idx].info.Notes = temp10;
                        #endregion
                        break;
                    // LBC notes pack byte 2 the opposite way from the serial records: the low
                    // nibble is the module (type_net, 0 to 7) and the high nibble is the output.
                    // For 0x25 that is module 5, output 2.
                    case nordatec.mcs_rec.lbc_out_notes_v1:
                        #region crud
                        idx = data[2];
                        type_net = (byte)(idx & 0xF);
                        idx >>= 4;
                        idx &= 0xF;
                        // type_net is tested first, so the || short-circuit indexes LbcModules
                        // only once the module number is below 8. The output is then checked
                        // against that module's own outs length.
                        if (type_net >= 8 || idx >= LbcModules[type_net].outs.Length)
                            break;
                        string temp11 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp11 += ((char)data[i]).ToString();
                        LbcModules[type_net].outs[idx].info.Notes = temp11;
                        #endregion
                        break;
                    // LBC input notes use the same packing, bounded by the module's ins length.
                    case nordatec.mcs_rec.lbc_in_notes_v1:
                        #region crud
                        idx = data[2];
                        type_net = (byte)(idx & 0xF);
                        idx >>= 4;
                        idx &= 0xF;
                        if (type_net >= 8 || idx >= LbcModules[type_net].ins.Length)
                            break;
                        string temp12 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            temp12 += ((char)data[i]).ToString();
                        LbcModules[type_net].ins[idx].info.Notes = temp12;
                        #endregion
                        break;
                    // LBC module: after the standard header, the device type is the high nibble of
                    // byte 35, so 0x30 gives type 3.
                    case nordatec.mcs_rec.lbc_v1:
                        idx = data[2];
                        if (idx >= 8)
                            break;
                        from_std_hdr(ref data, LbcModules[idx]);
                        LbcModules[idx].deviceType.Option = (byte)((data[35] & 0xF0) >> 4);
                        break;
                    // exp_v1 records reuse the LbcModules slots and set the device type to 2
                    // instead of reading it.
                    case nordatec.mcs_rec.exp_v1:
                        idx = data[2];
                        if (idx >= 8)
                            break;
                        from_std_hdr(ref data, LbcModules[idx]);
                        LbcModules[idx].deviceType.Option = 2;
                        break;
                    // LBC outputs share the digital output flag layout in byte 35 and the three
                    // mode blocks at 40, 72 and 104. They carry no VDrop or ILim fields, so both
                    // are set to 0 and bytes 36 to 39 are not read.
                    case nordatec.mcs_rec.lbc_out_v1:
                        idx = data[2];
                        type_net = (byte)(idx & 0xF);
                        idx >>= 4;
                        idx &= 0xF;
                        if (type_net >= 8 || idx >= LbcModules[type_net].outs.Length)
                            break;
                        from_std_hdr(ref data, LbcModules[type_net].outs[idx]);
                        LbcModules[type_net].outs[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        LbcModules[type_net].outs[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        LbcModules[type_net].outs[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        LbcModules[type_net].outs[idx].VDrop.Limit = 0;
                        LbcModules[type_net].outs[idx].ILim.Limit = 0;
                        LbcModules[type_net].outs[idx].mode[0].from_array_v1(ref data, 40);
                        LbcModules[type_net].outs[idx].mode[1].from_array_v1(ref data, 72);
                        LbcModules[type_net].outs[idx].mode[2].from_array_v1(ref data, 104);
                        break;
                    // Expansion outputs decode exactly like lbc_out_v1, into the same LbcModules
                    // outputs.
                    case nordatec.mcs_rec.exp_out_v1:
                        idx = data[2];
                        type_net = (byte)(idx & 0xF);
                        idx >>= 4;
                        idx &= 0xF;
                        if (type_net >= 8 || idx >= LbcModules[type_net].outs.Length)
                            break;
                        from_std_hdr(ref data, LbcModules[type_net].outs[idx]);
                        LbcModules[type_net].outs[idx].allow_sleep.Option = (data[35] & 0x02) > 0;
                        LbcModules[type_net].outs[idx].tele_name.Option = (data[35] & 0x40) > 0;
                        LbcModules[type_net].outs[idx].tele_data.Option = (data[35] & 0x80) > 0;
                        LbcModules[type_net].outs[idx].VDrop.Limit = 0;
                        LbcModules[type_net].outs[idx].ILim.Limit = 0;
                        LbcModules[type_net].outs[idx].mode[0].from_array_v1(ref data, 40);
                        LbcModules[type_net].outs[idx].mode[1].from_array_v1(ref data, 72);
                        LbcModules[type_net].outs[idx].mode[2].from_array_v1(ref data, 104);
                        break;
                    // LBC inputs use the same packed index and read only activeLow from byte 35
                    // bit 0x02.
                    case nordatec.mcs_rec.lbc_in_v1:
                        idx = data[2];
                        type_net = (byte)(idx & 0xF);
                        idx >>= 4;
                        idx &= 0xF;
                        if (type_net >= 8 || idx >= LbcModules[type_net].ins.Length)
                            break;
                        from_std_hdr(ref data, LbcModules[type_net].ins[idx]);
                        LbcModules[type_net].ins[idx].activeLow = (data[35] & 0x02) > 0;
                        break;
                    // Expansion inputs decode exactly like lbc_in_v1.
                    case nordatec.mcs_rec.exp_in_v1:
                        idx = data[2];
                        type_net = (byte)(idx & 0xF);
                        idx >>= 4;
                        idx &= 0xF;
                        if (type_net >= 8 || idx >= LbcModules[type_net].ins.Length)
                            break;
                        from_std_hdr(ref data, LbcModules[type_net].ins[idx]);
                        LbcModules[type_net].ins[idx].activeLow = (data[35] & 0x02) > 0;
                        break;
                    // Siren notes have no index. Byte 2 is skipped, and the text starts at offset
                    // 3 as in the other notes records.
                    case nordatec.mcs_rec.siren_notes_v1:
                        #region crud
                        string tempx1 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            tempx1 += ((char)data[i]).ToString();
                        siren.info.Notes = tempx1;
                        #endregion
                        break;
                    // CAN notes for car_can follow the same pattern: no index, with the text
                    // starting at offset 3.
                    case nordatec.mcs_rec.car_can_notes_v1:
                        #region crud
                        string tempxy1 = string.Empty;
                        for (int i = 3; i < data.Length; i++)
                            tempxy1 += ((char)data[i]).ToString();
                        car_can.info.Notes = tempxy1;
                        #endregion
                        break;
                    // CAN handsets 0 to 3: the clear-buttons and walk-start inputs are at 36 and
                    // 38. Version 1 has none of the later fields, so it applies style 0, idle
                    // limit 0, walk interval 1500 and sys for the remaining inputs.
                    case nordatec.mcs_rec.can_handset_v1:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, can_hs[idx]);
                        can_hs[idx].ClearBtns.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].WalkStart.InputBit = mcs_bit_from_array(ref data, 38);
                        can_hs[idx].Style.Option = 0;
                        can_hs[idx].Illum.InputBit = mcs_bit.sys;
                        can_hs[idx].Inhibit.InputBit = mcs_bit.sys;
                        can_hs[idx].ClearAll.InputBit = mcs_bit.sys;
                        can_hs[idx].Idle.Limit = 0;
                        can_hs[idx].Idle_Inhibit.InputBit = mcs_bit.sys;
                        can_hs[idx].IllumInh.InputBit = mcs_bit.sys;
                        can_hs[idx].WalkInterval.Limit = 1500;
                        break;
                    // Each later handset version reads one more field and keeps the defaults for
                    // the rest. Version 2 reads the style at 40.
                    case nordatec.mcs_rec.can_handset_v2:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, can_hs[idx]);
                        can_hs[idx].ClearBtns.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].WalkStart.InputBit = mcs_bit_from_array(ref data, 38);
                        can_hs[idx].Style.Option = u16_from_array(ref data, 40);
                        can_hs[idx].Illum.InputBit = mcs_bit.sys;
                        can_hs[idx].Inhibit.InputBit = mcs_bit.sys;
                        can_hs[idx].ClearAll.InputBit = mcs_bit.sys;
                        can_hs[idx].Idle.Limit = 0;
                        can_hs[idx].Idle_Inhibit.InputBit = mcs_bit.sys;
                        can_hs[idx].IllumInh.InputBit = mcs_bit.sys;
                        can_hs[idx].WalkInterval.Limit = 1500;
                        break;
                    // Version 3 adds the illumination, inhibit and clear-all inputs at 42, 44 and
                    // 46, and the idle limit at 48.
                    case nordatec.mcs_rec.can_handset_v3:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, can_hs[idx]);
                        can_hs[idx].ClearBtns.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].WalkStart.InputBit = mcs_bit_from_array(ref data, 38);
                        can_hs[idx].Style.Option = u16_from_array(ref data, 40);
                        can_hs[idx].Illum.InputBit = mcs_bit_from_array(ref data, 42);
                        can_hs[idx].Inhibit.InputBit = mcs_bit_from_array(ref data, 44);
                        can_hs[idx].ClearAll.InputBit = mcs_bit_from_array(ref data, 46);
                        can_hs[idx].Idle.Limit = u16_from_array(ref data, 48);
                        can_hs[idx].Idle_Inhibit.InputBit = mcs_bit.sys;
                        can_hs[idx].IllumInh.InputBit = mcs_bit.sys;
                        can_hs[idx].WalkInterval.Limit = 1500;
                        break;
                    // Version 4 adds the idle inhibit input at 50.
                    case nordatec.mcs_rec.can_handset_v4:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, can_hs[idx]);
                        can_hs[idx].ClearBtns.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].WalkStart.InputBit = mcs_bit_from_array(ref data, 38);
                        can_hs[idx].Style.Option = u16_from_array(ref data, 40);
                        can_hs[idx].Illum.InputBit = mcs_bit_from_array(ref data, 42);
                        can_hs[idx].Inhibit.InputBit = mcs_bit_from_array(ref data, 44);
                        can_hs[idx].ClearAll.InputBit = mcs_bit_from_array(ref data, 46);
                        can_hs[idx].Idle.Limit = u16_from_array(ref data, 48);
                        can_hs[idx].Idle_Inhibit.InputBit = mcs_bit_from_array(ref data, 50);
                        can_hs[idx].IllumInh.InputBit = mcs_bit.sys;
                        can_hs[idx].WalkInterval.Limit = 1500;
                        break;
                    // Version 5 adds the illumination inhibit input at 52.
                    case nordatec.mcs_rec.can_handset_v5:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, can_hs[idx]);
                        can_hs[idx].ClearBtns.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].WalkStart.InputBit = mcs_bit_from_array(ref data, 38);
                        can_hs[idx].Style.Option = u16_from_array(ref data, 40);
                        can_hs[idx].Illum.InputBit = mcs_bit_from_array(ref data, 42);
                        can_hs[idx].Inhibit.InputBit = mcs_bit_from_array(ref data, 44);
                        can_hs[idx].ClearAll.InputBit = mcs_bit_from_array(ref data, 46);
                        can_hs[idx].Idle.Limit = u16_from_array(ref data, 48);
                        can_hs[idx].Idle_Inhibit.InputBit = mcs_bit_from_array(ref data, 50);
                        can_hs[idx].IllumInh.InputBit = mcs_bit_from_array(ref data, 52);
                        can_hs[idx].WalkInterval.Limit = 1500;
                        break;
                    // Version 6 reads the walk interval from 54 instead of using the fixed 1500,
                    // so no defaults remain.
                    case nordatec.mcs_rec.can_handset_v6:
                        idx = data[2];
                        if (idx >= 4)
                            break;
                        from_std_hdr(ref data, can_hs[idx]);
                        can_hs[idx].ClearBtns.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].WalkStart.InputBit = mcs_bit_from_array(ref data, 38);
                        can_hs[idx].Style.Option = u16_from_array(ref data, 40);
                        can_hs[idx].Illum.InputBit = mcs_bit_from_array(ref data, 42);
                        can_hs[idx].Inhibit.InputBit = mcs_bit_from_array(ref data, 44);
                        can_hs[idx].ClearAll.InputBit = mcs_bit_from_array(ref data, 46);
                        can_hs[idx].Idle.Limit = u16_from_array(ref data, 48);
                        can_hs[idx].Idle_Inhibit.InputBit = mcs_bit_from_array(ref data, 50);
                        can_hs[idx].IllumInh.InputBit = mcs_bit_from_array(ref data, 52);
                        can_hs[idx].WalkInterval.Limit = u16_from_array(ref data, 54);
                        break;
                    // The touch-screen record has no index and always writes handset 0. It holds a
                    // vibration flag, four page-select inputs at 3 to 9, then seven two-byte
                    // limits at 11 to 23.
                    case nordatec.mcs_rec.tsc_v1:
                        can_hs[0].tscVib.Option = check_bit(data[2], 1);
                        can_hs[0].tscPageSelect1.InputBit = mcs_bit_from_array(ref data, 3);
                        can_hs[0].tscPageSelect2.InputBit = mcs_bit_from_array(ref data, 5);
                        can_hs[0].tscPageSelect3.InputBit = mcs_bit_from_array(ref data, 7);
                        can_hs[0].tscPageSelect4.InputBit = mcs_bit_from_array(ref data, 9);
                        can_hs[0].tscPage1.Limit = u16_from_array(ref data, 11);
                        can_hs[0].tscPage2.Limit = u16_from_array(ref data, 13);
                        can_hs[0].tscPage3.Limit = u16_from_array(ref data, 15);
                        can_hs[0].tscPage4.Limit = u16_from_array(ref data, 17);
                        can_hs[0].tscBright.Limit = u16_from_array(ref data, 19);
                        can_hs[0].tscDim.Limit = u16_from_array(ref data, 21);
                        can_hs[0].tscVol.Limit = u16_from_array(ref data, 23);
                        break;
                    // Group buttons 0 to 7: group_type comes from byte 35 bit 0x02. Version 1 has
                    // no trigger input and sets it to sys.
                    case nordatec.mcs_rec.grp_btn_v1:
                        idx = data[2];
                        if (idx >= 8)
                            break;
                        from_std_hdr(ref data, GroupButtons[idx]);
                        GroupButtons[idx].group_type.Option = check_bit(data[35], 0x02);
                        GroupButtons[idx].trigger.InputBit = mcs_bit.sys;
                        break;
                    // Version 2 reads the trigger input at 36.
                    case nordatec.mcs_rec.grp_btn_v2:
                        idx = data[2];
                        if (idx >= 8)
                            break;
                        from_std_hdr(ref data, GroupButtons[idx]);
                        GroupButtons[idx].group_type.Option = check_bit(data[35], 0x02);
                        GroupButtons[idx].trigger.InputBit = mcs_bit_from_array(ref data, 36);
                        break;
                    // CAN button records put the handset (0 to 3) in the high nibble of byte 2 and
                    // the button (0 to 15) in the low nibble. For example, 0x2A is handset 2,
                    // button 10.
                    case nordatec.mcs_rec.can_btn_v1:
                        idx2 = (byte)(data[2] & 0xF);
                        idx = (byte)(data[2] >> 4);
                        if (idx >= 4 || idx2 >= 16)
                            break;
                        from_std_hdr(ref data, can_hs[idx].btns[idx2]);
                        // Version 1 has no mode byte, so mode8 is assembled from three flag bits
                        // of byte 35: 0x02 gives 0x4, 0x10 gives 0x2 and 0x20 gives 0x1. For byte
                        // 35 = 0x32 all three are set, and mode8 becomes 7.
                        type_net = 0;
                        if (check_bit(data[35], 0x2))
                            type_net |= 0x4;
                        if (check_bit(data[35], 0x10))
                            type_net |= 0x2;
                        if (check_bit(data[35], 0x20))
                            type_net |= 0x1;
                        can_hs[idx].btns[idx2].mode8 = type_net;
                        // Bits 0x04 and 0x08 of byte 35 set dimming for the off and on states. The
                        // two state colours are single bytes at 38 and 39.
                        can_hs[idx].btns[idx2].off_state.Dim = check_bit(data[35], 0x4);
                        can_hs[idx].btns[idx2].on_state.Dim = check_bit(data[35], 0x8);
                        can_hs[idx].btns[idx2].indOn.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].btns[idx2].off_state.Colour = data[38];
                        can_hs[idx].btns[idx2].on_state.Colour = data[39];
                        // Versions 1 and 2 have no alternate indicators, so ind1 and ind2 are set
                        // to sys and their colours to 0.
                        can_hs[idx].btns[idx2].ind1.InputBit = mcs_bit.sys;
                        can_hs[idx].btns[idx2].alt1.Colour = 0;
                        can_hs[idx].btns[idx2].ind2.InputBit = mcs_bit.sys;
                        can_hs[idx].btns[idx2].alt2.Colour = 0;
                        break;
                    // Version 2 reads mode8 directly from byte 40 instead of assembling it from
                    // flags.
                    case nordatec.mcs_rec.can_btn_v2:
                        idx2 = (byte)(data[2] & 0xF);
                        idx = (byte)(data[2] >> 4);
                        if (idx >= 4 || idx2 >= 16)
                            break;
                        from_std_hdr(ref data, can_hs[idx].btns[idx2]);
                        can_hs[idx].btns[idx2].off_state.Dim = check_bit(data[35], 0x4);
                        can_hs[idx].btns[idx2].on_state.Dim = check_bit(data[35], 0x8);
                        can_hs[idx].btns[idx2].indOn.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].btns[idx2].off_state.Colour = data[38];
                        can_hs[idx].btns[idx2].on_state.Colour = data[39];
                        can_hs[idx].btns[idx2].mode8 = data[40];
                        can_hs[idx].btns[idx2].ind1.InputBit = mcs_bit.sys;
                        can_hs[idx].btns[idx2].alt1.Colour = 0;
                        can_hs[idx].btns[idx2].ind2.InputBit = mcs_bit.sys;
                        can_hs[idx].btns[idx2].alt2.Colour = 0;
                        break;
                    // Version 3 adds the two alternate indicator inputs at 42 and 44 and their
                    // colours at 46 and 47.
                    case nordatec.mcs_rec.can_btn_v3:
                        idx2 = (byte)(data[2] & 0xF);
                        idx = (byte)(data[2] >> 4);
                        if (idx >= 4 || idx2 >= 16)
                            break;
                        from_std_hdr(ref data, can_hs[idx].btns[idx2]);
                        can_hs[idx].btns[idx2].off_state.Dim = check_bit(data[35], 0x4);
                        can_hs[idx].btns[idx2].on_state.Dim = check_bit(data[35], 0x8);
                        can_hs[idx].btns[idx2].indOn.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].btns[idx2].off_state.Colour = data[38];
                        can_hs[idx].btns[idx2].on_state.Colour = data[39];
                        can_hs[idx].btns[idx2].mode8 = data[40];
                        can_hs[idx].btns[idx2].ind1.InputBit = mcs_bit_from_array(ref data, 42);
                        can_hs[idx].btns[idx2].ind2.InputBit = mcs_bit_from_array(ref data, 44);
                        can_hs[idx].btns[idx2].alt1.Colour = data[46];
                        can_hs[idx].btns[idx2].alt2.Colour = data[47];
                        // When mode bit 0x4 is set, bit 0x80 is also set on load, so a stored 0x05
                        // becomes 0x85. Version 4 does not do this.
                        if ((can_hs[idx].btns[idx2].mode8 & 0x4) > 0)
                            can_hs[idx].btns[idx2].mode8 |= 0x80;
                        break;
                    // Version 4 uses the version 3 layout and keeps mode8 exactly as stored.
                    case nordatec.mcs_rec.can_btn_v4:
                        idx2 = (byte)(data[2] & 0xF);
                        idx = (byte)(data[2] >> 4);
                        if (idx >= 4 || idx2 >= 16)
                            break;
                        from_std_hdr(ref data, can_hs[idx].btns[idx2]);
                        can_hs[idx].btns[idx2].off_state.Dim = check_bit(data[35], 0x4);
                        can_hs[idx].btns[idx2].on_state.Dim = check_bit(data[35], 0x8);
                        can_hs[idx].btns[idx2].indOn.InputBit = mcs_bit_from_array(ref data, 36);
                        can_hs[idx].btns[idx2].off_state.Colour = data[38];
                        can_hs[idx].btns[idx2].on_state.Colour = data[39];
                        can_hs[idx].btns[idx2].mode8 = data[40];
                        can_hs[idx].btns[idx2].ind1.InputBit = mcs_bit_from_array(ref data, 42);
                        can_hs[idx].btns[idx2].ind2.InputBit = mcs_bit_from_array(ref data, 44);
                        can_hs[idx].btns[idx2].alt1.Colour = data[46];
                        can_hs[idx].btns[idx2].alt2.Colour = data[47];
                        break;
                    case nordatec.mcs_rec.grp_state_v1:
                        // The high nibble is the group button (0 to 7) and the low nibble is its
                        // state (0 to 3).
                        idx2 = (byte)(data[2] & 0xF);
                        idx = (byte)(data[2] >> 4);
                        // The button index is tested first, so the states array is looked up only
                        // on a valid button. The state bound comes from that button's own states
                        // length.
                        if (idx >= 8 || idx2 >= GroupButtons[idx].states.Length)
                            break;
                        // After the header, byte 35 bit 0x02 is Dim and 0x04 is AltDim. Bytes 36
                        // and 37 are the colours, 38 to 39 a 16-bit Effects value, and 40 to 47
                        // four 16-bit handset groups, each stored low byte first.
                        from_std_hdr(ref data, GroupButtons[idx].states[idx2]);
                        GroupButtons[idx].states[idx2].Dim = check_bit(data[35], 0x02);
                        GroupButtons[idx].states[idx2].AltDim = check_bit(data[35], 0x04);
                        GroupButtons[idx].states[idx2].Colour = data[36];
                        GroupButtons[idx].states[idx2].AltColour = data[37];
                        GroupButtons[idx].states[idx2].Effects = data[38];
                        // Effects is built low byte first, then the high byte is ORed in: 0x03
                        // then 0x01 gives 0x0103.
                        GroupButtons[idx].states[idx2].Effects |= (ushort)(data[39] << 8);
                        GroupButtons[idx].states[idx2].hs_group[0] = data[40];
                        GroupButtons[idx].states[idx2].hs_group[0] |= (ushort)(data[41] << 8);
                        GroupButtons[idx].states[idx2].hs_group[1] = data[42];
                        GroupButtons[idx].states[idx2].hs_group[1] |= (ushort)(data[43] << 8);
                        GroupButtons[idx].states[idx2].hs_group[2] = data[44];
                        GroupButtons[idx].states[idx2].hs_group[2] |= (ushort)(data[45] << 8);
                        GroupButtons[idx].states[idx2].hs_group[3] = data[46];
                        GroupButtons[idx].states[idx2].hs_group[3] |= (ushort)(data[47] << 8);
                        break;
                    // Version 2 adds TrigCanClear (byte 35 bit 0x08) and the set input at 48.
                    case nordatec.mcs_rec.grp_state_v2:
                        idx2 = (byte)(data[2] & 0xF);
                        idx = (byte)(data[2] >> 4);
                        if (idx >= 8 || idx2 >= GroupButtons[idx].states.Length)
                            break;
                        from_std_hdr(ref data, GroupButtons[idx].states[idx2]);
                        GroupButtons[idx].states[idx2].Dim = check_bit(data[35], 0x02);
                        GroupButtons[idx].states[idx2].AltDim = check_bit(data[35], 0x04);
                        GroupButtons[idx].states[idx2].TrigCanClear.Option = check_bit(data[35], 0x08);
                        GroupButtons[idx].states[idx2].Colour = data[36];
                        GroupButtons[idx].states[idx2].AltColour = data[37];
                        GroupButtons[idx].states[idx2].Effects = data[38];
                        GroupButtons[idx].states[idx2].Effects |= (ushort)(data[39] << 8);
                        GroupButtons[idx].states[idx2].hs_group[0] = data[40];
                        GroupButtons[idx].states[idx2].hs_group[0] |= (ushort)(data[41] << 8);
                        GroupButtons[idx].states[idx2].hs_group[1] = data[42];
                        GroupButtons[idx].states[idx2].hs_group[1] |= (ushort)(data[43] << 8);
                        GroupButtons[idx].states[idx2].hs_group[2] = data[44];
                        GroupButtons[idx].states[idx2].hs_group[2] |= (ushort)(data[45] << 8);
                        GroupButtons[idx].states[idx2].hs_group[3] = data[46];
                        GroupButtons[idx].states[idx2].hs_group[3] |= (ushort)(data[47] << 8);
                        GroupButtons[idx].states[idx2].Set.InputBit = mcs_bit_from_array(ref data, 48);
                        // The trigger input at 50 is optional. A record of 50 bytes or fewer gets
                        // sys instead.
                        if (data.Length > 50)
                            GroupButtons[idx].states[idx2].Trigger.InputBit = mcs_bit_from_array(ref data, 50);
                        else
                            GroupButtons[idx].states[idx2].Trigger.InputBit = mcs_bit.sys;
                        break;
                    // Any id without a case, including values outside the enum, is treated as
                    // coming from newer software. The user is warned and Application.Exit is
                    // called.
                    default:
                        MessageBox.Show("Warning:  You are attempting to open a file created in " +
                        "a newer version of this software.  Please restart, open the" +
                        "  'Help' menu and select 'Online Update' to update your software " +
                        "to the latest version. ");
                        // Application.Exit only asks the message loops to close, so this method
                        // still returns normally through the break that follows.
                        Application.Exit();
                        break;

                }
            }
        }
    }
}
