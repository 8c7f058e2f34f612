/*
 * Builds the device's whole flash image in one fixed order: first a configuration header, then one
 * record per enabled feature, then notes, a program-name record, audio, firmware and MDT data.
 * Each record is a byte array filled in place and handed to FlashMemory.add_to_flash, so where a
 * record sits in flash depends only on its place in this sequence. Named zones are opened by
 * reading FlashMemory.Used just before their data is added, which marks where each section starts.
 * After the notes and name record, the first three flash bytes are overwritten with the
 * configuration size, and the final Used value is returned as the total memory used. The build
 * also changes some state: it can reseed rvn_data, it clears bits in system.AwakeOpt, and it
 * clears bits in the group-button masks.
 */
using System;

namespace DALVIREX
{
	public partial class McsDevice
	{
		/// <summary>
		/// Builds data area at the offline frame.
		/// </summary>
		///
		/// <returns>
		/// Final memory usage.
		/// </returns>
		///
		public UInt32 build_mem ( bool NewRVN, bool getMCS32Firmware, bool getMCS16Firmware, bool getMCS8Firmware, bool getMCSH16Firmware )
		{
			// inc stays false for the whole method, so every "enable || inc" test reduces to the
			// feature's own enable flag. The same value is passed to each registered write set.
			bool inc = false;
			// One buffer variable is reused for every record, and each record gets a fresh array
			// before it is filled. Because new C# arrays start zeroed, any byte left unassigned
			// goes to flash as 0.
			byte[] packet;

			// A new image is started before the first zone is opened at offset 0. Every later zone
			// takes its start from FlashMemory.Used, so the order of the add calls below sets the
			// whole layout.
			FlashMemory.new_mem();

			// config header
			FlashMemory.Zones.Add( new nordatec.flash_zone( 0, "Configuration Settings" ) );
			// Header record: the two-byte record id 0x7f, 0, followed by the first three bytes of
			// rvn_data.
			packet = new byte[5];
			packet[0] = 0x7f;
			packet[1] = 0;

			//  randomise the rvn data
			if( NewRVN )
			{
				// With NewRVN set, rvn_data is refilled in place with random bytes and the
				// rvn_update callback runs if anything is subscribed. Only the first three bytes
				// end up in this header.
				Random rand_no = new Random();
				rand_no.NextBytes( rvn_data );
				if( rvn_update != null ) {
					rvn_update();
				}
			}
			// When NewRVN is false, the rvn_data bytes from earlier are reused as they stand.
			packet[2] = rvn_data[0];
			packet[3] = rvn_data[1];
			packet[4] = rvn_data[2];
			FlashMemory.add_to_flash(packet);

			// high power outputs
			for( byte i=0; i<16; ++i )
			{
				// One 138-byte record for each of the 16 primary outputs, written only when that
				// output is enabled.
				if( DigitalIo.highpow[i].enable || inc )
				{
					// The output-specific fields start at byte 36, after the header written by
					// to_std_hdr. Option bits are OR'd into byte 35.
					packet = new byte[138];
					to_std_hdr( nordatec.mcs_rec.dio_out_pri_v2, i, ref packet, DigitalIo.highpow[i] );
					// Byte 35 bits: 0x02 allows sleep, 0x40 sends the telemetry name, 0x80 sends
					// telemetry data.
					if( DigitalIo.highpow[i].allow_sleep.Option ) {
						packet[35] |= 0x02;
					}
					if( DigitalIo.highpow[i].tele_name.Option ) {
						packet[35] |= 0x40;
					}
					if( DigitalIo.highpow[i].tele_data.Option ) {
						packet[35] |= 0x80;
					}
					// 16-bit limits are stored low byte first. For example, a limit of 0x0123 is
					// stored as byte 36 = 0x23 and byte 37 = 0x01.
					packet[36] = byte0( DigitalIo.highpow[i].VDrop.Limit );
					packet[37] = byte1( DigitalIo.highpow[i].VDrop.Limit );
					packet[38] = byte0( DigitalIo.highpow[i].ILim.Limit );
					packet[39] = byte1( DigitalIo.highpow[i].ILim.Limit );
					// The three mode blocks go in 32-byte slots at 40, 72 and 104, so the third
					// slot ends at 135, just before VDeb at 136.
					DigitalIo.highpow[i].mode[0].to_array_v1(packet, 40);
					DigitalIo.highpow[i].mode[1].to_array_v1(packet, 72);
					DigitalIo.highpow[i].mode[2].to_array_v1(packet, 104);
					packet[136] = byte0( DigitalIo.highpow[i].VDeb.Limit );
					packet[137] = byte1( DigitalIo.highpow[i].VDeb.Limit );
					FlashMemory.add_to_flash(packet);
				}
			}
			for( byte i=0; i<16; ++i )
			{
				// Secondary outputs use the same 138-byte layout as primary outputs, with their
				// own record type.
				if( DigitalIo.lowpow[i].enable || inc )
				{
					packet = new byte[138];
					to_std_hdr( nordatec.mcs_rec.dio_out_sec_v2, i, ref packet, DigitalIo.lowpow[i] );
					if( DigitalIo.lowpow[i].allow_sleep.Option ) {
						packet[35] |= 0x02;
					}
					if( DigitalIo.lowpow[i].tele_name.Option ) {
						packet[35] |= 0x40;
					}
					if( DigitalIo.lowpow[i].tele_data.Option ) {
						packet[35] |= 0x80;
					}
					packet[36] = byte0( DigitalIo.lowpow[i].VDrop.Limit );
					packet[37] = byte1( DigitalIo.lowpow[i].VDrop.Limit );
					// Secondary outputs have no current limit, so bytes 38–39 hold zero where
					// primary outputs store ILim.
					packet[38] = 0;
					packet[39] = 0;
					DigitalIo.lowpow[i].mode[0].to_array_v1(packet, 40);
					DigitalIo.lowpow[i].mode[1].to_array_v1(packet, 72);
					DigitalIo.lowpow[i].mode[2].to_array_v1(packet, 104);
					packet[136] = byte0( DigitalIo.lowpow[i].VDeb.Limit );
					packet[137] = byte1( DigitalIo.lowpow[i].VDeb.Limit );
					FlashMemory.add_to_flash(packet);
				}
			}

			// dio inputs
			for( byte i=0; i<12; ++i )
			{
				// A positive input is written when it is enabled and also when it is only marked
				// active-low, so the polarity still reaches the device while the input is
				// disabled.
				if( DigitalIo.inp_pos[i].enable || inc || DigitalIo.inp_pos[i].activeLow )
				{
					// 36-byte input record. Byte 35 bit 0x02 marks active-low and bit 0x04 enables
					// the pull-up.
					packet = new byte[36];
					to_std_hdr( nordatec.mcs_rec.dio_in_pos_v1, i, ref packet, DigitalIo.inp_pos[i] );
					if( DigitalIo.inp_pos[i].activeLow ) {
						packet[35] |= 0x02;
					}
					if( DigitalIo.inp_pos[i].enPullup ) {
						packet[35] |= 0x04;
					}
					FlashMemory.add_to_flash(packet);
				}
			}
			// The active-low bit is added with +=, which lands on the same bit as |= only while
			// bit 0x02 of byte 35 is still clear after to_std_hdr.
			for( byte i=0; i<12; ++i )
			{
				if( DigitalIo.inp_neg[i].enable || inc )
				{
					packet = new byte[36];
					to_std_hdr( nordatec.mcs_rec.dio_in_neg_v1, i, ref packet, DigitalIo.inp_neg[i] );
					if( DigitalIo.inp_neg[i].activeLow ) {
						packet[35] += 0x02;
					}
					// The pull-up bit is OR'd in, the same way as for positive inputs.
					if( DigitalIo.inp_neg[i].enPullup ) {
						packet[35] |= 0x04;
					}
					FlashMemory.add_to_flash(packet);
				}
			}

			// sio devices
			for( byte j=0; j<SerialIo.Length; ++j )
			{
				// Set whenever any output or input of serial device j is written. It decides
				// whether the device record below is added.
				bool sio_en_j = false;

				// high and low power outputs
				for( byte i=0; i<16; ++i )
				{
					if( SerialIo[j].highpow[i].enable || inc )
					{
						sio_en_j = true;
						packet = new byte[138];
						// The instance byte packs the device into the high nibble and the channel
						// into the low nibble. For example, device 2, channel 5 gives 0x25.
						byte num = (byte) ((j<<4)|(i&0xf));
						to_std_hdr( nordatec.mcs_rec.sio_out_pri_v2, num, ref packet, SerialIo[j].highpow[i] );
						if( SerialIo[j].highpow[i].allow_sleep.Option ) {
							packet[35] |= 0x02;
						}
						if( SerialIo[j].highpow[i].tele_name.Option ) {
							packet[35] |= 0x40;
						}
						if( SerialIo[j].highpow[i].tele_data.Option ) {
							packet[35] |= 0x80;
						}
						packet[36] = byte0( SerialIo[j].highpow[i].VDrop.Limit );
						packet[37] = byte1( SerialIo[j].highpow[i].VDrop.Limit );
						packet[38] = byte0( SerialIo[j].highpow[i].ILim.Limit );
						packet[39] = byte1( SerialIo[j].highpow[i].ILim.Limit );
						SerialIo[j].highpow[i].mode[0].to_array_v1(packet, 40);
						SerialIo[j].highpow[i].mode[1].to_array_v1(packet, 72);
						SerialIo[j].highpow[i].mode[2].to_array_v1(packet, 104);
						packet[136] = byte0( SerialIo[j].highpow[i].VDeb.Limit );
						packet[137] = byte1( SerialIo[j].highpow[i].VDeb.Limit );
						FlashMemory.add_to_flash(packet);
					}
					// Low-power channel i is handled in the same pass as high-power channel i, so
					// for each device the two kinds alternate in flash.
					if( SerialIo[j].lowpow[i].enable || inc )
					{
						sio_en_j = true;
						packet = new byte[138];
						byte num = (byte) ((j<<4)|(i&0xf));
						to_std_hdr( nordatec.mcs_rec.sio_out_sec_v2, num, ref packet, SerialIo[j].lowpow[i] );
						if( SerialIo[j].lowpow[i].allow_sleep.Option ) {
							packet[35] |= 0x02;
						}
						if( SerialIo[j].lowpow[i].tele_name.Option ) {
							packet[35] |= 0x40;
						}
						if( SerialIo[j].lowpow[i].tele_data.Option ) {
							packet[35] |= 0x80;
						}
						packet[36] = byte0( SerialIo[j].lowpow[i].VDrop.Limit );
						packet[37] = byte1( SerialIo[j].lowpow[i].VDrop.Limit );
						packet[38] = 0;
						packet[39] = 0;
						SerialIo[j].lowpow[i].mode[0].to_array_v1(packet, 40);
						SerialIo[j].lowpow[i].mode[1].to_array_v1(packet, 72);
						SerialIo[j].lowpow[i].mode[2].to_array_v1(packet, 104);
						packet[136] = byte0( SerialIo[j].lowpow[i].VDeb.Limit );
						packet[137] = byte1( SerialIo[j].lowpow[i].VDeb.Limit );
						FlashMemory.add_to_flash(packet);
					}
				}

				// sio inputs
				for( byte i=0; i<12; ++i )
				{
					// As with the digital inputs, a serial positive input is also written when it
					// is only marked active-low.
					if( SerialIo[j].inp_pos[i].enable || inc || SerialIo[j].inp_pos[i].activeLow )
					{
						sio_en_j = true;
						byte num = (byte) ((j<<4)|(i&0xf));
						packet = new byte[36];
						to_std_hdr( nordatec.mcs_rec.sio_in_pos_v1, num, ref packet, SerialIo[j].inp_pos[i] );
						if( SerialIo[j].inp_pos[i].activeLow ) {
							packet[35] += 0x02;
						}
						FlashMemory.add_to_flash(packet);
					}
					if( SerialIo[j].inp_neg[i].enable || inc )
					{
						sio_en_j = true;
						byte num = (byte) ((j<<4)|(i&0xf));
						packet = new byte[36];
						to_std_hdr( nordatec.mcs_rec.sio_in_neg_v1, num, ref packet, SerialIo[j].inp_neg[i] );
						if( SerialIo[j].inp_neg[i].activeLow ) {
							packet[35] += 0x02;
						}
						FlashMemory.add_to_flash(packet);
					}
				}

				// The device record (id 0x85) carries the device index in byte 2 and its type
				// number in byte 3. It follows that device's channel records and is written only
				// if at least one channel was written.
				if( sio_en_j )
				{
					packet = new byte[5];
					packet[0] = 0x85;
					packet[1] = 0;
					packet[2] = j;
					packet[3] = SerialIo[j].getDeviceTypeNum();
					packet[4] = 0;
					FlashMemory.add_to_flash(packet);
				}
			}

			// rs485 inputs
			for( byte i=0; i<16; ++i )
			{
				// Each of the 16 RS-485 handset buttons gets a header-only 36-byte record.
				if( HandsetButtons[i].enable || inc )
				{
					packet = new byte[36];
					to_std_hdr( nordatec.mcs_rec.in_rs485_v1, i, ref packet, HandsetButtons[i] );
					FlashMemory.add_to_flash(packet);
				}
			}

			// siren
			if( siren.enable || inc )
			{
				// Siren record, 57 bytes. Byte 2 collects eight option flags, from 0x01 for enable
				// up to 0x80 for scroll-only.
				packet = new byte[57];
				packet[0] = 0x7c;
				packet[1] = 0;
				packet[2] = 0;
				if( siren.enable ) {
					packet[2] |= 0x01;
				}
				if( siren.hrt_doubletaps.Option ) {
					packet[2] |= 0x02;
				}
				if( siren.autoscroll.Option ) {
					packet[2] |= 0x04;
				}
				if( siren.autoscroll_airhorn.Option ) {
					packet[2] |= 0x08;
				}
				if( siren.bench.Option ) {
					packet[2] |= 0x10;
				}
				if( siren.autostart.Option ) {
					packet[2] |= 0x20;
				}
				if( siren.ext_sync.Option ) {
					packet[2] |= 0x40;
				}
				if( siren.hrt_scrollonly.Option ) {
					packet[2] |= 0x80;
				}
				packet[3] = byte0( siren.VLim.Limit );
				packet[4] = byte1( siren.VLim.Limit );
				packet[5] = 0;	// master volume - legacy
				packet[6] = 0;	// master volume - legacy
				// Each input reference is split low byte first. The cast to UInt16 keeps only the
				// low 16 bits before the shift.
				packet[7] = (byte) siren.Power1.InputBit;
				packet[8] = (byte) ((UInt16) siren.Power1.InputBit>>8);
				packet[9] = (byte) siren.HornRingTransfer.InputBit;
				packet[10] = (byte) ((UInt16) siren.HornRingTransfer.InputBit>>8);
				packet[11] = (byte) siren.PttEnable.InputBit;
				packet[12] = (byte) ((UInt16) siren.PttEnable.InputBit>>8);
				packet[13] = (byte) siren.radio.InputBit;
				packet[14] = (byte) ((UInt16) siren.radio.InputBit>>8);
				packet[15] = (byte) siren.airhorn1.InputBit;
				packet[16] = (byte) ((UInt16) siren.airhorn1.InputBit>>8);
				packet[17] = 0;	// master tune - legacy
				// Tone selections are cast straight to one byte each, so only the low 8 bits of
				// each Option are stored.
				packet[18] = (byte) siren.tones[0].tone.Option;
				packet[19] = (byte) siren.tones[1].tone.Option;
				packet[20] = (byte) siren.tones[2].tone.Option;
				packet[21] = (byte) siren.tones[3].tone.Option;
				packet[22] = (byte) siren.test.InputBit;
				packet[23] = (byte) ((UInt16) siren.test.InputBit>>8);
				packet[24] = (byte) siren.city.InputBit;
				packet[25] = (byte) ((UInt16) siren.city.InputBit>>8);
				packet[26] = (byte) siren.airhorn_en.InputBit;
				packet[27] = (byte) ((UInt16) siren.airhorn_en.InputBit>>8);
				packet[28] = (byte) siren.Power2.InputBit;
				packet[29] = (byte) ((UInt16) siren.Power2.InputBit>>8);
				packet[30] = (byte) siren.Inhibit1.InputBit;
				packet[31] = (byte) ((UInt16) siren.Inhibit1.InputBit>>8);
				packet[32] = (byte) siren.Inhibit2.InputBit;
				packet[33] = (byte) ((UInt16) siren.Inhibit2.InputBit>>8);
				packet[34] = (byte) siren.tones[0].activate.InputBit;
				packet[35] = (byte) ((UInt16) siren.tones[0].activate.InputBit>>8);
				packet[36] = (byte) siren.tones[1].activate.InputBit;
				packet[37] = (byte) ((UInt16) siren.tones[1].activate.InputBit>>8);
				packet[38] = (byte) siren.tones[2].activate.InputBit;
				packet[39] = (byte) ((UInt16) siren.tones[2].activate.InputBit>>8);
				packet[40] = (byte) siren.tones[3].activate.InputBit;
				packet[41] = (byte) ((UInt16) siren.tones[3].activate.InputBit>>8);
				packet[42] = (byte) siren.Ignition.InputBit;
				packet[43] = (byte) ((UInt16) siren.Ignition.InputBit>>8);
				// The test volume is a 16-bit limit. The double-time input and intercom enable
				// follow it, with a single-byte airhorn tone between them.
				packet[44] = byte0( siren.test_vol.Limit );
				packet[45] = byte1( siren.test_vol.Limit );
				packet[46] = (byte) siren.double_time.InputBit;
				packet[47] = (byte) ((UInt16) siren.double_time.InputBit>>8);
				packet[48] = (byte) siren.airhornTone1.tone.Option;
				packet[49] = (byte) siren.intercom_en.InputBit;
				packet[50] = (byte) ((UInt16) siren.intercom_en.InputBit>>8);
				packet[51] = 0;
				// Byte 51 holds a single flag, scroll-to-off, in bit 0x01.
				if( siren.scroll_to_off.Option ) {
					packet[51] |= 0x01;
				}
				packet[52] = byte0( siren.hrt_dtap_time.Limit );
				packet[53] = byte1( siren.hrt_dtap_time.Limit );
				packet[54] = (byte) siren.airhorn2.InputBit;
				packet[55] = (byte) ((UInt16) siren.airhorn2.InputBit>>8);
				packet[56] = (byte) siren.airhornTone2.tone.Option;
				FlashMemory.add_to_flash(packet);
			}

			// registered write sets
			foreach( del_write_set WrSet in lstWriteSet )
			{
				// Each registered write set is given inc and a FlashData delegate bound to
				// FlashMemory.add_to_flash. Its records therefore land at this point, between the
				// siren and runlock records, in the order the sets were registered.
				WrSet( inc, new FlashData(FlashMemory.add_to_flash) );
			}

			// runlock
			if( runlock.enable || inc )
			{
				// Runlock record, 13 bytes: flags in byte 2, then five input references at 3–12.
				packet = new byte[13];
				packet[0] = 0x09;
				packet[1] = 0;
				packet[2] = 0;
				if( runlock.enable ) {
					packet[2] |= 0x01;
				}
				if( runlock.toggleEn.Option ) {
					packet[2] |= 0x02;
				}
				packet[3] = (byte) runlock.start.InputBit;
				packet[4] = (byte) ((UInt16) runlock.start.InputBit>>8);
				packet[5] = (byte) runlock.handbrake.InputBit;
				packet[6] = (byte) ((UInt16) runlock.handbrake.InputBit>>8);
				packet[7] = (byte) runlock.ignition.InputBit;
				packet[8] = (byte) ((UInt16) runlock.ignition.InputBit>>8);
				packet[9] = (byte) runlock.reset1.InputBit;
				packet[10] = (byte) ((UInt16) runlock.reset1.InputBit>>8);
				packet[11] = (byte) runlock.reset2.InputBit;
				packet[12] = (byte) ((UInt16) runlock.reset2.InputBit>>8);
				FlashMemory.add_to_flash(packet);
			}

			// ELBC
			if( ExtendedLbc.enable || inc )
			{
				// ELBC record, 91 bytes: 11 header and option bytes plus 40 controls × 2 bytes,
				// filling 11 through 90.
				packet = new byte[91];
				packet[0] = 0x78;
				packet[1] = 0;
				packet[2] = 0;
				if( ExtendedLbc.enable ) {
					packet[2] |= 0x01;
				}
				packet[3] = byte0( ExtendedLbc.Model.Option );
				packet[4] = byte1( ExtendedLbc.Model.Option );
				packet[5] = byte0( ExtendedLbc.Mode.Option );
				packet[6] = byte1( ExtendedLbc.Mode.Option );
				packet[7] = byte0( ExtendedLbc.FlashOrder.Limit );
				packet[8] = byte1( ExtendedLbc.FlashOrder.Limit );
				packet[9] = byte0( ExtendedLbc.DirectorOrder.Limit );
				packet[10] = byte1( ExtendedLbc.DirectorOrder.Limit );
				for( int i = 0; i < 40; ++i )
				{
					// The double cast keeps only the low 16 bits of each control's input bit.
					// Control i goes to 11+2i; for example, control 39 lands at 89–90.
					packet[11+(i*2)] = byte0( (UInt16) (UInt32) ExtendedLbc.ctrl[i].InputBit );
					packet[11+(i*2)+1] = byte1( (UInt16) (UInt32) ExtendedLbc.ctrl[i].InputBit );
				}
				FlashMemory.add_to_flash(packet);
			}

			// CAN Gateway
			if( gateway.enable || inc )
			{
				// The CAN gateway writes two records from the same settings. This 7-byte one has
				// id 0x0a. In byte 2, deactivate is 0x02 and apply is 0x04, which is not the order
				// the tests appear in.
				packet = new byte[7];
				packet[0] = 0x0a;
				packet[1] = 0;
				packet[2] = 0;
				if( gateway.enable ) {
					packet[2] |= 0x01;
				}
				if( gateway.ann_apply.Option ) {
					packet[2] |= 0x04;
				}
				if( gateway.ann_deact.Option ) {
					packet[2] |= 0x02;
				}
				if( gateway.ann_enable.Option ) {
					packet[2] |= 0x08;
				}
				packet[3] = (byte) gateway.start.InputBit;
				packet[4] = (byte) ((UInt16) gateway.start.InputBit>>8);
				packet[5] = (byte) gateway.handbrake.InputBit;
				packet[6] = (byte) ((UInt16) gateway.handbrake.InputBit>>8);
				FlashMemory.add_to_flash(packet);
			}
			if( gateway.enable || inc )
			{
				// The second gateway record has id 0x26 and carries the same first seven bytes,
				// with four trailing zero bytes.
				packet = new byte[11];
				packet[0] = 0x26;
				packet[1] = 0;
				packet[2] = 0;
				if( gateway.enable ) {
					packet[2] |= 0x01;
				}
				if( gateway.ann_apply.Option ) {
					packet[2] |= 0x04;
				}
				if( gateway.ann_deact.Option ) {
					packet[2] |= 0x02;
				}
				if( gateway.ann_enable.Option ) {
					packet[2] |= 0x08;
				}
				packet[3] = (byte) gateway.start.InputBit;
				packet[4] = (byte) ((UInt16) gateway.start.InputBit>>8);
				packet[5] = (byte) gateway.handbrake.InputBit;
				packet[6] = (byte) ((UInt16) gateway.handbrake.InputBit>>8);
				packet[7] = 0;
				packet[8] = 0;
				packet[9] = 0;
				packet[10] = 0;
				FlashMemory.add_to_flash(packet);
			}

			// split
			if( split.enable || inc )
			{
				// Split record, 15 bytes: flags, then the secondary force input and two voltage
				// limits, then the same trio for the tertiary side.
				packet = new byte[15];
				packet[0] = 0x23;
				packet[1] = 0;
				packet[2] = 0;
				if( split.enable ) {
					packet[2] |= 0x01;
				}
				if( split.Charge3En.Option ) {
					packet[2] |= 0x02;
				}
				packet[3] = (byte) split.Force2.InputBit;
				packet[4] = (byte) ((UInt16) split.Force2.InputBit>>8);
				packet[5] = byte0( split.SecondaryChargedVoltage.Limit );
				packet[6] = byte1( split.SecondaryChargedVoltage.Limit );
				packet[7] = byte0( split.SecondaryLowVoltage.Limit );
				packet[8] = byte1( split.SecondaryLowVoltage.Limit );
				packet[9] = (byte) split.Force3.InputBit;
				packet[10] = (byte) ((UInt16) split.Force3.InputBit>>8);
				packet[11] = byte0( split.TertiaryChargedVoltage.Limit );
				packet[12] = byte1( split.TertiaryChargedVoltage.Limit );
				packet[13] = byte0( split.TertiaryLowVoltage.Limit );
				packet[14] = byte1( split.TertiaryLowVoltage.Limit );
				FlashMemory.add_to_flash(packet);
			}

			// battery monitor
			if( battmon.enable || inc )
			{
				// Battery-monitor record, 19 bytes. Byte 2 bits 0x02–0x10 enable the four warning
				// and fault announcements.
				packet = new byte[19];
				packet[0] = 0x81;
				packet[1] = 0;
				packet[2] = 0;
				if( battmon.enable ) {
					packet[2] |= 0x01;
				}
				if( battmon.ann_pri_warn.Option ) {
					packet[2] |= 0x02;
				}
				if( battmon.ann_pri_fault.Option ) {
					packet[2] |= 0x04;
				}
				if( battmon.ann_sec_warn.Option ) {
					packet[2] |= 0x08;
				}
				if( battmon.ann_sec_fault.Option ) {
					packet[2] |= 0x10;
				}
				packet[3] = byte0( battmon.PrimaryNominalVoltage.Limit );
				packet[4] = byte1( battmon.PrimaryNominalVoltage.Limit );
				packet[5] = byte0( battmon.pri_warn.Limit );
				packet[6] = byte1( battmon.pri_warn.Limit );
				packet[7] = byte0( battmon.pri_fault.Limit );
				packet[8] = byte1( battmon.pri_fault.Limit );
				packet[9] = byte0( battmon.sec_nom.Limit );
				packet[10] = byte1( battmon.sec_nom.Limit );
				packet[11] = byte0( battmon.sec_warn.Limit );
				packet[12] = byte1( battmon.sec_warn.Limit );
				packet[13] = byte0( battmon.sec_fault.Limit );
				packet[14] = byte1( battmon.sec_fault.Limit );
				packet[15] = byte0( (UInt16) battmon.EnableAnnouncements.InputBit );
				packet[16] = byte1( (UInt16) battmon.EnableAnnouncements.InputBit );
				packet[17] = byte0( battmon.DebounceTime.Limit );
				packet[18] = byte1( battmon.DebounceTime.Limit );
				FlashMemory.add_to_flash(packet);
			}

			// saloon controller
			if( saloon.enable || inc )
			{
				// Saloon record, 25 bytes: ten input references and the door time, stored as
				// 16-bit little-endian pairs from byte 3.
				packet = new byte[25];
				packet[0] = 0x58;
				packet[1] = 0;
				packet[2] = 0;
				if( saloon.enable ) {
					packet[2] |= 0x01;
				}
				if( saloon.FullOnDim.Option ) {
					packet[2] |= 0x02;
				}
				packet[3] = byte0( (UInt16) saloon.Master.InputBit );
				packet[4] = byte1( (UInt16) saloon.Master.InputBit );
				packet[5] = byte0( (UInt16) saloon.Saloon1.InputBit );
				packet[6] = byte1( (UInt16) saloon.Saloon1.InputBit );
				packet[7] = byte0( (UInt16) saloon.Saloon2.InputBit );
				packet[8] = byte1( (UInt16) saloon.Saloon2.InputBit );
				packet[9] = byte0( (UInt16) saloon.Dimmed.InputBit );
				packet[10] = byte1( (UInt16) saloon.Dimmed.InputBit );
				packet[11] = byte0( (UInt16) saloon.Trauma.InputBit );
				packet[12] = byte1( (UInt16) saloon.Trauma.InputBit );
				packet[13] = byte0( (UInt16) saloon.DoorSwitch1.InputBit );
				packet[14] = byte1( (UInt16) saloon.DoorSwitch1.InputBit );
				packet[15] = byte0( (UInt16) saloon.DoorSwitch2.InputBit );
				packet[16] = byte1( (UInt16) saloon.DoorSwitch2.InputBit );
				packet[17] = byte0( (UInt16) saloon.DoorButton1.InputBit );
				packet[18] = byte1( (UInt16) saloon.DoorButton1.InputBit );
				packet[19] = byte0( (UInt16) saloon.DoorButton2.InputBit );
				packet[20] = byte1( (UInt16) saloon.DoorButton2.InputBit );
				packet[21] = byte0( saloon.DoorTime.Limit );
				packet[22] = byte1( saloon.DoorTime.Limit );
				packet[23] = byte0( (UInt16) saloon.Inhibit.InputBit );
				packet[24] = byte1( (UInt16) saloon.Inhibit.InputBit );
				FlashMemory.add_to_flash(packet);
			}

			// tamper
			if( tamper.enable || inc )
			{
				// Tamper record, 41 bytes: 16 tamper inputs, then the clear-all input, clear time
				// and debounce time.
				packet = new byte[41];
				packet[0] = 0x4b;
				packet[1] = 0;
				packet[2] = 0;
				if( tamper.enable ) {
					packet[2] |= 0x01;
				}
				for( byte i = 0; i < 16; ++i )
				{
					// Tamper input i starts at 3+2i. For example, input 15 occupies 33–34, so
					// ClearAll follows at 35.
					int off = (i * 2) + 3;

					packet[off] = byte0( (UInt16) tamper.Tamper[i].InputBit );
					packet[off+1] = byte1( (UInt16) tamper.Tamper[i].InputBit );
				}
				packet[35] = byte0( (UInt16) tamper.ClearAll.InputBit );
				packet[36] = byte1( (UInt16) tamper.ClearAll.InputBit );
				packet[37] = byte0( tamper.ClearTime.Limit );
				packet[38] = byte1( tamper.ClearTime.Limit );
				packet[39] = byte0( tamper.DebTime.Limit );
				packet[40] = byte1( tamper.DebTime.Limit );
				FlashMemory.add_to_flash(packet);
			}

			// opti
			if( opti.enable || inc )
			{
				// Opti record, 35 bytes: 15 outputs at 3–32, then the transmit-enable input at
				// 33–34.
				packet = new byte[35];
				packet[0] = 0x4f;
				packet[1] = 0;
				packet[2] = 0;
				if( opti.enable ) {
					packet[2] |= 0x01;
				}
				for( byte i = 0; i < 15; ++i )
				{
					int off = (i * 2) + 3;

					packet[off] = byte0( (UInt16) opti.OptiOut[i].InputBit );
					packet[off+1] = byte1( (UInt16) opti.OptiOut[i].InputBit );
				}
				packet[33] = byte0( (UInt16) opti.EnTx.InputBit );
				packet[34] = byte1( (UInt16) opti.EnTx.InputBit );
				FlashMemory.add_to_flash(packet);
			}

			// TX streams
			if( tx_stream.enable || inc )
			{
				// TX stream record, 72 bytes: a flag byte, four bytes of transmit bits, 32 monitor
				// inputs at 7–70, and the format at 71.
				packet = new byte[72];
				packet[0] = 0x7e;
				packet[1] = 0;
				packet[2] = 0;
				if( tx_stream.enable ) {
					packet[2] |= 0x01;
				}
				for( byte i=0; i<8; i++ ) {
					if( tx_stream.TransmitFlags[i].Option ) {
						// Transmit flag n sets bit (n mod 8) of byte 3 + n/8. For example, flag 10
						// sets 0x04 in byte 4.
						packet[3] |= (byte)( 0x01 << i );
					}
					if( tx_stream.TransmitFlags[i+8].Option ) {
						packet[4] |= (byte)( 0x01 << i );
					}
					if( tx_stream.TransmitFlags[i+16].Option ) {
						packet[5] |= (byte)( 0x01 << i );
					}
					// Flags 24–31 are tested for null first. A missing entry leaves its bit in
					// byte 6 clear.
					if( tx_stream.TransmitFlags[i+24] != null && tx_stream.TransmitFlags[i+24].Option ) {
						packet[6] |= (byte)( 0x01 << i );
					}
				}
				// offs walks through the 32 monitor pairs from byte 7 and reaches 71 for the
				// format byte.
				byte offs = 7;
				for( byte i=0; i<32; i++ ) {
					packet[offs++] = byte0( (UInt16) tx_stream.monitors[i].InputBit );
					packet[offs++] = byte1( (UInt16) tx_stream.monitors[i].InputBit );
				}
				packet[offs++] = (byte) tx_stream.Format.Option;
				FlashMemory.add_to_flash(packet);
			}

			// s functions
			for( byte i=0; i<sfuncs.Length; i++ )
			{
				if( sfuncs[i].enable || inc )
				{
					// S-function record, 66 bytes. Type, timing, 4 × (set, reset, toggle) input
					// pairs at 40–63, and trigger masks at 64–65.
					packet = new byte[66];
					to_std_hdr( nordatec.mcs_rec.sfunc_v5, i, ref packet, sfuncs[i] );
					// Units adds 0x04 to byte 35.
					if( sfuncs[i].Units.Option ) {
						packet[35] += 0x04;
					}
					// The four low bits of Type move to the high nibble of byte 35, the same as
					// (Type & 0x0F) << 4. For example, Type 5 gives 0x50.
					if( (sfuncs[i].Type.Option&0x01) > 0 ) {
						packet[35] |= 0x10;
					}
					if( (sfuncs[i].Type.Option&0x02) > 0 ) {
						packet[35] |= 0x20;
					}
					if( (sfuncs[i].Type.Option&0x04) > 0 ) {
						packet[35] |= 0x40;
					}
					if( (sfuncs[i].Type.Option&0x08) > 0 ) {
						packet[35] |= 0x80;
					}
					// Times are scaled by 10 before storing. For example, OnTime 25 becomes 250,
					// stored as 0xFA, 0x00. Because val is a UInt16, a limit above 6553 wraps
					// modulo 65536 in the default unchecked context.
					UInt16 val = sfuncs[i].OnTime.Limit;
					val *= 10;
					packet[36] = byte0( val );
					packet[37] = byte1( val );
					val = sfuncs[i].OffTime.Limit;
					val *= 10;
					packet[38] = byte0( val );
					packet[39] = byte1( val );
					// For each of the four slots the order is set, reset, toggle, two bytes each,
					// so slot j starts at 40+6j.
					byte offset = 40;
					for( int j=0; j<4; j++ )
					{
						packet[offset++] = (byte)sfuncs[i].Set[j].InputBit;
						packet[offset++] = (byte)((UInt16)sfuncs[i].Set[j].InputBit>>8);
						packet[offset++] = (byte)sfuncs[i].Reset[j].InputBit;
						packet[offset++] = (byte)((UInt16)sfuncs[i].Reset[j].InputBit>>8);
						packet[offset++] = (byte)sfuncs[i].Toggle[j].InputBit;
						packet[offset++] = (byte)((UInt16)sfuncs[i].Toggle[j].InputBit>>8);
					}

					// Bit j of each mask mirrors setTriggers[j] or resetTriggers[j]. For example,
					// only setTriggers[2] on gives triggers_set = 0x04.
					byte triggers_set=0, triggers_reset=0;

					for( int j=0; j<4; ++j)
					{
						if( sfuncs[i].setTriggers[j].Option )
						{
							triggers_set |= (byte)( 0x01 << j);
						}
						if( sfuncs[i].resetTriggers[j].Option )
						{
							triggers_reset |= (byte)( 0x01 << j);
						}
					}

					packet[offset++] = triggers_set;
					packet[offset++] = triggers_reset;
					FlashMemory.add_to_flash(packet);
				}
			}

			// mdt settings
			if( DataTerminal.enable || inc )
			{
				// Data-terminal record, 73 bytes, built with a running offset: 3 header, 2 type,
				// 12 for six inputs, 24 for eight page-select entries, 16 for aux inputs, then 16
				// filler bytes.
				int offset = 0;
				packet = new byte[73];
				packet[offset++] = 0x6c;
				packet[offset++] = 0;
				packet[offset++] = 0;
				if( DataTerminal.enable ) {
					// offset has already moved past byte 2, so the enable flag is written by fixed
					// index.
					packet[2] |= 0x01;
				}
				packet[offset++] = byte0( DataTerminal.type.Option );
				packet[offset++] = byte1( DataTerminal.type.Option );
				packet[offset++] = byte0( (UInt16) DataTerminal.Illum.InputBit );
				packet[offset++] = byte1( (UInt16) DataTerminal.Illum.InputBit );
				packet[offset++] = byte0( (UInt16) DataTerminal.Show.InputBit );
				packet[offset++] = byte1( (UInt16) DataTerminal.Show.InputBit );
				packet[offset++] = byte0( (UInt16) DataTerminal.Hide.InputBit );
				packet[offset++] = byte1( (UInt16) DataTerminal.Hide.InputBit );
				packet[offset++] = byte0( (UInt16) DataTerminal.ShowHide.InputBit );
				packet[offset++] = byte1( (UInt16) DataTerminal.ShowHide.InputBit );
				packet[offset++] = byte0( (UInt16) DataTerminal.NavNext.InputBit );
				packet[offset++] = byte1( (UInt16) DataTerminal.NavNext.InputBit );
				packet[offset++] = byte0( (UInt16) DataTerminal.NavPrev.InputBit );
				packet[offset++] = byte1( (UInt16) DataTerminal.NavPrev.InputBit );
				for( int i=0; i<8; i++ )
				{
					// Each page-select entry is three bytes: a two-byte input reference and the
					// low byte of the page number.
					packet[offset++] = byte0( (UInt16) DataTerminal.NavPageSel[i].InputBit );
					packet[offset++] = byte1( (UInt16) DataTerminal.NavPageSel[i].InputBit );
					packet[offset++] = byte0( DataTerminal.NavPageNum[i].Limit );
				}
				for( int i=0; i<8; i++ )		// AuxButtons
				{
					packet[offset++] = byte0( (UInt16) DataTerminal.Aux[i].InputBit );
					packet[offset++] = byte1( (UInt16) DataTerminal.Aux[i].InputBit );
				}
				// Eight 0xFF bytes and then eight zero bytes end the record at exactly 73 bytes.
				packet[offset++] = 255;
				packet[offset++] = 255;
				packet[offset++] = 255;
				packet[offset++] = 255;
				packet[offset++] = 255;
				packet[offset++] = 255;
				packet[offset++] = 255;
				packet[offset++] = 255;
				packet[offset++] = 0;
				packet[offset++] = 0;
				packet[offset++] = 0;
				packet[offset++] = 0;
				packet[offset++] = 0;
				packet[offset++] = 0;
				packet[offset++] = 0;
				packet[offset++] = 0;
				FlashMemory.add_to_flash(packet);
			}

			// warning buzzers
			for( byte i=0; i<warn.Length; ++i )
			{
				if( warn[i].enable || inc )
				{
					// Warning record, 44 bytes. The interval is scaled by 10 as in the
					// S-functions, followed by the trigger input and the 16-bit frequency and
					// repeat limits.
					packet = new byte[44];
					to_std_hdr( nordatec.mcs_rec.warn_v1, i, ref packet, warn[i] );
					UInt16 val = warn[i].Interval.Limit;
					val *= 10;
					packet[36] = byte0( val );
					packet[37] = byte1( val );
					packet[38] = (byte) warn[i].Trigger.InputBit;
					packet[39] = (byte) ((UInt16) warn[i].Trigger.InputBit>>8);
					packet[40] = (byte) warn[i].Frequency.Limit;
					packet[41] = (byte) (warn[i].Frequency.Limit>>8);
					packet[42] = (byte) warn[i].Repeat.Limit;
					packet[43] = (byte) (warn[i].Repeat.Limit>>8);
					FlashMemory.add_to_flash(packet);
				}
			}

			// audio interval
			for( byte i=0; i<AudioTriggers.Length; ++i )
			{
				if( AudioTriggers[i].enable || inc )
				{
					// Audio-trigger record, 42 bytes: the interval ×10, the trigger input and the
					// 16-bit phrase number at 40–41.
					packet = new byte[42];
					to_std_hdr( nordatec.mcs_rec.audio_v1, i, ref packet, AudioTriggers[i] );
					UInt16 val = AudioTriggers[i].Interval.Limit;
					val *= 10;
					packet[36] = byte0( val );
					packet[37] = byte1( val );
					packet[38] = (byte) AudioTriggers[i].Trigger.InputBit;
					packet[39] = (byte) ((UInt16) AudioTriggers[i].Trigger.InputBit>>8);
					packet[40] = (byte) AudioTriggers[i].phrase;
					packet[41] = (byte) ((UInt16)AudioTriggers[i].phrase>>8);
					FlashMemory.add_to_flash(packet);
				}
			}
			for( byte i=0; i<ExternalAudio.Length; ++i )
			{
				if( ExternalAudio[i].enable || inc )
				{
					packet = new byte[42];
					to_std_hdr( nordatec.mcs_rec.aic_fixed_v1, i, ref packet, ExternalAudio[i] );
					// External audio uses inverted bits. 0x10 and 0x20 are set when playback on
					// the left or right side is not selected.
					if( !ExternalAudio[i].PlayLeft.Option ) {
						packet[35] |= 0x10;
					}
					if( !ExternalAudio[i].PlayRight.Option ) {
						packet[35] |= 0x20;
					}
					UInt16 val = ExternalAudio[i].Interval.Limit;
					val *= 10;
					packet[36] = byte0( val );
					packet[37] = byte1( val );
					packet[38] = (byte) ExternalAudio[i].Trigger.InputBit;
					packet[39] = (byte) ((UInt16) ExternalAudio[i].Trigger.InputBit>>8);
					packet[40] = (byte) ExternalAudio[i].phrase;
					packet[41] = (byte) ((UInt16)ExternalAudio[i].phrase>>8);
					FlashMemory.add_to_flash(packet);
				}
			}

			// fans
			for( byte i=0; i<4; ++i )
			{
				if( Fans[i].enable || inc )
				{
					// Fan record, 54 bytes: six direction and stop inputs at 36–47, one byte each
					// for time and mode, then two tap inputs.
					packet = new byte[54];
					to_std_hdr( nordatec.mcs_rec.fan_v2, i, ref packet, Fans[i] );
					packet[36] = (byte) Fans[i].ForwardInput1.InputBit;
					packet[37] = (byte) ((UInt16) Fans[i].ForwardInput1.InputBit>>8);
					packet[38] = (byte) Fans[i].ReverseInput1.InputBit;
					packet[39] = (byte) ((UInt16) Fans[i].ReverseInput1.InputBit>>8);
					packet[40] = (byte) Fans[i].Stop1.InputBit;
					packet[41] = (byte) ((UInt16) Fans[i].Stop1.InputBit>>8);
					packet[42] = (byte) Fans[i].ForwardInput2.InputBit;
					packet[43] = (byte) ((UInt16) Fans[i].ForwardInput2.InputBit>>8);
					packet[44] = (byte) Fans[i].ReverseInput2.InputBit;
					packet[45] = (byte) ((UInt16) Fans[i].ReverseInput2.InputBit>>8);
					packet[46] = (byte) Fans[i].Stop2.InputBit;
					packet[47] = (byte) ((UInt16) Fans[i].Stop2.InputBit>>8);
					// Only the low byte of the time limit and of the mode is kept.
					packet[48] = byte0( Fans[i].Time.Limit );
					packet[49] = byte0( Fans[i].mode );
					packet[50] = (byte) Fans[i].TapInput1.InputBit;
					packet[51] = (byte) ((UInt16) Fans[i].TapInput1.InputBit>>8);
					packet[52] = (byte) Fans[i].TapInput2.InputBit;
					packet[53] = (byte) ((UInt16) Fans[i].TapInput2.InputBit>>8);
					FlashMemory.add_to_flash(packet);
				}
			}

			// orl
			for( byte j=0; j<16; j++ )
			{
				if( OrLogic[j].enable || inc )
				{
					// OR-logic record, 44 bytes: four source input references at 36–43.
					packet = new byte[44];
					to_std_hdr( nordatec.mcs_rec.orl_v2, j, ref packet, OrLogic[j] );
					packet[36] = (byte) OrLogic[j].src[0].InputBit;
					packet[37] = (byte) ((UInt16) OrLogic[j].src[0].InputBit>>8);
					packet[38] = (byte) OrLogic[j].src[1].InputBit;
					packet[39] = (byte) ((UInt16) OrLogic[j].src[1].InputBit>>8);
					packet[40] = (byte) OrLogic[j].src[2].InputBit;
					packet[41] = (byte) ((UInt16) OrLogic[j].src[2].InputBit>>8);
					packet[42] = (byte) OrLogic[j].src[3].InputBit;
					packet[43] = (byte) ((UInt16) OrLogic[j].src[3].InputBit>>8);
					FlashMemory.add_to_flash(packet);
				}
			}

			// andl
			for( byte j=0; j<16; j++ )
			{
				if( AndLogic[j].enable || inc )
				{
					packet = new byte[44];
					to_std_hdr( nordatec.mcs_rec.andl_v2, j, ref packet, AndLogic[j] );
					// AND logic uses the same four-source layout as OR logic, filled here with a
					// running offset that ends at 44.
					byte packet_offset = 36;
					for( byte i=0; i<4; ++i )
					{
						packet[packet_offset++] = (byte) AndLogic[j].src[i].InputBit;
						packet[packet_offset++] = (byte) ((UInt16) AndLogic[j].src[i].InputBit>>8);
					}
					FlashMemory.add_to_flash(packet);
				}
			}

			// Last 485 settings
			packet = new byte[9];
			// The RS-485 settings record (id 0x3d) is always written, with no enable test. It
			// holds three input references and the bus type flag in bit 0x01 of byte 8.
			packet[0] = 0x3d;
			packet[1] = 0;
			packet[2] = (byte) rs485_Illum.InputBit;
			packet[3] = (byte) ((UInt16) rs485_Illum.InputBit>>8);
			packet[4] = (byte) rs485_RunStat.InputBit;
			packet[5] = (byte) ((UInt16) rs485_RunStat.InputBit>>8);
			packet[6] = (byte) rs485_Combo_Change.InputBit;
			packet[7] = (byte) ((UInt16) rs485_Combo_Change.InputBit>>8);
			packet[8] = 0;
			if( rs485_Type.Option ) {
				packet[8] |= 0x01;
			}
			FlashMemory.add_to_flash(packet);

			// canbus handsets
			for( byte i=0; i<4; i++ )
			{
				if( can_hs[i].enable || inc )
				{
					// CAN handset record, 56 bytes. The style option is the only field here that
					// is not an input or limit, and it is split across bytes 40–41.
					packet = new byte[56];
					to_std_hdr( nordatec.mcs_rec.can_handset_v6, i, ref packet, can_hs[i] );
					packet[36] = (byte) can_hs[i].ClearBtns.InputBit;
					packet[37] = (byte) ((UInt16) can_hs[i].ClearBtns.InputBit>>8);
					packet[38] = (byte) can_hs[i].WalkStart.InputBit;
					packet[39] = (byte) ((UInt16) can_hs[i].WalkStart.InputBit>>8);
					packet[40] = (byte) can_hs[i].Style.Option;
					packet[41] = (byte) (can_hs[i].Style.Option>>8);
					packet[42] = (byte) can_hs[i].Illum.InputBit;
					packet[43] = (byte) ((UInt16) can_hs[i].Illum.InputBit>>8);
					packet[44] = (byte) can_hs[i].Inhibit.InputBit;
					packet[45] = (byte) ((UInt16) can_hs[i].Inhibit.InputBit>>8);
					packet[46] = (byte) can_hs[i].ClearAll.InputBit;
					packet[47] = (byte) ((UInt16) can_hs[i].ClearAll.InputBit>>8);
					packet[48] = byte0( can_hs[i].Idle.Limit );
					packet[49] = byte1( can_hs[i].Idle.Limit );
					packet[50] = (byte) can_hs[i].Idle_Inhibit.InputBit;
					packet[51] = (byte) ((UInt16) can_hs[i].Idle_Inhibit.InputBit>>8);
					packet[52] = (byte) can_hs[i].IllumInh.InputBit;
					packet[53] = (byte) ((UInt16) can_hs[i].IllumInh.InputBit>>8);
					packet[54] = byte0( can_hs[i].WalkInterval.Limit );
					packet[55] = byte1( can_hs[i].WalkInterval.Limit );
					FlashMemory.add_to_flash(packet);
					// The handset's own record is added first, then its enabled buttons, so each
					// handset's buttons follow it directly in flash.
					for( byte j=0; j<16; j++ )
					{
						if( can_hs[i].btns[j].enable || inc )
						{
							// Button instance is handset << 4 plus button. For example, handset 1,
							// button 10 gives 0x1A.
							byte inst = (byte)(i<<4);
							inst += (byte)(j&0xf);
							packet = new byte[48];
							to_std_hdr( nordatec.mcs_rec.can_btn_v4, inst, ref packet, can_hs[i].btns[j] );
							// Byte 35 bit 0x04 dims the off state and bit 0x08 dims the on state.
							// The colours and mode8 are copied as raw bytes.
							if( can_hs[i].btns[j].off_state.Dim ) {
								packet[35] |= 0x04;
							}
							if( can_hs[i].btns[j].on_state.Dim ) {
								packet[35] |= 0x08;
							}
							packet[36] = (byte) can_hs[i].btns[j].indOn.InputBit;
							packet[37] = (byte) ((UInt16) can_hs[i].btns[j].indOn.InputBit>>8);
							packet[38] = can_hs[i].btns[j].off_state.Colour;
							packet[39] = can_hs[i].btns[j].on_state.Colour;
							packet[40] = can_hs[i].btns[j].mode8;
							packet[41] = 0;
							packet[42] = (byte) can_hs[i].btns[j].ind1.InputBit;
							packet[43] = (byte) ((UInt16) can_hs[i].btns[j].ind1.InputBit>>8);
							packet[44] = (byte) can_hs[i].btns[j].ind2.InputBit;
							packet[45] = (byte) ((UInt16) can_hs[i].btns[j].ind2.InputBit>>8);
							packet[46] = can_hs[i].btns[j].alt1.Colour;
							packet[47] = can_hs[i].btns[j].alt2.Colour;
							FlashMemory.add_to_flash(packet);
						}
					}
					// Only handset 0 gets the extra 25-byte record (id 0x84), and only when it was
					// enabled. It holds the vibration flag, four page-select inputs, four page
					// numbers, brightness, dim level and volume.
					if( i == 0 )
					{
						int offset = 0;
						packet = new byte[25];
						packet[offset++] = 0x84;
						packet[offset++] = 0;
						packet[offset] = 0;
						if( can_hs[0].tscVib.Option ) {
							packet[offset] |= 1;
						}
						offset++;
						packet[offset++] = (byte) can_hs[0].tscPageSelect1.InputBit;
						packet[offset++] = (byte) ((UInt16) can_hs[0].tscPageSelect1.InputBit>>8);
						packet[offset++] = (byte) can_hs[0].tscPageSelect2.InputBit;
						packet[offset++] = (byte) ((UInt16) can_hs[0].tscPageSelect2.InputBit>>8);
						packet[offset++] = (byte) can_hs[0].tscPageSelect3.InputBit;
						packet[offset++] = (byte) ((UInt16) can_hs[0].tscPageSelect3.InputBit>>8);
						packet[offset++] = (byte) can_hs[0].tscPageSelect4.InputBit;
						packet[offset++] = (byte) ((UInt16) can_hs[0].tscPageSelect4.InputBit>>8);
						packet[offset++] = (byte) can_hs[0].tscPage1.Limit;
						packet[offset++] = (byte) (can_hs[0].tscPage1.Limit>>8);
						packet[offset++] = (byte) can_hs[0].tscPage2.Limit;
						packet[offset++] = (byte) (can_hs[0].tscPage2.Limit>>8);
						packet[offset++] = (byte) can_hs[0].tscPage3.Limit;
						packet[offset++] = (byte) (can_hs[0].tscPage3.Limit>>8);
						packet[offset++] = (byte) can_hs[0].tscPage4.Limit;
						packet[offset++] = (byte) (can_hs[0].tscPage4.Limit>>8);
						packet[offset++] = (byte) can_hs[0].tscBright.Limit;
						packet[offset++] = (byte) (can_hs[0].tscBright.Limit>>8);
						packet[offset++] = (byte) can_hs[0].tscDim.Limit;
						packet[offset++] = (byte) (can_hs[0].tscDim.Limit>>8);
						packet[offset++] = (byte) can_hs[0].tscVol.Limit;
						packet[offset++] = (byte) (can_hs[0].tscVol.Limit>>8);
						FlashMemory.add_to_flash(packet);
					}
				}
			}

			// group buttons
			for( byte j=0; j<8; ++ j)
			{
				if( GroupButtons[j].enable || inc )
				{
					// can_en[i] becomes a 16-bit mask of handset i's buttons that belong to group
					// j. It is rebuilt from all four handsets on every enabled group, whether or
					// not a handset is enabled.
					UInt16[] can_en = new UInt16[4];
					can_en[0] = 0;
					can_en[1] = 0;
					can_en[2] = 0;
					can_en[3] = 0;
					for( byte i=0; i<4; i++ )
					{
						for( byte n=0; n<16; n++ )
						{
							// A button belongs to group j when bit 0x08 of mode8 is set and its
							// low three bits equal j. For example, mode8 = 0x0B on button 5 of
							// handset 0 puts bit 0x0020 into can_en[0] for group 3.
							if( (can_hs[i].btns[n].mode8&0x08) == 8 && (can_hs[i].btns[n].mode8&0x07) == j )
							{
								can_en[i] |= (UInt16) (1<<n);
							}
						}
					}

					// strip out each handset's grouped buttons
					for( byte h=0; h<4; ++h )
					{
						// Buttons found in the group are cleared from the hs_group masks of all
						// four states. This changes the stored GroupButtons data itself, not just
						// the bytes written.
						for( byte i=0; i<4; ++i )
						{
							GroupButtons[j].states[h].hs_group[i] &= (UInt16) ~can_en[i];
						}
					}

					// Group record, 38 bytes: bit 0x02 of byte 35 holds the group type, and bytes
					// 36–37 hold the trigger input.
					packet = new byte[38];
					to_std_hdr( nordatec.mcs_rec.grp_btn_v2, j, ref packet, GroupButtons[j] );
					if( GroupButtons[j].group_type.Option ) {
						packet[35] |= 0x02;
					}
					packet[36] = (byte) GroupButtons[j].trigger.InputBit;
					packet[37] = (byte) ((UInt16) GroupButtons[j].trigger.InputBit>>8);
					FlashMemory.add_to_flash(packet);
					for( byte i=0; i<4; ++i )
					{
						if( GroupButtons[j].states[i].enable || inc )
						{
							// State instance is group << 4 plus state. For example, group 2, state
							// 3 gives 0x23.
							byte inst = (byte)(j<<4);
							inst += (byte)(i&0xf);
							packet = new byte[52];
							to_std_hdr( nordatec.mcs_rec.grp_state_v2, inst, ref packet, GroupButtons[j].states[i] );
							// State flags in byte 35: 0x02 dim, 0x04 alternate dim, 0x08 trigger
							// can clear.
							if( GroupButtons[j].states[i].Dim ) {
								packet[35] |= 0x02;
							}
							if( GroupButtons[j].states[i].AltDim ) {
								packet[35] |= 0x04;
							}
							if( GroupButtons[j].states[i].TrigCanClear.Option ) {
								packet[35] |= 0x08;
							}
							packet[36] = GroupButtons[j].states[i].Colour;
							packet[37] = GroupButtons[j].states[i].AltColour;
							packet[38] = (byte) GroupButtons[j].states[i].Effects;
							packet[39] = (byte) (GroupButtons[j].states[i].Effects>>8 );
							// The four per-handset masks go out after the stripping above, low
							// byte first, at 40–47.
							packet[40] = (byte) GroupButtons[j].states[i].hs_group[0];
							packet[41] = (byte) (GroupButtons[j].states[i].hs_group[0]>>8);
							packet[42] = (byte) GroupButtons[j].states[i].hs_group[1];
							packet[43] = (byte) (GroupButtons[j].states[i].hs_group[1]>>8);
							packet[44] = (byte) GroupButtons[j].states[i].hs_group[2];
							packet[45] = (byte) (GroupButtons[j].states[i].hs_group[2]>>8);
							packet[46] = (byte) GroupButtons[j].states[i].hs_group[3];
							packet[47] = (byte) (GroupButtons[j].states[i].hs_group[3]>>8);
							packet[48] = (byte) GroupButtons[j].states[i].Set.InputBit;
							packet[49] = (byte) ((UInt16) GroupButtons[j].states[i].Set.InputBit>>8);
							packet[50] = (byte) GroupButtons[j].states[i].Trigger.InputBit;
							packet[51] = (byte) ((UInt16) GroupButtons[j].states[i].Trigger.InputBit>>8);
							FlashMemory.add_to_flash(packet);
						}
					}
				}
			}

			// system options
			packet = new byte[16];
			// System-options record, 16 bytes, always written. Bytes 7–9 are never assigned, so
			// they stay zero.
			packet[0] = 0x60;
			packet[1] = 0;
			packet[2] = 0;		// option byte 0
			// At most one device-type flag is set. A type other than MCS16, MCS8 or MCSH16 sets
			// none of them.
			if( DigitalIo.DeviceType == mcs_device.MCS16 ) {
				packet[2] |= 0x02;
			}		// MCS16 flag
			else if( DigitalIo.DeviceType == mcs_device.MCS8 ) {
				packet[2] |= 0x10;
			}		// MCS8 flag
			else if( DigitalIo.DeviceType == mcs_device.MCSH16 ) {
				packet[2] |= 0x20;
			}		// MCSH16 flag
			// audOpts 1 sets 0x04 and 2 sets 0x08. Any other value adds no bit.
			switch( system.audOpts.Option )
			{
				case 0:	break;
				case 1: packet[2] |= 0x04; break;
				case 2: packet[2] |= 0x08; break;
			}
			packet[3] = (byte) system.IdleTime;	// sleep timeout (in secs)
			packet[4] = (byte) (system.IdleTime>>8);
			// handle active low digitals
			for( byte i=0; i<12; ++i )
			{
				// Each active-low positive input clears its bit in system.AwakeOpt before the
				// field is written. For example, input 3 clears 0x0008. The cleared bits stay
				// cleared after the build.
				if( DigitalIo.inp_pos[i].activeLow )
				{
					system.AwakeOpt &= (UInt16)(~(0x0001<<i));
				}
			}
			packet[5] = (byte) system.AwakeOpt;		// sleep opts
			packet[6] = (byte) (system.AwakeOpt>>8);
			packet[10] = 0;		// reserved as 0
			packet[11] = 0;
			packet[12] = 0;
			packet[13] = 0;
			packet[14] = 0;
			packet[15] = 0;
			FlashMemory.add_to_flash(packet);

			// arrow indicator
			if( arrow.enable || inc )
			{
				packet = new byte[12];
				// Arrow record, 12 bytes. Lamps keeps only its low byte, and the interval is
				// stored as two bytes.
				packet[0] = 0x7b;
				packet[1] = 0;
				packet[2] = 0;		// option byte 0
				if( arrow.enable ) {
					packet[2] |= 0x01;
				}
				if( arrow.Build.Option ) {
					packet[2] |= 0x02;
				}
				if( arrow.Break.Option ) {
					packet[2] |= 0x04;
				}
				packet[3] = (byte) arrow.Lamps.Limit;
				packet[4] = (byte) arrow.Interval.Limit;
				packet[5] = (byte) (arrow.Interval.Limit>>8);
				packet[6] = (byte) arrow.Left.InputBit;
				packet[7] = (byte) ((UInt16) arrow.Left.InputBit>>8);
				packet[8] = (byte) arrow.Down.InputBit;
				packet[9] = (byte) ((UInt16) arrow.Down.InputBit>>8);
				packet[10] = (byte) arrow.Outwards.InputBit;
				packet[11] = (byte) ((UInt16) arrow.Outwards.InputBit>>8);
				FlashMemory.add_to_flash(packet);
			}

			// tele status map
			packet = new byte[35];
			// Telemetry status map (id 0x88), always written: an enable flag, then 16 input
			// references at 3–34.
			packet[0] = 0x88;
			packet[1] = 0;
			packet[2] = 0;
			if( system.teleStatEn.Option )
				packet[2] |= 0x01;
			for( int i = 0; i < 16; i++ ) {
				packet[(i*2)+3] = (byte) system.teleStat[i].InputBit;
				packet[(i*2)+4] = (byte) ((UInt16) system.teleStat[i].InputBit>>8);
			}
			FlashMemory.add_to_flash(packet);

			// tele options
			packet = new byte[4];
			packet[0] = 0x86;
			packet[1] = 0;
			// Each telemetry option sets bit i of a 16-bit mask. For example, options 0 and 9 give
			// 0x0201, stored as 0x01, 0x02.
			UInt16 en = 0;
			for( int i = 0; i < 16; i++ ) {
				if( system.teleOpts[i].Option )
					en |= (UInt16) (0x0001 << i);
			}
			packet[2] = (byte) en;
			packet[3] = (byte) (en>>8);
			FlashMemory.add_to_flash(packet);

			// tele user names
			for( byte i = 0; i < 16; ++i )
			{
				// A 35-byte name record is written only for options with a user name set. The
				// option index is in byte 2, and the id 0x87 is split with byte0 and byte1.
				if( system.teleOpts[i].info.isUserNameSet )
				{
					packet = new byte[35];
					packet[0] = byte0( 0x87 );
					packet[1] = byte1( 0x87 );
					packet[2] = i;
					// The name is trimmed at both ends and copied into the 32-byte field at 3–34
					// by fixed_copy.
					fixed_copy( system.teleOpts[i].info.userName.TrimStart().TrimEnd(), 32, ref packet, 3 );
					FlashMemory.add_to_flash(packet);
				}
			}

			// config management
			packet = new byte[85];
			// Config-management record, 85 bytes: inhibit flags in byte 2, zeros at 3–4, a length
			// byte at 5, then up to 75 characters from byte 6.
			packet[0] = 0x5b;
			packet[1] = 0;
			packet[2] = 0;
			if( system.EditInhibit ) {
				packet[2] |= 0x01;
			}
			if( system.UploadInhibit ) {
				packet[2] |= 0x02;
			}
			packet[3] = 0;
			packet[4] = 0;
			packet[5] = 0;
			// A Hashbrown longer than 0x4B (75) characters shows a message box, leaves the length
			// byte at 0, and the record is still added.
			if( system.Hashbrown.Length > 0x4B ) {
				System.Windows.Forms.MessageBox.Show(new Exception("Error 934678").Message);
			} else {
				packet[5] = (byte)system.Hashbrown.Length;
				for( byte i=0; i<packet[5]; ++i ) {
					// Each character is cast to one byte, keeping its low 8 bits. At the maximum
					// length of 75, the text ends at byte 80.
					packet[0x06+i] = (byte) system.Hashbrown[i];
				}
			}
			FlashMemory.add_to_flash(packet);

			// lbc
			for( byte i=0; i<8; ++i )
			{
				// Module records always cover the first eight LBC modules. The input and output
				// loops below use LbcModules.Length instead.
				if( LbcModules[i].enable || inc )
				{
					packet = new byte[36];
					to_std_hdr( nordatec.mcs_rec.lbc_v1, i, ref packet, LbcModules[i] );
					// The low nibble of the device type goes into the high nibble of byte 35. For
					// example, type 5 ORs in 0x50.
					byte temp = (byte)(LbcModules[i].deviceType.Option&0xf);
					temp <<= 4;
					packet[35] |= temp;
					FlashMemory.add_to_flash(packet);
				}
			}
			for( byte i=0; i<LbcModules.Length; ++i )
			{
				for( byte j=0; j<LbcModules[i].ins.Length; ++j )
				{
					// LBC channels reverse the serial packing: the channel is in the high nibble
					// and the module in the low one. For example, module 3, input 2 gives 0x23.
					byte temp = (byte)((j<<4)&0xf0);
					temp |= (byte)(i&0xf);
					if( LbcModules[i].ins[j].enable || inc )
					{
						packet = new byte[36];
						to_std_hdr( nordatec.mcs_rec.lbc_in_v1, temp, ref packet, LbcModules[i].ins[j] );
						if( LbcModules[i].ins[j].activeLow ) {
							packet[35] += 0x02;
						}
						FlashMemory.add_to_flash(packet);
					}
				}
			}

			// LBC Outputs
			for( byte i=0; i<LbcModules.Length; ++i )
			{
				for( byte j=0; j<LbcModules[i].outs.Length; ++j )
				{
					byte temp = (byte)((j<<4)&0xf0);
					temp |= (byte)(i&0xf);
					if( LbcModules[i].outs[j].enable || inc )
					{
						// LBC output record, 136 bytes. It has the same option bits and mode slots
						// as the digital outputs, with bytes 36–39 zeroed and no VDeb field.
						packet = new byte[136];
						to_std_hdr( nordatec.mcs_rec.lbc_out_v1, temp, ref packet, LbcModules[i].outs[j] );
						if( LbcModules[i].outs[j].allow_sleep.Option ) {
							packet[35] |= 0x02;
						}
						if( LbcModules[i].outs[j].tele_name.Option ) {
							packet[35] |= 0x40;
						}
						if( LbcModules[i].outs[j].tele_data.Option ) {
							packet[35] |= 0x80;
						}
						packet[36] = 0;
						packet[37] = 0;
						packet[38] = 0;
						packet[39] = 0;
						LbcModules[i].outs[j].mode[0].to_array_v1(packet, 40);
						LbcModules[i].outs[j].mode[1].to_array_v1(packet, 72);
						LbcModules[i].outs[j].mode[2].to_array_v1(packet, 104);
						FlashMemory.add_to_flash(packet);
					}
				}
			}

			// notes
			FlashMemory.Zones.Add( new nordatec.flash_zone( FlashMemory.Used, "Notes" ) );
			// The notes zone starts at the current Used value, so the notes data that follows sits
			// after every configuration record.
			build_mem_notes();

			// program name
			packet = new byte[38];
			// The program-name record comes after the notes and is therefore inside the notes
			// zone.
			to_std_hdr( nordatec.mcs_rec.name_v1, 0, ref packet, progname );
			// PktCount is read before this record is added, and one is added to it. The result is
			// stored low byte first in bytes 36–37.
			packet[36] = (byte) (FlashMemory.PktCount+1);
			packet[37] = (byte) ((FlashMemory.PktCount+1)>>8);
			FlashMemory.add_to_flash(packet);

			// config size
			FlashMemory.flash[0] = (byte) FlashMemory.Used;
			// The first three flash bytes are overwritten with Used as a 24-bit little-endian
			// size. For example, 0x012345 becomes 0x45, 0x23, 0x01. Any bits above 24 are lost.
			FlashMemory.flash[1] = (byte) (FlashMemory.Used>>8);
			FlashMemory.flash[2] = (byte) (FlashMemory.Used>>16);
			// Stores the size of the config, notes and name data before audio, firmware and MDT
			// data are added.
			FlashMemory.configOnlyUsed = FlashMemory.Used;

			// Prints the packet count and where the audio zone will start to the console.
			Console.WriteLine();
			Console.WriteLine("CONFIG BUILD INFO");
			Console.WriteLine();
			Console.WriteLine("Config Packets: " + FlashMemory.PktCount);
			Console.WriteLine("Audio Start: " + FlashMemory.Used);

			// audio
			FlashMemory.Zones.Add( new nordatec.flash_zone( FlashMemory.Used, "Audio" ) );
			// Audio data goes directly after the configuration section. Each section below opens
			// its zone at the current Used value before adding its data.
			build_mem_audio();

			Console.WriteLine("Firmware Start: " + FlashMemory.Used);

			// update
			FlashMemory.Zones.Add( new nordatec.flash_zone( FlashMemory.Used, "Firmware" ) );
			// The four firmware flags are passed through unchanged to build_mem_update.
			build_mem_update( getMCS32Firmware, getMCS16Firmware, getMCS8Firmware, getMCSH16Firmware );

			Console.WriteLine("MDT Start: " + FlashMemory.Used);

			// mdt
			FlashMemory.Zones.Add( new nordatec.flash_zone( FlashMemory.Used, "MDT" ) );
			// MDT update data is the last section added.
			build_mdt_update();

			Console.WriteLine("Free Space Start: " + FlashMemory.Used);
			// The returned total is the same value printed above as the start of free space.
			return FlashMemory.Used;
		}
	}
}
