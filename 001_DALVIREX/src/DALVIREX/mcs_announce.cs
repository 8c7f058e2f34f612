/*
 * Shows an enabled/disabled switch as a tree node with an icon for each state, offers a
 * right-click menu to flip it, and can play an attached audio stream while enabled. Every change
 * of Option goes through its setter, which calls the optional bool_changed callback and then
 * refreshes the node text and icon.
 */
using System;
using System.IO;
using System.Media;
using System.Windows.Forms;

namespace DALVIREX
{
    partial class McsDevice
    {
        /// <summary>
        /// An enable/disable option similar to mcs_boolean, which also allows playing the
        /// recorded WAV audio stream associated with the announcement.
        /// </summary>
        public class mcs_announce
        {
            bool option;
            public mcsTreeNode Node;
            string Desc;
            public System.IO.Stream aud_stream;
            public void_func bool_changed =null;

            public bool Option
            {
                get { return option; }
                set
                {
                    // Only a real change fires bool_changed and redraws, so assigning the current
                    // value does nothing.
                    if (option != value)
                    {
                        option = value;

                        if (bool_changed != null)
                        {
                            bool_changed();
                        }

                        upd_desc();
                    }
                }
            }

            public mcs_announce(string Description,  int PosIndex)
            {
                Desc = Description;
                // Starting at true and then assigning false makes the setter see a change, so the
                // node ends up labelled Disabled with its icon. bool_changed is still null at that
                // point, so nothing is notified.
                option = true;

                Node = new mcsTreeNode(click_handler, null, PosIndex);
                upd_desc();
                Option = false;
            }

            public void click_handler(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    ContextMenu cm = new ContextMenu();
                    if (option)
                    {
                        cm.MenuItems.Add("Disable", ev_disable);
                        cm.MenuItems.Add("Play", ev_play);
                        cm.MenuItems.Add("Select Audio", ev_sel_audio);
                        // The last item added, Select Audio, is shown greyed out and cannot be
                        // picked.
                        cm.MenuItems[cm.MenuItems.Count - 1].Enabled = false;
                    }
                    else
                    {
                        cm.MenuItems.Add("Enable", ev_enable);
                    }
                    cm.Show(Node.TreeView, new System.Drawing.Point(e.X, e.Y));
                }
            }

            public void upd_desc()
            {
                if (option)
                {
                    safe_node_text(Node, Desc + ":     Enabled");
                    safe_node_imageset(Node, 17);
                }
                else
                {
                    safe_node_text(Node, Node.Text = Desc + ":     Disabled");
                    safe_node_imageset(Node, 18);
                }
            }
            private void ev_enable(object sender, EventArgs e)
            {
                Option = true;
            }

            private void ev_disable(object sender, EventArgs e)
            {
                Option = false;
            }
            private void ev_sel_audio(object sender, EventArgs e)
            {
                MessageBox.Show("Bing !");
            }
            private void ev_play(object sender, EventArgs e)
            {
                // With no stream attached, Play does nothing.
                if (aud_stream != null)
                {
                    // The stream is rewound so each Play starts from the beginning, which requires
                    // a seekable stream. SoundPlayer.Play returns without waiting for the sound to
                    // end.
                    aud_stream.Position = 0;
                    SoundPlayer simpleSound = new SoundPlayer(aud_stream);
                    simpleSound.Play();
                }
            }

        }

    }
}
