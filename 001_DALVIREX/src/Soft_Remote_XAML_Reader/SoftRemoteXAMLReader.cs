/*
 * Loads a soft-remote layout file and reports its contents through events, one per recognised
 * element, raised synchronously in document order while ReadStart runs. Handlers must be attached
 * before ReadStart, and each call loads the file again from the stored path.
 */
using System;
using System.Xml;

namespace Soft_Remote_XAML_Reader
{
    public class SoftRemoteItem
    {
        public int ID;
        public string Name;
    }

    public class SoftRemoteButtonEventArgs : EventArgs
    {
        public SoftRemoteItem Page;
        public SoftRemoteItem Button;
        public int HandsetID;
    }

    public class CANBitDescriptionEventArgs : EventArgs
    {
        public int ID;
        public string Description;
    }

    public class AnalogDescriptionEventArgs : EventArgs
    {
        public int ID;
        public string Description;
        public string Units;
    }

    /// <summary>
    /// Reads a soft-remote layout: Page elements holding Button elements, and CANBit,
    /// CustomCANBit and Analog descriptions. Each one read raises its event.
    /// </summary>
    public class SoftRemoteXAMLReader
    {
        private readonly string path;

        public event EventHandler<SoftRemoteButtonEventArgs> ButtonRead;
        public event EventHandler<CANBitDescriptionEventArgs> CANBitDescriptionRead;
        public event EventHandler<CANBitDescriptionEventArgs> CustomCANBitDescriptionRead;
        public event EventHandler<AnalogDescriptionEventArgs> AnalogDescriptionRead;

        public SoftRemoteXAMLReader(string path)
        {
            this.path = path;
        }

        public void ReadStart()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            // Walks every element below the root, at any depth, in document order; elements with
            // other names raise nothing, and Page elements are read only through the buttons they
            // hold.
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("*"))
            {
                // Every element visited, whatever its name, must carry an integer ID attribute: a
                // missing one reads as an empty string, int.Parse throws and the rest of the file
                // is not read.
                int id = int.Parse(e.GetAttribute("ID"));
                switch (e.LocalName)
                {
                    case "Button":
                        // A button takes its page from its direct parent, which must itself have
                        // an integer ID; a new page item is built for each button, so buttons on
                        // one page do not share one object.
                        XmlElement page = (XmlElement)e.ParentNode;
                        ButtonRead?.Invoke(this, new SoftRemoteButtonEventArgs
                        {
                            Page = new SoftRemoteItem { ID = int.Parse(page.GetAttribute("ID")), Name = page.GetAttribute("Name") },
                            Button = new SoftRemoteItem { ID = id, Name = e.GetAttribute("Name") },
                            HandsetID = int.Parse(e.GetAttribute("HandsetID"))
                        });
                        break;
                    case "CANBit":
                        CANBitDescriptionRead?.Invoke(this, new CANBitDescriptionEventArgs { ID = id, Description = e.GetAttribute("Description") });
                        break;
                    case "CustomCANBit":
                        // Same arguments as CANBit but a separate event, so handlers tell the two
                        // kinds apart only by which event fired.
                        CustomCANBitDescriptionRead?.Invoke(this, new CANBitDescriptionEventArgs { ID = id, Description = e.GetAttribute("Description") });
                        break;
                    case "Analog":
                        AnalogDescriptionRead?.Invoke(this, new AnalogDescriptionEventArgs { ID = id, Description = e.GetAttribute("Description"), Units = e.GetAttribute("Units") });
                        break;
                }
            }
        }
    }
}
