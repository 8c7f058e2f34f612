/*
 * Runs a product activation handshake and keeps its result in an XML settings file under the
 * user's local application data folder. GenerateActivationCode makes a new Triple DES key and IV
 * and stores them DPAPI-protected under ActivationKey. It then RSA-encrypts them, with the user's
 * identity, under the given public key and keeps that request under ActivationRequest. The request
 * can be copied, e-mailed or sent over TCP to a host found through a UDP broadcast. The reply,
 * pasted as base64 or received over TCP, goes to Activate. Activate decrypts it with the stored
 * key, reads CRC-checked length-prefixed pairs, stores the credentials DPAPI-protected and marks
 * the status "Active". GenerateActivationCode must run before Activate.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TCPClient;

public class dbActive {
    /// <summary>
    /// Raised with the sender's address when the first valid UDP broadcast is accepted.
    /// </summary>
    public delegate void HostIpChangeEvent(System.Net.IPAddress NewIP);

    /// <summary>
    /// Extra entropy for every DPAPI call here; the same five bytes must be given on every run or
    /// earlier stored values cannot be unprotected.
    /// </summary>
    private byte[] s_additionalEntropy;

    /// <summary>
    /// Key names in the XML settings file; each value is stored as a base64 string, and most are
    /// DPAPI-protected.
    /// </summary>
    public static readonly string str_ActUser = "ActiveUser";
    public static readonly string str_ActPass = "ActivePass";
    public static readonly string str_UserUser = "ActiveUsersUser";
    public static readonly string str_UserPass = "ActiveUsersPass";
    public static readonly string str_UserServer = "ActiveUsersServer";
    public static readonly string str_UserCatalog = "ActiveUsersCatalog";
    public static readonly string str_ActStat = "ActiveStatus";
    public static readonly string str_ActReq = "ActivationRequest";
    public static readonly string str_ActKey = "ActivationKey";
    public static readonly string str_LGuid = "LocalGUID";
    public static readonly string str_AutoLogin = "AutoLoginPerm";
    public event HostIpChangeEvent HostIpChange;
    public delegate void delActivateChange();
    public event delActivateChange ActivateChange;

    private string pub_key;

    /// <summary>
    /// Persistent store for the activation request, the key and the resulting credentials.
    /// </summary>
    private ApplicationSettings.AppSettings xmlsettings;

    private System.Net.Sockets.UdpClient udp_shout_listen;
    /// <summary>
    /// The TCP port used to reach the host found through the broadcast on UDP_AUTH_SHOUT.
    /// </summary>
    private readonly ushort AuthPort = 51386;
    private readonly ushort UDP_AUTH_SHOUT = 51385;

    private TcpConnection tcp_client;


    /// <summary>
    /// Throws unless the entropy is exactly 5 bytes. A failure to set up UDP only shows a message,
    /// so the object is still built but receiving may then fail.
    /// </summary>
    public dbActive(byte[] Entropy, string XmlPubKey) {
        if (Entropy.Length != 5) {
            throw new System.Exception("Entropy Length must = 5");
        }
        s_additionalEntropy = Entropy;
        pub_key = XmlPubKey;
        string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO");
        dir = System.IO.Path.Combine(dir, "AppLoader");
        xmlsettings = new ApplicationSettings.AppSettings(dir, "Settings.xml");

        try {
            udp_shout_listen = new System.Net.Sockets.UdpClient();

            udp_shout_listen.EnableBroadcast = true;
            udp_shout_listen.MulticastLoopback = false;
            udp_shout_listen.DontFragment = true;
            // ReuseAddress lets this socket share the broadcast port with other sockets on the
            // same machine.
            udp_shout_listen.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
            // Listens on all local interfaces; datagrams are only read once use_local_net starts
            // Listen_For_Shout.
            udp_shout_listen.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, UDP_AUTH_SHOUT));
        } catch(Exception e) {
            System.Windows.Forms.MessageBox.Show("UDP Init Error 2: " + e.Message);
        }
    }

    /// <summary>
    /// tcp_client is created only here, so UDPShout_Receive and GenerateActivationCode with
    /// send_tcp set both rely on this having been called first.
    /// </summary>
    public void use_local_net() {
        Listen_For_Shout();

        tcp_client = new TcpConnection();
        tcp_client.StatusMessage += new TcpConnection.delStatus(tcp_client_StatusMessage);
        tcp_client.Received += new TcpConnection.delDataHandler(tcp_client_Received);
        tcp_client.ClientClosed +=new TcpConnection.delClientClosed(tcp_client_ClientClosed);

    }

    void tcp_client_ClientClosed() {
        
    }

    /// <summary>
    /// Byte 1 holds the message type. For 0x51, everything from byte 2 on is the activation reply,
    /// and the connection is closed once activation succeeds.
    /// </summary>
    void tcp_client_Received(byte[] Data) {
        byte pkt_type = Data[1];
        //response to activation request
        if (pkt_type == 0x51) {
            byte[] tmp = new byte[(Data.Length - 2)];
            for (int i = 0; i < Data.Length - 2; i++) {
                tmp[i] = Data[i + 2];
            }
            Activate(tmp);
            if(IsActive()) {
                tcp_client.Close();
            }
        }
    }

    void tcp_client_StatusMessage(string Text) {
        
    }

    // Encrypt a byte array into a byte array using a user scope 
    public static byte[] Protect(byte[] data, byte[] AEntropy) {
        // Encrypt the data using DataProtectionScope.CurrentUser. 
        // The result can be decrypted only by the same current user.
        try {
            // CurrentUser scope: only the same Windows user, with the same entropy, can unprotect
            // the result. Returns null instead of throwing on a cryptographic failure.
            return System.Security.Cryptography.ProtectedData.Protect((byte[])data, AEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
        } catch (System.Security.Cryptography.CryptographicException) {
            return null;
        }
    }

    // Decrypt a byte array into a byte array using a user scope.
    public static byte[] Unprotect(byte[] data, byte[] AEntropy) {
        try {
            //Decrypt the data using DataProtectionScope.CurrentUser.
            return System.Security.Cryptography.ProtectedData.Unprotect((byte[])data, AEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
        } catch (System.Security.Cryptography.CryptographicException) {
            return null;
        }
    }

    /// <summary>
    /// Reverses the base64 and DPAPI storage used in Activate, turning each byte into the char of
    /// the same value.
    /// </summary>
    public string UserDecrypt(string EncStr) {
        byte[] tmp = Unprotect(Convert.FromBase64String(EncStr), s_additionalEntropy);
        string ret = "";
        for (byte i = 0; i < tmp.Length; i++) {
            ret += ((char)tmp[i]).ToString();
        }
        return ret;
    }

    /// <summary>
    /// Layout: the 24-byte Triple DES key, the 8-byte IV, the Windows account name, "***", reqName,
    /// "***", reqCompany. A new provider produces a random key and IV, so each call gives new key
    /// material. Each char keeps only its low 8 bits.
    /// </summary>
    private byte[] GetAuthData(string reqName, string reqCompany) {
        System.Security.Cryptography.TripleDESCryptoServiceProvider TripDES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
        string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        // 32 bytes of key and IV plus the three strings plus 6 separator bytes. An account
        // "HOST\op" (7), name "Al" (2) and company "Co" (2) give 32 + 7 + 2 + 2 + 6 = 49 bytes.
        byte[] rawdata = new byte[32 + userName.Length + reqName.Length + reqCompany.Length + 6];
        int cnt = 0;
        for (byte i = 0; i < 24; i++) {
            rawdata[cnt++] = TripDES.Key[i];
        }
        for (byte i = 0; i < 8; i++) {
            rawdata[cnt++] = TripDES.IV[i];
        }

        for (byte i = 0; i < userName.Length; i++) {
            rawdata[cnt++] = (byte)userName[i];
        }
        for (byte i = 0; i < 3; i++) {
            rawdata[cnt++] = (byte)'*';
        }

        for (byte i = 0; i < reqName.Length; i++) {
            rawdata[cnt++] = (byte)reqName[i];
        }
        for (byte i = 0; i < 3; i++) {
            rawdata[cnt++] = (byte)'*';
        }
        for (byte i = 0; i < reqCompany.Length; i++) {
            rawdata[cnt++] = (byte)reqCompany[i];
        }

        return rawdata;
    }

    /// <summary>
    /// EndReceive fills remoteEndPoint with the sender's address. Each call starts the next
    /// receive, so listening goes on until an exception skips that step and stops it.
    /// </summary>
    private void UDPShout_Receive(IAsyncResult ar) {
        try {
            System.Net.IPEndPoint remoteEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, UDP_AUTH_SHOUT);
            byte[] data = udp_shout_listen.EndReceive(ar, ref remoteEndPoint);
            // Only a datagram starting 0x01 0x02 0x03 0x04 counts, and only while no host is
            // known, so later broadcasts are ignored. A datagram shorter than four bytes throws
            // and ends up in the catch.
            if(data[0] == 0x01 && data[1] == 0x02 && data[2] == 0x03 && data[3] == 0x04 && auth_ip == null) {
                auth_ip = remoteEndPoint.Address;
                tcp_client.ASyncConnectToServer(auth_ip.ToString(), AuthPort, 500, 500);
                if(HostIpChange != null) {
                    HostIpChange(auth_ip);
                }
            }
            Listen_For_Shout();
        } catch (Exception e) {
            System.Windows.Forms.MessageBox.Show("UPD Error 2: " + e.Message);

        }
    }

    /// <summary>
    /// Starts one asynchronous receive; UDPShout_Receive runs on a thread-pool thread when a
    /// datagram arrives.
    /// </summary>
    private void Listen_For_Shout() {
        try {
            udp_shout_listen.BeginReceive(new AsyncCallback(this.UDPShout_Receive), new object());
        } catch (Exception e) {
            System.Windows.Forms.MessageBox.Show("UPD Error 4: " + e.Message);
        }
    }

    /// <summary>
    /// Address of the first host whose broadcast was accepted; null until then.
    /// </summary>
    public System.Net.IPAddress auth_ip;

    /// <summary>
    /// Stores the new key material before encrypting it, so a later Activate uses the key that
    /// matches this request. The returned RSA ciphertext is also kept under ActivationRequest.
    /// Returns null on any error, and also whenever send_tcp is true.
    /// </summary>
    public byte[] GenerateActivationCode(string user, string company, bool send_tcp) {
        byte[] rawdata = null;

        //Generate new authorization
        try {
            rawdata = GetAuthData(user, company);

            // Only the local DPAPI-protected copy of the key and IV is kept, under ActivationKey.
            string tmp = Convert.ToBase64String(Protect(rawdata, s_additionalEntropy));
            xmlsettings.Set(str_ActKey, tmp);
        } catch (Exception e) {
            System.Windows.Forms.MessageBox.Show("Error E1: " + e.Message);
            return null;
        }

        //Encrypt the auth code
        byte[] encdata = null;
        try {
            System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
            RSA.FromXmlString(pub_key);
            // false selects PKCS#1 v1.5 padding instead of OAEP.
            encdata = RSA.Encrypt(rawdata, false);
        } catch (Exception e) {
            System.Windows.Forms.MessageBox.Show("Error E2: " + e.Message);
            return null;
        }
        try {
            xmlsettings.Set(str_ActReq, Convert.ToBase64String(encdata));
        } catch (Exception e) {
            System.Windows.Forms.MessageBox.Show("Error E3: " + e.Message);
            return null;
        }

        // Sends only if the TCP client is connected at this moment; otherwise nothing is sent and
        // no message is shown.
        if (send_tcp) {

            try {
                if (tcp_client.tcpClient.Connected) {
                    byte[] outdat = new byte[encdata.Length + 1];
                    // The message is the byte 0x50 followed by the RSA ciphertext.
                    outdat[0] = 0x50;
                    for (int i = 0; i < encdata.Length; i++) {
                        outdat[i + 1] = encdata[i];
                    }
                    tcp_client.Send(outdat);
                }

            } catch (Exception e) {
                System.Windows.Forms.MessageBox.Show("Error E4: " + e.Message);
            }
            return null;
        }

        return encdata;
    }

    /// <summary>
    /// Returns the stored request if there is one. Otherwise it makes one without sending it and
    /// returns "", so the caller must ask again to get the new text.
    /// </summary>
    public string GetLastActRequest(string name, string company) {
        string tmp = xmlsettings.GetString(str_ActReq);
        if (tmp != "") {
            return tmp;
        }
        GenerateActivationCode(name, company, false);
        System.Windows.Forms.MessageBox.Show("No Activation Code found, A new one has been created.");
        return "";
    }

    public void ActivationCopyClip() {
        string tmp = xmlsettings.GetString(str_ActReq);
        if (tmp != "") {
            System.Windows.Forms.Clipboard.SetText(tmp);
        } else {
            System.Windows.Forms.MessageBox.Show("No Activation Code found, Generate a new one.");
        }
    }
    /// <summary>
    /// The stored request goes into the body after two URL-encoded carriage returns.
    /// </summary>
    public void ActivationEmail(string Email, string Subject) {
        string tmp = xmlsettings.GetString(str_ActReq);
        if (tmp != "") {
            System.Diagnostics.Process.Start("mailto:" + Email + "?subject=" + Subject + "&body=%0D%0D" + xmlsettings.GetString(str_ActReq));
        } else {
            System.Windows.Forms.MessageBox.Show("No Activation Code found, Generate a new one.");
        }
    }

    /// <summary>
    /// Same CRC-CCITT update as in SerialPacket, with explicit 16-bit casts; appending a CRC low
    /// byte first makes the running CRC 0.
    /// </summary>
    private UInt16 crc_ccitt_update(UInt16 crc, byte data) {
        data ^= (byte)crc;
        data ^= (byte)(data << 4);
        return (UInt16)((((UInt16)data << 8) | ((UInt16)((byte)(crc >> 8)))) ^ (byte)(data >> 4) ^ ((UInt16)data << 3));
    }
    
    /// <summary>
    /// FlushFinalBlock finishes the last block, handling the padding, before the output is read.
    /// ToArray returns the whole stream whatever its Position.
    /// </summary>
    private byte[] Transform(byte[] input, System.Security.Cryptography.ICryptoTransform CryptoTransform) {
        System.IO.MemoryStream memStream = new System.IO.MemoryStream();
        System.Security.Cryptography.CryptoStream cryptStream = new System.Security.Cryptography.CryptoStream(memStream, CryptoTransform, System.Security.Cryptography.CryptoStreamMode.Write);
        cryptStream.Write(input, 0, input.Length);
        cryptStream.FlushFinalBlock();

        memStream.Position = 0;
        byte[] result = memStream.ToArray();

        memStream.Close();
        cryptStream.Close();
        return result;
    }

    /// <summary>
    /// A malformed base64 string shows a message and stops here.
    /// </summary>
    public void Activate(string AuthCode) {
        byte[] encrypted;
        try {
            encrypted = Convert.FromBase64String(AuthCode);
        } catch (Exception e) {
            System.Windows.Forms.MessageBox.Show("Error 3: " + e.Message);
            return;
        }

        Activate(encrypted);
    }
    
    /// <summary>
    /// Reads one pair shaped as [len1][len2][len1 bytes][len2 bytes][CRC lo][CRC hi]. On success it
    /// sets both outputs and replaces data with the bytes that follow the pair. On a short buffer
    /// or a CRC mismatch it sets both outputs to null and leaves data as it was. data must hold at
    /// least two bytes.
    /// </summary>
    void get_set_pair(ref byte[] Set1, ref byte[] Set2, ref byte[] data) {

        byte len1 = (byte)data[0];
        byte len2 = (byte)data[1];
        // With len1 = 3 and len2 = 2, pkt_len is 9: Set1 is at indices 2 to 4, Set2 at 5 and 6,
        // the CRC at 7 and 8, and the rest starts at 9.
        int pkt_len = len1 + len2 + 4;

        if (data.Length >= pkt_len) {
            UInt16 crc = 0;                     // initial value
            for (byte i = 0; i < pkt_len; i++) {
                crc = this.crc_ccitt_update(crc, (byte)data[i]); // update crc
            }
            // The CRC runs over both length bytes, both sets and the two CRC bytes, so an intact
            // pair gives 0.
            if (crc == 0) {
                //the crc has passed
                Set1 = new byte[len1];
                for (byte i = 0; i < len1; i++) {
                    Set1[i] = (byte)data[i + 2];
                }
                Set2 = new byte[len2];
                for (byte i = 0; i < len2; i++) {
                    Set2[i] = data[len1 + 2 + i];
                }

                // If the pair uses the whole buffer, data becomes an empty array.
                int slen = data.Length - pkt_len;
                byte[] tmpdat = new byte[slen];
                for (int i = 0; i < slen; i++) {
                    tmpdat[i] = data[pkt_len + i];
                }
                data = tmpdat;
                return;
            } else {
                //the crc has failed, pair not found
                Set1 = null;
                Set2 = null;
                return;
            }
        } else {
            //not enough data, pair not found
            Set1 = null;
            Set2 = null;
            return;
        }

    }

    /// <summary>
    /// Expects, after Triple DES decryption: a pair (user, pass), a second pair (users-database
    /// user, pass), a 4-byte block [flag][auto-login][CRC lo][CRC hi] and, when auto-login is 0, a
    /// third pair (server, catalogue). Only "Active" status and the ActivateChange event mark
    /// success.
    /// </summary>
    public void Activate(byte[] enc_data) {

        //Decrypt the key using the user scope.
        byte[] tmp = Unprotect(Convert.FromBase64String(xmlsettings.GetString(str_ActKey)), s_additionalEntropy);
        byte[] key;
        byte[] iv;

        key = new byte[24];
        iv = new byte[8];

        // The first 24 bytes are the key and the next 8 the IV, matching the start of the
        // GetAuthData layout.
        for (byte i = 0; i < 24; i++) {
            key[i] = tmp[i];
        }
        for (byte i = 0; i < 8; i++) {
            iv[i] = (byte)tmp[i + 24];
        }

        //decrypt the input data
        byte[] decrypted = new byte[0];
        try {
            System.Security.Cryptography.TripleDESCryptoServiceProvider TDESC = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            // If decryption throws, for example on bad padding from a wrong key, decrypted stays
            // an empty array and is refused below.
            decrypted = Transform(enc_data, TDESC.CreateDecryptor(key, iv));
        } catch (Exception e) {

        }

        //check if there was not enough data or the decryption failed
        if (decrypted == null || decrypted.Length < 5) {
            // Fewer than five bytes cannot hold even the first pair.
            System.Windows.Forms.MessageBox.Show("Invalid Activation Code");
            return;
        }

        byte[] outUser = null;
        byte[] outPass = null;

        // If this first pair fails, nothing is stored and the method returns with no message.
        get_set_pair(ref outUser, ref outPass, ref decrypted);

        //check that the user / pass served were found
        if (outUser != null && outPass != null) {
            // These are stored as soon as the first pair passes, even if later checks fail and the
            // status is never set.
            outUser = Protect(outUser, s_additionalEntropy);
            xmlsettings.Set(str_ActUser, Convert.ToBase64String(outUser));

            outPass = Protect(outPass, s_additionalEntropy);
            xmlsettings.Set(str_ActPass, Convert.ToBase64String(outPass));

            byte[] outUs_user = null;
            byte[] outUs_pass = null;

            // On success this also moves decrypted past the second pair, so index 0 below is the
            // auto-login flag.
            get_set_pair(ref outUs_user, ref outUs_pass, ref decrypted);
            //check that auto login was found, if the 4 bytes of additional data do not remain, there is a problem
            if (outUs_user != null && outUs_pass != null && decrypted.Length > 3) {

                // The flag byte must be 1, or activation stops here with no message.
                byte auto_login_temp = decrypted[0];

                //check if the pass served was valid
                if (auto_login_temp == 1) {
                    //check auto_login crc
                    UInt16 crc = 0;                     // initial value
                    // The CRC runs over the flag, the auto-login value and the two CRC bytes, so 0
                    // means the block is intact.
                    for (byte i = 0; i < 4; i++) {
                        crc = this.crc_ccitt_update(crc, (byte)decrypted[i]); // update crc
                    }
                    if (crc == 0) {
                        //auto login has served valid
                        xmlsettings.Set(str_AutoLogin, decrypted[1].ToString());

                        //check for the option to overwrite the users stored login
                        if (decrypted[1] == 0) {
                            // Drops the 4-byte auto-login block so the server and catalogue pair
                            // starts at index 0.
                            int use_len = decrypted.Length - 4;
                            byte[] tmpd = new byte[use_len];
                            for (int i = 0; i < use_len; i++) {
                                tmpd[i] = decrypted[4 + i];
                            }
                            decrypted = tmpd;

                            byte[] Server = null;
                            byte[] CatalogueDatabase = null;

                            // Stored values and status change only if this third pair passes;
                            // otherwise only ActiveUser, ActivePass and AutoLoginPerm have been
                            // written.
                            get_set_pair(ref Server, ref CatalogueDatabase, ref decrypted);
                            if (Server != null && CatalogueDatabase != null) {

                                outUs_user = Protect(outUs_user, s_additionalEntropy);
                                xmlsettings.Set(str_UserUser, Convert.ToBase64String(outUs_user));

                                outUs_pass = Protect(outUs_pass, s_additionalEntropy);
                                xmlsettings.Set(str_UserPass, Convert.ToBase64String(outUs_pass));

                                Server = Protect(Server, s_additionalEntropy);
                                xmlsettings.Set(str_UserServer, Convert.ToBase64String(Server));

                                CatalogueDatabase = Protect(CatalogueDatabase, s_additionalEntropy);
                                xmlsettings.Set(str_UserCatalog, Convert.ToBase64String(CatalogueDatabase));

                                // Set after all four users-database values are stored, so IsActive
                                // only turns true once they are all present.
                                xmlsettings.Set(str_ActStat, "Active");

                                OnActivateChange();
                            }
                        }
                        //no user override requested, apply the login info
                        else {
                            // When auto-login is not 0, the users-database values from the second
                            // pair are not stored, and any earlier stored values are kept.
                            xmlsettings.Set(str_ActStat, "Active");

                            OnActivateChange();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Called after both activation and deactivation; handlers should read IsActive to tell which
    /// happened.
    /// </summary>
    protected virtual void OnActivateChange() {
        delActivateChange handler = ActivateChange;
        if (handler != null) {
            handler();
        }
    }

    /// <summary>
    /// Clears only the active user, password and status; the key, the request and the
    /// users-database values stay stored.
    /// </summary>
    public void deactivate() {
        xmlsettings.Set(str_ActUser, "");
        xmlsettings.Set(str_ActPass, "");
        xmlsettings.Set(str_ActStat, "");
        OnActivateChange();
    }
    /// <summary>
    /// True only for the exact stored string "Active".
    /// </summary>
    public bool IsActive() {
        string tmp = xmlsettings.GetString(str_ActStat);
        if (tmp != null && tmp == "Active") {
            return true;
        }
        return false;
    }

}
