/*
 * Runs configuration transfers with an MCS controller over a PacketSerial link. A download writes
 * a data image to the device page by page, and an upload reads device memory back into ul_flash.
 * download_start or upload_start clears the commflags, sends a USB poll and a device reset, and
 * sets the first stage. A 20 ms timer then steps the com_seq state machine. handle_rx_pkt,
 * installed as PacketLink's handler, records device details in myDevice and raises the flags that
 * the timer steps poll. Notes, progress, history and disconnect requests go out through optional
 * delegates.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices; //for SetForeGroundWindow

namespace DALVIREX
{
    public class mcs_config_comms
    {
        #region local variables

        // PacketType represents first byte of each packet received
        private enum PacketType : byte
        {
            //Comms Section
            Nack = 0x09,
            /// <summary>
            /// Members without a value take the previous value plus one, so DeviceReset is 0x0A,
            /// Stream 0x0B and USBPoll 0x0C; inserting or reordering a member changes every later
            /// code sent or matched on the link.
            /// </summary>
            DeviceReset,
            Stream,
            USBPoll,

            //Bootloader Section
            PgmBlock = 0x20,
            /// <summary>
            /// Counting on from PgmBlock = 0x20, PgmAck is 0x21 and AppStart ends at 0x2B, which
            /// ConfigHold = 0x2C then continues without a gap.
            /// </summary>
            PgmAck,
            SysInfoReq,
            AppInfo,
            BootInfo,
            EraseNVM_Req,
            EraseNVM_Ack,
            EraseFlash,
            EraseAck,
            BootHold,
            BootStart,
            AppStart, 

            //APPLICATION SPECIFIC
            ConfigHold=0x2C,
            /// <summary>
            /// DiagLoop is 0x2D, UpConfig 0x2E and DownConfig 0x2F; the last two are both sent and
            /// received by this class.
            /// </summary>
            DiagLoop,
            UpConfig,
            DownConfig
        }

        private System.Timers.Timer Timer1;
        /// <summary>
        /// Holds what is known about the connected device, filled from its AppStart packet. Each
        /// got* flag marks a field that was present, because shorter packets leave the later fields
        /// at their defaults.
        /// </summary>
        private class aDevice
        {
            public McsDevice.mcs_device Type;
            public bool gotType;
            public ushort AppVer;
            public bool gotAppVer;
            public ushort PriBootVer;
            public ushort SecBootVer;
            public byte SecBootCust;
            public byte SecBootProd;
            public bool gotSecVer;
            public uint Serial;
            public bool gotSerial;
            /// <summary>
            /// Set in wait_for_device to the upgrade version chosen when firmware is included, and
            /// written to the history log beside AppVer.
            /// </summary>
            public ushort NewAppVer;
            public string FileDesc;
            /// <summary>
            /// Unused: handle_rx_pkt and upload_start reset the device record by
            /// creating a new aDevice instead.
            /// </summary>
            public void reset()
            {
                gotSecVer = false;
                gotType = false;
                gotAppVer = false;
                gotSerial = false;
                SecBootVer = 0;
                AppVer = 0;
                Serial = 0;
                FileDesc = "";
                NewAppVer = 0;
            }

        }

        /// <summary>
        /// Replaced by a new record on every AppStart and in upload_start, so details from an
        /// earlier connection never carry over.
        /// </summary>
        private aDevice myDevice = new aDevice();
        #endregion
        #region delegates

        /// <summary>
        /// set_note skips the call when this is null and adds a time prefix to the text.
        /// </summary>
        public delegate void a_note(string text, System.Drawing.Color line_col);
        public a_note note;

        /// <summary>
        /// Called once the device has started, with one flag per device type telling it to include
        /// that type's firmware; its result is copied into dl_data.
        /// </summary>
        public delegate byte[] dl_data_source(bool NewRVN, bool getMCS32Firmware, bool getMCS16Firmware, bool getMCS8Firmware, bool getMCSH16Firmware);
        public delegate List<nordatec.flash_zone> dl_zone_source(bool IncludeFirmware);
        public dl_data_source dl_data_src;
        public dl_zone_source dl_zone_src;

        public delegate void void_func();
        /// <summary>
        /// Called from the receive handler when the last upload page arrives in sequence.
        /// </summary>
        public void_func ul_completed;
        public a_progress upd_progress;
        public a_save SaveHist;
        /// <summary>
        /// Called at the end of a transfer or on cancel when the device reported a USB link, in
        /// place of sending a device reset.
        /// </summary>
        public void_func discon;
        public delegate bool bool_func();
        /// <summary>
        /// When this returns true, wait_for_device includes firmware for the device type even if
        /// the device's application is not older.
        /// </summary>
        public bool_func GetForce;

        #endregion

        /// <summary>
        /// Created in the constructor with handle_rx_pkt as its receive handler, so every frame
        /// sent or received by this class goes through it.
        /// </summary>
        public PacketSerial PacketLink;
        /// <summary>
        /// The four app upgrade versions are compared with the device's AppVer in wait_for_device;
        /// the high byte is the major part and the low byte the minor part.
        /// </summary>
        public ushort mcs32_app_upg_ver = 0;
        public ushort mcs16_app_upg_ver = 0;
        public ushort mcs8_app_upg_ver = 0;
        public ushort mcsh16_app_upg_ver = 0;
        /// <summary>
        /// Compared with the device's SecBootVer when a configuration hold arrives, to decide
        /// whether a firmware update must come first.
        /// </summary>
        public ushort mcs32_secboot_upg_ver = 0;
        public ushort mcs16_secboot_upg_ver = 0;
        public ushort mcs8_secboot_upg_ver = 0;
        public ushort mcsh16_secboot_upg_ver = 0;
        /// <summary>
        /// Only the existence of these files is checked here; a missing file skips that type's
        /// secondary-boot check.
        /// </summary>
        public string mcs32_eHexFile = "";
        public string mcs16_eHexFile = "";
        public string mcs8_eHexFile = "";
        public string mcsh16_eHexFile = "";
        private byte[] dl_data;
        /// <summary>
        /// Offset in dl_data of the next byte to send; it advances by up to 256 per page and steps
        /// back on a resend.
        /// </summary>
        private uint dl_ptr;
        public List<nordatec.flash_zone> dlZones;
        /// <summary>
        /// 1048576 bytes is 4096 pages of 256 bytes, which bounds the page numbers an upload will
        /// accept.
        /// </summary>
        public const uint mcs_flash_size = 1048576;
        public byte[] ul_flash;

        /// <summary>
        /// The dl_ and ul_ stages mirror each other; Timer1_Elapsed passes each wait step the stage
        /// that follows it in the same direction.
        /// </summary>
        private enum com_seq
        {
            Idle = 0,
            dl_Wait_for_device,
            dl_wait_for_confighold,
            dl_transfer,

            ul_Wait_for_device,
            ul_wait_for_confighold,
            ul_transfer,
            ul_wait_for_transfer,
        };

        /// <summary>
        /// Changed by the timer steps and, when a pre-upgrade is needed, by the receive handler.
        /// </summary>
        private com_seq stage;
        private bool resetMessage;
        /// <summary>
        /// Both hold DateTime tick stamps: startTicks marks the start of the transfer and WDog the
        /// last activity that resets the watchdog.
        /// </summary>
        private long startTicks, WDog;
        /// <summary>
        /// Taken from the page-0 header; (UL_Pages &gt;&gt; 8) + 1 is the index of the final page,
        /// so 0x0300 gives a final page of 4.
        /// </summary>
        private ushort UL_Pages;
        /// <summary>
        /// The next page index expected in order; it only advances when exactly that page arrives.
        /// </summary>
        private ushort UL_Ptr;

        public commflags cf;
        /// <summary>
        /// Set by the receive handler and polled and cleared by the timer steps; both start methods
        /// clear all of them before sending anything.
        /// </summary>
        public struct commflags
        {
            public bool appstart;
            public bool appEditLocked;
            public bool bootstart;
            public bool bootheld;
            public bool configheld;
            public bool nack;
            public bool conack;
            public bool ul_done;
        }

        /// <summary>
        /// The prefix uses the local 24-hour time, so a note sent at 14:05:09 reads "[14:05:09]
        /// text".
        /// </summary>
        private void set_note(string text, System.Drawing.Color line_col)
        {
            if (note != null)
            {
                note("[" + System.DateTime.Now.ToString("HH:mm:ss") + "] " + text, line_col);
            }
        }

        /// <summary>
        /// Only writes to the console; wait_for_device adds the visible note after calling this.
        /// </summary>
        public void send_config_hold()
        {
            byte[] to_send = new byte[1];

            to_send[0] = (byte)PacketType.ConfigHold;

            PacketLink.SendFrame(to_send);
            System.Console.WriteLine("Tx: Requesting Configuration Hold.");
        }

        public void send_device_reset()
        {
            byte[] to_send = new byte[1];

            to_send[0] = (byte)PacketType.DeviceReset;

            PacketLink.SendFrame(to_send);
            set_note("Tx: Requesting Device Reset.", Color.Blue);
        }

        public void send_getmem_req()
        {
            byte[] to_send = new byte[3];
            to_send[0] = (byte)PacketType.UpConfig;
            to_send[1] = 255;
            to_send[2] = 255;
            PacketLink.SendFrame(to_send);
            set_note("Tx: Requesting Configuration Upload.", Color.Blue);
        }

        /// <summary>
        /// Taken from bit 0x02 of the AppStart flag byte; it decides between disconnecting and
        /// sending a device reset when a transfer ends or is cancelled.
        /// </summary>
        private bool comm_via_usb = false;

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Removes every run of characters outside space (0x20) to tilde (0x7E), so control bytes
        /// and padding in a fixed-width field vanish; an empty string stays empty.
        /// </summary>
        private string TrimNonAscii(string value)
        {
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex("[^ -~]+");
            return regex.Replace(value, "");
        }

        // This function contains all important reactive behaviour for receiving packets.
        private void handle_rx_pkt(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            // The first byte selects the packet type; the rest of the frame is read differently
            // for each type.
            PacketType c = (PacketType)data[0];
            switch (c)
            {
                case PacketType.AppStart:
                    {
                        // A fresh record makes every got* flag false, so only the fields present
                        // in this packet are marked known.
                        myDevice = new aDevice();
                        string app_ver = " ";
                        // Bytes 1 and 2 are the application major and minor version, packed
                        // big-endian; for example 2 and 5 give AppVer 0x0205 and the text "2V5".
                        // All zeros counts as no version.
                        if (data.Length > 2)
                        {
                            if((data[1] != 0) || (data[2] != 0))
                            {
                                myDevice.AppVer = (ushort)((data[1] << 8) + data[2]);
                                myDevice.gotAppVer = true;
                                app_ver = data[1] + "V" + data[2] + " ";
                            }

                            // Bytes 3 and 4 together select the device type; a pair with no match
                            // leaves gotType false. A packet of only 3 or 4 bytes marks the type
                            // known but INVALID, and one of 2 bytes or fewer leaves it unknown.
                            if (data.Length > 4)
                            {
                                if (data[3] == 0)
                                {
                                    if (data[4] == 0x17)
                                    {
                                        myDevice.gotType = true;
                                        myDevice.Type = McsDevice.mcs_device.MCS32;
                                    }
                                    else if (data[4] == 0x79)
                                    {
                                        myDevice.gotType=true;
                                        myDevice.Type = McsDevice.mcs_device.MCS16;
                                    }
                                    else if (data[4] == 0xB9)
                                    {
                                        myDevice.gotType = true;
                                        myDevice.Type = McsDevice.mcs_device.MCS8;
                                    }
                                }
                                else if (data[3] == 0x0D && data[4] == 0x0D)
                                {
                                    myDevice.gotType = true;
                                    myDevice.Type = McsDevice.mcs_device.MCSH16;
                                }
                            }
                            else
                            {
                                myDevice.gotType = true;
                                myDevice.Type = McsDevice.mcs_device.INVALID;
                            }
                        }

                        string serial = "";
                        string pri_ver = "";
                        string sec_ver = "";
                        // The serial is little-endian in bytes 9 to 12, so 0x01, 0x00, 0x00, 0x00
                        // gives 1. Bytes 7 and 8 are not read.
                        if (data.Length > 12)
                        {

                            pri_ver = "PB:" + data[5] + "V" + data[6] + " ";
                            myDevice.PriBootVer = (ushort)((data[5] << 8) + data[6]);
                            myDevice.Serial = data[9] + (uint)(data[10] << 8) + (uint)(data[11] << 16) + (uint)(data[12] << 24);
                            serial = " Serial: " + myDevice.Serial + " ";
                            myDevice.gotSerial = true;
                        }
                        // Bytes 13 and 14 are the secondary boot version, packed like AppVer,
                        // followed by its customer and product bytes.
                        if (data.Length > 16)
                        {
                            
                            sec_ver = "SB:" + data[13] + "V" + data[14] + " ";
                            myDevice.SecBootVer = (ushort)((data[13] << 8) + data[14]);
                            myDevice.SecBootCust = data[15];
                            myDevice.SecBootProd = data[16];
                            myDevice.gotSecVer = true;
                        }

                        bool getEditLockStatus = false;
                        bool dev_locked = false;

                        // Byte 17 is a flag byte: 0x02 means the link is USB, 0x08 means lock
                        // status is reported, and 0x10 means the configuration is locked.
                        if(data.Length > 17)
                        {
                            comm_via_usb = (((data[17] & 0x02) > 0) ? true : false); //&H2
                            getEditLockStatus = (((data[17] & 0x08) > 0) ? true : false);
                            dev_locked = (((data[17] & 0x10) > 0) ? true : false);
                        }
                        else
                        {
                            comm_via_usb = false;
                        }

                        string via_usb = "";
                        if (comm_via_usb)
                        {
                            via_usb = " (via USB)";
                        }

                        set_note(myDevice.Type + " Application " + app_ver + "Started. " + serial + "   " + pri_ver + "   " + sec_ver + via_usb + "\n", System.Drawing.Color.DarkBlue);
                        
                        if (getEditLockStatus)
                        {
                            if (dev_locked)
                            {
                                set_note("Configuration LOCKED", Color.Red);
                                // Only ever set true here; the start methods clear it, and
                                // wait_for_confighold asks before overwriting while it is set.
                                cf.appEditLocked = true;
                            }
                            else
                            {
                                set_note("Configuration Editable", Color.DarkGreen);
                            }
                        }
                        // Frames of at least 54 bytes carry a 24-bit little-endian RVN in bytes 19
                        // to 21 and a 32-byte name in bytes 22 to 53.
                        if (data.Length > 53)
                        {
                            uint rvn = (uint)data[19] + (uint)(data[20] << 8) + (uint)(data[21] << 16);
                            string nm = "";
                            for (byte x = 0; x < 32; x++)
                            {
                                nm += (char)(data[22 + x]);
                            }
                            nm = TrimNonAscii(nm);
                            nm = nm.Trim(' ');
                            set_note("Application Name: " + nm + " (RVN: " + rvn.ToString("X6") + ")", Color.DarkBlue);

                        }
                        // Raised last, after myDevice is complete, because wait_for_device reads
                        // myDevice as soon as it sees this flag.
                        cf.appstart = true;
                        break;
                    }

                case PacketType.BootStart:
                    cf.bootstart = true;
                    set_note("Rx: MCS Bootloader Started.", Color.Green);
                    break;

                case PacketType.Nack:
                    cf.nack = true;
                    set_note("Rx: NACK", Color.Green);
                    break;

                case PacketType.BootHold:
                    cf.bootheld = true;
                    set_note("Rx: Bootloader Holding...", Color.Green);
                    break;

                case PacketType.ConfigHold:

                    set_note("Rx: Config Holding...", Color.Green);
                    {
                        bool pre_upgrade_req = false;

                        // An unknown type or secondary boot version always forces the update
                        // prompt.
                        if (!myDevice.gotType)
                        {
                            pre_upgrade_req = true;
                        }
                        else if (!myDevice.gotSecVer)
                        {
                            pre_upgrade_req = true;
                        }
                        else
                        {
                            if (myDevice.Type == McsDevice.mcs_device.MCS32 && System.IO.File.Exists(mcs32_eHexFile))
                            {
                                // At upgrade version 0x105 a device one version behind counts as
                                // current: device 0x104 gives 0x105 > 0x105, which is false, while
                                // device 0x103 triggers the prompt. Other versions prompt whenever
                                // the device is lower at all.
                                if (mcs32_secboot_upg_ver == 0x105)
                                {
                                    if (mcs32_secboot_upg_ver > myDevice.SecBootVer+1)
                                    {
                                        pre_upgrade_req = true;
                                    }
                                }
                                else if (mcs32_secboot_upg_ver > myDevice.SecBootVer)
                                {
                                    pre_upgrade_req = true;
                                }
                                
                            }
                            if (myDevice.Type == McsDevice.mcs_device.MCS16 && System.IO.File.Exists(mcs16_eHexFile))
                            {
                                if (mcs16_secboot_upg_ver == 0x105)
                                {
                                    if (mcs16_secboot_upg_ver > myDevice.SecBootVer+1)
                                    {
                                        pre_upgrade_req = true;
                                    }
                                }
                                else if (mcs16_secboot_upg_ver > myDevice.SecBootVer)
                                {
                                    pre_upgrade_req = true;
                                }
                            }
                            if (myDevice.Type == McsDevice.mcs_device.MCS8 && System.IO.File.Exists(mcs8_eHexFile))
                            {
                                // For MCS8 the product byte decides instead of the version: any
                                // value other than 0xBB prompts. MCSH16 has no check here.
                                if (myDevice.SecBootProd != 0xBB)
                                {
                                    pre_upgrade_req = true;
                                }
                            }
                        }

                        if (pre_upgrade_req)
                        {
                            // Idle before the message, and configheld only after the checks, so
                            // the timer's wait_for_confighold never starts the transfer.
                            stage = com_seq.Idle;
                            MessageBox.Show("Your device requires an update. Please go the Help menu and select Firmware Update", "Firmware Upgrade Required", MessageBoxButtons.OK);
                        }
                    }
                    // Raised even when an update was requested, because the stage is already Idle
                    // by then and nothing polls this flag.
                    cf.configheld = true;

                    break;

                // Each DownConfig frame from the device acknowledges a page, which lets
                // dl_transfer send the next one.
                case PacketType.DownConfig:
                    
                    //Check for "Conack"
                    cf.conack = true;
                    
                    break;

                case PacketType.UpConfig:
                    // A page frame needs the type byte, a 2-byte page number and 256 data bytes;
                    // shorter frames are dropped.
                    if (data.Length < 3 + 256)
                    {
                        break;
                    }
                    // The page number is little-endian, and page n covers bytes n*256 to
                    // n*256+255; a page whose end would pass the 1 MiB buffer is dropped.
                    ushort recv_page = (ushort)(data[1] + (data[2] << 8));
                    if ((recv_page << 8) + 256 > ul_flash.Length)
                    {
                        break;
                    }
                    // Page 0 starts a new upload. It resets the in-order counter and fills the
                    // whole buffer with 0xFF so no bytes remain from an earlier upload, then is
                    // stored like any other page.
                    if(recv_page==0)
                    {
                        //We have the header
                        UL_Pages = (ushort)(data[3] + (data[4] << 8));
                        UL_Ptr = 1;
                        for(uint x=0;x<ul_flash.Length;x++)
                        {
                            ul_flash[x] = 0xFF;
                        }
                    }

                    for (ushort p = 0; p < 256; p++)
                    {
                        ul_flash[(recv_page << 8) + p] = data[3 + p];
                    }

                    progress((ushort)((UL_Pages >> 8) + 1), recv_page, "", ProgressBarTextStyle.Percent);
                    if(UL_Ptr == recv_page)
                    {
                        UL_Ptr++;
                    }

                    // With UL_Pages 0x0300 the final page is 4, and UL_Ptr reaches 5 only if pages
                    // 0 to 4 each arrived in order. A final page that arrives early does not
                    // complete the upload.
                    if (recv_page == ((UL_Pages >> 8) + 1) &&(UL_Ptr== ((UL_Pages>>8)+2)))
                    {
                        //This is the final page, and it was the next in sequence, so everything has been received!
                        cf.ul_done = true;
                        if(ul_completed!=null)
                        {
                            ul_completed();
                            break;
                        }
                    }

                    break;

                case PacketType.Stream:
                    break;

                case PacketType.DiagLoop:
                default:
                    set_note("Unknown Packet Received: 0x" + data[0].ToString("X2"), Color.Green);
                    break;
            }
        }

        /// <summary>
        /// The four timing helpers work in DateTime ticks of 100 ns and divide by
        /// TicksPerMillisecond, so elapsed and Watchdog both return milliseconds.
        /// </summary>
        public void reset_elapsed()
        {
            startTicks = System.DateTime.Now.Ticks;
        }

        public void reset_wdog()
        {
            WDog = System.DateTime.Now.Ticks;
        }

        public long elapsed()
        {
            return ((System.DateTime.Now.Ticks - startTicks) / System.TimeSpan.TicksPerMillisecond);
        }

        public long Watchdog()
        {
            return ((System.DateTime.Now.Ticks - WDog) / System.TimeSpan.TicksPerMillisecond);
        }

        /// <summary>
        /// Clears ul_done as well as the download flags, and starts the same wait_for_device step
        /// that downloads use, which also builds dl_data.
        /// </summary>
        public void upload_start()
        {
            myDevice = new aDevice();
            reset_elapsed();
            reset_wdog();
            if (!Timer1.Enabled)
            {
                Timer1.Enabled = true;
            }
            stage = com_seq.ul_Wait_for_device;
            resetMessage = false;
            cf.appstart = false;
            cf.appEditLocked = false;
            cf.bootstart = false;
            cf.bootheld = false;
            cf.configheld = false;
            cf.nack = false;
            cf.conack = false;
            cf.ul_done = false;

            byte[] to_send;
            to_send = new byte[1];
            to_send[0] = (byte)PacketType.USBPoll;
            // The USB poll goes out before the device reset, and both go out before the watchdog
            // is reset again, so the 3 s and 30 s limits count from after the sends.
            PacketLink.SendFrame(to_send);
            System.Console.WriteLine("Tx: USB Poll");

            send_device_reset();
            set_note("Waiting for MCS Controller...\n", Color.Black);
            reset_wdog();
        }
        

        public string download_desc;
        /// <summary>
        /// Desc is kept in download_desc and copied into the device record and history log only
        /// when the download completes.
        /// </summary>
        public void download_start(string Desc)
        {
            download_desc = Desc;
            reset_elapsed();
            reset_wdog();
            if (!Timer1.Enabled)
            {
                Timer1.Enabled = true;
            }
            stage = com_seq.dl_Wait_for_device;
            resetMessage = false;
            cf.appstart = false;
            cf.appEditLocked = false;
            cf.bootstart = false;
            cf.bootheld = false;
            cf.configheld = false;
            cf.nack = false;
            cf.conack = false;

            byte[] to_send;
            to_send = new byte[1];
            to_send[0] = (byte)PacketType.USBPoll;
            PacketLink.SendFrame(to_send);
            System.Console.WriteLine("Tx: USB Poll");

            send_device_reset();
            set_note("Waiting for MCS Controller...\n\n", Color.Black);
            reset_wdog();
        }

        /// <summary>
        /// The interval is 20 ms. stage starts as Idle, the enum's zero value, so ticks before a
        /// transfer starts do nothing.
        /// </summary>
        private void init_timer()
        {
            Timer1 = new System.Timers.Timer();
            Timer1.Enabled = true;
            Timer1.Interval = 20;
            Timer1.Elapsed += new System.Timers.ElapsedEventHandler(Timer1_Elapsed);
        }

        private void progress(uint size, uint Position, string Text, ProgressBarTextStyle Style)
        {
            if (upd_progress != null)
            {
                upd_progress(size, Position, Text, Style);
            }
        }
        
        //This function just sends the next page, no waiting.
        private string send_next_page(bool resend)
        {

            // Each frame is 259 bytes: the type, bytes 8 to 15 and 16 to 23 of the page address,
            // then 256 data bytes. The data bytes are zero-padded past the end of dl_data.
            byte[] to_send = new byte[259];
            uint i = 0;
            if (resend)
            {
                // Steps back to the start of the last page sent, a partial last page included, so
                // it is sent again.
                if (dl_ptr > 255)
                {
                    // For example, 0x0300 after a full page at 0x0200, or 0x0250 after a partial
                    // one, both return to 0x0200. Offsets of 255 or less are left unchanged.
                    dl_ptr = (dl_ptr - 1) & 0xFFFFFF00;
                }
            }

            for (i = 0; i < 259; i++)
            {
                to_send[i] = 0x00;
            }

            to_send[0] = (byte)PacketType.DownConfig;
            to_send[1] = (byte)(dl_ptr >> 8);
            to_send[2] = (byte)(dl_ptr >> 16);

            uint address = dl_ptr;
            for (i = 0; i < 256; i++)
            {
                if (dl_ptr < dl_data.Length)
                {
                    to_send[1 + 2 + i] = dl_data[dl_ptr++];
                }
            }
            PacketLink.SendFrame(to_send);

            // Convert.ToInt32 rounds the ratio to a whole percent, for example 0x0200 of 0x0400
            // bytes gives 50%.
            int position = System.Convert.ToInt32(System.Convert.ToDouble(dl_ptr) / System.Convert.ToDouble(dl_data.Length) * 100);
            string percent_done = string.Format("{0}%", position);
            string sectionText = percent_done;

            // The label comes from the last zone in list order whose Addr is below dl_ptr; if none
            // is below, only the percentage shows.
            foreach(nordatec.flash_zone z in dlZones)
            {
                if(dl_ptr > z.Addr)
                {
                    sectionText = z.Ident + " (" + percent_done + ")";
                }
            }

            progress((uint)dl_data.Length, dl_ptr, sectionText, ProgressBarTextStyle.Text);
            if (resend)
            {
                return("Tx: Resending Config Packet, Address: " + address.ToString("X6"));
            }
            else
            {
                return ("Tx: Sending Config Packet, Address: " + address.ToString("X6"));
            }
        }

        /// <summary>
        /// Called on every timer tick while waiting. After 3 s without AppStart it shows the reset
        /// hint once, and after 30 s it moves to Idle.
        /// </summary>
        private void wait_for_device(com_seq next_stage)
        {
            if (Watchdog() > 3000)
            {
                if (resetMessage == false)
                {
                    set_note("If using an RS485 cable, try cycling the MCS power or press reset.", Color.Red);
                    resetMessage = true;
                }
            }

            if (Watchdog() > 30000)
            {
                //Timeout.
                set_note("Timed out waiting for Device.", Color.Red);              
                stage = com_seq.Idle;
            }

            if (cf.appstart)
            {
                bool pre_upgrade_mcs32 = false;
                bool pre_upgrade_mcs16 = false;
                bool pre_upgrade_mcs8 = false;
                bool pre_upgrade_mcsh16 = false;
                bool forceReflash = false;

                if (GetForce != null)
                {
                    forceReflash = GetForce();
                }

                // Firmware is only added when the secondary boot version is known and at least
                // 0x104 and the type is known; otherwise all four flags stay false.
                if (myDevice.gotSecVer && myDevice.SecBootVer >= 0x104 && myDevice.gotType)
                {
                    if (myDevice.Type == McsDevice.mcs_device.MCS8)
                    {
                        if(forceReflash || ((myDevice.gotAppVer)&&(myDevice.AppVer<mcs8_app_upg_ver)))  
                        {
                           pre_upgrade_mcs8 = true;
                            myDevice.NewAppVer = mcs8_app_upg_ver;
                        }
                    }
                    else if (myDevice.Type == McsDevice.mcs_device.MCS16)
                    {
                        if (forceReflash || ((myDevice.gotAppVer) && (myDevice.AppVer < mcs16_app_upg_ver)))
                        {
                            pre_upgrade_mcs16 = true;
                            myDevice.NewAppVer = mcs16_app_upg_ver;
                        }
                    }
                    else if (myDevice.Type == McsDevice.mcs_device.MCS32)
                    {
                        if (forceReflash || ((myDevice.gotAppVer) && (myDevice.AppVer < mcs32_app_upg_ver)))
                        {
                            pre_upgrade_mcs32 = true;
                            myDevice.NewAppVer = mcs32_app_upg_ver;
                        }
                    }
                    else if (myDevice.Type == McsDevice.mcs_device.MCSH16)
                    {
                        if (forceReflash || ((myDevice.gotAppVer) && (myDevice.AppVer < mcsh16_app_upg_ver)))
                        {
                            pre_upgrade_mcsh16 = true;
                            myDevice.NewAppVer = mcsh16_app_upg_ver;
                        }
                    }
                }

                // The delegate's result is copied rather than kept, so later changes to the
                // returned array do not alter the data being sent.
                byte[] to_send = dl_data_src(false, pre_upgrade_mcs32, pre_upgrade_mcs16, pre_upgrade_mcs8, pre_upgrade_mcsh16);
                dlZones = dl_zone_src(true);

                dl_data = new byte[to_send.Length];
                System.Array.Copy(to_send, dl_data, to_send.Length);

                reset_wdog();
                reset_elapsed();
                // Cleared so that the next tick, now in the following stage, is not fed a stale
                // start.
                cf.appstart = false;
                send_config_hold();
                set_note("Tx: Requesting Configuration Hold.", Color.Blue);
                stage = next_stage;
            }
        }

        /// <summary>
        /// Allows 5 s from the configuration-hold request. Once the hold arrives, a locked device
        /// needs a Yes before the transfer begins.
        /// </summary>
        private void wait_for_confighold(com_seq next_stage)
        {
            if (Watchdog() > 5000)
            {
                //Timeout.
                set_note("Timed out waiting for Configuration Hold.", Color.Red);                
                stage = com_seq.Idle;
            }

            if (cf.configheld)
            { 
                bool allowTransfer = false;
                if(cf.appEditLocked)
                {
                    if (MessageBox.Show("This device has been edit-locked.\nAre you sure you want to overwrite?", "Device Edit Locked", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        allowTransfer = true;
                    }
                }
                else
                {
                    allowTransfer = true;
                }
                if (allowTransfer)
                {
                    reset_wdog();
                    stage = next_stage;
                    set_note("Starting Data Transfer...", Color.Black);

                    // Starting from offset 0 with conack already true makes the first dl_transfer
                    // tick send page 0 without waiting for an ack.
                    dl_ptr = 0;
                    cf.conack = true;
                }
                else
                {
                    if (comm_via_usb)
                    {
                        if (discon!=null)
                        {
                            discon();
                        }
                        set_note("Download Cancelled, Disconnecting...", Color.Green);
                    }
                    else
                    {
                        send_device_reset();
                        set_note("Download Cancelled, Resetting Device...", Color.Green);
                    }

                    // Both cancel paths end at Idle, and the transfer stage is never entered.
                    stage = com_seq.Idle;
                    reset_wdog();
                }
            }
        }

        /// <summary>
        /// Appends one CSV line to the history file under the Personal folder, adding a header row
        /// when the file is new. It then appends the same line plus the primary and secondary boot
        /// versions to a headerless file under LocalApplicationData. Write failures in either file
        /// are ignored. It returns the local time that was also written in UTC ISO 8601 form.
        /// </summary>
        private System.DateTime log_local()
        {
            string csvpath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "MCSCONFIG", "History.csv");
            string cust_csv = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MCS", "MCS History.csv");


            string titletext = "STAMP,DEVICESRL,DEVICETYPE,DEVICEAPPMAJOR,DEVICEAPPMINOR,UPDATEMAJOR,UPDATEMINOR,CONFIGNAME";
            string logstr = string.Empty;
            DateTime stamp = DateTime.Now;
            logstr += stamp.ToUniversalTime().ToString("o") + ",";
            logstr += myDevice.Serial + ",";
            logstr += myDevice.Type + ",";
            // Versions are split into major and minor columns, so AppVer 0x0203 is written as 2,3.
            logstr += (byte)(myDevice.AppVer >> 8) + ",";
            logstr += (byte)(myDevice.AppVer) + ",";
            logstr += (byte)(myDevice.NewAppVer >> 8) + ",";
            logstr += (byte)(myDevice.NewAppVer);
            logstr += ",";
            // Commas in the description become underscores so the line keeps its column count.
            myDevice.FileDesc = myDevice.FileDesc.Replace(",", "_");
            logstr += myDevice.FileDesc;

            try
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(cust_csv)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(cust_csv));
                }
                if (!System.IO.File.Exists(cust_csv))
                {
                    System.IO.File.AppendAllText(cust_csv, titletext + "\n");
                }
                System.IO.File.AppendAllText(cust_csv, logstr + "\n");

            }
            catch (Exception)
            {
            }
            logstr += "," + ((byte)(myDevice.PriBootVer >> 8)) + ",";
            logstr += ((byte)(myDevice.PriBootVer));
            logstr += "," + ((byte)(myDevice.SecBootVer >> 8)) + ",";
            logstr += ((byte)(myDevice.SecBootVer));
            try
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(csvpath)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(csvpath));
                }
                System.IO.File.AppendAllText(csvpath, logstr + "\n");

            }
            catch (Exception)
            {
            }
            return stamp;
        }

        //Write the next page of data. Occurs on every CONACK receipt.
        private void dl_transfer()
        {
            // Sends at most one page per tick and only after an acknowledgement; once dl_ptr
            // reaches the end, the next ack finishes the download.
            if (cf.conack == true)
            {
                if (dl_ptr < dl_data.Length)
                {
                    // Cleared before the send, so an ack that comes back at once is kept.
                    cf.conack = false;
                    send_next_page(false);
                    reset_wdog();
                }
                else
                {
                    myDevice.FileDesc = download_desc;

                    System.DateTime stamp = log_local();
                    if (SaveHist != null)
                    {
                        SaveHist(myDevice.Serial, stamp, download_desc);
                    }

                    if (comm_via_usb)
                    {
                        if (discon!=null)
                        {
                            discon();
                        }
                        // elapsed() counts milliseconds and the format pads it to at least five
                        // digits with group separators, so 12345 shows as 12,345.
                        set_note("Download Complete. (" + elapsed().ToString("00,000") + "secs), Disconnecting...", Color.Green);
                    }
                    else
                    {
                        send_device_reset();
                        set_note("Download Complete. (" + elapsed().ToString("00,000") + "secs), Resetting Device...", Color.Green);
                    }

                    stage = com_seq.Idle;
                    reset_wdog();
                }
            }
            // With no ack for more than 333 ms, the current page is resent, including right after
            // the last page when its ack is lost.
            if (Watchdog() > 333)
            {
                //Timeout
                cf.conack = false;
                send_next_page(true);
                reset_wdog();                
            }
        }

        private void Timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disabling the timer for the duration of a step keeps further ticks from starting
            // another step before this one returns; it is re-enabled at the end.
            Timer1.Enabled = false;
            switch (stage)
            {
                case com_seq.dl_Wait_for_device:
                    wait_for_device(com_seq.dl_wait_for_confighold);
                    break;
                case com_seq.dl_wait_for_confighold:
                    wait_for_confighold(com_seq.dl_transfer);
                    break;
                case com_seq.ul_Wait_for_device:
                    wait_for_device(com_seq.ul_wait_for_confighold);
                    break;
                case com_seq.ul_wait_for_confighold:
                    wait_for_confighold(com_seq.ul_transfer);
                    break;
                case com_seq.dl_transfer:
                    dl_transfer();
                    break;
                // The upload request goes out once, and the next stage only waits for the receive
                // handler to set ul_done.
                case com_seq.ul_transfer:
                    send_getmem_req();
                    stage = com_seq.ul_wait_for_transfer;
                    reset_wdog();
                    break;
                case com_seq.ul_wait_for_transfer:
                    {
                        if (cf.ul_done)
                        {
                            stage = com_seq.Idle;
                            if (comm_via_usb)
                            {
                                if (discon!=null)
                                {
                                    discon();
                                }
                                set_note("Upload Complete. (" + elapsed().ToString("00,000") + "secs), Disconnecting...", Color.Green);
                            }
                            else
                            {
                                send_device_reset();
                                set_note("Upload Complete. (" + elapsed().ToString("00,000") + "secs), Requesting device reset...", Color.Green);
                            }
                        }
                        break;
                    }
                case com_seq.Idle:
                    break;
            }
            Timer1.Enabled = true;
        }

        /// <summary>
        /// The upload buffer is allocated once at full flash size and reused; page 0 of each upload
        /// refills it.
        /// </summary>
        public mcs_config_comms()
        {
            PacketLink = new PacketSerial();
            PacketLink.PacketHandler = new PacketSerial.rx_handler(this.handle_rx_pkt);
            ul_flash = new byte[mcs_flash_size];

            init_timer();
        }

    }
}
