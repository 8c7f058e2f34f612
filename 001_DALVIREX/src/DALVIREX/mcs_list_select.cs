using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DALVIREX
{
    partial class McsDevice
    {
        /// <summary>
        /// These will be fed into a ContextMenuStrip, one menu item per entry.
        /// </summary>
        public class selectItems
        {
            public int index;
            public string name;
            public bool enable;
            public string details;
            public selectItems(int Index, string Name, string Details, bool Enabled)
            {
                index = Index;
                name = Name;
                enable = Enabled;
                details = Details;
            }
            public selectItems(int Index, string Name, string Details)
            {
                index = Index;
                name = Name;
                enable = true;
                details = Details;
            }
            public selectItems(int Index, string Name)
            {
                index = Index;
                name = Name;
                enable = true;
                details = "";
            }
        }


        /// <summary>
        /// This is a selection box that gets set up with a list of items and their associated 
        /// selector values.
        /// 
        /// This gets presented as a right-click menu to the user, which is set up by the object
        /// itself, so from its basic instantiation it's self-contained.
        /// 
        /// It operates like a radio-list -- one of the defined values gets selected, and if a different
        /// value is chosen, it will just get re-selected.
        /// </summary>
        public class mcs_list_select
        {
            /// <summary>
            /// Stored as a ushort, so a selectItems index outside 0..65535 wraps when it is
            /// selected and may then match no item.
            /// </summary>
            ushort option;
            public ushort Option
            {
                get { return option; }
                set
                {
                    if (option != value)
                    {
                        option = value;
                        OnChange?.Invoke(this, null);
                        upd_desc();
                    }
                }
            }

            public mcsTreeNode Node;
            public string Desc;
            public List<selectItems> items;

            // detail of the selected item.
            public string selectedDetail
            {
                get
                {
                    // Returns "err" when the current option matches no item's index.
                    var idx = items.FirstOrDefault(i => i.index == option);
                    if (idx !=null)
                        return idx.details??"";
                    return "err";
                }
            }

            // name of the selected item
            public string selectedName
            {
                get
                {
                    var idx = items.FirstOrDefault(i => i.index == option);
                    if (idx != null)
                        return idx.name ?? "";
                    return "err";
                }
            }

            public event EventHandler OnChange;


            // Private Audiofile objects associated with the list.
            WaveOut waveOut = null;
            FileStream audioFile;
            Mp3FileReader mp3Reader;
            WaveStream wavStream;
            BlockAlignReductionStream baStream;

            /// <summary>
            /// Creates the List select box.
            /// </summary>
            /// <param name="Description">The descriptive text associated with the field</param>
            /// <param name="SelectionItems">The list (int/name pairs) of selector items.</param>
            /// <param name="img_index">The Icon Image index for this object (all objects have one)</param>
            /// <param name="PosIndex">This gets fed in to a node selector, that governs the
            /// sorting of where they get put in the treeview (so VIPs and config parameters can be
            /// "sorted up" to the top</param>
            public mcs_list_select(string Description, List<selectItems> SelectionItems, int img_index, int PosIndex = 0)
            {
                Desc = Description;
                // The list is copied, so later changes to the caller's list do not show in this
                // menu.
                items = new List<selectItems>(SelectionItems);
                // option starts at 1 so that setting Option = 0 below counts as a change, which
                // raises OnChange and draws the text.
                option = 1;

                Node = new mcsTreeNode(click_handler, null, PosIndex);

                Node.SelectedImageIndex = img_index;
                Node.ImageIndex = img_index;
                upd_desc();
                Option = 0;
            }

            // Plays the given MP3 file, stopping any sound still playing.
            public void PlaySound(string name)
            {
                // A tone that is still playing is stopped before a new one starts, so previews
                // never overlap.
                if ((waveOut != null) && (waveOut.PlaybackState == PlaybackState.Playing))
                    waveOut.Stop();
                // The earlier player and streams are released before new ones replace them.
                waveOut?.Dispose();
                baStream?.Dispose();
                audioFile?.Dispose();
                // Any failure to open or decode the file is swallowed, so a bad tone file simply
                // plays nothing.
                try
                {
                    audioFile = File.OpenRead(name);
                    mp3Reader = new Mp3FileReader(audioFile);
                    wavStream = WaveFormatConversionStream.CreatePcmStream(mp3Reader);
                    baStream = new BlockAlignReductionStream(wavStream);

                    // A function callback is used, so playback does not depend on a window message
                    // loop.
                    waveOut = new WaveOut(WaveCallbackInfo.FunctionCallback());
                    waveOut.Init(baStream);
                    waveOut.Play();
                }
                catch
                {

                }
            }

            /// <summary>
            /// This creats the dynamic menu for this node (ie with this call I create the menu).
            /// </summary>
            public void click_handler(object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    System.Windows.Forms.ContextMenuStrip cms;
                    cms = new System.Windows.Forms.ContextMenuStrip();
                    System.Windows.Forms.ToolStripMenuItem mi;
                    cms.AutoClose = true;
                    // Cms_Closing cancels closes caused by item clicks, so a right-click preview
                    // leaves the menu open. Selection instead closes the menu explicitly in
                    // Mi_MouseDown.
                    cms.Closing += Cms_Closing;
                    foreach (selectItems val in items)
                    {
                        mi = new System.Windows.Forms.ToolStripMenuItem(val.name);
                        mi.MouseDown += Mi_MouseDown;
                        mi.Enabled = val.enable;
                        mi.Tag = val;
                        cms.Items.Add(mi);
                    }
                    cms.Show(Node.TreeView, new System.Drawing.Point(e.X, e.Y));
                }
            }

            /// <summary>
            /// An item click alone never closes the menu; other close reasons, such as clicking
            /// away or the explicit Close() after a left-click selection, are allowed.
            /// </summary>
            private void Cms_Closing(object sender, ToolStripDropDownClosingEventArgs e)
            {
                if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                {
                    e.Cancel = true;
                }
            }

            private void Mi_MouseDown(object sender, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    ToolStripMenuItem mi = (ToolStripMenuItem)sender;
                    selectItems ki = (selectItems)mi.Tag;
                    // A left click selects the item and then closes the menu. That close is not
                    // cancelled because it does not come from an ItemClicked event.
                    Option = (ushort)ki.index;
                    ((ContextMenuStrip)mi.GetCurrentParent()).Close();
                }
                else if (e.Button == MouseButtons.Right)
                {
                    ToolStripMenuItem mi = (ToolStripMenuItem)sender;
                    selectItems ki = (selectItems)mi.Tag;
                    // A right click previews the tone. The file name is TONE plus the three-digit
                    // index followed by any suffix, e.g. index 7 matches Files\Tones\TONE007*.*,
                    // and the first match is played.
                    string base_path = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "Files");
                    string path = Path.Combine(base_path, "Tones");
                    string fn = "TONE" + ((ushort)ki.index).ToString("000");

                    // Without a Tones folder there is nothing to play.
                    string resultFile = Directory.Exists(path) ? Directory.GetFiles(path, fn + "*.*", SearchOption.TopDirectoryOnly).FirstOrDefault() : null;
                    if (resultFile != null)
                        PlaySound(resultFile);

                }

            }

            public void upd_desc()
            {
                var idx = items.FirstOrDefault(i => i.index == Option);
                if (idx != null)
                {
                    // Item details are shown in brackets only when they are not an empty string.
                    if (idx.details == "")
                        safe_node_text(Node, Desc + ": " + idx.name);
                    else
                    safe_node_text(Node, Desc + ": " + idx.name + " (" + idx.details + ")");
                }
                else
                {
                    safe_node_text(Node, Desc + ": Unselected");
                }
            }
        }
    }
}
