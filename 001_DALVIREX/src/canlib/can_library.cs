/*
 * Loads an XML profile of makes, flags and connection points with their functions into lists, and
 * builds a per-make index of connection points sorted by name for a grouped context menu. read_xml
 * must run first: it sets stamp and fills conpoints and make_idx, which the other methods read.
 * isUpdateAvailable and GetUpdate compare stamp with a remote TimeStamp, both read as DateTime
 * ticks. GetUpdate installs a downloaded profile only if its XML signature verifies against a
 * fixed RSA public key and its stamp is newer. UpdateReport writes a PDF of the functions stamped
 * after a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Linq.Expressions;

using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace canlib
{
    public class can_library
    {
        /// <summary>
        /// Row n holds the IDs of the connection points whose Make is n, sorted by Name. There is a
        /// row for every value from 0 to the highest make seen, so makes with no connection points
        /// get empty rows.
        /// </summary>
        public int[][] make_idx;

        /// <summary>
        /// Base name of the standard profile; read_xml falls back to it with .xml added, and
        /// GetUpdate uses it for both the download and the installed copy.
        /// </summary>
        public string cl_filename = "canlib_profile_MCS_FDCAN";
        public string canlib_url = @"https://updates.example/canlib/canlib_profile_MCS_FDCAN.xml";
        public string canlib_ts_url = @"https://updates.example/canlib/timestamp_MCS_FDCAN.xml";
        public string canlib_ts_file = "dl_cl_fdts.xml";
        /// <summary>
        /// TimeStamp attribute of the loaded profile, held as a string of DateTime ticks; null
        /// until read_xml finds a CANLIB element with attributes.
        /// </summary>
        public string stamp;

        public List<canlib_const> flags = new List<canlib_const>();
        public List<canlib_const> makes = new List<canlib_const>();
        public List<canlib_conpoint> conpoints = new List<canlib_conpoint>();

        /// <summary>
        /// Get a menu of connection points grouped by make
        /// </summary>
        public ContextMenu GetConPointMenuItems(EventHandler an_event)
        {
            // Builds one submenu per make_idx row, named after the MAKE entry with that ID and
            // holding the row's connection points in name order. Each item's Tag carries the
            // connection point ID as UInt16, and every item shares the given Click handler.
            // make_idx must already be built, and every make index up to the highest needs a MAKE
            // entry, otherwise Find returns null and reading Name throws.
            ContextMenu m = new ContextMenu();
            MenuItem c = null;
            for (int j = 0; j < make_idx.Length; j++)
            {
                c = new MenuItem(makes.Find(delegate(canlib_const a) { return a.ID == j; }).Name);
                for (int i = 0; i < make_idx[j].Length; i++)
                {

                    canlib_conpoint p = conpoints.Find(delegate(canlib_conpoint a) { return a.ID == make_idx[j][i]; });
                    MenuItem x = new MenuItem(p.Name);
                     
                    x.Tag = (UInt16)p.ID;
                    x.Click += an_event;
                    c.MenuItems.Add(x);
                }
                // Rows for make IDs without connection points add no submenu.
                if (c.MenuItems.Count > 0)
                {
                    m.MenuItems.Add(c);
                }
            }
            return m;
        }

        public void read_xml()
        {
            // Starting at -1 means that a profile with no connection points leaves make_idx with
            // zero rows.
            int max_make    = -1;
            int max_conpoint = -1;
            int max_binary = 0;
            byte max_flag = 0;
            // A custom profile in Files/CANLib beside the executable takes priority over the
            // standard one. If neither file exists, the lists keep their contents and make_idx is
            // rebuilt from them. The lists are appended to and never cleared, so a second call
            // adds duplicates.
            string canlib_file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"Files",@"CANLib", @"canlib_profile_custom.xml");
            if (!File.Exists(canlib_file))
            {
                canlib_file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"Files", @"CANLib", cl_filename + ".xml");
            }
            if (File.Exists(canlib_file))
            {
                // state tracks nesting: 0 outside CANLIB, 1 inside CANLIB where MAKE, FLAG and
                // CONPOINT are read, and 2 inside a CONPOINT where FUNCTION elements are read.
                byte state = 0;
                using (XmlReader r = XmlReader.Create(canlib_file))
                {
                    bool canlibtop = false;
                    bool canloop = false;

                    canlib_conpoint c = null;

                    while (r.Read())
                    {
                        switch (r.NodeType)
                        {
                            case XmlNodeType.Element: // The node is an element.
                                switch (state)
                                {
                                    case 0:
                                        if (r.Name == "CANLIB")
                                        {
                                            state++;
                                            canlibtop = true;
                                            if (r.HasAttributes)
                                            {
                                                this.stamp = r.GetAttribute("TimeStamp");
                                            }
                                        }
                                        break;

                                    case 1:
                                        if (canlibtop)
                                        {
                                            if (r.Name == "MAKE")
                                            {
                                                // MAKE attributes are read by position, not by name.
                                                // The first is the name; the second is an ID whose
                                                // first two characters are dropped and the rest
                                                // parsed as hex, so "0x1A" gives 26. Entries with
                                                // another attribute count or an ID that will not
                                                // parse are skipped without notice.
                                                if (r.IsEmptyElement && r.AttributeCount == 2)
                                                {
                                                    try
                                                    {
                                                        string s = r.GetAttribute(0);
                                                        byte id = Convert.ToByte(r.GetAttribute(1).Substring(2), 16);
                                                        makes.Add(new canlib_const(null, id, s, null, "", false, false));
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }
                                            else if (r.Name == "FLAG")
                                            {
                                                // FLAG needs at least Name and ID. The ID is parsed
                                                // like a MAKE ID, and an entry whose ID will not
                                                // parse is skipped.
                                                if (r.IsEmptyElement && r.AttributeCount >= 2)
                                                {
                                                    try
                                                    {
                                                        string s = r.GetAttribute("Name");
                                                        string ident = r.GetAttribute("ID");
                                                        string unit = r.GetAttribute("Unit");
                                                        byte id = Convert.ToByte(ident.Substring(2), 16);
                                                        flags.Add(new canlib_const(null, id, s, null, unit,false,false));
                                                        if (max_flag < id) { max_flag = id; }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }
                                            else if (r.Name == "CONPOINT")
                                            {
                                                // Only a non-empty CONPOINT opens state 2, since an
                                                // empty one yields no EndElement to close it.
                                                // Conversion errors here are not caught, so a
                                                // malformed MHEID, Make or Binary attribute ends
                                                // read_xml with an exception.
                                                if (!r.IsEmptyElement && r.AttributeCount >= 3)
                                                {
                                                    string name = r.GetAttribute("Name");
                                                    int mheid = Convert.ToInt16(r.GetAttribute("MHEID"));
                                                    byte mhemake = Convert.ToByte(r.GetAttribute("Make"));
                                                    string details = r.GetAttribute("Details");
                                                    byte[] binary = Convert.FromBase64String(r.GetAttribute("Binary"));
                                                    if (binary.Length > max_binary) { max_binary = binary.Length; }
                                                    c = new canlib_conpoint(this, mhemake, mheid, name, details, binary);
                                                    canloop = true;
                                                    state++;
                                                }
                                            }
                                        }
                                        break;

                                    case 2:
                                       if (canlibtop && canloop)
                                       {
                                           // A TYPE of FD marks the function as FD. Any other
                                           // function is marked standard, except IDs 0x1A and
                                           // 0x30, which are never marked standard. A missing or
                                           // unparsable Stamp counts as 0.
                                           if (r.Name == "FUNCTION" && r.AttributeCount > 0 && r.GetAttribute("ID") != null)
                                           {
                                               string ident = r.GetAttribute("ID");
                                               string notes = r.GetAttribute("Notes");
                                               string name = r.GetAttribute("Name");
                                               string stampval = r.GetAttribute("Stamp");
                                               string funtype = r.GetAttribute("TYPE");

                                               long id2 = 0;
                                               bool is_fd = false;
                                               bool is_std = false;
                                               if (stampval != null)
                                               {
                                                   try
                                                   {
                                                       id2 = Convert.ToInt64(stampval);
                                                   }
                                                   catch
                                                   {
                                                       id2 = 0;
                                                   }
                                               }
                                               if (funtype != null)
                                               {
                                                   if (funtype == "FD")
                                                   {
                                                       is_fd = true;
                                                   }
                                               }
                                               byte id = Convert.ToByte(ident, 16);
                                               switch (id)
                                               {
                                                   case 0x1A:
                                                   case 0x30:
                                                       break;
                                                   default:
                                                       if (!is_fd) { is_std = true; }
                                                       break;
                                               }
                                               // mru keeps the newest function stamp of the
                                               // connection point, and UpdateReport uses it to
                                               // decide whether to list that connection point.
                                               if (id2 > c.mru) { c.mru = id2; }

                                               c.Functions.Add(new canlib_const(c, id, name, notes, null, is_fd, is_std, id2));
                                               // The connection point's FD_CAN and STD_CAN flags
                                               // become true as soon as any one of its functions
                                               // has that flag.
                                               if (is_fd) { c.FD_CAN = true; }
                                               if (is_std) { c.STD_CAN = true; }
                                           }
                                       }
                                        break;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                // XmlReader reports no EndElement for self-closing elements, so
                                // the first EndElement inside a CONPOINT is taken as its close.
                                // FUNCTION elements therefore have to be self-closing. Closing
                                // adds the connection point to the list and updates the maxima
                                // that size make_idx.
                                if(canloop)
                                {
                                    canloop = false;
                                    state-=1;
                                    if (c != null)
                                    {
                                        conpoints.Add(c);
                                        if (c.ID > max_conpoint) { max_conpoint = c.ID; }
                                        if (c.Make > max_make) { max_make = c.Make; }
                                        c = null;
                                    }
                                }
                                else if(canlibtop)
                                {
                                    canlibtop = false;
                                    state -= 1;
                                }
                                break;
                        }
                    }
                }
            }

            // Groups the connection points by Make, sorts each group by Name and stores only the
            // IDs. For example, connection points with makes 0 and 2 give three rows, and the
            // middle one is empty.
            List<List<canlib_conpoint>> m = new List<List<canlib_conpoint>>();
            for (int i = 0; i < max_make+1; i++)
            {
                m.Add((new List<canlib_conpoint>()));
            }
            for (int i = 0; i < conpoints.Count; i++)
            {
                m[conpoints[i].Make].Add((conpoints[i]));
            }
            for (int i = 0; i < m.Count; i++)
            {
                m[i].Sort(delegate(canlib_conpoint a, canlib_conpoint b) { return a.Name.CompareTo(b.Name); });
            }
            this.make_idx = new int[m.Count][];
            for (int j = 0; j < m.Count; j++)
            {
                this.make_idx[j] = new int[m[j].Count];
                for (int i = 0; i < m[j].Count; i++)
                {
                    this.make_idx[j][i] = m[j][i].ID;
                }
            }
        }
        /// <summary>
        /// Appends one line to the given log file: the local time, a tab, then the message.
        /// </summary>
        private void dlLogAdd(string info, string dlLog)
        {
            File.AppendAllText(dlLog, DateTime.Now.ToString() + "\t" + info + "\r\n");
        }
        public bool isUpdateAvailable(string dlLogFileName)
        {
            // Downloads the remote timestamp file and returns true only if its CANLIB TimeStamp is
            // later than the stamp set by read_xml. Download failures and unparsable stamps are
            // logged and give false.
            string result="";
            try
            {
                WebClient wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                result = wc.DownloadString(this.canlib_ts_url);
                dlLogAdd("CANLib Ver File Received", dlLogFileName);
            }
            catch (Exception doh1)
            {
                dlLogAdd("Canlib TimeStamp Err : " + doh1.Message, dlLogFileName);
                return (false);
            }
            // The timestamp file is written beside the executable before it is parsed, so it is
            // kept even when the comparison fails later.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),this.canlib_ts_file),result);
            dlLogAdd("CANLib Ver File Saved", dlLogFileName);

            string stampa = "";
            // Keeps the last CANLIB TimeStamp found in the downloaded text; it stays empty if
            // there is none.
            using (XmlReader r = XmlReader.Create(new StringReader(result)))
            {
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        if (r.Name == "CANLIB")
                        {
                            if (r.HasAttributes)
                            {
                                stampa = r.GetAttribute("TimeStamp");
                            }
                        }
                    }
                }
            }
            try
            {
                // Both stamps are DateTime ticks. A null stamp converts to 0, so before a profile
                // is loaded any positive remote stamp counts as newer. An empty string throws and
                // is handled by the catch.
                DateTime dtf = new DateTime(Convert.ToInt64(stamp));
                DateTime dta = new DateTime(Convert.ToInt64(stampa));
                if (dta > dtf)
                {
                    dlLogAdd("CANLib Ver File Is Newer", dlLogFileName);
                    return (true);
                }
                else
                {
                    dlLogAdd("CANLib Ver File Is NOT Newer", dlLogFileName);
                }
            }
            catch(Exception doh2)
            {
                dlLogAdd("Canlib Conv1 Err : " + doh2.Message, dlLogFileName);
            }
            return (false);
        }

        private bool validate_canlib(string canlib_file,string dlLog)
        {
            try
            {
                // Verifies the file's XML signature against the embedded RSA public key through
                // VerifyXml. Any exception, including VerifyXml finding no Signature element or
                // more than one, is logged, shown in a message box and gives false.
                CspParameters cspParams = new CspParameters();
                cspParams.KeyContainerName = "CANLIB_XML2";
                RSACryptoServiceProvider rsaKey = new
                    RSACryptoServiceProvider(cspParams);
                // The key is loaded only for this check, and the named key container is not kept
                // in the key store.
                rsaKey.PersistKeyInCsp = false;
                string publicOnlyKeyXml = @"<RSAKeyValue><Modulus>n/VXGeQeu/bEkBW+Q9jNe5BMgu9vVqW/13Eg/9d2Syrlk7KroA5b8Y6l2RE5YH0yTly3DirffsqeKEcJef5EPw54bBkleEaExBCLKumUQh5BaK4z+uc9Hjc96fBQ9qiKYLdNG3Eb2H8wPCd4I7YvjB7aSioEFsTM8Z6o/4dhNvE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";              
                rsaKey.FromXmlString(publicOnlyKeyXml);
                XmlDocument xmlDoc = new XmlDocument();
                // Whitespace must be preserved so that the document canonicalizes to the same
                // bytes that were signed.
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.Load(canlib_file);
                return VerifyXml(xmlDoc, rsaKey);

            }
            catch (Exception doc1)
            {
                dlLogAdd("Signature Check Error: "+doc1.ToString(), dlLog);
                MessageBox.Show(doc1.ToString());
                return (false);
            }
        }
        public static Boolean VerifyXml(XmlDocument xmlDoc, RSA key)
        {
            // Requires exactly one element named Signature anywhere in the document; none, or more
            // than one, throws instead of returning false. Otherwise it returns the result of
            // checking that signature with the given key.
            if (xmlDoc == null) { throw new ArgumentException("xmlDoc"); }
            if (key == null) { throw new ArgumentException("key"); }

            SignedXml signedXml = new SignedXml(xmlDoc);
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

            if (nodeList.Count <= 0){throw new CryptographicException("Verification failed: No Signature was found in the document.");}
            if (nodeList.Count >= 2){ throw new CryptographicException("Verification failed: More that one signature was found for the document.");}

            signedXml.LoadXml((XmlElement)nodeList[0]);
            return signedXml.CheckSignature(key);
        }

        public Boolean GetUpdate(string dlLogFileName, DownloadProgressChangedEventHandler ProgressHandler)
        {
            string result = "";
            // Downloads the profile to a .txt file beside the executable. It is copied over the
            // installed profile only if the signature passes and its TimeStamp is later than
            // stamp. Each failure is logged and returns false, and true means the file was
            // replaced. read_xml is not rerun here, so the loaded lists and stamp keep their old
            // values.
            string newLoc = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), this.cl_filename+"_dl.txt");
            string saveLoc = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"Files",@"CANLib", this.cl_filename+".xml");
            try
            {
                WebClient wc = new WebClient();
                wc.DownloadProgressChanged +=    ProgressHandler;

                wc.Encoding = Encoding.UTF8;
                wc.DownloadFileAsync(new System.Uri(this.canlib_url),newLoc);
                // Loops until the asynchronous download has finished, so the caller is blocked for
                // the whole download.
                do { } while (wc.IsBusy);
                dlLogAdd("Canlib File Saved: "+newLoc, dlLogFileName);
                // Save to NEW file.

                using (XmlReader r = XmlReader.Create(newLoc))
                {
                    bool doloop=true;
                    // The & operator evaluates both sides, so one more Read runs after the first
                    // non-empty TimeStamp is found before the loop stops.
                    while (r.Read() & doloop)
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            if (r.Name == "CANLIB")
                            {
                                if (r.HasAttributes)
                                {
                                    result = r.GetAttribute("TimeStamp");
                                    if (result != "")
                                    {
                                        doloop = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception dog1)
            {
                dlLogAdd("Canlib Err : "+dog1.Message, dlLogFileName);
                return (false);
            }
            if (!validate_canlib(newLoc, dlLogFileName))
            {
                dlLogAdd("Canlib Signature Fail", dlLogFileName);
                return false;
            }
            else
            {
                dlLogAdd("Canlib Signature OK", dlLogFileName);
            }
             try
             {
                // Uses the same ticks comparison as isUpdateAvailable; a download whose stamp is
                // equal or older is logged as not newer and the installed profile stays in place.
                if (new DateTime(Convert.ToInt64(stamp)) < new DateTime(Convert.ToInt64(result)))
                {
                    // Creates Files/CANLib under the executable folder if it is missing, then
                    // overwrites the installed profile.
                    if(!Directory.Exists(Path.GetDirectoryName(saveLoc)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(saveLoc));
                    }
                    File.Copy(newLoc, saveLoc,true);
                    // When a debugger is attached, the new profile is also copied to a fixed
                    // folder and a message box reports it.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        File.Copy(newLoc, "W:\\GIT\\Software\\DALVIREX\\Files\\CANLib\\"+this.cl_filename+".xml", true);
                        MessageBox.Show("CANLib Source Updated");
                    }
                  dlLogAdd("Canlib Updated from "+stamp+" to "+result, dlLogFileName);
                    
                    return true;
                }
                dlLogAdd("Canlib Not Newer", dlLogFileName);
              }
              catch(Exception dog2)
              {
                dlLogAdd("Canlib Conv2 Err : "+dog2.Message, dlLogFileName);
                return (false);
              }
            return false;
        }
        public string UpdateReport(long stamp)
        {
            // Writes a PDF to a CANLib folder under the user's documents. It lists every function
            // whose stamp is later than the given ticks, grouped by make and connection point. The
            // file name holds both the given time and the newest function stamp, each as
            // yyyyMMddHHmmss. Returns the path if any function was listed; otherwise, or after an
            // error shown in a message box, returns an empty string.
            DateTime dta = new DateTime(stamp);
            // The newest function stamp over all connection points becomes the end of the reported
            // range; with no functions it stays 0, which gives DateTime tick 0.
            long max_stamp = 0;
            for (int i = 0; i < conpoints.Count; i++)
            {
                for (int j = 0; j < conpoints[i].Functions.Count; j++)
                {
                    if (conpoints[i].Functions[j].Stamp > max_stamp)
                    {
                        max_stamp = conpoints[i].Functions[j].Stamp;
                    }
                }
            }
            DateTime dtc = new DateTime(max_stamp);
            Document doc = new Document();
            Paragraph txt;
            try
            {
                
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MCS" + Path.DirectorySeparatorChar + "CANLib");
                if (!Directory.Exists(file))
                {
                    Directory.CreateDirectory(file);
                }
                file = Path.Combine(file, "MCS_CANLib_Update_" + dta.ToString("yyyyMMddHHmmss") + "_to_" + dtc.ToString("yyyyMMddHHmmss") + ".pdf");
                PdfWriter wri = PdfWriter.GetInstance(doc, new FileStream(file, FileMode.Create));
                doc.Open();
                doc.AddCreationDate();
                doc.AddTitle("MCS CANLib Update");

                iTextSharp.text.Font fo16 = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 16, iTextSharp.text.Font.BOLD);
                iTextSharp.text.Font fo14 = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 14, iTextSharp.text.Font.BOLD);

                iTextSharp.text.Font fo9 = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9, iTextSharp.text.Font.BOLD);
                iTextSharp.text.Font fo9n = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9);

                iTextSharp.text.Font fo6 = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 6, iTextSharp.text.Font.ITALIC);
                iTextSharp.text.Font fo9b = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9, iTextSharp.text.Font.UNDERLINE, iTextSharp.text.BaseColor.Blue);

                iTextSharp.text.Font foWarn = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Red);
                iTextSharp.text.Font foChange = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(System.Drawing.Color.DarkGreen));
                iTextSharp.text.Font foAlt = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(System.Drawing.Color.DarkOrange));
                iTextSharp.text.Font foNext = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8, iTextSharp.text.Font.ITALIC);

                txt = new Paragraph("Northwind Controls", fo16);
                // Alignment 1 centers the paragraph in iTextSharp.
                txt.Alignment = 1;
                doc.Add(txt);
                
                txt = new Paragraph("MCS CANLib Update Information", fo16);
                txt.Alignment = 1;
                doc.Add(txt);
                
                doc.Add(new Paragraph(" "));

                txt = new Paragraph("Updates and Additions from ", fo9);
                txt.Alignment = 1;
                doc.Add(txt);

                txt = new Paragraph(dta.ToString("s"), fo9);
                txt.Alignment = 1;
                doc.Add(txt);

                txt = new Paragraph("to", fo9);
                txt.Alignment = 1;
                doc.Add(txt);

                txt = new Paragraph(dtc.ToString("s"), fo9);
                txt.Alignment = 1;
                doc.Add(txt);

                doc.Add(new Paragraph(" "));
                doc.Add(new Paragraph(" "));
                txt = new Paragraph();
                bool isitnew = false;
               for (int c = 0; c < conpoints.Count; c++)
                {
                    // A connection point is listed only when its newest function stamp, mru, is
                    // later than the cut-off. Its heading needs a MAKE entry with its make ID;
                    // without one, Find returns null and the error path is taken.
                    if (conpoints[c].mru > stamp)
                    {
                        byte makeid = conpoints[c].Make;
                        doc.Add(new Paragraph(" "));
                        txt = new Paragraph(makes.Find(delegate(canlib_const a) { return a.ID == makeid; }).Name + "  " + conpoints[c].Name, fo14);
                        doc.Add(txt);
                        // open the table
                        PdfPTable ctb = new PdfPTable(3);
                        ctb.WidthPercentage = 100;
                        // Three borderless columns at 20, 60 and 20 percent hold the function
                        // name, its notes and its date.
                        ctb.SetWidths(new float[]{20,60,20});
                        ctb.DefaultCell.Border = 0;
                        ctb.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                        for (int f = 0; f < conpoints[c].Functions.Count; f++)
                        {
                            if (conpoints[c].Functions[f].Stamp > stamp)
                            {
                                isitnew = true;
                                txt = new Paragraph(conpoints[c].Functions[f].Name, fo9n);
                                ctb.AddCell(txt);
                                string notes = conpoints[c].Functions[f].Notes;
                                Phrase cbPhrase=null;
                                if ((notes != null) && (notes.Length > 0))
                                {
                                    // All leading ! and * characters are stripped and the rest is
                                    // wrapped in brackets, while the first character sets the
                                    // colour: ! red, * orange, anything else green. For example,
                                    // "!*Check" becomes " (Check)" in red.
                                    string notestrip = " (" + notes.TrimStart(new char[2] { '!', '*' }) + ")";
                                    if (notes[0] == '!')
                                    {
                                        // Red
                                        cbPhrase = new Phrase(notestrip, foWarn);
                                    }
                                    else if (notes[0] == '*')
                                    {
                                        // Orange
                                        cbPhrase = new Phrase(notestrip, foAlt);
                                    }
                                    else
                                    {
                                        // Green
                                        cbPhrase = new Phrase(notestrip, foChange);
                                    }                                    
                                }
                                // An empty cell keeps each row at three cells, so the columns stay
                                // aligned.
                                if (cbPhrase != null) { ctb.AddCell(cbPhrase); }
                                else { ctb.AddCell(""); }

                                long tx = conpoints[c].Functions[f].Stamp;
                                // A stamp of 0 leaves the date cell empty.
                                if (tx != 0)
                                {
                                    DateTime fd = new DateTime(tx);
                                    ctb.AddCell(new Phrase(fd.ToString("dd MMM yyyy"), fo6));
                                } else
                                {
                                    ctb.AddCell("");
                                }
                            }
                        }
                        doc.Add(ctb);
                    }
                } 
                wri.Flush();
                doc.Close();
                wri.Close();
                // The PDF is written and closed even when nothing was listed; only the return
                // value tells the caller whether it has content.
                if (isitnew)
                {
                    return file;
                }
                else
                {
                    return "";
                }

            }
            catch (Exception doc1)
            { MessageBox.Show(doc1.ToString()); }
            finally
            {
                // Disposes the document on both the success path and the error path.
                if (doc != null) doc.Dispose();
            }
            return "";
        }


    }
}
