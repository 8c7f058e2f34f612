/*
 * Builds and maintains the tree for one I/O block: a device type list, 12 positive and 12 negative
 * input channels, and 16 high-power and 16 low-power output channels. The DeviceType property is
 * where each type change lands. It syncs the list selection, runs ioChecks to set that model's
 * disabled outputs, pull-up visibility, polarity and current ranges, and then rebuilds the tree.
 * The constructor, Clear, setDeviceType and the list's change handler all assign that property.
 * populate moves the rebuild onto the tree control's thread when needed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public partial class mcs_io
        {
            McsDevice parent;
            mcsTreeNode parentNode;
            mcsTreeNode ioNode;
            mcsTreeNode ip_pos;
            mcsTreeNode ip_pos_dis;
            mcsTreeNode ip_neg;
            mcsTreeNode ip_neg_dis;
            mcsTreeNode op_hi;
            mcsTreeNode op_hi_dis;
            mcsTreeNode op_lo;
            mcsTreeNode op_lo_dis;
            /// <summary>
            /// Both output arrays have 16 entries, and ioChecks reads highpow entries 12 to 15 by
            /// fixed index.
            /// </summary>
            public mcs_out[] highpow;
            public mcs_out[] lowpow;
            /// <summary>
            /// Both input arrays have 12 entries; ioChecks touches positive inputs 0-9.
            /// </summary>
            public InputChannel[] inp_pos;
            public InputChannel[] inp_neg;
            private mcs_device _deviceType;
            public mcs_list_select typeList;

            /// <summary>
            /// The setter order matters. typeList is updated first so the list shows the new model,
            /// ioChecks then adjusts the channels, and populate redraws using the adjusted state.
            /// </summary>
            public mcs_device DeviceType
            {
                get
                {
                    return _deviceType;
                }
                set
                {
                    _deviceType = value;
                    typeList.Option = getDeviceTypeNum();
                    ioChecks();
                    populate();
                }
            }

            public mcs_io(McsDevice Parent, string Desc, mcs_bit PosFlags, mcs_bit NegFlags, mcsTreeNode NewParent, int treePos, mcs_device deviceType)
            {
                parent = Parent;
                parentNode = NewParent;
                ioNode = new mcsTreeNode(Desc, 59, 59, treePos);
                List<selectItems> lcl_options = new List<selectItems>();
                lcl_options.Clear();
                // Item ids 0-3 match the numbers returned by getDeviceTypeNum and accepted by
                // setDeviceType.
                lcl_options.Add(new selectItems(0, name_32));
                lcl_options.Add(new selectItems(1, name_16));
                lcl_options.Add(new selectItems(2, name_8));
                lcl_options.Add(new selectItems(3, name_H16));
                typeList = new mcs_list_select("Device Type", lcl_options, 0, 0);
                typeList.OnChange += TypeList_OnChange;
                ip_pos = new mcsTreeNode("Positive Inputs", img_input_off, img_input_off);
                ip_pos_dis = new mcsTreeNode("Unused", img_input_off, img_input_off, 200);
                ip_neg = new mcsTreeNode("Negative Inputs", img_input_off, img_input_off);
                ip_neg_dis = new mcsTreeNode("Unused", img_input_off, img_input_off, 200);
                op_hi = new mcsTreeNode("High Power Outputs", img_output_off, img_output_off);
                op_hi_dis = new mcsTreeNode("Unused High Power Outputs", img_output_off, img_output_off, 200);
                op_lo = new mcsTreeNode("Low Power Outputs", img_output_off, img_output_off);
                op_lo_dis = new mcsTreeNode("Unused Low Power Output", img_output_off, img_output_off, 200);
                highpow = new mcs_out[16];
                bool iPull;
                // High-power outputs attach to op_hi, with op_hi_dis as their unused parent.
                for (byte i = 0; i < 16; i++)
                {
                    highpow[i] = new mcs_out(parent, i, Desc + " High Power Output", ChangeOptions.AllowChange, 3,
                        2, false, op_hi, op_hi_dis, true, true, true);
                }
                lowpow = new mcs_out[16];
                // iPull is true here, so the loops for indices 2-7 and 10-15 pass the same value
                // as the literal true used for indices 0-1 and 8-9.
                iPull = true;
                for (byte i = 0; i < 2; i++)
                {
                    lowpow[i] = new mcs_out(parent, i, Desc + " Low Power Output", ChangeOptions.AllowChange, 3,
                        2, true, op_lo, op_lo_dis, false, true, true);
                }
                for (byte i = 2; i < 8; i++)
                {
                    lowpow[i] = new mcs_out(parent, i, Desc + " Low Power Output", ChangeOptions.AllowChange, 3,
                        2, iPull, op_lo, op_lo_dis, false, true, true);
                }

                for (byte i = 8; i < 10; i++)
                {
                    lowpow[i] = new mcs_out(parent, i, Desc + " Low Power Output", ChangeOptions.AllowChange, 3,
                        2, true, op_lo, op_lo_dis, false, true, true);
                }

                for (byte i = 10; i < 16; i++)
                {
                    lowpow[i] = new mcs_out(parent, i, Desc + " Low Power Output", ChangeOptions.AllowChange, 3,
                        2, iPull, op_lo, op_lo_dis, false, true, true);
                }

                inp_pos = new InputChannel[12];
                inp_neg = new InputChannel[12];
                for (byte i = 0; i < 12; i++)
                {
                    // Each positive input's flag position is PosFlags plus the input's index; the
                    // 0x0f mask leaves indices 0-11 unchanged. Example: if PosFlags is N, input 5
                    // takes position N + 5.
                    ushort lcl_Position = (ushort)(((int)PosFlags) + (i & 0x0f));
                    inp_pos[i] = new InputChannel(parent, i, lcl_Position, Desc + " Positive Input", ChangeOptions.AllowChange, 0,
                        1, ip_pos, ip_pos_dis, false);
                }

                for (byte i = 0; i < 12; i++)
                {
                    ushort lcl_Position = (ushort)(((int)NegFlags) + (i & 0x0f));
                    // Negative inputs build their positions from NegFlags in the same way, and
                    // they pass true as the last argument where positive inputs pass false.
                    inp_neg[i] = new InputChannel(parent, i, lcl_Position, Desc + " Negative Input", ChangeOptions.AllowChange, 0,
                        1, ip_neg, ip_neg_dis, true);
                }
                parentNode.setAsParent(ioNode);
                ioNode.setAsParent(typeList.Node);
                // This assignment comes last because the setter writes typeList.Option and
                // ioChecks indexes into inp_pos and highpow. The list and every channel array must
                // therefore already exist.
                DeviceType = deviceType;
                lst_Clear.Add(new void_func(Clear));
            }


            private void Clear()
            {
                // Clear goes through the property, so the list, the channel checks and the tree
                // all follow the reset to MCS32.
                DeviceType = mcs_device.MCS32;
            }
            public byte getDeviceTypeNum()
            {
                // Any unrecognised type falls back to 0, the MCS32 list entry.
                switch (_deviceType)
                {
                    case mcs_device.MCS32:
                        return 0;
                    case mcs_device.MCS16:
                        return 1;
                    case mcs_device.MCS8:
                        return 2;
                    case mcs_device.MCSH16:
                        return 3;
                    default:
                        return 0;
                }
            }
            public void setDeviceType(byte newValue)
            {
                // Values above 3 leave DeviceType unchanged, so no checks or rebuild run.
                switch (newValue)
                {
                    case 0:
                        DeviceType = mcs_device.MCS32;
                        break;
                    case 1:
                        DeviceType = mcs_device.MCS16;
                        break;
                    case 2:
                        DeviceType = mcs_device.MCS8;
                        break;
                    case 3:
                        DeviceType = mcs_device.MCSH16;
                        break;
                    default:
                        break;
                }
            }

            private void TypeList_OnChange(object sender, EventArgs e)
            {

                // The selection is matched by display name, not by index. If no name matches,
                // DeviceType keeps its value, but ioChecks and populate still run below. After a
                // match they run twice: once inside the setter and once here.
                if (typeList.selectedName == name_32)
                {
                    DeviceType = mcs_device.MCS32;
                }
                else if (typeList.selectedName == name_16)
                {
                    DeviceType = mcs_device.MCS16;
                }
                else if (typeList.selectedName == name_8)
                {
                    DeviceType = mcs_device.MCS8;
                }
                else if (typeList.selectedName == name_H16)
                {
                    DeviceType = mcs_device.MCSH16;
                }
                ioChecks();
                populate();
            }

            public void ClearNotes()
            {
                // Empties the notes on all 56 channels (12 + 12 inputs, 16 + 16 outputs) and
                // leaves the block's own settings alone.
                for (byte i = 0; i < inp_pos.Length; i++)
                {
                    inp_pos[i].info.Notes = "";
                }
                for (byte i = 0; i < inp_neg.Length; i++)
                {
                    inp_neg[i].info.Notes = "";
                }
                for (byte i = 0; i < highpow.Length; i++)
                {
                    highpow[i].info.Notes = "";
                }
                for (byte i = 0; i < lowpow.Length; i++)
                {
                    lowpow[i].info.Notes = "";
                }
            }
            public void ioChecks()
            {
                // Each case applies one model's limits. MCS16 disables indices 8-15 in both output
                // arrays, MCS8 disables indices 4-15, MCSH16 disables all 16 low-power outputs,
                // and MCS32 disables none. No case changes inputs 10 and 11.
                switch (_deviceType)
                {
                    case mcs_device.MCS32:
                        for (byte i = 0; i < 10; i++)
                        {
                            inp_pos[i].HidePullupEnable();
                        }
                        // On every model except MCSH16, high-power outputs 12 and 13 are
                        // single-polarity and outputs 12-15 get a MaxRange of 20000.
                        highpow[12].DualPolarity = false;
                        highpow[13].DualPolarity = false;
                        highpow[12].ILim.MaxRange = 20000;
                        highpow[13].ILim.MaxRange = 20000;
                        highpow[14].ILim.MaxRange = 20000;
                        highpow[15].ILim.MaxRange = 20000;
                        break;
                    case mcs_device.MCS16:
                        for (byte i = 8; i < 16; i++)
                        {
                            lowpow[i].enable = false;
                            highpow[i].enable = false;
                        }
                        for (byte i = 0; i < 10; i++)
                        {
                            inp_pos[i].HidePullupEnable();
                        }
                        highpow[12].DualPolarity = false;
                        highpow[13].DualPolarity = false;
                        highpow[12].ILim.MaxRange = 20000;
                        highpow[13].ILim.MaxRange = 20000;
                        highpow[14].ILim.MaxRange = 20000;
                        highpow[15].ILim.MaxRange = 20000;
                        break;
                    case mcs_device.MCS8:
                        for (byte i = 4; i < 16; i++)
                        {
                            lowpow[i].enable = false;
                            highpow[i].enable = false;
                        }
                        for (byte i = 0; i < 10; i++)
                        {
                            // MCS8 is the only model that shows the pull-up setting on positive
                            // inputs 0-9; every other case hides it.
                            inp_pos[i].ShowPullupEnable();
                        }
                        highpow[12].DualPolarity = false;
                        highpow[13].DualPolarity = false;
                        highpow[12].ILim.MaxRange = 20000;
                        highpow[13].ILim.MaxRange = 20000;
                        highpow[14].ILim.MaxRange = 20000;
                        highpow[15].ILim.MaxRange = 20000;

                        break;
                    case mcs_device.MCSH16:
                        for (byte i = 0; i < 16; i++)
                        {
                            lowpow[i].enable = false;
                        }
                        // MCSH16 switches outputs 12 and 13 to dual polarity and raises the
                        // MaxRange of outputs 12-15 to 40000. No high-power output is disabled in
                        // this case.
                        highpow[12].DualPolarity = true;
                        highpow[13].DualPolarity = true;
                        highpow[12].ILim.MaxRange = 40000;
                        highpow[13].ILim.MaxRange = 40000;
                        highpow[14].ILim.MaxRange = 40000;
                        highpow[15].ILim.MaxRange = 40000;
                        for (byte i = 0; i < 10; i++)
                        {
                            inp_pos[i].HidePullupEnable();
                        }
                        break;
                    default:
                        break;
                }
            }


            public void populate()
            {

                // When parentNode has no TreeView, thread_pop runs directly on the calling thread.
                // Otherwise Invoke runs it on the control's thread if the caller is on another
                // one.
                if (parentNode.TreeView != null)
                {
                    if (parentNode.TreeView.InvokeRequired)
                    {
                        parentNode.TreeView.Invoke((MethodInvoker)delegate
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

            /// <summary>
            /// Hangs the block under its parent with the device type and the four channel groups,
            /// each ending in its own Unused node, then places every channel by its enable.
            /// </summary>
            void thread_pop()
            {
                parentNode.setAsParent(ioNode);
                ioNode.setAsParent(typeList.Node);
                // The groups are attached under ioNode in this order: positive inputs, negative
                // inputs, high-power outputs, low-power outputs.
                foreach (mcsTreeNode group in new[] { ip_pos, ip_neg, op_hi, op_lo })
                    ioNode.setAsParent(group);
                ip_pos.setAsParent(ip_pos_dis);
                ip_neg.setAsParent(ip_neg_dis);
                op_hi.setAsParent(op_hi_dis);
                op_lo.setAsParent(op_lo_dis);
                // The loop bounds of 12 and 16 match the array lengths set in the constructor.
                for (int i = 0; i < 12; i++)
                {
                    inp_pos[i].populate();
                    inp_neg[i].populate();
                }
                for (int i = 0; i < 16; i++)
                {
                    highpow[i].populate();
                    lowpow[i].populate();
                }
            }
        }
    }
}
