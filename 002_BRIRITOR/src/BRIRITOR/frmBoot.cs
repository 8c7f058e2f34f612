/*
 * Loads an eHex image into a 512 kB memory copy and uploads its encrypted lines to a device
 * bootloader over a serial link, showing progress on three 0–1000 bars and a colour-coded log. The
 * constructor parses the command line, calls load_ehex and checks the image's customer and product
 * codes; Upload or auto mode then moves prog_seq out of idle. timer1_Tick runs the sequence one
 * step per tick: open the port, pulse RTS as a reset, request system info, check the connected
 * bootloader against the image, erase NVM, erase flash, then send blocks built by prep_send_list
 * and log the result. handle_packet is the SerialPacket receive callback and may run off the UI
 * thread, so every UI update it makes goes through Invoke. It reports replies to the sequence by
 * setting pkt_event bits and filling TargetBoot, and during programming it moves enc_send_ptr
 * forward and sends the next block itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Management;
using System.Timers;
using System.Deployment.Application;
using System.Xml;
using System.Reflection;
using System.ComponentModel;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Net;
using System.Net.NetworkInformation;
using System.Drawing;

namespace BRIRITOR
{
    public partial class frmBoot : Form
    {
        /// <summary>
        /// Dialog that close_rst closes, marshalling the call to the dialog's own thread when
        /// needed.
        /// </summary>
        frmDlg RstMsg;
        static ArrayList stringList = new ArrayList();

        // Bootloader Command Types
        public const byte cPkt_Nack = 0x09;
        /// <summary>
        /// Erase progress report from the device: handle_packet reads a little-endian address from
        /// bytes 1..4 and turns it into the erase bar position.
        /// </summary>
        public const byte cPkt_Erase_Prog = 0x1F;
        /// <summary>
        /// Type byte of each outgoing program block built by send_pgm_pkt.
        /// </summary>
        public const byte cPkt_PgmBlock = 0x20;
        /// <summary>
        /// Device reply to a program block: byte 1 is a log code and bytes 2..5 are the
        /// little-endian address being acknowledged.
        /// </summary>
        public const byte cPkt_PgmAck = 0x21;
        /// <summary>
        /// Sent alone as a one-byte packet by the sysinfo_request state.
        /// </summary>
        public const byte cPkt_SysInfoReq = 0x22;
        public const byte cPkt_AppInfo = 0x23;
        /// <summary>
        /// Old-style identity reply; its cust, prod, version, time and date sit at fixed offsets
        /// from byte 9 onward.
        /// </summary>
        public const byte cPkt_BootInfo = 0x24;
        public const byte cPkt_EraseNVM_Req = 0x25;
        public const byte cPkt_EraseNVM_Ack = 0x26;
        /// <summary>
        /// Followed by a 4-byte start address and a 4-byte end address, both little-endian, for a
        /// 9-byte packet.
        /// </summary>
        public const byte cPkt_EraseFlash = 0x27;
        public const byte cPkt_EraseAck = 0x28;
        /// <summary>
        /// Used in both directions: the host sends it to ask the bootloader to stay active, and the
        /// device sends it back to confirm.
        /// </summary>
        public const byte cPkt_BootHold = 0x29;
        /// <summary>
        /// Sent by the device when its bootloader starts; handle_packet may answer it with a hold
        /// request and restart the info exchange.
        /// </summary>
        public const byte cPkt_BootStart = 0x2A;
        public const byte cPkt_AppStart = 0x2B;
        public const byte cPkt_ConfigHold = 0x2C;
        public const byte cPkt_DiagLoop = 0x2D;
        /// <summary>
        /// New-style identity reply; byte 1 carries the layout version that handle_packet switches
        /// on.
        /// </summary>
        public const byte cPkt_SysInfo = 0x2E;
        /// <summary>
        /// Followed by the 4-byte little-endian serial number.
        /// </summary>
        public const byte cPkt_ProgramSerial = 0x2F;

        // Log Message Bytes
        public const byte cLog_PgmStart = 0;
        /// <summary>
        /// Codes carried in byte 1 of a cPkt_PgmAck; handle_packet ignores these two and moves
        /// programming forward only on code 2, the same type id send_next_enc_pkt puts in each
        /// block.
        /// </summary>
        public const byte cLog_Test = 1;
        public const byte cLog_PgmComplete = 0xFF;

        // Line states of the loaded image
        public enum line_states
        {
            /// <summary>
            /// One state per 16-byte line of UpdateInfo.lines. load_ehex marks [L] lines as loaded
            /// and [E] lines as encrypted, and only lines marked encrypted are picked up by
            /// prep_send_list and flagged by get_pages.
            /// </summary>
            unloaded = 0,
            loaded = 1,
            encrypted = 2,
            boot = 3,
            sysinfo = 4,
            invalid = 5,
            nvm = 6,
        }

        /// <summary>
        /// Lets close_app and close_rst post themselves back onto the owning thread through
        /// BeginInvoke.
        /// </summary>
        private delegate void SetVoidCallback();

        // Programming State Machine 
        private enum prg_seq
        {
            /// <summary>
            /// In idle each tick zeroes the link bar and closes an open port; button2_Click starts
            /// a run only from this state.
            /// </summary>
            idle = 0,
            /// <summary>
            /// Entry point of a run, set by button2_Click, auto_mode_choice or a retry after
            /// failure.
            /// </summary>
            open_serial = 1,
            pulse_on = 2,
            pulse_off = 3,
            /// <summary>
            /// Resets the sysinfo timer and retry count; handle_packet also jumps back here when
            /// the bootloader restarts mid-run.
            /// </summary>
            sysinfo_setup = 6,
            sysinfo_request = 7,
            sysinfo_wait = 8,
            sysinfo_valid_new = 9,
            sysinfo_valid_old = 10,
            nvm_erase_setup = 11,
            nvm_erase_request = 12,
            nvm_erase_wait = 13,
            pgm_serial = 15,
            pgm_serial_wait = 16,
            app_erase_setup = 20,
            app_erase_request = 21,
            app_erase_wait = 22,
            flash_pgm_setup = 30,
            flash_pgm_wait = 35,
            /// <summary>
            /// seq36..seq39 are an ack window after each block: the tick walks 36, 37, 38, 39 and
            /// back to flash_pgm_wait, and handle_packet accepts an ack only while the state is 36,
            /// 37 or 38. The tick moves through them by adding 1, so the four values must stay
            /// consecutive.
            /// </summary>
            seq36 = 36,
            seq37 = 37,
            seq38 = 38,
            seq39 = 39,
            /// <summary>
            /// handle_packet treats a state strictly between sysinfo_setup and seq_complete as an
            /// active run when a bootloader start arrives, so the numeric order of these values is
            /// part of the logic.
            /// </summary>
            seq_complete = 100,
            /// <summary>
            /// boothold_setup passes straight on to app_erase_setup, so the tick does not enter the
            /// hold request and wait states from here.
            /// </summary>
            boothold_setup = 101,
            boothold_request = 102,
            boothold_wait = 103,
        }
        /// <summary>
        /// Static and read or written by both the timer tick on the UI thread and handle_packet.
        /// </summary>
        private static prg_seq prog_seq = prg_seq.idle;
        /// <summary>
        /// Port name built from a -P argument ("-P3" gives "com3") and passed to pkt.open_sp1; it
        /// stays empty when no -P is given.
        /// </summary>
        private static string arg_port = "";
        /// <summary>
        /// Set by -A: hides the manual controls, shows the mode chooser on load and closes the form
        /// when programming ends.
        /// </summary>
        public bool auto_prog = false;

        // UpdateInfo Structure
        private class UpdateInfo
        {
            /// <summary>
            /// Whole image indexed by the address written in the file; bytes not loaded stay 0xFF.
            /// </summary>
            public Byte[] data;
            /// <summary>
            /// One entry per 16 bytes of data, so index = address / 0x10.
            /// </summary>
            public line_states[] lines;
            public Byte AppCust;
            public Byte AppProd;
            public Byte BootCust;
            public Byte BootProd;
            public Byte AppMajor;
            public Byte AppMinor;
            public string Date;
            public string Time;
            /// <summary>
            /// -1 until an option line at address 4 or the located system information block
            /// supplies a version.
            /// </summary>
            public int SysVer;
            public sysinfo.product_info app_pi;
            public sysinfo.product_info priboot_pi;
            public sysinfo.product_info secboot_pi;

            /// <summary>
            /// Size is in bytes and should be a multiple of 16; with 0x80000 there are 0x8000 line
            /// entries. secboot_pi and priboot_pi stay null until UpdateBootPi runs.
            /// </summary>
            public UpdateInfo(uint Size)
            {
                data = new Byte[Size];
                lines = new line_states[Size / 0x10];
                AppCust = 0;
                AppProd = 0;
                BootCust = 0;
                BootProd = 0;
                AppMajor = 0;
                AppMinor = 0;
                // Placeholders sized like the 11-character date and 8-character time read from the
                // file and from the device.
                Date = new string(' ', 11);
                Time = new string(' ', 8);
                SysVer = -1;
                app_pi = new sysinfo.product_info();
                Erase();
            }

            /// <summary>
            /// The app's host is taken as the primary boot. If that product names a host of its own
            /// (neither host id is 0xFF), it becomes the secondary boot and its host becomes the
            /// primary boot. A non-null secboot_pi moves the erase and program start to the
            /// secondary boot's Start.
            /// A boot image names no host: it is its own primary boot.
            /// </summary>
            public void UpdateBootPi(sysinfo si)
            {
                // Cleared first so a secondary boot found for an earlier image does not carry over
                // to this one.
                secboot_pi = null;
                priboot_pi = si.get_prod(app_pi.HostCust, app_pi.HostProd) ?? app_pi;
                if((priboot_pi.HostCust != 0xFF) && (priboot_pi.HostProd != 0xFF))
                {
                    secboot_pi = priboot_pi;
                    // Example: app names host H1 and H1 names host H2; secboot_pi becomes H1,
                    // whose Start moves the erase start, and priboot_pi becomes H2, whose ids
                    // load_ehex compares with the bootloader.
                    priboot_pi = si.get_prod(secboot_pi.HostCust, secboot_pi.HostProd);
                }
            }

            /// <summary>
            /// Returns the image to its unloaded state: every line unloaded and every byte 0xFF,
            /// the erased-flash value, so untouched areas send as blank.
            /// </summary>
            public void Erase()
            {
                for(uint i = 0; i < (data.Length / 0x10); i++)
                {
                    lines[i] = line_states.unloaded;
                    for(UInt32 j = 0; j < 0x10; j++) { data[(i * 0x10) + j] = 0xFF; }
                }
            }
        }

        // Single 1kB or 2kB page structure
        public struct page_bfr
        {
            /// <summary>
            /// Row per 128-byte packet; column 128 is a bitmask with bit j set when line j of that
            /// packet is encrypted.
            /// </summary>
            public byte[,] data;    // 128B + 1 per-pkt attributes
            public int page_pkts;   // number of packets: 8 or 16
            /// <summary>
            /// Size is a packet count, not a byte count: 8 packets make a 1 kB page and 16 make 2
            /// kB.
            /// </summary>
            public page_bfr(int Size) { data = new byte[Size, 129]; page_pkts = Size; }
        };
        private const byte ver_high = 1;
        private const byte ver_low  = 0;
        /// <summary>
        /// Number of extra sysinfo requests after the first; also the divisor for the link bar.
        /// </summary>
        private const byte connect_retries = 15;

        // Events Sources from Receive Pkt Engine
        private UInt16 pkt_event;
        /// <summary>
        /// Each flag is set by handle_packet when its reply arrives and cleared by the state
        /// machine with the matching mask just before the request that expects it, so a reply left
        /// over from an earlier attempt is not counted.
        /// </summary>
        private const UInt16 pe_boot_info = 0x1;
        private const UInt16 pe_app_info = 0x2;
        private const UInt16 pe_nvm_erase_ack = 0x4;
        private const UInt16 pe_flash_erase_ack = 0x8;
        private const UInt16 pe_sys_info = 0x10;
        private const UInt16 pe_bootheld = 0x20;
        /// <summary>
        /// Each mask is the complement of its flag, e.g. 0xFFFE is ~0x0001, so &amp;= clears only
        /// that bit and keeps the others.
        /// </summary>
        private const UInt16 pe_boot_info_mask = 0xFFFE;
        private const UInt16 pe_app_info_mask = 0xFFFD;
        private const UInt16 pe_nvm_erase_ack_mask = 0xFFFB;
        private const UInt16 pe_flash_erase_ack_mask = 0xFFF7;
        private const UInt16 pe_sys_info_mask = 0xFFEF;
        private const UInt16 pe_bootheld_mask = 0xFFDF;

        /// <summary>
        /// Tick count taken when auto_mode_choice starts a run.
        /// </summary>
        private long auto_start_time;

        /// <summary>
        /// Identity of the connected bootloader, filled by handle_packet from a BootInfo or SysInfo
        /// reply; Serial 0xFFFFFFFF marks that no serial was reported.
        /// </summary>
        private struct target_info_t
        {
            public byte Cust;
            public byte Prod;
            public bool GotVer;
            public byte Major;
            public byte Minor;
            public string Time;
            public string Date;
            public string PID;
            public uint Serial;
            public byte[] AppData;
            /// <summary>
            /// Only filled by SysInfo version 7; other replies set it to null.
            /// </summary>
            public byte[] SecBootData;
        };

        /// <summary>
        /// The constructor only records a failure here; Form1_Load closes the form once it is
        /// loading.
        /// </summary>
        private bool load_close = false;

        /// <summary>
        /// 8 packets × 128 bytes = 1024 bytes per page; 16 × 128 = 2048 for pkts_2k.
        /// </summary>
        private const byte pkts_1k      = 8;
        private const byte pkts_2k      = 16;
        private const byte pkt_trf_size = 128;
        private const byte pkt_trf_enc  = 0x01;
        private const byte pkt_trf      = 0x81;
        private const string xml_file   = "last_source";
        private const string xml_seld   = "send_encrypted_loaded_data";
        private const string xml_suld   = "send_unencrypted_loaded_data";
        private const string xml_blank  = "send_blank_unloaded_data";
        private const string xml_block  = "block_size";
        private const string xml_comm   = "last_comm_port";

        /// <summary>
        /// Largest encrypted block prep_send_list builds. Blocks grow in 16-byte lines while size +
        /// 16 stays within it, so 128 gives up to 8 lines and a value that is not a multiple of 16
        /// caps blocks at the multiple below it.
        /// </summary>
        public byte block_size = 128;
        /// <summary>
        /// While true, each cPkt_BootStart from the device is answered at once with a
        /// cPkt_BootHold; load_ehex sets it on a good load.
        /// </summary>
        public bool boot_hold = true;

        private target_info_t TargetBoot;
        /// <summary>
        /// Serial packet engine; its RxPacket callback is handle_packet and its RTS line serves as
        /// the reset pulse.
        /// </summary>
        public SerialPacket pkt;
        private const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Product table used for lookups; load_ehex and timer1_Tick have locals named si, so they
        /// reach this field as this.si.
        /// </summary>
        sysinfo si = new sysinfo(); // sysinfo instantiation 
        /// <summary>
        /// Raw bytes waiting to be handed to the packet engine by DisplayText.
        /// </summary>
        List<byte> rx_byte_buffer = new List<byte>();
        /// <summary>
        /// Set by UpdateRequest; button2_Click then restarts the application instead of starting a
        /// run.
        /// </summary>
        private bool inhibit_for_restart = false;

        /// <summary>
        /// 512 kB image of the loaded file, 0x8000 lines of 16 bytes.
        /// </summary>
        UpdateInfo appFlash;
        string app_guid = "";

        /// <summary>
        /// Sum of all block sizes from prep_send_list, appended to every program packet.
        /// </summary>
        private uint TotalEncBytesToSend;
        /// <summary>
        /// Set by send_next_enc_pkt when no block is left; flash_pgm_wait then moves to
        /// seq_complete.
        /// </summary>
        private bool enc_sent = false;
        /// <summary>
        /// Index of the block awaiting its ack; only handle_packet moves it forward, so a block is
        /// resent until its ack arrives in the window.
        /// </summary>
        private uint enc_send_ptr = 0;
        /// <summary>
        /// Start address of the block last sent; an ack counts only if its address equals this.
        /// </summary>
        uint ack_addr = 0;

        page_bfr page_1k = new page_bfr(pkts_1k);
        page_bfr page_2k = new page_bfr(pkts_2k);

        /// <summary>
        /// Start of programming; ack log lines show milliseconds since this point.
        /// </summary>
        private long startTicks;

        /// <summary>
        /// Parallel lists: entry i of each holds the start address and byte size of block i.
        /// </summary>
        ArrayList enc_send_list_start = new ArrayList();
        ArrayList enc_send_list_size = new ArrayList();
        /// <summary>
        /// nvm_tmr, erase_tmr and sys_tmr count timer1 ticks. The designer sets no Interval, so the
        /// Windows Forms default of 100 ms applies, and each tick also includes the handler's own
        /// run time.
        /// </summary>
        private UInt16 nvm_tmr;
        private UInt16 erase_tmr;
        private UInt16 sys_tmr;
        private UInt16 retry_counter;
        /// <summary>
        /// New value for each attempt to open the port.
        /// </summary>
        private Guid g_session;
        /// <summary>
        /// Cleared when the link is made; chooses whether log_local writes the device app columns
        /// or blanks them.
        /// </summary>
        private bool got_new_app_info;
        /// <summary>
        /// Tick count at the start of the reset pulse.
        /// </summary>
        private long ticks;

        const int SB_VERT = 0x1;
        /// <summary>
        /// Rich edit message that sets the scroll position from a POINT; 1246 is WM_USER (0x400) +
        /// 222.
        /// </summary>
        const int EM_SETSCROLLPOS = 1246;

        uint wsMessageNumber;

        /// <summary>
        /// Progress message shape with a type, a session id and a value.
        /// </summary>
        public class wsProgMsg {
            public string Type;
            public Guid Session;
            public UInt16 Value;
        }

        /// <summary>
        /// Operator details carried by wsMsg.
        /// </summary>
        public class wsUser
        {
            public uint OPID;
            public string QCID;
            public string first;
            public string last;

            public wsUser(uint anOPID, string aFirst, string aLast, string aQCID)
            { OPID = anOPID; QCID = aQCID; first = aFirst; last = aLast; }
        }

        public class wsMsg
        {
            public wsUser user;
            public Guid guid;
            public string pcid;
            public string uid;
            public uint msgNum;
            public DateTime stamp;
            public object msgObj;

            /// <summary>
            /// Stamps the message with the machine name, the current Windows user and local time;
            /// an InstanceGuid that does not parse falls back to a default Guid instead of
            /// throwing.
            /// </summary>
            public wsMsg(wsUser aUser, uint MessageNumber, object MessageObject, string InstanceGuid)
            {
                user = aUser;
                pcid = Environment.MachineName;
                uid = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                stamp = DateTime.Now;
                msgNum = MessageNumber;
                msgObj = MessageObject;
                try
                {
                    guid = new Guid(InstanceGuid);
                }
                catch
                {
                    guid = new Guid();
                }
            }
        }

        /// <summary>
        /// Pairs a message id with any payload; Form1_FormClosing builds one for its status
        /// message.
        /// </summary>
        public class wsMsgType
        {
            public string id;
            public object obj;

            public wsMsgType(string ID, object Obj)
            {
                id = ID;
                obj = Obj;
            }
        }

        /// <summary>
        /// Only records that a restart is needed; the next Upload click shows a notice and restarts
        /// the application.
        /// </summary>
        public void UpdateRequest(Version NewVer)
        {
            inhibit_for_restart = true;
        }

        /// <summary>
        /// Everything that needs the file is done here, before the window exists; any failure shows
        /// a message, sets load_close and returns early, leaving later setup such as the packet
        /// engine undone.
        /// </summary>
        public frmBoot(string[] Args)
        {
            InitializeComponent();

            // modify the window title to show version
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Appends the assembly version to the designer title.
            this.Text += (" " + v.ToString());

            // Hides and undocks the port list so the log and progress area take the form's width.
            listBox1.Visible = false;
            listBox1.Dock = DockStyle.None;
            rtb1.Width = this.Width - 30;
            this.Width = 530;

            // 0x80000 bytes = 512 kB image with 0x8000 line states.
            appFlash = new UpdateInfo(0x80000);

            // handle arguments, filenames generally have spaces in them, so try to make sense of it...
            // assume 1st arg is a filename
            // if args 2 and 3 start with a dash, look for port & auto prog
            // else put them togetger and concatenate, openfiledialog usually adds quotes around file names.
            // will just add a space back in as close as approximants to reproduce the original filename.

            string[] my_args = new string[Args.Length];
            // Every slot starts as an empty string, so slots not filled by the merge below read as
            // "" and are skipped later.
            for (int i = 0; i < Args.Length; i++)
            { my_args[i] = ""; }
            // Counts the entries actually filled after merging.
            UInt32 my_arg_idx = 0;

            // Example: Args {"C:\My", "File.ehex", "-P3", "-A"} merges to {"C:\My File.ehex",
            // "-P3", "-A", ""} with my_arg_idx = 3.
            for (int i = 0; i < Args.Length; i++)
            {
                if (i == 0) my_args[my_arg_idx++] = Args[i];
                else
                {
                    // Only arguments starting with an upper-case -P or -A begin a new entry;
                    // anything else, including lower-case -p or -a, is appended with a space to
                    // the previous entry.
                    if ((Args[i][0] == '-') && ((Args[i][1] == 'P') || (Args[i][1] == 'A'))) my_args[my_arg_idx++] = Args[i];
                    else my_args[my_arg_idx - 1] += (" " + Args[i]);
                }
            }

            // my_args has as many slots as Args, so this is reached only when no arguments were
            // given.
            if (my_args.Length < 1)
            {
                MessageBox.Show("Invalid Source File, no arguments passed");
                load_close = true;
                return;
            }


            if (!System.IO.File.Exists(my_args[0]))
            {
                MessageBox.Show("Invalid Source File, Cannot Find: " + my_args[0]);
                load_close = true;
                return;
            }

            // Parses the file into appFlash; a load error leaves the image erased and the ids at
            // their earlier values.
            load_ehex(my_args[0]);

            // The image must report customer code 0, read from an option line or from the located
            // system information block.
            if (appFlash.AppCust != 0x00)
            {
                MessageBox.Show("Invalid Source, did not identify as GALLATRO Device: " + my_args[0]);
                load_close = true;
                return;
            }

            // Only three product codes are accepted; any other stops the application before the
            // window opens.
            if ((appFlash.AppProd != 23) && (appFlash.AppProd != 121) && (appFlash.AppProd != 185))
            {
                MessageBox.Show("Invalid Source, did not identify as MCS-8/16/32 Device: " + my_args[0]);
                load_close = true;
                return;
            }

            // last, but not least .. process any other command line options

            if (my_arg_idx > 1)
            {
                // Scans every slot, including unfilled empty ones, which the Length check skips.
                for (int i = 1; i < my_args.Length; i++)
                {
                    if (my_args[i].Length > 0 && my_args[i][0] == '-')
                    {
                        switch (my_args[i][1])
                        {
                            case 'P':
                            case 'p':
                                // "-P3" gives arg_port "com3"; a bare "-P" leaves arg_port
                                // unchanged.
                                if (my_args[i].Length > 2)
                                {
                                    arg_port = "com" + my_args[i].Substring(2, my_args[i].Length - 2);
                                }
                                break;
                            case 'A':
                            case 'a':
                                // Any argument after the file name is enough to get past the check
                                // below, but only -A switches to automatic mode.
                                auto_prog = true;
                                break;
                            default: break;
                        }
                    }
                }
            }
            else
            {
                // Reached with just a file name: a port argument is required and the form closes.
                MessageBox.Show("Arguments Missing. Specify File, Port");
                load_close = true;
                return;
            }


            // special stuff for auto prog
            if (auto_prog)
            {
                // simply remove the features the end user will not need
                btnLoad.Visible = false;
                // In automatic mode the run is started by auto_mode_choice, so the manual buttons
                // and menu are removed.
                btnUpload.Visible = false;
                menuStrip1.Visible = false;
                this.Width = 548;

            }

            // initialize the progress bar states (they default to Normal, sometimes we need different colors)
            // Erase is a yellow/red warning bar, connect is just a green bar, used for programming and other steady state things

            ModifyProgressBarColor.SetState(pb_erase, 2);
            ModifyProgressBarColor.SetState(pb_connect, 3);

            // reset the bars to initial conditions
            upd_conn(0);

            // instantiate and assign the callbacks for openning serial port pkt engine
            pkt = new SerialPacket();
            // handle_packet gets each complete received packet; sent_packet is the transmit
            // callback and does nothing.
            pkt.RxPacket = new SerialPacket.pkt_data(handle_packet);
            pkt.TxPacket = new SerialPacket.pkt_data(sent_packet);
            // Pin changes are used only for the external button log line.
            pkt.PinChanged += new SerialPinChangedEventHandler(Pkt_PinChanged);
            menuStrip1.BackColor = Color.Blue;
            // Replaces the whole title, including the version and any product text added earlier,
            // with the product name.
            this.Text = Application.ProductName.ToString();

        }

        /// <summary>
        /// Logs a button press when CTS changes and is now asserted; a release only changes CTS and
        /// logs nothing.
        /// </summary>
        private void Pkt_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // detect the diag/cts button, this button serves as both a dignostic loopback req and a bootloader hold req
            // when the button is pressed, the bootload hold request mode is used, same function as Pulse, since the diag
            // loopback req has no meaning if the device is already in bootload mode.

            if (e.EventType == SerialPinChange.CtsChanged && pkt.IsClearToSend())
            {
                rtb_add("External Button Pressed", Color.DarkBlue);
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            
            // Closes here, after the constructor has finished, when it recorded an argument or
            // file failure.
            if (load_close)
            {
                this.Close();
                return;
            }

            if (auto_prog)
            {
                // Shows the connection chooser before the form's first tick can see a run start.
                auto_mode_choice();
            }
        }

        /// <summary>
        /// Hosts a WPF ModeCtrl in an ElementHost on a borderless, centred 765×170 form shown
        /// modally; the control's res field after the dialog closes picks the path.
        /// </summary>
        private void auto_mode_choice()
        {
            Form focus_form = new Form();
            ModeCtrl elhost_update = new ModeCtrl();
            elhost_update.FormsWindow = focus_form;
            System.Windows.Forms.Integration.ElementHost elHost = new System.Windows.Forms.Integration.ElementHost();
            elHost.Location = new System.Drawing.Point(0, 0);
            elHost.Name = "elementHost1";
            elHost.Size = new System.Drawing.Size(765, 170);
            elHost.Text = "elementHost1";
            elHost.Child = elhost_update;
            focus_form.Width = 765;
            focus_form.Height = 170;
            focus_form.FormBorderStyle = FormBorderStyle.None;
            focus_form.StartPosition = FormStartPosition.CenterScreen;
            focus_form.BackColor = Color.Black;
            focus_form.Controls.Add(elHost);

            try
            {
                focus_form.ShowDialog();
                // Both USB and RS485 start a run at open_serial; they differ only in the
                // instruction about when to reset the device.
                if (elhost_update.res == ModeCtrl.Selection.USB)
                {
                    MessageBox.Show("Please press and hold the Diagnostic button while resetting/powering the MCS device, THEN click OK.");
                    prog_seq = prg_seq.open_serial;
                    auto_start_time = System.DateTime.Now.Ticks;
                }
                else if (elhost_update.res == ModeCtrl.Selection.RS485)
                {
                    MessageBox.Show("Click OK, THEN immediatly reset or cycle the power on the MCS device.");
                    prog_seq = prg_seq.open_serial;
                    auto_start_time = System.DateTime.Now.Ticks;
                }
                else
                {
                    // Any other result, including closing the chooser without a choice, closes the
                    // application.
                    Close();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        // -----------------------------------------------------------------------
        private string kb(uint value)
        {
            // return a kb equivalent
            return ((value / 1024).ToString() + " kB");
        }

        // -----------------------------------------------------------------------
        private void add_stat(string desc, uint value, uint total)
        {
            // Example: value 3072 of total 8192 gives 307200 / 8192 = 37.5, shown as "37.5%"; a
            // total of 0 gives an infinite or NaN percentage rather than an exception.
            float per;
            per = value * 100;
            per /= total;

            // The kB column uses integer division, so 1535 bytes shows as "1 kB".
            rtb_add(desc + "\t" + value.ToString() + " B \t\t" + kb(value) + " \t" + per.ToString("00.0") + "%", Color.Black);
        }

        // -----------------------------------------------------------------------
        private void rtb_add_do(string text, Color line_col){
            // After appending text plus a newline, the last line is empty, so Lines.Length - 2 is
            // the line just added; it is selected and given the requested colour.
            rtb1.AppendText(text + "\n");

            rtb1.SelectionStart = rtb1.GetFirstCharIndexFromLine(rtb1.Lines.Length-2);
            rtb1.SelectionLength = rtb1.Lines[rtb1.Lines.Length-2].Length;
            rtb1.SelectionColor = line_col;
        }
        private void rtb_add(string text, Color line_col)
        {
            // Invoke runs synchronously, so a caller on the serial thread waits until the line is
            // on screen.
            if (rtb1.InvokeRequired == true) { 
                // in the event the rtb is being updated from
                // anything other than the main thread, the we
                // need to change this routine a bit
                rtb1.Invoke(new MethodInvoker(delegate {
                    rtb_add_do(text, line_col);
                }));
            }
            else
            {
                rtb_add_do(text, line_col);
            }
        }
        // ------------------------------------------------------------------------
        private void rtbv(string text, Color line_col)
        {
            // Verbose-only lines; the menu item has CheckOnClick set, so the user can toggle it
            // during a run.
            if (tsmi_verbose.Checked)  rtb_add(text, line_col);
        }

        // ------------------------------------------------------------------------
        public void ShowAutoClosingMessageBox(string message, string caption, int Timeout)
        {
            // A one-shot pool-thread timer finds a window whose caption matches and posts WM_CLOSE
            // to it; MessageBox.Show blocks the caller until the box is closed by the user or by
            // the timer. Timeout is in milliseconds.
            System.Timers.Timer TimeoutTimer = new System.Timers.Timer(Timeout)
            {
                AutoReset = false
            };
            TimeoutTimer.Elapsed += delegate
            {
                IntPtr w = FindWindowByCaption(IntPtr.Zero, caption);

                if (w.ToInt32() != 0)
                {
                    PostMessage(w, WM_CLOSE, 0, 0);
                }
            };
            TimeoutTimer.Enabled = true;

            MessageBox.Show(message, caption);
        }

        // ------------------------------------------------------------------------
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("user32.Dll")]
        private static extern int PostMessage(IntPtr hWnd, UInt32 msg, int wParam, int lParam);

        // --------------------------------------------------------------------------------------
        public void upd_pb(ProgressBar pbar, UInt32 Progression)
        {
            try
            {
                // Maximum is raised to 1001 so the value can be set one step past the target
                // before settling on it; a Progression above 1000 makes the first assignment
                // throw, which is shown in a message box.
                pbar.Maximum = 1001;
                pbar.Value = (int)Progression + 1;
                pbar.Value = (int)Progression;
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }

        // --------------------------------------------------------------------------------------
        public void upd_prog(UInt32 Progression)
        {
            // upd_prog, upd_erase and upd_conn share one pattern: they run upd_pb on the bar's
            // owning thread, invoking synchronously when called from another thread.
            if (pb_program.InvokeRequired == true)
            {      
                // in the event the progress bar is being updated from
                // anything other than the main thread, the we
                // need to change this routine a bit
                pb_program.Invoke(new MethodInvoker(delegate {
                    upd_pb(pb_program, Progression);
                }));
            }
            else
            {
                upd_pb(pb_program, Progression);
            }
        }

        // --------------------------------------------------------------------------------------
        public void upd_erase(UInt32 Progression)
        {
            if (pb_erase.InvokeRequired == true)
            {
                // in the event the progress bar is being updated from
                // anything other than the main thread, the we
                // need to change this routine a bit
                pb_erase.Invoke(new MethodInvoker(delegate {
                    upd_pb(pb_erase, Progression);
                }));
            }
            else
            {
                upd_pb(pb_erase, Progression);
            }
        }

        // --------------------------------------------------------------------------------------
        public void upd_conn(UInt32 Progression)
        {
            if (pb_connect.InvokeRequired == true)
            {
                // in the event the progress bar is being updated from
                // anything other than the main thread, the we
                // need to change this routine a bit
                pb_connect.Invoke(new MethodInvoker(delegate {
                    upd_pb(pb_connect, Progression);
                }));
            }
            else
            {
                upd_pb(pb_connect, Progression);
            }
        }

        // ------------------------------------------------------------------------------------
        public void close_app()
        {
            // BeginInvoke returns at once, so code after a close_app call, such as the bar resets
            // at seq_complete, still runs before the form closes.
            if (this.InvokeRequired)
            {
                SetVoidCallback d = new SetVoidCallback(close_app);
                this.BeginInvoke(d, new object[] { });
            }
            else
            {
                this.Close();
            }
        }

        // ------------------------------------------------------------------------------------
        public void close_rst()
        {
            if (RstMsg.InvokeRequired)
            {
                SetVoidCallback d = new SetVoidCallback(close_rst);
                RstMsg.BeginInvoke(d, new object[] { });
            }
            else
            {
                RstMsg.Close();
            }
        }

        // --------------------------------------------------------------------------------------
        private string hex_str(byte[] data)
        {
            // Example: {0x1F, 0xA0} gives "[1F][A0]".
            string s = "";

            for (int i = 0; i < data.Length; i++)
            {
                s += "[" + data[i].ToString("X2") + "]";
            }

            return s;
        }

        // --------------------------------------------------------------------------------------
        private void sent_packet(byte[] data)
        {
        }

        // --------------------------------------------------------------------------------------
        // --------------------------------------------------------------------------------------
        private void handle_packet(byte[] data)
        {
            // Dispatches on the type byte data[0]; it reports results to timer1_Tick through
            // pkt_event, TargetBoot and prog_seq, except for program acks, which it handles fully
            // by sending the next block.
            uint rec_addr;
            byte idx = 0;

            switch (data[0])
            {
                case cPkt_PgmAck:
                    // Little-endian address from bytes 2..5, e.g. 00 10 00 00 gives 0x1000.
                    rec_addr = (uint)data[2] + ((uint)data[3] << 8) + ((uint)data[4] << 16) + ((uint)data[5] << 24);
                    switch (data[1])
                    {
                        case cLog_PgmStart:
                            break;
                        case cLog_Test:
                            break;
                        case 2:
                            // Acks count only inside the seq36..seq38 window opened by
                            // send_next_enc_pkt; an ack arriving later is dropped and
                            // flash_pgm_wait resends the same block.
                            if ((prog_seq == prg_seq.seq36) || (prog_seq == prg_seq.seq37) || (prog_seq == prg_seq.seq38))
                            {
                                // An ack for any other address, such as a repeat of an earlier
                                // block, is ignored, so enc_send_ptr moves at most once per block
                                // sent.
                                if (rec_addr == ack_addr) 
                                {
                                    if (enc_send_ptr == 0) { rtb_add("Programming Started", Color.Black); }
                                    enc_send_ptr++;
                                    // DateTime ticks are 100 ns, so dividing by 10000 gives
                                    // milliseconds.
                                    string timeStamp = ((DateTime.Now.Ticks - startTicks) / 10000).ToString("00,000");
                                    rtbv("Program Encrypted Ack: " + rec_addr.ToString("X4")+ "  " + timeStamp, Color.Black);
                                    // Sends the next block straight from this callback, which sets
                                    // prog_seq back to seq36 and opens a fresh window; after the
                                    // last block it sets enc_sent instead and the tick finishes
                                    // the run.
                                    send_next_enc_pkt();
                                    // Example: 5 of 20 blocks acknowledged gives 5 / 20 × 1000 =
                                    // 250 on the program bar.
                                    float Progression = enc_send_ptr;
                                    Progression /= enc_send_list_start.Count;   // '/' percent between 0 and 1.0
                                    Progression *= 1000;                        // * 1000 for fixed decimal funct
                                    upd_prog((UInt16)Progression);
                                }
                            }
                            break;
                        default: break;
                    }
                    break;

                case cPkt_AppInfo:
                    rtb_add("Application Info Received", Color.Black);
                    // Only half of the old-style link test; timer1_Tick also needs pe_boot_info.
                    pkt_event |= pe_app_info;

                    break;

                case cPkt_BootInfo:
                    // Cleared for every reply so data from an earlier reply does not remain.
                    TargetBoot.AppData = null;
                    TargetBoot.SecBootData = null;

                    // Layout versions 1 and 2: cust at byte 10, prod 11, major 12, minor 13, time
                    // at 14..21 and date at 22..32; other versions leave the fields as they were
                    // but still set the flag.
                    switch (data[9])
                    {
                        case 1:
                        case 2:
                            TargetBoot.Cust = data[10];
                            TargetBoot.Prod = data[11];
                            TargetBoot.Major = data[12];
                            TargetBoot.Minor = data[13];
                            TargetBoot.GotVer = true;
                            TargetBoot.Time = "";
                            for (byte i = 0; i < 8; i++)
                            { TargetBoot.Time += ((char)data[14 + i]).ToString(); }
                            TargetBoot.Date = "";
                            for (byte i = 0; i < 11; i++)
                            { TargetBoot.Date += ((char)data[22 + i]).ToString(); }
                            TargetBoot.Serial = 0xFFFFFFFF;
                            TargetBoot.PID = "";
                            break;
                        default: break;
                    }

                    rtb_add("Boot Info Received", Color.Black);
                    pkt_event |= pe_boot_info;
                    
                    break;

                case cPkt_SysInfo:
                    TargetBoot.AppData = null;
                    TargetBoot.SecBootData = null;

                    // data[1] is the SysInfo layout version; each case below reads fields in
                    // sequence through idx.
                    rtbv("SysInfo Received: V" + data[1].ToString(), Color.Black);

                    switch (data[1])
                    {
                        // Versions 2 and 3: cust at byte 2, prod 3, time 4..11 and date 12..22,
                        // with no version or serial.
                        case 2:
                        case 3:
                            idx = 2;
                            TargetBoot.Cust = data[idx++];
                            TargetBoot.Prod = data[idx++];
                            TargetBoot.Major = 0;
                            TargetBoot.Minor = 0;
                            TargetBoot.GotVer = false;
                            TargetBoot.Time = "";
                            for (byte i = 0; i < 8; i++)
                            { TargetBoot.Time += ((char)data[idx++]).ToString(); }
                            TargetBoot.Date = "";
                            for (byte i = 0; i < 11; i++)
                            { TargetBoot.Date += ((char)data[idx++]).ToString(); }
                            TargetBoot.Serial = 0xFFFFFFFF;
                            TargetBoot.PID = "";

                            break;

                        // Versions 4 to 6 add 30 app bytes at 23..52 and a 12-byte device id at
                        // 53..64, shown as 24 hex characters; versions 5 and 6 also carry a
                        // little-endian serial at 65..68.
                        case 4:
                        case 5:
                        case 6:
                            idx = 2;
                            TargetBoot.Cust = data[idx++];
                            TargetBoot.Prod = data[idx++];
                            TargetBoot.Major = 0;
                            TargetBoot.Minor = 0;
                            TargetBoot.GotVer = false;
                            TargetBoot.Time = "";
                            for (byte i = 0; i < 8; i++)
                            { TargetBoot.Time += ((char)data[idx++]).ToString(); }
                            TargetBoot.Date = "";
                            for (byte i = 0; i < 11; i++)
                            { TargetBoot.Date += ((char)data[idx++]).ToString(); }
                            TargetBoot.AppData = new byte[30];
                            for (byte i = 0; i < 30; i++) { TargetBoot.AppData[i] = data[idx++]; }
                            TargetBoot.PID = "";
                            for (byte i = 0; i < 12; i++) { TargetBoot.PID += data[idx++].ToString("X2"); }
                            if (data[1] == 4) { TargetBoot.Serial = 0xFFFFFFFF; }
                            else {
                                // The four reads run left to right, so idx takes the bytes in
                                // order from low to high.
                                TargetBoot.Serial = (UInt32) data[idx++] + ((UInt32) data[idx++] << 8) + ((UInt32) data[idx++] << 16) + ((UInt32) data[idx++] << 24);
                            }
                            break;
                        
                            // secure boot SysInfo Version
                        case 7:
                            // Version 7 layout: cust 2, prod 3, major 4, minor 5, time 6..13, date
                            // 14..24, app data 25..56, secondary boot data 57..88, device id
                            // 89..100, serial 101..104 and a status byte at 105.
                            idx = 2;
                            TargetBoot.Cust = data[idx++];
                            TargetBoot.Prod = data[idx++];
                            TargetBoot.Major = data[idx++];
                            TargetBoot.Minor = data[idx++];
                            TargetBoot.GotVer = true;
                            TargetBoot.Time = "";
                            for (byte i = 0; i < 8; i++) { 
                                TargetBoot.Time += ((char)data[idx++]).ToString(); 
                            }
                            TargetBoot.Date = "";
                            for (byte i = 0; i < 11; i++) { 
                                TargetBoot.Date += ((char)data[idx++]).ToString(); 
                            }
                            TargetBoot.AppData = new byte[32];
                            for (byte i = 0; i < 32; i++) { 
                                TargetBoot.AppData[i] = data[idx++]; 
                            }
                            TargetBoot.SecBootData = new byte[32];
                            for (byte i = 0; i < 32; i++) { 
                                TargetBoot.SecBootData[i] = data[idx++]; 
                            }
                            TargetBoot.PID = "";
                            for (byte i = 0; i < 12; i++) { 
                                TargetBoot.PID += data[idx++].ToString("X2"); 
                            }
                            // data[1] is 7 in this case, so the serial is read from the packet.
                            if (data[1] == 4) { TargetBoot.Serial = 0xFFFFFFFF; }
                            else {
                                TargetBoot.Serial = (UInt32) data[idx++] + ((UInt32) data[idx++] << 8) + ((UInt32) data[idx++] << 16) + ((UInt32) data[idx++] << 24);
                            }
                            // A zero status byte logs Invalid Serial in verbose mode only; the run
                            // continues.
                            if (data[idx++] == 0x00) {
                                rtbv("Invalid Serial", Color.Red);
                            }
                            break;

                        default: break;
                    }
                    // Set for every SysInfo, including unknown versions that filled nothing.
                    pkt_event |= pe_sys_info;

                    break;

                case cPkt_Erase_Prog:
                    // Each progress report sets the erase wait to 5 ticks, so app_erase_wait times
                    // out about five ticks after the last report if no erase ack follows.
                    erase_tmr = 5;
                    rec_addr = (uint)data[1] + ((uint)data[2] << 8) + ((uint)data[3] << 16) + ((uint)data[4] << 24);
                    // Keeps the low 27 bits of the reported address before the offset is taken.
                    rec_addr &= 0x07FFFFFF;
                    if (appFlash.secboot_pi != null)
                    {
                        rec_addr -= appFlash.secboot_pi.Start;
                        // Progress is the offset into the erase range scaled to 0..1000; e.g.
                        // Start 0x4000, End 0x3FFFF, report 0x22000 gives 0x1E000 × 1000 / 0x3C000
                        // = 500.
                        upd_erase((rec_addr * 1000) / (appFlash.app_pi.End + 1 - appFlash.secboot_pi.Start));
                    }
                    else
                    {
                        rec_addr -= appFlash.app_pi.Start;
                        upd_erase((rec_addr * 1000) / (appFlash.app_pi.End + 1 - appFlash.app_pi.Start));
                    }
                    rtbv("Flash Erase Progress: " + rec_addr.ToString("X8"), Color.Black);
                    break;

                case cPkt_EraseAck:
                    rtb_add("Flash Erased", Color.Black);
                    // Fills the erase bar whatever the last progress report showed.
                    upd_erase(1000);
                    pkt_event |= pe_flash_erase_ack;
                    break;

                case cPkt_EraseNVM_Ack:
                    rtbv("NVM Erase Ack.", Color.Black);
                    pkt_event |= pe_nvm_erase_ack;
                    break;

                case cPkt_Nack:
                    rtb_add("NACK Received", Color.Black);

                    break;

                case cPkt_BootStart:

                    rtb_add("From Device: Device Bootloader Started", Color.Black);
                    // Answered at once from the receive callback so the device stays in its
                    // bootloader.
                    if (boot_hold)
                    {
                        byte[] AppPkt = new byte[1] { cPkt_BootHold };
                        pkt.SendPacket(AppPkt);
                        rtb_add("To Device: Requesting Boot Hold.", Color.Black);
                    }
                    
                    // now trigger another request for sysinfo (and perform hold boot too, if requested)
                    if ((prog_seq > prg_seq.sysinfo_setup) && (prog_seq < prg_seq.seq_complete))
                    {
                        // A bootloader restart during an active run sends the sequence back
                        // through the info exchange with a fresh retry count, which throws away
                        // any erase or programming progress.
                        prog_seq = prg_seq.sysinfo_setup;
                    }
                   break;

                case cPkt_BootHold:

                    // Only sets the flag; boothold_wait reads it.
                    pkt_event |= pe_bootheld;
                    rtb_add("Bootloader Active & Holding", Color.Black);
                    break;

                case cPkt_AppStart:
                    rtb_add("Application Started", Color.Black);
                    // The serial is read only when the packet is long enough to hold bytes 5..8.
                    if (data.Length > 8)
                    {
                        uint serialnum = (uint)data[5] + ((uint)data[6] << 8) + ((uint)data[7] << 16) + ((uint)data[8] << 24);
                        rtb_add("Device Serial: " + serialnum.ToString(), Color.Black);
                    }
                    // In automatic mode the application closes once the device starts its
                    // application after a completed run.
                    if(prog_seq == prg_seq.seq_complete)
                    {
                        if (auto_prog)
                        {
                            close_app();
                        }
                    }
                    break;

                default:

                    rtb_add("Unknown Packet: " + data[0].ToString("X2"), Color.Red);

                    break;
            }
        }

        private void get_pages(page_bfr the_page, byte idx)
        {
            if (the_page.page_pkts == pkts_1k)
            {
                for (int ii = 0; ii < the_page.page_pkts; ii++)
                {
                    // The 1 kB branch clears the bitmask before setting bits for this packet.
                    the_page.data[ii, pkt_trf_size] = 0x00;
                    for (int jj = 0; jj < 8; jj++)
                    {
                        UInt16 idx_16 = (UInt16)((idx * 1024) + (ii * pkt_trf_size) + (jj * 16));
                        if (appFlash.lines[(idx_16) / 16] == line_states.encrypted)
                        {
                            the_page.data[ii, pkt_trf_size] |= (byte)(1 << jj);
                        }
                        for (int kk = 0; kk < 0x10; kk++)
                        {
                            UInt16 idx_local = (UInt16)((jj * 0x10) + kk);
                            the_page.data[ii, idx_local] = appFlash.data[idx_16 + kk];
                        }
                    }
                }
            }
            else if (the_page.page_pkts == pkts_2k)
            {
                for (int ii = 0; ii < the_page.page_pkts; ii++)
                {
                    for (int jj = 0; jj < 8; jj++)
                    {
                        UInt16 idx_16 = (UInt16)((idx * 2048) + (ii * pkt_trf_size) + (jj * 16));
                        if (appFlash.lines[(idx_16) / 16] == line_states.encrypted)
                        {
                            the_page.data[ii, pkt_trf_size] |= (byte)(1 << jj);
                        }
                        for (int kk = 0; kk < 0x10; kk++)
                        {
                            UInt16 idx_local = (UInt16)((jj * 0x10) + kk);
                            the_page.data[ii, idx_local] = appFlash.data[idx_16 + kk];
                        }
                    }
                }
            }
        }

        // -----------------------------------------------------------------------
        private void get_pc_data()
        {
            // Logs every property of each processor and raw IP performance record from WMI, name
            // in black and non-null value in green, then each network interface's type, name and
            // id.
            string wmi_class = "Win32_Processor";
            ManagementObjectSearcher cpu_searcher = new ManagementObjectSearcher("select * from " + wmi_class);
            cpu_searcher.Get();
            foreach (ManagementObject mo in cpu_searcher.Get())
            {
                foreach (PropertyData pd in mo.Properties)
                {
                    string s = pd.Name.ToString();
                    rtb_add(s, Color.Black);
                    if (pd.Value != null)
                    {
                        s = pd.Value.ToString();
                        rtb_add(s, Color.Green);
                    }
                }
            }

            wmi_class = "Win32_PerfRawData_Tcpip_IP";
            ManagementObjectSearcher ip_searcher = new ManagementObjectSearcher("select * from " + wmi_class);
            ip_searcher.Get();
            foreach (ManagementObject mo in ip_searcher.Get())
            {
                foreach (PropertyData pd in mo.Properties)
                {
                    string s = pd.Name.ToString();
                    rtb_add(s, Color.Black);
                    if (pd.Value != null)
                    {
                        s = pd.Value.ToString();
                        rtb_add(s, Color.Green);
                    }
                }
            }

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                rtb_add(ni.NetworkInterfaceType.ToString() + " " + ni.Name + "  " + ni.Id.ToString(), Color.Green);
            }
        }

        // -----------------------------------------------------------------------
        private void load_ehex(string filename)
        {
            // Starts from a blank image so lines from a previously loaded file cannot remain.
            appFlash.Erase();
            uint address = 0;
            bool file_err = false;


            // Reset so a version from the previous file does not steer the branch below.
            appFlash.SysVer = -1;
            
            // open the file and start parsing
            StreamReader sr = File.OpenText(filename);
            String input;

            // A line that cannot be parsed, or that lies outside the image, is a file error too.
            try
            {
                // Stops at the end of the file or at the first line error.
                while (((input = sr.ReadLine()) != null) && (file_err == false))
                {
                    line_states curr_line_state = line_states.unloaded;

                    // Blank lines and lines starting with ';' are skipped; other lines are read by
                    // fixed columns: a 3-character tag, an 8-digit hex address at column 4 and
                    // two-digit hex values every 3 columns from column 15.
                    if ((input.Length > 0) && (input[0] != ';'))
                    {
                        // options gets us a little more information, however as long as the rest of the lines are formatted correctly
                        // we will get the content we need, it's just that this adds a level of validity

                        if (input.Substring(0, 3) == "[O]")
                        {
                            // Option lines set fields of appFlash but are not stored in the image,
                            // since their state stays unloaded.
                            curr_line_state = line_states.unloaded;
                            // For option lines the address selects which field the byte at column
                            // 15 fills.
                            address = Convert.ToUInt32(input.Substring(4, 8), 16);

                            byte option_value = Convert.ToByte(input.Substring(15, 2), 16);

                            switch(address)
                            {
                                case 0x00000004:    // SysVer - sysinfo.host_sysver;
                                    appFlash.SysVer = option_value;
                                    rtbv("Option Read - SysVer:" + appFlash.SysVer.ToString(), Color.Black);
                                    break;
                                case 0x00000009:    // cust
                                    appFlash.AppCust = option_value;
                                    rtbv("Option Read - AppCust:" + option_value.ToString("X2"), Color.Black);
                                    break;
                                case 0x0000000A:    // prod
                                    appFlash.AppProd = option_value;
                                    rtbv("Option Read - AppProd:" + option_value.ToString("X2"), Color.Black);
                                    break;
                                case 0x0000000B:    // boot cust
                                    appFlash.BootCust = option_value;
                                    rtbv("Option Read - BootCust:" + option_value.ToString("X2"), Color.Black);
                                    break;
                                case 0x0000000C:    // boot prod
                                    appFlash.BootProd = option_value;
                                    rtbv("Option Read - BootProd:" + option_value.ToString("X2"), Color.Black);
                                    break;
                                case 0x0000000D:    // app major
                                    appFlash.AppMajor = option_value;
                                    rtbv("Option Read - AppMajor:" + option_value.ToString("X2"), Color.Black);
                                    break;
                                case 0x0000000E:    // app minor
                                    appFlash.AppMinor = option_value;
                                    rtbv("Option Read - AppMinor:" + option_value.ToString("X2"), Color.Black);
                                    break;
                                case 0x0000000F:    // app time 1st char
                                    // The time is built over eight option lines: address 0x0F
                                    // starts it and 0x10..0x16 append one character each.
                                    appFlash.Time = "";
                                    appFlash.Time += (char)option_value;
                                    break;

                                case 0x00000010:
                                case 0x00000011:
                                case 0x00000012:
                                case 0x00000013:
                                case 0x00000014:
                                case 0x00000015:
                                case 0x00000016:    // app time 8th char
                                    appFlash.Time += (char)option_value;
                                    rtbv("Options Read - Time:" + appFlash.Time,Color.Black);
                                    break;
                                case 0x00000017:    // app date 1st char
                                    // The date is built the same way over eleven lines: 0x17
                                    // starts it and 0x18..0x21 append.
                                    appFlash.Date = "";
                                    appFlash.Date += (char)option_value;
                                    rtbv("Options Read - Date:" + appFlash.Date,Color.Black);
                                    break;

                                case 0x00000018:
                                case 0x00000019:
                                case 0x0000001A:
                                case 0x0000001B:
                                case 0x0000001C:
                                case 0x0000001D:
                                case 0x0000001E:
                                case 0x0000001F:
                                case 0x00000020:
                                case 0x00000021:    // app date 11th char
                                    appFlash.Date += (char)option_value;
                                    break;
                                default:
                                    // Options at other addresses are read and ignored.
                                    break;
                            }
                        }
                        else if (input.Substring(0, 3) == "[E]") 
                        {
                            curr_line_state = line_states.encrypted;
                        }
                        else if (input.Substring(0, 3) == "[L]")
                        {
                            curr_line_state = line_states.loaded;
                        }
                        else
                        {
                            // Any other tag, such as a line not starting with "[", ends the load
                            // as an error.
                            file_err = true;
                        }
                        if ((curr_line_state > line_states.unloaded) && (!file_err))
                        {
                            try
                            {
                                // Data lines are read by the same fixed columns as options, so a
                                // data line needs at least 62 characters for its 16 values.
                                address = Convert.ToUInt32(input.Substring(4, 8), 16);
                            }
                            catch
                            {
                                file_err = true;
                            }
                        }

                        // store the line state and data at the address of the line
                        if ((curr_line_state > line_states.unloaded) && (!file_err))
                        {
                            // The line state is stored at address / 16, so an address that is not
                            // a multiple of 16 marks the line it falls in while its bytes are
                            // written from the exact address.
                            appFlash.lines[address / 0x10] = curr_line_state;

                            for (UInt16 i = 0; i < 16; i++)
                            {
                                try
                                {
                                    // A bad hex pair marks the file as bad but the remaining pairs
                                    // on this line are still tried; the whole image is erased
                                    // afterwards anyway.
                                    byte idx = Convert.ToByte(input.Substring(15 + (i * 3), 2), 16);
                                    appFlash.data[address + i] = idx;
                                }
                                catch { file_err = true; }
                            }
                        }
                    }
                }
            }
            catch { file_err = true; }
            finally { sr.Close(); }

            // A failed load erases everything read so far and blocks uploading.
            if (file_err)
            {
                rtb_add("Load Error", Color.Black);
                appFlash.Erase();
                btnUpload.Enabled = false;
            }
            else
            {
                
                string version = "", subversion = "";

                // until magic string is "ported" look for 0x01, 0x80 op option
                //

                if (appFlash.SysVer < 2)
                {
                    // Versions below 2, including -1 when no option gave one, locate the system
                    // information block by searching the image for an 8-byte marker.
                    int si = sysinfo.LocateMagicNum(appFlash.data, new byte[8] { 0x80, 1, 0x40, 2, 0x20, 4, 0x10, 8 });
                    if (si >= 0)
                    {
                        // found the sysinfo...
                        rtbv("System Information Block Found",Color.Black);
                        Byte sys_ver, app_cust, app_prod;
                        // The block supplies the system version and the app's ids, overriding any
                        // option values.
                        sysinfo.get_id_from_sysinfo(appFlash.data, si, out sys_ver, out app_cust, out app_prod);
                        appFlash.SysVer = sys_ver;
                        sysinfo.build_info bi = sysinfo.bi_from_sysinfo(appFlash.data, si);
                        // The ids must name a known product; the product entry supplies the flash
                        // range and host boot used later.
                        appFlash.app_pi = this.si.get_prod(app_cust, app_prod);
                      
                        if (appFlash.app_pi != null)
                        {
                            appFlash.UpdateBootPi(this.si);
                            appFlash.AppCust = app_cust;
                            appFlash.AppProd = app_prod;
                            // The bootloader ids expected on the device come from the primary
                            // boot, not the file's options.
                            appFlash.BootCust = appFlash.priboot_pi.Cust;
                            appFlash.BootProd = appFlash.priboot_pi.Prod;
                            appFlash.AppMajor = bi.VerMajor;
                            appFlash.AppMinor = bi.VerMinor;
                            appFlash.Date = bi.Date;
                            appFlash.Time = bi.Time;
                            btnUpload.Enabled = true;
                            boot_hold = true;
                        }
                        else
                        {
                            // Unknown product: the ids are read from offsets 128 and 129 of the
                            // block for the lookup and the displayed message, and uploading is
                            // blocked.
                            appFlash.app_pi = this.si.get_prod(appFlash.data[si + 128], appFlash.data[si + 129]);
                            btnUpload.Enabled = false;
                            textBox1.Text = " Unknown Device - CID: " + appFlash.data[si + 128].ToString() + " PID: " + appFlash.data[si + 129].ToString();
                        }
                    }
                    else
                    {
                        rtb_add("Cannot Find System Information Block", Color.Black);
                        appFlash.Erase();
                        btnUpload.Enabled = false;
                    }
                }
                else if (appFlash.SysVer <= 6)
                {
                    // determine the parent product number, (removing any marked as secondary boot which are really dependent on host sysinfo)
                    // then update the boot loader pointer to the file.

                    appFlash.app_pi = this.si.get_prod(appFlash.AppCust, appFlash.AppProd);
                    // Versions 2 to 6 take the ids from the option lines; a version above 6 takes
                    // neither branch and leaves the upload button and product entry as they were.
                    btnUpload.Enabled = (appFlash.app_pi != null);
                    if (appFlash.app_pi != null)
                    {
                        appFlash.UpdateBootPi(this.si);
                        boot_hold = true;
                    }
                }

                if (appFlash.app_pi != null)
                {
                    version = appFlash.AppMajor.ToString();
                    subversion = appFlash.AppMinor.ToString();
                    // Example: major 2, minor 5 gives "(2V5)" after the description, followed by
                    // date and time.
                    textBox1.Text = appFlash.app_pi.Description + "  (" + version + "V" + subversion + ")\t" + appFlash.Date + "  " + appFlash.Time;
                }
                if(auto_prog)
                {
                    // Shown in automatic mode; the product is looked up again from AppCust and
                    // AppProd.
                    this.Text += ": " + this.si.get_prod(appFlash.AppCust, appFlash.AppProd).Description;
                    this.Text += (" V" + version + "." + subversion);
                }
            }
        }

        // --------------------------------------------------------------------------------------
        private void DisplayText(object sender, EventArgs e)
        {

            // Moves the buffered bytes into the packet engine in order, then clears the buffer and
            // asks the engine to search for complete packets.
            for (UInt16 i = 0; i < rx_byte_buffer.Count; i++)
            {
                byte Rx_Ch = rx_byte_buffer[i];
                pkt.rx_data.Add(Rx_Ch);
            }

            rx_byte_buffer.Clear();

            pkt.rx_search();
        }

        // --------------------------------------------------------------------------------------
        private void button1_Click(object sender, EventArgs e)
        {
            // file dialog, default path stored in settings object.
            // on entering form read settings file, get value

            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Title = "Select eHex file to Open";

            // FilterIndex is 1-based, so 2 selects the second entry, which lists *.ehex files.
            ofd.Filter = "eHex files (*.eHex)|*.hex|Hex files (*.eHex)|*.ehex";
            ofd.FilterIndex = 2;
            ofd.RestoreDirectory = true;
            // Starts the dialog at the last file opened, kept in user settings.
            ofd.FileName = Properties.Settings.Default.last_file_opened;
            


            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Properties.Settings.Default.last_file_opened = ofd.FileName;
                Properties.Settings.Default.Save();

                // and on return parse contents of file, store contents in array
                // open file and enumerate its contents
                load_ehex(ofd.FileName);
            }
        }

        // --------------------------------------------------------------------------------------
        private void button2_Click(object sender, EventArgs e)
        {
            // Starts a run only when the sequence is idle, so repeated clicks during a run do
            // nothing.
            if (!inhibit_for_restart)
            {
                if(prog_seq == prg_seq.idle)
                    prog_seq = prg_seq.open_serial;
            }
            else
            {
                MessageBox.Show("Update Required. Please restart the application.");
                // Restart closes this instance and launches a new one when an update has been
                // flagged.
                Application.Restart();
            }
        }

        // --------------------------------------------------------------------------------------
        public void prep_send_list()
        {
            bool start_found = false;
            uint start = 0, size = 0, addr;

            enc_send_list_start.Clear();
            enc_send_list_size.Clear();

            // limit by protected block (if sysinfo boot is used), pri and sec boot sections
            // are thus allowed to be programmed

            uint startaddr = appFlash.app_pi.Start;
            // With a secondary boot the range starts at its Start, so that boot's lines are sent
            // along with the app.
            if (appFlash.secboot_pi != null)
            { startaddr = appFlash.secboot_pi.Start; }

            // Scans through End + 1, one line past the product's last byte, in 16-byte steps.
            for (addr = startaddr; addr <= appFlash.app_pi.End + 1; addr += 0x10)
            {
                // group consecutive encrypted lines into blocks of at most block_size bytes

                if (appFlash.lines[addr / 0x10] == line_states.encrypted)
                {
                    // A full block is closed and a new one begins at this line, so a block never
                    // spans past block_size.
                    if (start_found == true)
                    {
                        if ((size + 0x10) <= block_size)
                        {
                            size += 0x10;
                        }
                        else
                        {
                            enc_send_list_start.Add(start);
                            enc_send_list_size.Add(size);
                            start_found = true;
                            start = addr;
                            size = 0x10;
                        }
                    }
                    else
                    {
                        start_found = true;
                        start = addr;
                        size = 0x10;
                    }
                }
                else
                {
                    // Any line that is not encrypted closes the current block; blank and plain
                    // lines are not sent.
                    if (start_found)
                    {
                        start_found = false;
                        enc_send_list_start.Add(start);
                        enc_send_list_size.Add(size);
                    }
                }
            }

            rtbv("Total Encrytped Packets: " + enc_send_list_start.Count.ToString(), Color.Black);

            uint totalEncBytes = 0;
            for (int i = 0; i < enc_send_list_size.Count; i++)
            {
                totalEncBytes += (uint)enc_send_list_size[i];
            }

            rtbv("Total Encrypted Data: " + totalEncBytes.ToString(), Color.Black);
            // Sent with every block so the device sees the total of the whole upload.
            TotalEncBytesToSend = totalEncBytes;

        }

        // -----------------------------------------------------------------------
        private void send_pgm_pkt(byte typeid, uint addr, uint length, uint TotalLength)
        {
            // build packet from scratch
            byte[] the_send = new byte[length + 10 + 4];        // 10 for overehead, 4 send the total number of bytes we senid

            // Layout: [0] type, [1] typeid, [2..5] address and [6..9] length, both little-endian,
            // then the data, then the 4-byte total; a 128-byte block makes a 142-byte packet.
            the_send[0] = cPkt_PgmBlock;
            the_send[1] = typeid;
            the_send[2] = (byte)addr;
            the_send[3] = (byte)(addr >> 8);
            the_send[4] = (byte)(addr >> 16);
            the_send[5] = (byte)(addr >> 24);
            the_send[6] = (byte)length;
            the_send[7] = (byte)(length >> 8);
            the_send[8] = (byte)(length >> 16);
            the_send[9] = (byte)(length >> 24);
            // Data is copied straight from the image at the block's address.
            for (uint i = 0; i < length; i++)
                the_send[10 + i] = appFlash.data[addr + i];

            // TotalLength is an unsigned 32 bit count of bytes, appended as end of packet
            the_send[10 + length] = (byte)(TotalLength >> 0);
            the_send[11 + length] = (byte)(TotalLength >> 8);
            the_send[12 + length] = (byte)(TotalLength >> 16);
            the_send[13 + length] = (byte)(TotalLength >> 24);

            pkt.SendPacket(the_send);
        }

        // -----------------------------------------------------------------------
        private void send_next_enc_pkt()
        {
            // Sends the block at enc_send_ptr without advancing it; handle_packet advances it on
            // the matching ack. It is called by the tick, which resends after a missed ack, and by
            // handle_packet after each good ack.
            if (enc_send_ptr < enc_send_list_start.Count)
            {
                ack_addr = (uint)enc_send_list_start[(int)enc_send_ptr];
                // seq36 starts the ack window for this block. It is set before the block goes
                // out, since the ack arrives on the serial thread and may come at once.
                prog_seq = prg_seq.seq36;
                send_pgm_pkt(2, (uint)enc_send_list_start[(int)enc_send_ptr], (uint)enc_send_list_size[(int)enc_send_ptr], TotalEncBytesToSend);
                rtbv("Program @ " + ((uint)enc_send_list_start[(int)enc_send_ptr]).ToString("X8") + " ~ " + ((uint)enc_send_list_size[(int)enc_send_ptr]).ToString() + " Bytes", Color.Black);
            }
            else
            {
                // No block left, including the case of an empty list, where the tick finishes the
                // run with nothing programmed.
                enc_sent = true;
            }
        }

        // -----------------------------------------------------------------------
        private void log_local(byte prog_stat)
        {
            // Appends one CSV row to History.csv under the local application data folder's
            // GALLATRO\AppLoader directory; the header is written only when the file does not yet
            // exist. prog_stat is 0 once the device is accepted and 255 when programming
            // completes.
            String destPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO");
            destPath = Path.Combine(destPath, "AppLoader");
            destPath = Path.Combine(destPath, "History.csv");
            string headerline;
            string outstr;

            headerline = "STATUS, STAMP, DEVICEBOOTCUST, DEVICEBOOTPROD, DEVICEBOOTDATE, "
            + "DEVICEBOOTTIME, DEVICEPID, DEVICESRL, GOTAPP, DEVICEAPPCUST, DEVICEAPPPROD, "
            + "DEVICEAPPMAJOR, DEVICEAPPMINOR, UPDCUST, UPDPROD, UPDDATE, UPDTIME, UPDMAJOR, "
            + "UPDMINOR, QCN, FNAME, LNAME,PCDATA, USRDATA" + '\r';

            outstr = prog_stat.ToString() + ",";
            // UTC time in round-trip "o" format.
            outstr += DateTime.Now.ToUniversalTime().ToString("o") + ",";
            outstr += (TargetBoot.Cust).ToString() + ",";
            outstr += (TargetBoot.Prod).ToString() + ",";
            outstr += (TargetBoot.Date).ToString() + ",";
            outstr += (TargetBoot.Time).ToString() + ",";
            outstr += (TargetBoot.PID).ToString() + ",";
            outstr += (TargetBoot.Serial).ToString() + ",";

            // Without new app info the five app columns are written as "0" followed by four empty
            // fields.
            if (got_new_app_info)
            {
                outstr += "1,";
                outstr += (appFlash.AppCust).ToString() + ",";
                outstr += (appFlash.AppProd).ToString() + ",";
                outstr += (appFlash.AppMajor).ToString() + ",";
                outstr += (appFlash.AppMinor).ToString() + ",";
            }
            else
            {
                outstr += "0,,,,,";
            }

            outstr += (appFlash.AppCust).ToString() + ",";
            outstr += (appFlash.AppProd).ToString() + ",";
            outstr += (appFlash.Date).ToString() + ",";
            outstr += (appFlash.Time).ToString() + ",";
            outstr += (appFlash.AppMajor).ToString() + ",";
            outstr += (appFlash.AppMinor).ToString() + ",";
            // Three empty fields follow the update details; rows and header end with a carriage
            // return only.
            outstr += ",,,";
            outstr += '\r';

            // Each of the three file steps shows its own error code and, unless a debugger is
            // attached, asks the application to exit.
            try
            {
                if(!Directory.Exists(Path.GetDirectoryName(destPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(destPath));
            }
            catch (Exception e)
            {
                MessageBox.Show("Err 481a: " + e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                if (!System.Diagnostics.Debugger.IsAttached) { Application.Exit(); }
            }

            try
            {
                if (!File.Exists(destPath))
                {
                    File.AppendAllText(destPath, headerline);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Err 481b: " + e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                if (!System.Diagnostics.Debugger.IsAttached) { Application.Exit(); }
            }

            try 
            { 
                File.AppendAllText(destPath, outstr);
            }
            catch (Exception e)
            {
                MessageBox.Show("Err 481c: " + e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                if (!System.Diagnostics.Debugger.IsAttached) { Application.Exit(); }
            }
        }

        // -----------------------------------------------------------------------
        private void sample_erase_call()
        {
            // Builds a 9-byte erase request for a fixed address range, laid out like the one in
            // app_erase_request.
            byte[] the_send = new byte[9];

            the_send[0] = cPkt_EraseFlash;
            UInt32 start = 0x08013800;
            UInt32 end = 0x0801EFFF;
            the_send[1] = (byte)start;
            start >>= 8;
            the_send[2] = (byte)start;
            start >>= 8;
            the_send[3] = (byte)start;
            start >>= 8;
            the_send[4] = (byte)start;
            the_send[5] = (byte)end;
            end >>= 8;
            the_send[6] = (byte)end;
            end >>= 8;
            the_send[7] = (byte)end;
            end >>= 8;
            the_send[8] = (byte)end;

            pkt.SendPacket(the_send);
        }

        // -----------------------------------------------------------------------
        //               progress sequence state machine
        // -----------------------------------------------------------------------

        private void timer1_Tick(object sender, EventArgs e)
        {
            // this is the main state machine for the application progress 
            // if we are not doing the connect or erase, then we need to 
            // be doing programming of the device, this last else section
            // handles the timing relevant query, erase, program sequency

            timer1.Enabled = false;
            // Runs one state per tick; the timer is stopped while it runs, so modal message boxes
            // here do not let ticks overlap.
            byte[] AppPkt;
            UInt16 this_data = 0;

            switch (prog_seq)
            {
                case prg_seq.idle:
                    // Each idle tick closes the port if open, so any state that falls back to idle
                    // releases the port on the next tick.
                    if (pb_connect.Value != 0) { upd_conn(0); }
                    if ((pkt != null) && (pkt.Port_Open)) { pkt.port_close(); }
                    break;
                case prg_seq.open_serial:
                    // A new session id per attempt to open the port.
                    g_session = Guid.NewGuid();
                    pkt.open_sp1(arg_port);
                    if (!pkt.Port_Open)
                    {
                        rtb_add("Error: Could not open serial port. Aborting Operation.", Color.Black);
                        // OK retries opening on the next tick; Cancel warns and closes the
                        // application.
                        if(MessageBox.Show("Update Failed. Retry ?", "Update Error", MessageBoxButtons.OKCancel) == DialogResult.OK)
                        {
                            prog_seq = prg_seq.open_serial;
                        }
                        else
                        {
                            MessageBox.Show("Warning: The device may now be unusable. \nA manual update must be performed before correct device functionality can be attained.");
                            close_app();
                        }
                    }
                    else
                    {
                        // With the reset pulse inhibited the device is asked for info straight
                        // away.
                        if(inhibitResetPulseToolStripMenuItem.Checked)
                        {
                            prog_seq = prg_seq.sysinfo_setup;
                        }
                        else
                        {
                            prog_seq = prg_seq.pulse_on;
                        }
                    }
                    break;
                    
                case prg_seq.pulse_on:
                    // RTS serves as the reset line; the invert option only swaps which level
                    // starts the pulse.
                    if (invertResetPulseToolStripMenuItem.Checked)
                    {
                        pkt.SetRequestToSend(false);
                    }
                    else
                    {
                        pkt.SetRequestToSend(true);
                    }

                    prog_seq = prg_seq.pulse_off;
                    ticks = System.DateTime.Now.Ticks;
                    rtbv("Reset Pulse Start", Color.DarkBlue);
                    break;

                case prg_seq.pulse_off:
                    // 2,500,000 ticks of 100 ns is 250 ms; the pulse ends on the first timer tick
                    // after that.
                    if (System.DateTime.Now.Ticks > (ticks + (2500000)))
                    {
                        if (invertResetPulseToolStripMenuItem.Checked)
                        {
                            pkt.SetRequestToSend(true);
                        }
                        else
                        {
                            pkt.SetRequestToSend(false);
                        }
                        rtbv("Reset Pulse End", Color.DarkBlue);

                        prog_seq = prg_seq.sysinfo_setup;
                    }

                    break;

                case prg_seq.sysinfo_setup:
                    // Each request waits 2 ticks, and there are 15 retries after the first
                    // request.
                    sys_tmr = 2;
                    retry_counter = connect_retries;
                    prog_seq = prg_seq.sysinfo_request;
                    break;
                case prg_seq.sysinfo_request:
                    AppPkt = new byte[1];

                    // Clears all three identity flags so only a reply to this request can complete
                    // the link.
                    pkt_event &= pe_app_info_mask;
                    pkt_event &= pe_boot_info_mask;
                    pkt_event &= pe_sys_info_mask;

                    // Example: after 3 retries, (15 - 12) × 1000 / 15 = 200 on the link bar.
                    upd_conn((UInt32)(((connect_retries - retry_counter) * 1000) / connect_retries));

                    // Logs only the first request; retries log only in verbose mode.
                    if (retry_counter == connect_retries)
                    {
                        rtb_add("Requesting Target Information...", Color.Black);
                    }
                    AppPkt[0] = cPkt_SysInfoReq;
                    pkt.SendPacket(AppPkt);
                    prog_seq = prg_seq.sysinfo_wait;
                    break;

                case prg_seq.sysinfo_wait:
                    if (sys_tmr > 0)
                    {
                        sys_tmr--;
                    }

                    // && binds tighter than ||, so the link holds with both old-style replies
                    // (AppInfo and BootInfo) or with one SysInfo.
                    if (((pkt_event & pe_app_info) > 0) && ((pkt_event & pe_boot_info) > 0) || (pkt_event & pe_sys_info) > 0)
                    {
                        rtb_add("Link Established", Color.Black);
                        upd_conn(1000);

                        got_new_app_info = false;
                        // A SysInfo reply leads to the new-style check; otherwise the old-style
                        // pair does.
                        if((pkt_event & pe_sys_info) > 0)
                        {
                            prog_seq = prg_seq.sysinfo_valid_new;
                        }
                        else
                        {
                            prog_seq = prg_seq.sysinfo_valid_old;
                        }
                    }
                    else
                    {
                        // With no reply after 16 requests of 2 ticks each the run is abandoned.
                        if (sys_tmr == 0)
                        {
                            // no response...
                            if (retry_counter > 0)
                            {
                                // okay...retry...send the request again
                                retry_counter--;
                                // The request state sends again on the next tick with a fresh
                                // 2-tick wait.
                                sys_tmr = 2;
                                prog_seq = prg_seq.sysinfo_request;
                                rtbv("Timeout... Retrying", Color.Black);
                            }
                            else
                            {
                                // terminate the operation
                                rtb_add("Multiple Timeouts... Aborting Operation", Color.Black);
                                // Closes the port and clears the bars before offering a retry from
                                // open_serial.
                                pkt.port_close();

                                upd_conn(0);
                                upd_erase(0);
                                if (MessageBox.Show("Update Failed. Retry ?", "Update Error", MessageBoxButtons.OKCancel) == DialogResult.OK)
                                {
                                    prog_seq = prg_seq.open_serial;
                                }
                                else
                                {
                                    MessageBox.Show("Warning: The device may now be unusable. \nA manual update must be performed before correct device functionality can be attained.");
                                    close_app();
                                }
                            }
                        }
                    }
                    break;
                case prg_seq.sysinfo_valid_new:
                    this_data = 0;
                    
                    // Compares the bootloader ids from the device with the primary boot ids read
                    // by load_ehex; a mismatch logs an error and ends the run at idle.
                    if (TargetBoot.Cust != appFlash.BootCust || TargetBoot.Prod != appFlash.BootProd)
                    {
                        this_data = 1;
                        rtb_add("ERROR: This update is not applicable to the device connected.", Color.Black);
                    }

                    rtb_add("Bootloader Time: " + TargetBoot.Time, Color.DarkGreen);
                    rtb_add("Bootloader Date: " + TargetBoot.Date, Color.DarkGreen);
                    if (TargetBoot.PID != "")
                    {
                        rtb_add("Device ID: " + TargetBoot.PID, Color.DarkGreen);
                    }
                    // A serial of 0x12345678 triggers the unallocated warning box; the run
                    // continues.
                    if (TargetBoot.Serial == 0x12345678)
                    {
                        rtb_add("WARNING: Unallocated Serial Number", Color.Red);
                        MessageBox.Show("Warning: Unallocated Serial Number!");
                    }
                    if (TargetBoot.Serial == 0xFFFFFFFF)
                    {
                        rtb_add("Invalid Serial Number", Color.Red);
                    }
                    rtb_add("Device Serial: " + TargetBoot.Serial.ToString(), Color.DarkGreen);

                    if (this_data == 0)
                    {
                        prog_seq = prg_seq.nvm_erase_setup;
                        // The first log row is written once the device is accepted, before
                        // anything is erased.
                        log_local(0);
                    }
                    else
                    {
                        prog_seq = prg_seq.idle;
                    }

                    break;
                case prg_seq.pgm_serial:
                    sys_tmr = 2;
                    // Sends the serial as a 4-byte little-endian value and waits about 2 ticks for
                    // a SysInfo reply that reports it.
                    AppPkt = new byte[5];
                    AppPkt[0] = cPkt_ProgramSerial;
                    rtb_add("Progamming Serial Number:" + TargetBoot.Serial.ToString(), Color.Black);
                    UInt32 lw = TargetBoot.Serial;
                    AppPkt[1] = (byte)(lw);
                    lw >>= 8;
                    AppPkt[2] = (byte)(lw);
                    lw >>= 8;
                    AppPkt[3] = (byte)(lw);
                    lw >>= 8;
                    AppPkt[4] = (byte)(lw);

                    pkt.SendPacket(AppPkt);
                    prog_seq = prg_seq.pgm_serial_wait;
                    break;
                case prg_seq.pgm_serial_wait:
                    if (sys_tmr > 0) { sys_tmr--; }
                    if ((pkt_event & pe_sys_info) > 0)
                    {
                        // 0xFFFFFFFF in the reply means no serial came back, which is treated as a
                        // failure.
                        if (TargetBoot.Serial == 0xFFFFFFFF)
                        {
                            rtb_add("Serial Number Program Failure", Color.Red);
                            prog_seq = prg_seq.idle;
                        }
                        else
                        {
                            rtb_add("Serial Number Programmed: " + TargetBoot.Serial.ToString(), Color.Black);
                            prog_seq = prg_seq.nvm_erase_setup;
                            log_local(0);
                        }
                    }
                    else
                    {
                        if (sys_tmr == 0)
                        {
                            rtb_add("Serial Number Program Failure: " + TargetBoot.Serial.ToString(), Color.Red);
                            prog_seq = prg_seq.idle;
                        }
                    }

                    break;

                case prg_seq.sysinfo_valid_old:
                    // Old-style check: the expected ids are read from offsets 9 and 10 of the
                    // image's system information block, found by the same marker search as
                    // load_ehex.
                    int si = sysinfo.LocateMagicNum(appFlash.data, new byte[8] { 0x80, 1, 0x40, 2, 0x20, 4, 0x10, 8 });

                    if (si < 0)
                    {
                        rtb_add("Cannot Find System Information Block. Operation Aborted.", Color.Black);
                        prog_seq = prg_seq.idle;
                    }
                    else
                    {
                        this_data = 0;
                        byte cust = appFlash.data[si + 9];
                        byte prod = appFlash.data[si + 10];

                        // Customer code is checked first, so only one mismatch message is logged;
                        // either mismatch ends the run at idle.
                        if (TargetBoot.Cust != cust)
                        {
                            this_data = 1;
                            rtb_add("ERROR: The Target and Update Bootloader Customer codes do not match.  Aborting Operation.", Color.Black);
                        }
                        else if (TargetBoot.Prod != prod)
                        {
                            this_data = 1;
                            rtb_add("ERROR: The Target and Update Bootloader Product codes do not match.  Aborting Operation.", Color.Black);
                        }

                        if (this_data == 0)
                        {
                            prog_seq = prg_seq.nvm_erase_setup;
                        }
                        else
                        {
                            prog_seq = prg_seq.idle;
                        }
                    }
                    break;

                case prg_seq.nvm_erase_setup:
                    // NVM erase waits 50 ticks, about 5 s, per attempt, with 3 retries.
                    nvm_tmr = 50;
                    retry_counter = 3;
                    prog_seq = prg_seq.nvm_erase_request;
                    break;
                case prg_seq.nvm_erase_request:
                    AppPkt = new byte[1];

                    // Cleared just before the request so an earlier ack does not end the wait
                    // early.
                    pkt_event &= pe_nvm_erase_ack_mask;

                    AppPkt[0] = cPkt_EraseNVM_Req;

                    rtbv("Requesting NVM Erase", Color.Black);
                    

                    pkt.SendPacket(AppPkt);
                    prog_seq = prg_seq.nvm_erase_wait;

                    break;

                case prg_seq.nvm_erase_wait:
                    if (nvm_tmr > 0)
                    {
                        nvm_tmr--;
                    }

                    // After the NVM ack the sequence goes through boothold_setup, which passes
                    // straight on to the flash erase.
                    if ((pkt_event & pe_nvm_erase_ack) > 0)
                    {
                        prog_seq = prg_seq.boothold_setup;
                    }
                    else
                    {
                        if (nvm_tmr == 0)
                        {
                            // no response...
                            if (retry_counter > 0)
                            {
                                retry_counter--;
                                nvm_tmr = 50;
                                prog_seq = prg_seq.nvm_erase_request;
                                rtb_add("Timeout... Retrying", Color.Black);
                            }
                            else
                            {
                                rtb_add("Multiple Timeouts... Aborting Operation", Color.Black);
                                prog_seq = prg_seq.idle;
                            }
                        }
                    }
                    break;

                case prg_seq.boothold_setup:
                    prog_seq = prg_seq.app_erase_setup;
                    break;

                case prg_seq.boothold_request:
                    
                    // Sends a single-byte boot hold request and waits for the device to echo it.
                    byte [] norm_send_0 = new byte[1];

                    norm_send_0[0] = cPkt_BootHold;
                    pkt.SendPacket(norm_send_0);

                    prog_seq = prg_seq.boothold_wait;
                    break;

                case prg_seq.boothold_wait:
                    // Shares erase_tmr and retry_counter with the erase states; a retry waits 10
                    // ticks.
                    if (erase_tmr > 0)
                    {
                        erase_tmr--;
                    }

                    if ((pkt_event & pe_bootheld) > 0)
                    {
                        prog_seq = prg_seq.app_erase_setup;
                    }
                    else
                    {
                        if (erase_tmr == 0)
                        {
                            // no response...
                            if (retry_counter > 0)
                            {
                                retry_counter--;
                                erase_tmr = 10;
                                prog_seq = prg_seq.boothold_request;
                                rtb_add("Timeout... Retrying", Color.Black);
                            }
                            else
                            {
                                rtb_add("Multiple Timeouts... Aborting Operation", Color.Black);
                                prog_seq = prg_seq.idle;
                            }
                        }
                    }
                    break;

                case prg_seq.app_erase_setup:
                    // Flash erase waits 50 ticks per attempt with 3 retries; progress reports from
                    // the device shorten the wait to 5 ticks each time.
                    erase_tmr = 50;
                    retry_counter = 3;
                    prog_seq = prg_seq.app_erase_request;
                    break;

                case prg_seq.app_erase_request:
                    AppPkt = new byte[9];

                    pkt_event &= pe_flash_erase_ack_mask;

                    rtb_add("Requesting Flash Erase...", Color.Black);
                    AppPkt[0] = cPkt_EraseFlash;
                    // The erase range starts at the secondary boot when there is one, matching the
                    // range prep_send_list sends.
                    UInt32 start = appFlash.app_pi.Start;

                    if (appFlash.secboot_pi != null)
                        start = appFlash.secboot_pi.Start;

                    UInt32 end = appFlash.app_pi.End;
                    rtbv("Erase Requested: " + start.ToString("X8") + " ~ " + end.ToString("X8"), Color.Black);

                    // Start and end go out little-endian, lowest byte first.
                    AppPkt[1] = (byte)(start);
                    start >>= 8;
                    AppPkt[2] = (byte)(start);
                    start >>= 8;
                    AppPkt[3] = (byte)(start);
                    start >>= 8;
                    AppPkt[4] = (byte)(start);
                    AppPkt[5] = (byte)(end);
                    end >>= 8;
                    AppPkt[6] = (byte)(end);
                    end >>= 8;
                    AppPkt[7] = (byte)(end);
                    end >>= 8;
                    AppPkt[8] = (byte)(end);
                    pkt.SendPacket(AppPkt);
                    prog_seq = prg_seq.app_erase_wait;
                    break;

                case prg_seq.app_erase_wait:
                    if (erase_tmr > 0)
                    {
                        erase_tmr--;
                    }

                    if ((pkt_event & pe_flash_erase_ack) > 0)
                    {
                        // With flash erased the programming list is built on the next tick.
                        prog_seq = prg_seq.flash_pgm_setup;
                    }
                    else
                    {
                        if (erase_tmr == 0)
                        {
                            // no response...
                            if (retry_counter > 0)
                            {
                                retry_counter--;
                                erase_tmr = 50;
                                prog_seq = prg_seq.app_erase_request;
                                rtb_add("Timeout... Retrying", Color.Black);
                            }
                            else
                            {
                                rtb_add("Multiple Timeouts... Aborting Operation", Color.Black);
                                prog_seq = prg_seq.idle;
                            }
                        }
                    }
                    break;

                case prg_seq.flash_pgm_setup:

                    // first thing... send the cPkt_PgmBlock packets
                    // next, start the iterations and looping
                    enc_sent = false;
                    enc_send_ptr = 0;

                    // Builds the block list from the current image and block_size, then sends from
                    // block 0.
                    prep_send_list();

                    prog_seq = prg_seq.flash_pgm_wait;
                    // Programming time is measured from here for the ack log.
                    startTicks = DateTime.Now.Ticks;
                    break;

                case prg_seq.flash_pgm_wait:

                    // enc_sent is set by send_next_enc_pkt, either here or from handle_packet
                    // after the last ack.
                    if (enc_sent)
                    {
                        prog_seq = prg_seq.seq_complete;
                    }
                    else
                    {
                        // Sends the block at enc_send_ptr; after a missed ack this resends the
                        // same block.
                        send_next_enc_pkt();
                    }

                    break;

                case prg_seq.seq36:
                case prg_seq.seq37:
                case prg_seq.seq38:

                    // Example: an ack missing through the ticks at seq36, 37 and 38 reaches seq39,
                    // then flash_pgm_wait, where the same block goes out again; an ack handled in
                    // between resets the state to seq36 for the next block.
                    prog_seq = prog_seq + 1;
                    break;

                case prg_seq.seq39:

                    prog_seq = prg_seq.flash_pgm_wait;
                    break;

                case prg_seq.seq_complete:

                    // The completion row is logged before the bars reset.
                    log_local(255);
                    rtb_add("Programming Complete", Color.Black);
                    prog_seq = prg_seq.idle;

                    // In automatic mode the user is told to reset the device, and close_app then
                    // queues the close.
                    if (auto_prog)
                    {
                        MessageBox.Show("Programming is now complete. Please reset the device, or cycle the device power.");
                        close_app();
                    }

                    // reset the bars to initialconditions
                    upd_conn(0);
                    upd_erase(0);
                    upd_prog(0);
                    break;
                default:
                     // Any state value not handled above returns the sequence to idle.
                     rtb_add("System Error: Aborting Operation", Color.Black);
                     prog_seq = prg_seq.idle;
                     break;


            }
            // A step that closed the window (close_app) leaves the timer stopped.
            timer1.Enabled = !IsDisposed;
            return;
       }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Saves the chosen port name to user settings at once.
            Properties.Settings.Default.last_serial_port = listBox1.SelectedItem.ToString();
            Properties.Settings.Default.Save();
        }

        private void rtb1_TextChanged(object sender, EventArgs e)
        {
            // Scrolls the log so its last lines stay in view: the vertical position is the scroll
            // range maximum minus the control height.
            int nMin, nMax;
            GetScrollRange(rtb1.Handle, SB_VERT, out nMin, out nMax);

            SendMessage(rtb1.Handle, EM_SETSCROLLPOS, 0, new POINT(0, nMax - rtb1.Height));
        }

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool GetScrollRange(IntPtr hWnd, int nBar,
                           out int lpMinPos, out int lpMaxPos);


        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, POINT lParam);

        /// <summary>
        /// Passed as a class, so P/Invoke marshals it by reference as the pointer EM_SETSCROLLPOS
        /// reads; sequential layout keeps x before y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class POINT
        {
            public int x;

            public int y;

            public POINT()
            {
            }

            public POINT(int x, int y)
            {
                this.x = x; 
                this.y = y;
            }
        }

        private void wsEncMsg(object msgObj)
        {
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Builds a "Logging Out" status message and passes it to wsEncMsg.
            wsEncMsg(new wsMsgType("Status", "Logging Out"));

            // Releases the serial port if a run left it open.
            if (pkt != null && pkt.Port_Open == true)
            {
                pkt.port_close();
            }
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Downloads the deployment manifest from the update location, drops anything before the
        /// first '&lt;', and compares the version of the first assemblyIdentity element with the
        /// running version. Both deployment calls throw when the application is not
        /// network-deployed, and text without any '&lt;' makes Substring throw.
        /// </summary>
        private bool CheckForUpdateAvailable()
        {
            System.Uri updateLocation = ApplicationDeployment.CurrentDeployment.UpdateLocation;
            WebClient myWebClient = new WebClient();
            myWebClient.Encoding = System.Text.Encoding.UTF8;
            
            string res = myWebClient.DownloadString(updateLocation);
            int pos = res.IndexOfAny("<".ToCharArray());
            res = res.Substring(pos);
            XmlDocument xml = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing.
            xml.XmlResolver = null;
            xml.LoadXml(res);
            var foos = xml.GetElementsByTagName("assemblyIdentity");
            if (foos == null || foos.Count <= 0)
                throw new XmlException("Could not read the xml manifest file, which is required to check if an update is available.");
            string distVersion = foos[0].Attributes["version"].Value;

            if (new Version(distVersion) > ApplicationDeployment.CurrentDeployment.CurrentVersion)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores a persisted trust entry granting an unrestricted permission set to the updated
        /// application identity in the user's application trust collection.
        /// </summary>
        private void update_trust()
        {
            // First, we get the current application identity
            ApplicationIdentity myIdentity = new ApplicationIdentity(ApplicationDeployment.CurrentDeployment.UpdatedApplicationFullName);

            // Then create a permission set...
            PermissionSet permSet = new PermissionSet(PermissionState.Unrestricted);

            // Create an ApplicationTrust for the current application
            ApplicationTrust appTrust = new ApplicationTrust(myIdentity);

            // Set it’s default PolicyStatement...
            appTrust.DefaultGrantSet = new PolicyStatement(permSet);

            // Trust it to run...
            appTrust.IsApplicationTrustedToRun = true;

            // And store this trust permanently.
            appTrust.Persist = true;
            ApplicationSecurityManager.UserApplicationTrusts.Add(appTrust);

        }

        private void updateToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the same queued close as the rest of the form.
            close_app();
        }

        private void aboutToolStripMenuItem_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
          
        }

        private void helpToolStripMenuItem_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void updateToolStripMenuItem_MouseDown(object sender, MouseEventArgs e)
        {

            // A right-click shows the deployment update location; this throws when the application
            // is not network-deployed.
            if (e.Button == MouseButtons.Right)
            {
                MessageBox.Show(ApplicationDeployment.CurrentDeployment.UpdateLocation.ToString());
            }
        }
    }
}
