/*
 * Represents an on/off option as a tree node whose text and icon come from per-state labels and
 * image indexes. A right-click menu offers the opposite state and, when allowRename is set, a
 * rename. Changes made through Option notify the optional bool_changed callback and then call
 * upd_desc. upd_desc writes the text and icons, marshalling the icon writes onto the TreeView's
 * thread when the node is attached and the caller is on another thread. When info is set, its
 * fullName replaces the label in either state.
 */
using System;
using System.Media;
using System.Windows.Forms;

namespace DALVIREX
{
    partial class McsDevice
    {
        /// <summary>
        /// Represents a boolean (T/F) option created within the config tree and is displayed there.
        /// Constructed with text for each state, and with an icon for each state. 
        /// 
        /// </summary>
        public class mcs_boolean
        {
            bool option;
            public mcsTreeNode Node;
            string Desc;
            string true_desc;
            string false_desc;
            byte true_img;
            byte false_img;
            bool _default;
            public bool allowRename = false;

            public void_func bool_changed = null;
            /// <summary>
            /// When set, supplies the node text in both states and is passed to renameNode by the
            /// Rename menu item.
            /// </summary>
            public node_info info = null;

            public bool Option
            {
                get { return option; }
                set
                {
                    // Only a real change notifies bool_changed and redraws.
                    if (option != value)
                    {
                        option = value;
                        bool_changed?.Invoke();
                        upd_desc();
                    }
                }
            }


            public mcs_boolean(string Description, string desc_true, string desc_false, byte img_true, byte img_false, int PosIndex, bool DefaultState = false)
            {
                _default = DefaultState; true_desc = desc_true;
                false_desc = desc_false; true_img = img_true;
                false_img = img_false;
                Desc = Description;

                allowRename = false;

                // Construction sequence: option starts true and is set false through the setter
                // while bool_changed is still null, so no callback runs. DefaultState is then
                // written straight to the field. Building the object therefore never fires a
                // change notification, and the node ends up showing the default state's text and
                // icon.
                option = true;

                Node = new mcsTreeNode(click_handler, null, PosIndex);
                upd_desc();
                Option = false;
                upd_desc();
                option = DefaultState;
                upd_desc();
            }


            /// <summary>
            /// Returns the label for the current state, e.g. desc_true when Option is true.
            /// </summary>
            public string OptionStr()
            {
                if (Option)
                {
                    return true_desc;
                }
                else
                {
                    return false_desc;
                }
            }


            public void click_handler(object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    ContextMenu cm = new ContextMenu();
                    // The menu holds one toggle item carrying the opposite state's label; with
                    // labels On/Off, an enabled option offers Off.
                    if (option)
                    {
                        cm.MenuItems.Add(false_desc, ev_disable);
                    }
                    else
                    {
                        cm.MenuItems.Add(true_desc, ev_enable);
                    }

                    if (allowRename)
                    {
                        cm.MenuItems.Add("Rename", ev_rename);
                    }

                    cm.Show(Node.TreeView, new System.Drawing.Point(e.X, e.Y));
                }
            }

            public void upd_desc()
            {
                if (option)
                {
                    if (Node.TreeView != null)
                    {
                        if(info!=null)
                            safe_node_text(Node, info.fullName);
                        else
                            safe_node_text(Node, Desc + ":     " + true_desc);

                        // From a thread other than the TreeView's, the two icon properties are set
                        // by separate synchronous Invoke calls on the UI thread. Text goes through
                        // safe_node_text in every branch.
                        if (Node.TreeView.InvokeRequired)
                        {
                            Node.TreeView.Invoke((MethodInvoker)delegate {
                                Node.ImageIndex = true_img;
                            });
                            Node.TreeView.Invoke((MethodInvoker)delegate {
                                Node.SelectedImageIndex = true_img;
                            });
                        }
                        else
                        {
                            Node.ImageIndex = true_img;
                            Node.SelectedImageIndex = true_img;

                        }
                    }
                    else
                    {
                        // A node not yet in a tree has no control to marshal through, so its icons
                        // are set directly.
                        if (info != null)
                            safe_node_text(Node, info.fullName);
                        else
                            safe_node_text(Node, Desc + ":     " + true_desc);
                        Node.ImageIndex = true_img;
                        Node.SelectedImageIndex = true_img;
                    }

                }
                else
                {
                    if (Node.TreeView != null)
                    {
                        if (info != null)
                            safe_node_text(Node, info.fullName);
                        else
                            safe_node_text(Node, Desc + ":     " + false_desc);
                        if (Node.TreeView.InvokeRequired)
                        {
                            Node.TreeView.Invoke((MethodInvoker)delegate {
                                Node.ImageIndex = false_img;
                            });
                            Node.TreeView.Invoke((MethodInvoker)delegate {
                                Node.SelectedImageIndex = false_img;
                            });
                        }
                        else
                        {
                            Node.ImageIndex = false_img;
                            Node.SelectedImageIndex = false_img;
                        }
                    }
                    else
                    {
                        if (info != null)
                            safe_node_text(Node, info.fullName);
                        else
                            safe_node_text(Node, Desc + ":     " + false_desc);
                        Node.ImageIndex = false_img;
                        Node.SelectedImageIndex = false_img;
                    }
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
            private void ev_rename(object sender, EventArgs e)
            {
                // The text is refreshed only when renameNode returns true.
                if (renameNode(Node, info))
                    upd_desc();
            }

        }
    }
}
