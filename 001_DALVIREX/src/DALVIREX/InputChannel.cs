/*
 * Models one configurable digital input of an McsDevice and keeps its settings tree nodes in step
 * with its state. The constructor builds child nodes for the telematics name and state, the active
 * level and the pullup. It forces the level and pullup setters to run once so those nodes start
 * with matching text and icons, and assigns populate to enable_changed. A right click on the level
 * or pullup node opens a one-item menu whose handler flips the flag and calls populate. populate
 * moves to the tree's UI thread when needed, and thread_pop then either attaches the title node
 * and its children or strips the children and moves the title under the disabled parent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public class InputChannel:mcs_root
        {
            public mcs_bit flag_pos;

            /// <summary>
            /// Default level passed to the constructor; Clear returns activeLow to this value.
            /// </summary>
            bool alow_dflt;
            bool _activeLow;
            /// <summary>
            /// The setter touches alow_node only when the value really changes, and it does not
            /// rebuild the tree; callers that need the tree redrawn call populate themselves, as
            /// ev_alow does.
            /// </summary>
            public bool activeLow {
                get
                {
                    return _activeLow;
                }
                set
                {
                    if (value != _activeLow)
                    {
                        _activeLow = value;
                        if (_activeLow == true)
                        {
                            alow_node.Text = "Active When Low (Input<1V)";
                            alow_node.ImageIndex = img_alow;
                            alow_node.SelectedImageIndex = img_alow;
                        }
                        else
                        {
                            alow_node.Text = "Active When High (Input>1V)";
                            alow_node.ImageIndex = img_ahigh;
                            alow_node.SelectedImageIndex = img_ahigh;
                        }
                    }
                }
            }
            public mcsTreeNode alow_node;

            bool _enPullup;
            /// <summary>
            /// As with activeLow, only a real change rewrites pull_node's text and icon, and the
            /// tree is not rebuilt here.
            /// </summary>
            public bool enPullup
            {
                get
                {
                    return _enPullup;
                }
                set
                {
                    if (value != _enPullup)
                    {
                        _enPullup = value;
                        if (_enPullup == true)
                        {
                            pull_node.Text = "Pullup Enabled";
                            pull_node.ImageIndex = 14;
                            pull_node.SelectedImageIndex = 14;
                        }
                        else
                        {
                            pull_node.Text = "Pullup Disabled";
                            pull_node.ImageIndex = 13;
                            pull_node.SelectedImageIndex = 13;
                        }
                    }
                }
            }
            public mcsTreeNode pull_node;
            /// <summary>
            /// Decides whether pull_node is shown at all under an enabled channel; it is changed
            /// only through ShowPullupEnable and HidePullupEnable, and as a bool field it is false
            /// until one of them runs.
            /// </summary>
            bool enPullShow;

            bool _use_tele;
            /// <summary>
            /// Unlike the other flags, a change here rebuilds the tree at once, adding or removing
            /// the two telematics nodes.
            /// </summary>
            public bool use_tele
            {
                get
                {
                    return _use_tele;
                }
                set
                {
                    if (_use_tele != value)
                    {
                        _use_tele = value;
                        populate();
                    }
                }
            }

            public mcs_boolean tele_name;
            public mcs_boolean tele_data;

            public InputChannel(McsDevice Parent, int ch_num, UInt16 flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent, bool alow_default):base(Parent, (mcs_bit)flag_position, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.UsesNotes)
            {
                // NotesNode's PosIndex is set to 0, ahead of the values 1 to 4 given to the
                // telematics, level and pullup nodes as they are created.
                NotesNode.PosIndex = 0;
                tele_name = new mcs_boolean("Send output name to telematics interface", "Enabled", "Disabled", img_checkyes, img_checkno, 1, false);
                tele_data = new mcs_boolean("Send output state to telematics interface", "Enabled", "Disabled", img_checkyes, img_checkno, 2, false);

                alow_dflt = alow_default;

                // active low - high
                alow_node = new mcsTreeNode(alow_handler, null, 3);
                // Seeding the field with the opposite value turns the next assignment into a real
                // change, so the setter runs and writes alow_node's text and icon; with
                // alow_default true, _activeLow starts false and the node then shows Active When
                // Low.
                _activeLow = !alow_dflt;
                activeLow = alow_dflt;

                //enable pullup on digital input
                pull_node = new mcsTreeNode(pull_handler, null, 4);
                // Same pattern as above: starting at true turns the assignment of false into a
                // change, so pull_node starts labelled Pullup Disabled.
                _enPullup = true;
                enPullup = false;

                flag_pos = (mcs_bit)flag_position;

                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                // Clear is added to lst_Clear, and populate is assigned to enable_changed, so a
                // change of enable can rebuild this channel's branch of the tree.
                enable_changed = populate;
            }

            public void ShowPullupEnable()
            {
                enPullShow = true;
                populate();
            }
            public void HidePullupEnable()
            {
                enPullShow = false;
                populate();
            }

            void Add_Inputs()
            {

            }

            /// <summary>
            /// Returns the channel to its defaults: disabled, level taken from alow_dflt, pullup
            /// off, default name and empty notes.
            /// </summary>
            void Clear()
            {
                enable = false;
                activeLow = alow_dflt;
                enPullup = false;
                info.resetNameToDefault();
                info.Notes = "";
            }

            private void ev_alow(System.Object sender, System.EventArgs e)
            {
                activeLow = !activeLow;
                populate();
            }

            private void ev_pull(System.Object sender, System.EventArgs e)
            {
                enPullup = !enPullup;
                populate();
            }
            /// <summary>
            /// Only a right click acts. The menu holds one item naming the opposite level, and
            /// choosing it runs ev_alow, which toggles activeLow and repopulates.
            /// </summary>
            public void alow_handler(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    ContextMenu contextMenu = new ContextMenu();
                    if (activeLow == true)
                    {
                        contextMenu.MenuItems.Add("Active High (Input>5V)", ev_alow);
                    }
                    else
                    {
                        contextMenu.MenuItems.Add("Active Low (Input<1V)", ev_alow);
                    }

                    // Display the shortcut menu
                    contextMenu.Show(TitleNode.TreeView, new System.Drawing.Point(e.X, e.Y));
                }

            }

            public void pull_handler(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    ContextMenu contextMenu = new ContextMenu();
                    if (enPullup == true)
                    {
                        contextMenu.MenuItems.Add("Disable Pullup", ev_pull);
                    }
                    else
                    {
                        contextMenu.MenuItems.Add("Enable Pullup", ev_pull);
                    }

                    // Display the shortcut menu
                    contextMenu.Show(TitleNode.TreeView, new System.Drawing.Point(e.X, e.Y));
                }
            }


            /// <summary>
            /// Tree nodes must be changed on the thread that owns the TreeView. From another thread
            /// the rebuild goes through Invoke, which waits for it to finish; a title node not yet
            /// in any tree is rebuilt directly.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired == true)
                    {
                        TitleNode.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => { thread_pop(); }));// update GUI
                    }
                    else
                        thread_pop();
                }
                else
                    thread_pop();
            }

            /// <summary>
            /// Enabled: the title goes under Parent_Node, then come the telematics pair if
            /// use_tele, the notes, the level node, and the pullup node only if enPullShow.
            /// Disabled: each child node is removed and the title moves under Dis_Parent_Node, so
            /// only the title stays visible.
            /// </summary>
            public void thread_pop()
            {
                if (enable == true)
                {
                    Parent_Node.setAsParent(TitleNode);
                    if (use_tele == true)
                    {
                        TitleNode.setAsParent(tele_name.Node);
                        TitleNode.setAsParent(tele_data.Node);
                    }
                    else
                    {
                        tele_name.Node.Remove();
                        tele_data.Node.Remove();
                    }
                    TitleNode.setAsParent(NotesNode);
                    TitleNode.setAsParent(alow_node);
                    if (enPullShow == true)
                    {
                        TitleNode.setAsParent(pull_node);
                    }
                    else
                        pull_node.Remove();
                }
                else
                {
                    NotesNode.Remove();
                    alow_node.Remove();
                    pull_node.Remove();
                    tele_name.Node.Remove();
                    tele_data.Node.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
    }
}
