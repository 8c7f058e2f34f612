/*
 * Stores string settings as child elements of a single APPLICATION_DATA root in an XML file,
 * creating the directory and an empty file when the object is constructed. Every read or write
 * reloads the whole file from disk, and every write saves it back, so nothing is cached between
 * calls and changes written by others show up on the next call. Booleans are saved as text and
 * parsed back on read.
 */
using System;
using System.IO;
using System.Xml;

namespace ApplicationSettings
{
    public class AppSettings
    {
        /// <summary>
        /// Full path built in the constructor; it stays null when the directory cannot be created,
        /// because the constructor returns before assigning it.
        /// </summary>
        private string SettingsFile;

        /// <summary>
        /// Errors while checking or creating the directory are shown in a message box, not thrown;
        /// an existing settings file is left untouched, so stored values carry over between runs.
        /// </summary>
        public AppSettings(string LocationDir, string FileName)
        {
            bool DirExist = false;
            try
            {
                DirExist = Directory.Exists(LocationDir);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error 43189: " + ex.Message);
            }
            if (!DirExist)
            {
                try
                {
                    Directory.CreateDirectory(LocationDir);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error 41189: " + ex.Message);
                    return;
                }
            }

            SettingsFile = Path.Combine(LocationDir, FileName);

            if (!File.Exists(SettingsFile))
            {
                XmlDocument XmlDoc = new XmlDocument();

                XmlNode dec = XmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlDoc.AppendChild(dec);

                XmlNode rootNode = XmlDoc.CreateElement("APPLICATION_DATA");
                XmlDoc.AppendChild(rootNode);


                XmlDoc.Save(SettingsFile);
            }
        }

        public bool Exists(string settingName)
        {
            XmlDocument XmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities named in the
            // file.
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(SettingsFile);
            if (XmlDoc.SelectSingleNode("/APPLICATION_DATA/" + settingName) != null)
                return true;
            else
                return false;

        }

        public void Set(string settingName, string Value)
        {
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(SettingsFile);
            XmlElement root = XmlDoc.DocumentElement;

            // More than one match throws; exactly one match is overwritten in place; no match
            // appends a new element at the end of the root.
            int n = root.SelectNodes("/APPLICATION_DATA/" + settingName).Count;
            if (n > 1)
                throw new Exception("Too Many Nodes");
            if (n == 1)
            {
                root.SelectSingleNode("/APPLICATION_DATA/" + settingName).InnerText = Value;
            }
            else
            {
                XmlNode NewNode = XmlDoc.CreateElement(settingName);
                NewNode.InnerText = Value;

                root.AppendChild(NewNode);
            }

            XmlDoc.Save(SettingsFile);
        }

        public void Set(string settingName, bool Value)
        {
            // bool.ToString gives "True" or "False", which GetBool parses back.
            Set(settingName, Value.ToString());
        }

        public string GetString(string settingName)
        {
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(SettingsFile);
            // A missing setting yields an empty string, not null.
            XmlNode root = XmlDoc.SelectSingleNode("/APPLICATION_DATA/" + settingName);
            if (root != null)
                return root.InnerText;
            else
                return "";
        }

        public bool GetBool(string settingName)
        {
            string s = GetString(settingName);

            bool Bool2Ret = false;

            // Text that is not a boolean, including the empty string for a missing setting, makes
            // Convert.ToBoolean throw, so the result stays false.
            try
            {
                Bool2Ret = Convert.ToBoolean(s);
            }
            catch
            {
            }

            return Bool2Ret;
        }
    }
}
