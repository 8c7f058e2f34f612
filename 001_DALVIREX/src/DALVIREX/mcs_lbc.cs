/*
 * Models an expansion board with 10 output channels, 7 input channels and a three-entry device
 * type list; the chosen type sets how many of those channels appear. The constructor builds every
 * channel up front under the Inputs and Outputs group nodes, and it hooks both enable changes and
 * type changes to populate. On each rebuild, thread_pop first detaches the title and the four
 * group nodes. If the board is enabled, it reattaches them and populates only the channels the
 * selected type uses, removing the rest. If it is disabled, the title moves under Dis_Parent_Node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public class mcs_lbc : mcs_root
        {
            public mcs_out[] outs;
            public InputChannel[] ins;
            public mcs_list_select deviceType;
            mcsTreeNode op;
            mcsTreeNode op_dis;
            mcsTreeNode ip;
            mcsTreeNode ip_dis;
            public mcs_lbc(McsDevice Parent, byte idx, ushort flag_base_pos, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent)
                : base(Parent, 0, idx, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
            {
                List<selectItems> lcl_options = new List<selectItems>();
                lcl_options.Clear();
                lcl_options.Add(new selectItems(0, "MCS-LBC"));
                lcl_options.Add(new selectItems(1, "MCS-6E"));
                lcl_options.Add(new selectItems(2, "MCS-5E"));
                deviceType = new mcs_list_select("Device Type", lcl_options, 0, 0);
                deviceType.OnChange += DeviceType_OnChange;

                ip = new mcsTreeNode("Inputs", img_input_off, img_input_off);
                ip.PosIndex = 1;
                ip_dis = new mcsTreeNode("Unused", img_input_off, img_input_off, 200);
                op = new mcsTreeNode("Outputs", img_output_off, img_output_off);
                op.PosIndex = 2;
                op_dis = new mcsTreeNode("Unused", img_output_off, img_output_off, 200);
                outs = new mcs_out[10];
                for (byte i = 0; i < 10; i++)
                {
                    // All ten outputs are built with the same arguments apart from their index.
                    outs[i] = new mcs_out(parent, i, "Exp Output", ChangeOptions.AllowChange, 3,
                        2, false, op, op_dis, false, false, true);
                }
                ins = new InputChannel[7];
                for (byte i = 0; i < 7; i++)
                {
                    // Each input's flag position is flag_base_pos plus the input's index; the 0x0f
                    // mask leaves indices 0-6 unchanged. Example: with flag_base_pos 40, input 3
                    // takes position 43.
                    ushort lcl_position = (ushort)(flag_base_pos + (i & 0x0f));
                    ins[i] = new InputChannel(parent, i, lcl_position, "Exp Input", ChangeOptions.AllowChange,
                        0, 1, ip, ip_dis, false);
                }
                lst_Clear.Add(new void_func(Clear));
                lst_Inputs.Add(Add_Inputs);
                // Because enable_changed points at populate, enabling or disabling the board
                // rebuilds its branch.
                enable_changed = new void_func(populate);
            }

            /// <summary>
            /// A type change needs only a rebuild, because thread_pop reads deviceType.Option to
            /// choose the channel counts.
            /// </summary>
            private void DeviceType_OnChange(object sender, EventArgs e)
            {
                populate();
            }

            public void clearNotes()
            {
                // Clears the notes on all 17 channels; Clear handles the board's own notes.
                for (byte i = 0; i < ins.Length; i++)
                {
                    ins[i].info.Notes = "";
                }
                for (byte i = 0; i < outs.Length; i++)
                {
                    outs[i].info.Notes = "";
                }
            }
            private void Add_Inputs()
            {

            }
            private void Clear()
            {
                // Only enable, notes and name are reset, and deviceType.Option keeps its current
                // value.
                enable = false;
                info.Notes = "";
                info.resetNameToDefault();
            }
            /// <summary>
            /// With no TreeView the rebuild runs on the calling thread. Otherwise Invoke runs it on
            /// the control's thread when the caller is on another one.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke((MethodInvoker)delegate
                        {
                            thread_pop();
                        });
                    }
                    else
                    {
                        thread_pop();
                    }
                }
                else thread_pop();

            }
            public void thread_pop()
            {
                // Everything is detached first, so the enabled path can rebuild the branch in a
                // fixed order and the disabled path only has to move the title.
                TitleNode.Remove();
                ip.Remove();
                ip_dis.Remove();
                op.Remove();
                op_dis.Remove();
                if (enable)
                {
                    Parent_Node.setAsParent(TitleNode);
                    TitleNode.setAsParent(deviceType.Node);
                    node_add(TitleNode, ip);
                    node_add(ip, ip_dis);
                    node_add(TitleNode, op);
                    node_add(op, op_dis);
                    // Option 0 uses 4 inputs and all 10 outputs, option 1 uses 6 inputs and 6
                    // outputs, and option 2 uses 7 inputs and 7 outputs. Channels beyond those
                    // counts have their title nodes removed.
                    if (deviceType.Option == 0)
                    {

                        for (int i = 0; i < 4; i++)
                        {
                            ins[i].populate();
                        }
                        for (int i = 4; i < 7; i++)
                        {
                            ins[i].TitleNode.Remove();
                        }
                        for (int i = 0; i < 10; i++)
                        {
                            outs[i].populate();
                        }
                    }
                    else if (deviceType.Option == 1)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            ins[i].populate();
                        }
                        ins[6].TitleNode.Remove();
                        for (int i = 0; i < 6; i++)
                        {
                            outs[i].populate();
                        }
                        for (int i = 6; i < 10; i++)
                        {
                            outs[i].TitleNode.Remove();
                        }
                    }
                    else if (deviceType.Option == 2)
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            ins[i].populate();
                        }
                        for (int i = 0; i < 7; i++)
                        {
                            outs[i].populate();
                        }
                        for (int i = 7; i < 10; i++)
                        {
                            outs[i].TitleNode.Remove();
                        }
                    }
                }
                else
                {
                    // Only the title moves here, because the group nodes were already removed at
                    // the top of the method.
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
    }
}
