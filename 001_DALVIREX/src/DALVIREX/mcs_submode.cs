/*
 * Represents one priority level of an output: an output function, eight activation input selectors
 * and four inhibit selectors grouped under a "Mode Level n" node. from_array_v1 and to_array_v1
 * read and write them as one 32-byte record, with the function at offset 0x1A. populate runs again
 * whenever any input selector changes. It rebuilds the node on the tree's thread so it lists the
 * function, every assigned input, and one empty slot each for adding the next activation and
 * inhibit input. node_ins skips nodes that already have a parent, so repeated rebuilds do not
 * duplicate nodes.
 */
using System;
using System.Collections.Generic;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public class mcs_submode
        {
            McsDevice parent;
            public mcsTreeNode Node;
            mcsTreeNode Parent_Node;

            public mcs_out_func func;
            public mcs_input_select[] enables;
            public mcs_input_select[] inhibits;

            public bool AllowPolarityEdit { get { return func.AllowPolarityEdit; } set { func.AllowPolarityEdit = value; } }

            public mcs_submode(McsDevice Parent, mcsTreeNode ParentNode, int mode_num, bool userSetPolarity, bool simple_mode, bool hide, mcs_bool_func ownerEnable, int PosIndex)
            {
                parent = Parent;
                Parent_Node = ParentNode;
                Node = new mcsTreeNode("Mode Level " + mode_num.ToString());
                Node.PosIndex = PosIndex;
                Node.ImageIndex = img_priority;
                Node.SelectedImageIndex = img_priority;

                // The mcs_out_func constructor already adds func.Node under Node, so thread_pop's
                // node_ins call for it finds a parent and leaves the node where it is.
                func = new mcs_out_func(Node, "Output Function", userSetPolarity, simple_mode, Parent.OutputFuncs);

                enables = new mcs_input_select[8];
                for (int i = 0; i < 8; i++)
                {
                    enables[i] = new mcs_input_select(parent, "Activation Input " + (i + 1).ToString(), 21, ownerEnable, i);
                    // Picking an input reruns populate, so the empty slot is filled by the new
                    // input and the next empty slot appears.
                    enables[i].input_changed = new void_func(populate);

                }
                inhibits = new mcs_input_select[4];
                for (int i = 0; i < 4; i++)
                {
                    inhibits[i] = new mcs_input_select(parent, "Inhibit Input " + (i + 1).ToString(), 19, ownerEnable, i);
                    inhibits[i].input_changed = new void_func(populate);
                }
            }

            public string func_desc()
            {
                return (func.setting_text);
            }

            public void func_clear(bool inv)
            {
                func.Clear(inv);
            }

            /// <summary>
            /// Each selector is a little-endian 16-bit value with the low byte first, so the bytes
            /// 0x34 then 0x12 give 0x1234. Enables fill offsets 0x00 to 0x0F, inhibits fill 0x11 to
            /// 0x18, and the function's six bytes start at 0x1A.
            /// </summary>
            public void from_array_v1(ref byte[] from_data, int index)
            {
                for (byte i = 0; i < 8; i++)
                {
                    enables[i].InputBit = (mcs_bit)((from_data[index + i * 2 + 0x01] << 8) + (from_data[index + (i * 2) + 0x00]));
                }
                for (byte i = 0; i < 4; i++)
                {
                    inhibits[i].InputBit = (mcs_bit)((from_data[index + 0x11 + i * 2 + 0x01] << 8) + (from_data[index + 0x11 + (i * 2) + 0x00]));
                }
                func.from_array_v1(from_data, index + 0x1A);
                
            }

            public void to_array_v1(byte[] to_data, int index)
            {
                byte align = 0;
                for (byte i = 0; i < 8; i++)
                {
                    to_data[index + i * 2 + 0x00] = (byte)((UInt16)enables[i].InputBit);
                    to_data[index + i * 2 + 0x01] = (byte)(((UInt16)enables[i].InputBit) >> 8);
                }
                align = 0;
               
                for (byte i = 0; i < 4; i++)
                {
                    to_data[index + 0x11 + i * 2 + 0x00] = (byte)((UInt16)inhibits[i].InputBit);
                    to_data[index + 0x11 + i * 2 + 0x01] = (byte)(((UInt16)inhibits[i].InputBit) >> 8);
                }
                // Offset 0x19 gets the zero held in align, just before the function's six bytes at
                // 0x1A to 0x1F, which bring the record to 32 bytes.
                to_data[index + 0x19] = align;
                func.to_array_v1(to_data, index + 0x1A);

            }

            /// <summary>
            /// Reads aNode.Parent on the UI thread when needed. Invoke waits for the delegate, so
            /// ptemp holds the answer by the time it is returned.
            /// </summary>
            private bool has_parent(mcsTreeNode aNode)
            {
                bool ptemp;
                if (aNode.TreeView != null)
                {
                    if (aNode.TreeView.InvokeRequired)
                    {
                        ptemp = false;
                        Node.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                            ptemp = (aNode.Parent != null);
                        }));
                        return ptemp;
                    }
                    else
                        return (aNode.Parent != null);
                }
                else
                    return (aNode.Parent != null);
            }

            /// <summary>
            /// Inserts Child at index only when it has no parent yet. A node already in the tree
            /// keeps its current place, so index matters only for newly added nodes; the insert is
            /// sent to the UI thread as in populate.
            /// </summary>
            public void node_ins(mcsTreeNode Parent, mcsTreeNode Child, int index)
            {
                if (has_parent(Child) == false)
                {
                    if (Parent.TreeView != null)
                    {
                        if (Parent.TreeView.InvokeRequired)
                        {
                            Parent.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => { Parent.Nodes.Insert(index, Child); }));
                        }
                        else
                            Parent.Nodes.Insert(index, Child);
                    }
                    else
                        Parent.Nodes.Insert(index, Child);
                }
            }

            /// <summary>
            /// Same guard and thread handling as node_ins, but appends Child at the end of the
            /// list.
            /// </summary>
            public void node_add(mcsTreeNode Parent, mcsTreeNode Child)
            {
                if (has_parent(Child) == false)
                {

                    if (Parent.TreeView != null)
                    {
                        if (Parent.TreeView.InvokeRequired)
                        {
                            Parent.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => { Parent.Nodes.Add(Child); }));
                        }
                        else
                            Parent.Nodes.Add(Child);
                    }
                    else
                        Parent.Nodes.Add(Child);
                }
            }

            public void populate()
            {
                if (Node.TreeView != null)
                {
                    if (Node.TreeView.InvokeRequired)
                    {
                        Node.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => { thread_pop(); }));// update GUI
                    }
                    else
                        thread_pop();
                }
                else
                    thread_pop();
            }

            public void thread_pop()
            {
                // c is the next insert position: the function goes at 0, then each assigned input
                // follows in slot order.
                int c = 0;
                node_ins(Node, func.Node, c++);
                for (byte i = 0; i < 8; i++)
                {
                    // Unassigned enables (InputBit 0) are removed, and assigned ones are inserted
                    // after the function.
                    if (enables[i].InputBit == 0x0000)
                    {
                        enables[i].Node.Remove();
                    }
                    else
                        node_ins(Node, enables[i].Node, c++);
                }
                {
                    // Re-adds only the first unassigned enable, giving one blank slot after the
                    // assigned ones; if all eight are assigned, no blank is shown. For example,
                    // enables set in slots 0 and 2 give the function, slot 0, slot 2, and then
                    // slot 1 as the blank.
                    bool not_done_yet = true;
                    for (byte i = 0; (i < 8) && (not_done_yet); i++)
                    {
                        if (enables[i].InputBit == 0x0000)
                        {
                            not_done_yet = false;
                            node_ins(Node, enables[i].Node, c++);
                        }
                    }
                }
                // Inhibits follow the same pattern, continuing c after the enables, and end with a
                // single blank inhibit slot unless all four are assigned.
                for (byte i = 0; i < 4; i++)
                {
                    if (inhibits[i].InputBit == 0x0000)
                    {
                        inhibits[i].Node.Remove();
                    }
                    else
                        node_ins(Node, inhibits[i].Node, c++);
                }
                {
                    bool not_done_yet = true;
                    for (byte i = 0; (i < 4) && (not_done_yet); i++)
                    {
                        if (inhibits[i].InputBit == 0x0000)
                        {
                            not_done_yet = false;
                            node_ins(Node, inhibits[i].Node, c++);
                        }
                    }
                }

            }

        }
    }
}
