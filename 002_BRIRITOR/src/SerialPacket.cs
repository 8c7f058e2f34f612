/*
 * Frames binary payloads for a serial link and pulls them back out of the received byte stream.
 * SendPacket wraps each payload with two 0xFF sync bytes, STX, a frame number, a 16-bit length, a
 * header CRC, the data, a full CRC and ETX. It then raises TxPacket. Incoming bytes are added to
 * rx_data from the DataReceived handler. rx_search runs a two-stage state machine that slides over
 * the buffer to find a valid header, waits for the whole packet, checks it and passes the payload
 * to RxPacket. The class also fills a ListBox with COM port names and shows each port's full
 * description as a tooltip while the mouse moves over the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.IO.Ports;

public class SerialPacket {
    /// <summary>
    /// The frame number of the next outgoing packet; it goes up by one per packet and wraps from
    /// 255 to 0.
    /// </summary>
    private byte tx_frame;
    /// <summary>
    /// 0 means searching for a valid header, and 1 means a header was accepted and the code is
    /// waiting for rx_length bytes.
    /// </summary>
    private UInt16 rx_stage;
    /// <summary>
    /// Length taken from the accepted header, counting from STX through ETX but not the two leading
    /// 0xFF bytes.
    /// </summary>
    private UInt16 rx_length;

    /// <summary>
    /// Frame number from the most recently accepted header.
    /// </summary>
    public byte rx_frame;
    /// <summary>
    /// Received bytes not yet handled; index 0 is always where the next header search starts.
    /// </summary>
    public List<byte> rx_data;
    /// <summary>
    /// Descriptions kept index-for-index with the ListBox items that comm_list fills, so a list
    /// index also selects its tooltip text.
    /// </summary>
    public System.Collections.ArrayList tipList;

    /// <summary>
    /// Both delegates below take only the payload bytes, not the framing.
    /// </summary>
    public delegate void pkt_data(byte[] pkt);
    
    //events exposed
    public pkt_data RxPacket;
    /// <summary>
    /// Called after a successful write, with the payload as passed to SendPacket.
    /// </summary>
    public pkt_data TxPacket;
    public event SerialPinChangedEventHandler PinChanged;

    /// <summary>
    /// Index of the list item under the mouse at the last move, so the tooltip is only reset when
    /// the mouse moves to another item; -1 means none yet.
    /// </summary>
    private int last_index;
    private System.Windows.Forms.ToolTip aTip;

    public SerialPort Port;
    
    /// <summary>
    /// Returns false when no port object exists, instead of throwing.
    /// </summary>
    public bool Port_Open {
        get {
            if (Port == null) {
                return false;
            }
            return Port.IsOpen;
        }
    }

    /// <summary>
    /// The port is created here but not opened; open_sp1 sets its parameters and opens it.
    /// </summary>
    public SerialPacket() {
        tx_frame = 0;
        rx_stage = 0;
        this.last_index = -1;

        rx_data = new List<byte>();
        tipList = new System.Collections.ArrayList();
        aTip = new System.Windows.Forms.ToolTip();

        Port = new SerialPort();
        // The SerialPort class raises DataReceived on its own worker thread, so sp1_rx, rx_search
        // and RxPacket run off the UI thread.
        Port.DataReceived += new SerialDataReceivedEventHandler(sp1_rx);
        Port.PinChanged += new SerialPinChangedEventHandler(Sp1_PinChanged);
    }

    private void Sp1_PinChanged(object sender, SerialPinChangedEventArgs e) {
        if (PinChanged != null) {
            PinChanged(sender, e);
        }
    }

    public bool IsClearToSend() {
        return Port.CtsHolding;
    }

    public void SetRequestToSend(bool state) {
        Port.RtsEnable = state;
    }

    /// <summary>
    /// Any exception from Close is swallowed.
    /// </summary>
    public void port_close() {
        try {
            if (Port.IsOpen) {
                Port.Close();
            }
        } catch {
        }
    }

    /// <summary>
    /// Drains every byte available now into rx_data before parsing, so one call can take in several
    /// packets or only part of one.
    /// </summary>
    void sp1_rx(object sender, SerialDataReceivedEventArgs e) {
        while (Port.BytesToRead > 0) {
            rx_data.Add((byte)Port.ReadByte());
        }

        rx_search();
    }

    /// <summary>
    /// Always opens at 115200 baud, 8 data bits, no parity, one stop bit and no handshake; it
    /// returns false and shows a message on any failure.
    /// </summary>
    public bool open_sp1(string port_name) {
        if (Port.IsOpen) {
            Port.Close();
        }
        Port.PortName = port_name;
        Port.BaudRate = 115200;
        Port.Parity = Parity.None;
        Port.StopBits = StopBits.One;
        Port.DataBits = 8;
        Port.Handshake = Handshake.None;

        try {
            // "-" is the separator entry that comm_list adds, so picking it is refused here.
            if (Port.PortName == "-") {
                System.Windows.Forms.MessageBox.Show("Please select a valid comm port");
                return false;
            } else {
                Port.Open();
                if (Port.IsOpen) {
                    return true;
                }
                System.Windows.Forms.MessageBox.Show("Cannot Open " + Port.PortName);
                return false;
            }
        } catch (Exception e) {
            System.Windows.Forms.MessageBox.Show("Failure Attermpting to Open Serial Port: " + Port.PortName + "\n" + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Same WMI connection helper as in the serial notifier, written here with fully qualified
    /// names.
    /// </summary>
    internal class ProcessConnection {
        public static System.Management.ConnectionOptions ProcessConnectionOptions() {
            return new System.Management.ConnectionOptions {
                Impersonation = System.Management.ImpersonationLevel.Impersonate,
                Authentication = System.Management.AuthenticationLevel.Default,
                EnablePrivileges = true
            };
        }

        public static System.Management.ManagementScope ConnectionScope(string machineName, System.Management.ConnectionOptions options, string path) {
            System.Management.ManagementScope connectScope = new System.Management.ManagementScope();
            connectScope.Path = new System.Management.ManagementPath(@"\\" + machineName + path);
            connectScope.Options = options;
            connectScope.Connect();
            return connectScope;
        }
    }

    public class COMPortInfo {
        public string Name { get; set; }
        public string Description { get; set; }

        public COMPortInfo() {
        }

        /// <summary>
        /// Errors while going through the results are shown in a message box, and the ports found
        /// so far are still returned. A failure to connect happens before the try and is thrown to
        /// the caller.
        /// </summary>
        public static List<COMPortInfo> GetCOMPortsInfo() {
            List<COMPortInfo> comPortInfoList = new List<COMPortInfo>();

            System.Management.ConnectionOptions options = ProcessConnection.ProcessConnectionOptions();
            System.Management.ManagementScope connectionScope = ProcessConnection.ConnectionScope(System.Environment.MachineName, options, @"\root\CIMV2");

            System.Management.ObjectQuery objectQuery = new System.Management.ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
            System.Management.ManagementObjectSearcher comPortSearcher = new System.Management.ManagementObjectSearcher(connectionScope, objectQuery);

            using (comPortSearcher) {
                string caption = null;
                try {
                    foreach (System.Management.ManagementObject obj in comPortSearcher.Get()) {
                        if (obj != null) {
                            object captionObj = obj["Caption"];
                            if (captionObj != null) {
                                caption = captionObj.ToString();
                                if (caption.Contains("(COM")) {
                                    COMPortInfo comPortInfo = new COMPortInfo();

                                    comPortInfo.Name = caption.Substring(caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                    comPortInfo.Description = caption;
                                    comPortInfoList.Add(comPortInfo);

                                }
                            }
                        }
                    }
                } catch (Exception e) {
                    System.Windows.Forms.MessageBox.Show("Error: " + e.Message);
                }
            }

            return comPortInfoList;
        }
    }

    /// <summary>
    /// Fills the list with the ports WMI found, then "-", then every name from COM1 to COM31 not
    /// already present, adding a matching tooltip entry each time. For example, if WMI finds only
    /// COM3, the list holds COM3, "-", then COM1, COM2 and COM4 through COM31.
    /// </summary>
    public void comm_list(System.Windows.Forms.ListBox aListBox) {
        this.tipList.Clear();
        aListBox.Items.Clear();

        foreach (COMPortInfo item in COMPortInfo.GetCOMPortsInfo()) {
            aListBox.Items.Add(item.Name);
            this.tipList.Add(item.Description);
        }

        // The separator also gets a tooltip entry so the two lists stay aligned by index.
        aListBox.Items.Add("-");
        tipList.Add(("-"));

        for (byte k = 1; k < 32; k++) {
            if (aListBox.FindStringExact("COM" + k.ToString()) == -1) {
                aListBox.Items.Add("COM" + k.ToString());
                tipList.Add(("Unlisted Serial Port: COM" + k.ToString()));
            }
        }
    }

    /// <summary>
    /// One-byte CRC-CCITT update on a 16-bit register. When a CRC is appended low byte first and
    /// the same update runs over the data and both CRC bytes from 0, the result is 0, which is the
    /// test that rx_search uses.
    /// </summary>
    public UInt16 crc_ccitt_update(UInt16 crc, byte data) {
        data ^= (byte)crc;
        data ^= (byte)(data << 4);
        return (UInt16)(((data << 8) | ((byte)(crc >> 8))) ^ (byte)(data >> 4) ^ (data << 3));
    }

    /// <summary>
    /// Sets the tooltip only when the item under the mouse changes. IndexFromPoint returns -1 when
    /// the mouse is off the items; that is stored but shows no tip.
    /// </summary>
    public void comm_list_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
        string aComPortName = "";
        

        int index = ((System.Windows.Forms.ListBox)sender).IndexFromPoint(e.Location);
        if (index != this.last_index) {
            this.last_index = index;
            if (index >= 0 && index < this.tipList.Count) {
                aComPortName = this.tipList[index].ToString();
                this.aTip.SetToolTip((System.Windows.Forms.ListBox)sender, aComPortName);
                this.aTip.UseFading = true;
            }
        }
    }

    /// <summary>
    /// Does nothing if the port is closed. The packet is built as a string of chars, each below
    /// 256, and then turned back into bytes.
    /// </summary>
    public void SendPacket(byte[] data) {
        if (Port.IsOpen) {
            // The length covers STX through ETX, which is the payload plus 9 framing bytes, split
            // into a low and a high byte. A 3-byte payload gives 12 (lo 12, hi 0). A 300-byte
            // payload gives 309 = 0x135 (lo 0x35, hi 0x01).
            byte pkt_len = (byte)(data.Length + 9);
            byte len_hi = (byte)((data.Length + 9) >> 8);

            string header = string.Empty;
            string res = string.Empty;

            //Clear out the comm port
            try {
                // Twenty filler bytes go out before each packet; if the write throws, the port is
                // closed and reopened before the packet is sent.
                Port.Write("xxxxxxxxxxxxxxxxxxxx");
            } catch {
                Port.Close();
                Port.Open();
            }

            //Add some junk to the packet
            header += (char)0xff;
            header += (char)0xff;

            //add STX
            header += (char)0x02;

            //add frame
            res += ((char)this.tx_frame++);

            //add length (lo)
            res += ((char)pkt_len);

            //add length (hi)
            res += ((char)(len_hi));

            //Build crc
            UInt16 crc = 0;
            // The header CRC covers only the frame number and the two length bytes.
            int i;
            for (i = 0; i < res.Length; i++) {
                crc = this.crc_ccitt_update(crc, (byte)res[i]); // update crc
            }
            //add in the crc to the packet
            res += ((char)(byte)(crc & 0xff));
            // Low byte first, so running the CRC over those three bytes plus these two gives 0 at
            // the receiver.
            res += ((char)(byte)(crc >> 8));

            //Continue building packet
            for (i = 0; i < data.Length; i++) {
                // Each byte becomes a char of the same value, so the later cast back to byte keeps
                // every value from 0 to 255.
                res += ((char)data[i]).ToString();
            }

            //Build crc
            crc = 0;
            // The packet CRC runs over the frame number, lengths, header CRC and payload, so the
            // receiver checks everything between STX and ETX.
            for (i = 0; i < res.Length; i++) {
                crc = this.crc_ccitt_update(crc, (byte)res[i]); // update crc
            }
            //add in the crc to the packet
            res += ((char)(byte)(crc & 0xff));
            res += ((char)(byte)(crc >> 8));

            //add ETX
            res += ((char)0x03);

            //Add clear out 0xff's to the front - Or else receiver wont see the STX
            res = header + res;

            // Each char is below 256, so the (byte) cast keeps its value exactly.
            byte[] aBytes = new byte[res.Length];
            for (i = 0; i < res.Length; i++) {
                aBytes[i] = (byte)res[i];
            }

            //write out packet
            try {
                // A failed write closes and reopens the port, and TxPacket is not raised for that
                // packet.
                Port.Write(aBytes, 0, aBytes.Length);
                if (TxPacket != null) {
                    TxPacket(data);
                }
            } catch {
                Port.Close();
                Port.Open();
            }
        }
    }

    /// <summary>
    /// Loops while progress is possible and stops when fewer than six bytes are buffered, or when a
    /// header is accepted but the rest of its packet has not arrived yet. The buffer is kept across
    /// calls, so a packet split over several DataReceived events is put back together.
    /// </summary>
    public void rx_search() {
        bool bContinue = true;

        while (bContinue) {
            if (this.rx_data.Count > 5) {
                switch (rx_stage) {
                    //Search for STX
                    case 0:
                        // Keeps dropping the front byte until it is STX and the next five bytes
                        // pass the header CRC, or until fewer than six bytes remain. The two 0xFF
                        // sync bytes are removed this way.
                        while (this.rx_data.Count > 5 && rx_stage == 0) {

                            if (this.rx_data[0] == 0x02) {
                                UInt16 crc = 0;
                                //verify frame check crc
                                for (byte i = 1; i < 6; i++) {
                                    byte aByte = rx_data[i];
                                    crc = this.crc_ccitt_update(crc, aByte); // update crc
                                }

                                // Bytes 1 to 5 are the frame number, the two length bytes and the
                                // header CRC; a result of 0 means the header is intact.
                                if (crc == 0) {
                                    rx_frame = this.rx_data[1];
                                    // Little-endian: lo 0x0C and hi 0x00 give 12.
                                    rx_length = (UInt16)(rx_data[2] + (rx_data[3] * 256));
                                    rx_stage = 1;
                                } else {
                                    this.rx_data.RemoveAt(0);
                                }
                            } else {
                                this.rx_data.RemoveAt(0);
                            }
                        }
                        break;

                    case 1:
                        // With rx_length 12, nothing happens until at least 12 bytes are buffered,
                        // and then ETX must be at index 11.
                        if (rx_data.Count >= rx_length) {
                            // A length below 9 cannot hold the framing, so such a header is
                            // refused even though its CRC passed.
                            if (rx_length >= 9 && rx_data[rx_length - 1] == 0x03) {
                                //verify full packet check crc
                                UInt16 crc = 0;
                                // Covers index 1 up to just before ETX: header, payload and both
                                // CRCs, which gives 0 for a good packet.
                                for (UInt16 i = 1; i < (this.rx_length - 1); i++) {
                                    byte aByte = rx_data[i];
                                    crc = this.crc_ccitt_update(crc, aByte); // update crc
                                }
                                if (crc == 0) {
                                    //start pull packet
                                    byte[] tmp_data = new byte[(this.rx_length - 9)];
                                    // The payload starts at index 6 and is rx_length - 9 bytes
                                    // long; with rx_length 12, bytes 6 to 8 are copied.
                                    for (UInt16 i = 0; i < (this.rx_length - 9); i++) {
                                        tmp_data[i] = rx_data[i + 6];
                                    }
                                    //end pull packet

                                    if (this.RxPacket != null) {
                                        this.RxPacket(tmp_data);
                                    }

                                    //remove packet
                                    this.rx_data.RemoveRange(0, this.rx_length);
                                    // The whole packet is removed and the search starts over, so a
                                    // packet queued right behind it is handled in the same call.
                                    this.rx_stage = 0;
                                    //end remove packet
                                } else {
                                    //remove packet
                                    this.rx_data.RemoveAt(0);
                                    // Only the STX byte is dropped, so the search starts again at
                                    // the very next byte in case a real packet starts inside the
                                    // refused one.
                                    this.rx_stage = 0;
                                    //end remove packet
                                }
                            } else {
                                //remove packet
                                this.rx_data.RemoveAt(0);
                                this.rx_stage = 0;
                                //end remove packet
                            }
                        } else {
                            // The packet is still incomplete; parsing stops until more bytes
                            // arrive, and the stage stays at 1.
                            bContinue = false;
                        }
                        break;
                }
            } else {
                // Five or fewer bytes cannot hold a header plus STX, so there is nothing to do
                // yet.
                bContinue = false;
            }
        }
    }
}


/*
 
Pkt {
00 sync1    -- 0xFF
01 sync2    -- 0xFF
02 sync3    -- 0x02
03 frame #   
04 length_lo  
05 length_hi
06 hdr_crc_lsb   -- over frame # .. length_hi
07 hdr_crc_msb

08 . . .
. data . .
. . . j

j+1 crc_lsb       -- over frame # .. data
j+2 crc_msb

j+3 sync4    -- 0x03
}
  
 * */
