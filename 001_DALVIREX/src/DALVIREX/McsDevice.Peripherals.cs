/*
 * Defines configuration objects for several device features (modbus, run lock, arrow, gateway,
 * split charge, battery monitor and system settings). Each one builds its child settings in its
 * constructor and registers Summary, Clear and Add_Inputs delegates in the static McsDevice lists,
 * so device-wide passes can reset, describe and extend it without holding a direct reference.
 * Changing enable, or one of the wired child booleans, calls populate. populate runs thread_pop on
 * the tree's owning thread when that is needed, and thread_pop attaches the children under the
 * title node when the feature is enabled and removes them otherwise. The modbus part packs its
 * settings into byte records, hands them one at a time to an AddFlash delegate, and decodes the
 * same records in read_settings by their first byte.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace DALVIREX
{
    public partial class McsDevice
    {
        public partial class mcs_modbus : mcs_root
        {
            /// <summary>
            /// Emits one 4-byte general record and then one 41-byte record per set point in index
            /// order, passing each array to AddFlash separately. Nothing is emitted while the
            /// feature is disabled unless force is true. read_settings must decode exactly the
            /// offsets written here.
            /// </summary>
            public void write_settings(bool force, FlashData AddFlash)
            {
                if ((enable == true) || (force == true))
                {
                    // x walks the general record: byte 0 is the record type, byte 1 a fixed zero,
                    // byte 2 the flags and byte 3 the temperature option mask. Example: enabled
                    // with Temps[1] and Temps[3] on gives {type, 0, 0x01, 0x0A}.
                    int x = 0;
                    byte[] Cmd = new byte[4];
                    Cmd[x++] = (byte)nordatec.mcs_rec.modbus_v1;
                    Cmd[x++] = 0;                               
                    // Bit 0 of byte 2 carries enable. When only force caused the write it stays 0,
                    // so read_settings later restores the feature as disabled.
                    Cmd[x] = 0;                             
                    if (enable == true)
                        Cmd[x] |= 0x01;
                    x++;
                    // Temps[0] to Temps[3] map to bits 0x01, 0x02, 0x04 and 0x08. Temps must hold
                    // at least four entries or the indexing throws.
                    Cmd[x] = 0;
                    if (Temps[0].Option == true)
                        Cmd[x] |= 0x01;
                    if (Temps[1].Option == true)
                        Cmd[x] |= 0x02;
                    if (Temps[2].Option == true)
                        Cmd[x] |= 0x04;
                    if (Temps[3].Option == true)
                        Cmd[x] |= 0x08;
                    x++;
                    AddFlash(Cmd);
                    for (int i = 0; i < SetPoints.Length; i++)
                    {
                        // Set point layout: byte 0 type, byte 1 zero, byte 2 set point index, byte
                        // 3 bit 0 enable, bytes 4-5 source option, bytes 6-7 limit, bytes 8-39
                        // name text, byte 40 left zero. A fresh array is made for each set point,
                        // so the OR into byte 3 always starts from zero.
                        Cmd = new byte[41];
                        Cmd[0] = (byte)nordatec.mcs_rec.modbus_temp_setpoints_v1;
                        Cmd[1] = 0;
                        // read_settings uses this byte to choose the slot, so the index only
                        // round-trips while SetPoints has at most 256 entries; a larger i wraps
                        // when cast to byte.
                        Cmd[2] = (byte)i;
                        if (SetPoints[i].enable == true)
                            Cmd[3] |= 0x01;
                        // The 16-bit values are split by byte0 and byte1 here and joined again by
                        // u16_from_array at offsets 4 and 6 on reading, so the byte order of those
                        // helpers must agree.
                        Cmd[4] = byte0(SetPoints[i].source.Option);          //point to compare source
                        Cmd[5] = byte1(SetPoints[i].source.Option);
                        Cmd[6] = byte0(SetPoints[i].point.Limit);
                        Cmd[7] = byte1(SetPoints[i].point.Limit);
                        for (int j = 0; j < 16; j++)                        //point to compare name
                        {
                            // Names shorter than 16 characters are padded with spaces and longer
                            // ones are cut at 16, each char narrowed to one byte. Example: "Oil"
                            // fills bytes 8-10 and 13 spaces follow.
                            if (SetPoints[i].source.selectedName.Length > j)
                                Cmd[8 + j] = (byte)SetPoints[i].source.selectedName[j];
                            else
                                Cmd[8 + j] = (byte)' ';
                        }
                        // Bytes 24-39 receive the same 16 padded characters of source.selectedName
                        // a second time. read_settings decodes neither name block.
                        for (int j = 0; j < 16; j++)
                        {
                            if (SetPoints[i].source.selectedName.Length > j)
                                Cmd[24 + j] = (byte)SetPoints[i].source.selectedName[j];
                            else
                                Cmd[24 + j] = (byte)' ';
                        }
                        // AddFlash gets a newly allocated array for every set point, and this
                        // method does not modify an array after handing it over.
                        AddFlash(Cmd);
                    }
                }
            }
            /// <summary>
            /// Applies one record of the kind write_settings produces, chosen by data[0]. Returns
            /// true when the type belongs to this class; any other type returns false and leaves
            /// every field untouched. Name text is never read back.
            /// </summary>
            public bool read_settings(byte[] data)
            {
                switch ((nordatec.mcs_rec)data[0])
                {
                    case nordatec.mcs_rec.modbus_v1:
                        // Only bit 0 of byte 2 and the low four bits of byte 3 are used; byte 1 is
                        // ignored.
                        enable = check_bit(data[2], 0x01);
                        Temps[0].Option = check_bit(data[3], 0x01);
                        Temps[1].Option = check_bit(data[3], 0x02);
                        Temps[2].Option = check_bit(data[3], 0x04);
                        Temps[3].Option = check_bit(data[3], 0x08);
                        break;
                    case nordatec.mcs_rec.modbus_temp_setpoints_v1:
                        // A set point index at or beyond SetPoints.Length is skipped silently, yet
                        // the method still returns true because the record type was recognised.
                        byte j = data[2];
                        if (j < SetPoints.Length)
                        {
                            SetPoints[j].enable = check_bit(data[3], 0x01);
                            // Offsets 4 and 6 match where write_settings placed the source option
                            // and the limit.
                            SetPoints[j].source.Option = u16_from_array(ref data, 4);
                            SetPoints[j].point.Limit = u16_from_array(ref data, 6);
                        }
                        break;
                    default:
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Run lock feature with five input selections and a start button mode flag. The children
        /// are created once in the constructor; only their presence in the tree follows the enable
        /// state.
        /// </summary>
        public class mcs_runlock : mcs_root
        {
            public mcs_input_select start;
            public mcs_boolean toggleEn;
            public mcs_input_select handbrake;
            public mcs_input_select ignition;
            public mcs_input_select reset1;
            public mcs_input_select reset2;
            /// <summary>
            /// Each input selection receives isEnabled as a delegate rather than a bool, so it can
            /// query the current enable state whenever it needs to.
            /// </summary>
            public mcs_runlock(McsDevice Parent, string Desc, int enabled_idx, int disabled_idx, mcsTreeNode NewParent)
                : base(Parent, mcs_bit.sys, -1, Desc, ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
            {
                start = new mcs_input_select(parent, "Start", 21, isEnabled, 0);
                toggleEn = new mcs_boolean("Start Button Mode", "Start\\Stop", "Start Only", 21, 21, 0, false);
                ignition = new mcs_input_select(parent, "Ignition", 21, isEnabled, 1);
                handbrake = new mcs_input_select(parent, "Handbrake", 21, isEnabled, 2);
                reset1 = new mcs_input_select(parent, "Reset 1", 21, isEnabled, 3);
                reset2 = new mcs_input_select(parent, "Reset 2", 21, isEnabled, 4);
                // The static lists hold delegates bound to this instance, which is how device-wide
                // summary, clear and input passes reach it.
                McsDevice.lst_Summary.Add(Summary);
                McsDevice.lst_Clear.Add(Clear);
                McsDevice.lst_Inputs.Add(Add_Inputs);
                // Plain assignment replaces any earlier enable_changed handler instead of adding
                // to it.
                enable_changed = this.populate;
            }
            private void Add_Inputs()
            {
            }
            /// <summary>
            /// Returns the feature to disabled, puts every input back on mcs_bit.sys and sets the
            /// start button mode to false.
            /// </summary>
            private void Clear()
            {
                enable = false;
                start.InputBit = mcs_bit.sys;
                toggleEn.Option = false;
                handbrake.InputBit = mcs_bit.sys;
                ignition.InputBit = mcs_bit.sys;
                reset1.InputBit = mcs_bit.sys;
                reset2.InputBit = mcs_bit.sys;
            }
            private void Summary(RichTextBox rtb)
            {
                // Writes nothing when disabled. Otherwise it writes a bold heading with the full
                // name, one indented line per child's node text, and a trailing blank line.
                if (enable == true)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + start.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + toggleEn.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + handbrake.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + ignition.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + reset1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + reset2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            ///Updates node in cfg tree
            public void populate()
            {
                // A title node that is not yet in a TreeView has no control to marshal to, so
                // thread_pop runs directly on the caller's thread. Otherwise Control.Invoke moves
                // the call onto the thread that owns the tree, because Windows Forms controls may
                // only be changed there.
                if (TitleNode.TreeView != null)
                { 
                if (TitleNode.TreeView.InvokeRequired)
                {

                    TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); return; }));
                    return;
                }
                else
                {
                    thread_pop();
                    return;
                }
                }
                else thread_pop();
            }

            ///Updates node in cfg tree
            public void thread_pop()
            {
                // The title node is attached whether or not the feature is enabled; only the
                // children depend on enable.
                Parent_Node.setAsParent(TitleNode);

                if (enable == true)
                {
                    TitleNode.setAsParent(start.Node);
                    // toggleEn nests under the start input rather than under the title. In the
                    // disabled branch it is also removed explicitly.
                    start.Node.setAsParent(toggleEn.Node);
                    TitleNode.setAsParent(ignition.Node);
                    TitleNode.setAsParent(handbrake.Node);
                    TitleNode.setAsParent(reset1.Node);
                    TitleNode.setAsParent(reset2.Node);
                }
                else
                {
                    ignition.Node.Remove();
                    start.Node.Remove();
                    toggleEn.Node.Remove();
                    reset1.Node.Remove();
                    reset2.Node.Remove();
                    handbrake.Node.Remove();
                }

            }

        }/// MCS_Runlock

        /// <summary>
        /// Arrow feature with three input selections, two style flags, a lamp count and an interval
        /// in milliseconds.
        /// </summary>
        public class mcs_arrow : mcs_root
        {
            public mcs_input_select Left;
            public mcs_input_select Down;
            public mcs_input_select Outwards;
            public mcs_boolean Build;
            public mcs_boolean Break;
            public UInt16Setting Lamps;
            public UInt16Setting Interval;

            public mcs_arrow(McsDevice Parent, string Desc, int enabled_idx, int disabled_idx, mcsTreeNode NewParent)
                : base(Parent, mcs_bit.sys, -1, Desc, ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
            {
                Left = new mcs_input_select(parent, "Left", 21, isEnabled, 0);
                // Down carries the label Right and Outwards carries Center Out; the tree and
                // summary show these labels.
                Down = new mcs_input_select(parent, "Right", 21, isEnabled, 1);
                Outwards = new mcs_input_select(parent, "Center Out", 21, isEnabled, 2);
                Build = new mcs_boolean("Style", "Bar", "Dot", img_checkyes, img_checkno, 3, false);
                Break = new mcs_boolean("Break", "Yes", "No", img_checkyes, img_checkno, 4, false);
                Lamps = new UInt16Setting("Lamps", 5, 8, "Lamps", 8, u16_edit.norm, 5);
                // Lamps is built with 5, 8 and an initial 8, and Interval with 50, 10000 and an
                // initial 250. Clear restores those initial values.
                Interval = new UInt16Setting("Interval", 50, 10000, "Milliseconds", 250, u16_edit.norm, 6);
                McsDevice.lst_Summary.Add(Summary);
                McsDevice.lst_Clear.Add(Clear);
                McsDevice.lst_Inputs.Add(Add_Inputs);
                enable_changed = this.populate;
            }
            private void Add_Inputs()
            {
            }
            private void Clear()
            {
                // Build and Break are reset to true, Lamps to 8 and Interval to 250, together with
                // the disabled state and inputs on mcs_bit.sys.
                enable = false;
                Left.InputBit = mcs_bit.sys;
                Down.InputBit = mcs_bit.sys;
                Outwards.InputBit = mcs_bit.sys;
                Build.Option = true;
                Break.Option = true;
                Lamps.Limit = 8;
                Interval.Limit = 250;
            }
            private void Summary(RichTextBox rtb)
            {
                // Only the three input selections are listed. Style, break, lamp and interval
                // settings appear in the tree but not in the summary.
                if (enable == true)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + Left.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Down.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Outwards.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            ///Updates node in cfg tree
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {

                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); return; }));
                        return;
                    }
                    else
                    {
                        thread_pop();
                        return;
                    }
                }
                else thread_pop();
            }

            ///Updates node in cfg tree
            public void thread_pop()
            {
                // The title node is attached through node_add here, while the run lock, split and
                // battery features call setAsParent on Parent_Node.
                node_add(Parent_Node, TitleNode);
                if (enable == true)
                {

                    TitleNode.setAsParent(Left.Node);
                    TitleNode.setAsParent(Down.Node);
                    TitleNode.setAsParent(Outwards.Node);
                    TitleNode.setAsParent(Build.Node);
                    TitleNode.setAsParent(Break.Node);
                    TitleNode.setAsParent(Lamps.Node);
                    TitleNode.setAsParent(Interval.Node);
                }
                else
                {
                    Left.Node.Remove();
                    Down.Node.Remove();
                    Outwards.Node.Remove();
                    Build.Node.Remove();
                    Break.Node.Remove();
                    Lamps.Node.Remove();
                    Interval.Node.Remove();
                }

            }

        }/// MCS_Arrow

        /// <summary>
        /// Gateway feature with momentary start and handbrake inputs, plus three announcement
        /// switches whose visibility depends on hide_audio.
        /// </summary>
        public class mcs_gateway : mcs_root
        {
            public mcs_input_select start;
            public mcs_input_select handbrake;

            public mcs_announce ann_enable;
            public mcs_announce ann_deact;
            public mcs_announce ann_apply;
            /// <summary>
            /// A plain field read by Summary and thread_pop. Setting it refreshes nothing by
            /// itself, so populate must run afterwards for the tree to change.
            /// </summary>
            public bool hide_audio;

            public mcs_gateway(McsDevice Parent, string Desc, int enabled_idx, int disabled_idx, mcsTreeNode NewParent)
                : base(Parent, mcs_bit.sys, -1, Desc, ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
            {
                start = new mcs_input_select(parent, "Start(Momentary)", 21, isEnabled, 0);
                handbrake = new mcs_input_select(parent, "Handbrake", 21, isEnabled, 1);
                ann_enable = new mcs_announce("Announce: Enabled", 2);
                ann_deact = new mcs_announce("Announce: Deactivated", 3);
                ann_apply = new mcs_announce("Announce: Apply Handbrake", 4);
                McsDevice.lst_Summary.Add(Summary);
                McsDevice.lst_Clear.Add(Clear);
                McsDevice.lst_Inputs.Add(Add_Inputs);
                enable_changed = this.populate;
                // Toggling any of the three announcements rebuilds the tree through populate, the
                // same as an enable change.
                ann_apply.bool_changed = this.populate;
                ann_deact.bool_changed = this.populate;
                ann_enable.bool_changed = this.populate;
            }

            ///executed when adding the selection list
            private void Add_Inputs()
            {
            }

            ///Executed after reading the configuration
            private void Clear()
            {
                // Clears enable, returns both inputs to mcs_bit.sys and turns all three
                // announcements off.
                enable = false;
                start.InputBit = mcs_bit.sys;
                handbrake.InputBit = mcs_bit.sys;
                ann_enable.Option = false;
                ann_deact.Option = false;
                ann_apply.Option = false;
            }
            private void Summary(RichTextBox rtb)
            {
                if (enable == true)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + start.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + handbrake.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    // When hide_audio is true the announcement lines are left out, matching the
                    // nodes thread_pop removes.
                    if (hide_audio == false)
                    {
                        rtb_add(rtb, "\n\t" + ann_enable.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                        rtb_add(rtb, "\n\t" + ann_deact.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                        rtb_add(rtb, "\n\t" + ann_apply.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            ///Updates node in cfg tree
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {

                        // Control.Invoke blocks until thread_pop has finished, so the tree is
                        // already updated when populate returns.
                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); return; }));
                        return;
                    }
                    else
                    {
                        thread_pop();
                        return;
                    }
                }
                else thread_pop();
            }

            ///Updates node in cfg tree
            public void thread_pop()
            {
                node_add(Parent_Node, TitleNode);

                if (enable == true)
                {
                    TitleNode.setAsParent(start.Node);
                    TitleNode.setAsParent(handbrake.Node);
                    // With hide_audio set, the announcement nodes are removed even while the
                    // feature is enabled, so only the two inputs remain under the title.
                    if (hide_audio == false)
                    {
                        TitleNode.setAsParent(ann_enable.Node);
                        TitleNode.setAsParent(ann_deact.Node);
                        TitleNode.setAsParent(ann_apply.Node);
                    }
                    else
                    {
                        ann_enable.Node.Remove();
                        ann_deact.Node.Remove();
                        ann_apply.Node.Remove();
                    }
                }
                else
                {
                    start.Node.Remove();
                    handbrake.Node.Remove();
                    ann_enable.Node.Remove();
                    ann_deact.Node.Remove();
                    ann_apply.Node.Remove();
                }

            }

        }/// MCS_Gateway

        /// <summary>
        /// Split charge feature: charged and low voltage thresholds plus a force input for one
        /// battery, and an optional third-battery group shown only when Charge3En is on. Fields
        /// named Secondary carry labels beginning Primary Battery, and fields named Tertiary carry
        /// labels beginning 2nd Battery.
        /// </summary>
        public class mcs_split : mcs_root
        {
            public mcs_input_select Force2;
            public mcs_input_select Force3;
            public UInt16Setting SecondaryChargedVoltage;
            public UInt16Setting SecondaryLowVoltage;
            public UInt16Setting TertiaryChargedVoltage;
            public UInt16Setting TertiaryLowVoltage;
            public mcs_boolean Charge3En;
            public mcs_split(McsDevice Parent, string Desc, int enabled_idx, int disabled_idx, mcsTreeNode NewParent)
                : base(Parent, mcs_bit.sys, -1, Desc, ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
            {
                // The voltage settings are built with 7000 and 31000 and initial values of 13800
                // or 13200, shown in Volts through u16_edit.millix. Clear restores the same
                // initial values.
                SecondaryChargedVoltage = new UInt16Setting("Primary Battery Charged Voltage", 7000, 31000, "Volts", 13800, u16_edit.millix, 0);
                SecondaryLowVoltage = new UInt16Setting("Primary Battery Low Voltage", 7000, 31000, "Volts", 13200, u16_edit.millix, 1);
                Force2 = new mcs_input_select(parent, "Force 2nd Battery Charge", 21, isEnabled, 2);
                Charge3En = new mcs_boolean("3rd Battery Charging", "Enable", "Disable", img_checkyes, img_checkno, 3, false);
                TertiaryChargedVoltage = new UInt16Setting("2nd Battery Charged Voltage", 7000, 31000, "Volts", 13800, u16_edit.millix, 0);
                TertiaryLowVoltage = new UInt16Setting("2nd Battery Low Voltage", 7000, 31000, "Volts", 13200, u16_edit.millix, 1);
                Force3 = new mcs_input_select(parent, "Force 3rd Battery Charge", 21, isEnabled, 2);
                McsDevice.lst_Summary.Add(Summary);
                McsDevice.lst_Clear.Add(Clear);
                McsDevice.lst_Inputs.Add(Add_Inputs);
                enable_changed = this.populate;
                // Turning third battery charging on or off rebuilds the tree so the third-battery
                // nodes appear or disappear.
                Charge3En.bool_changed = this.populate;
            }

            /// <summary>
            /// True only when the whole feature is enabled and Charge3En is on; Charge3En alone is
            /// not enough. Example: enable false with Charge3En true gives false.
            /// </summary>
            public bool Charge3IsEnabled()
            {
                if (isEnabled() == true)
                {
                    if (Charge3En.Option == true)
                    {
                        return true;
                    }
                }
                return false;
            }

            ///executed when adding the selection list
            private void Add_Inputs()
            {
            }

            ///Executed after reading the configuration
            private void Clear()
            {
                // Clears enable, returns both force inputs to mcs_bit.sys, restores the four
                // voltages to 13800 and 13200, and turns third battery charging off.
                enable = false;
                Force2.InputBit = mcs_bit.sys;
                Force3.InputBit = mcs_bit.sys;
                SecondaryChargedVoltage.Limit = 13800;
                SecondaryLowVoltage.Limit = 13200;
                TertiaryChargedVoltage.Limit = 13800;
                TertiaryLowVoltage.Limit = 13200;
                Charge3En.Option = false;
            }
            private void Summary(RichTextBox rtb)
            {
                if (enable == true)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + Force2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + SecondaryChargedVoltage.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + SecondaryLowVoltage.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Charge3En.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    // Third-battery lines follow only when Charge3En is on, mirroring what
                    // thread_pop shows in the tree.
                    if (Charge3En.Option == true)
                    {
                        rtb_add(rtb, "\n\t" + Force3.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                        rtb_add(rtb, "\n\t" + TertiaryChargedVoltage.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                        rtb_add(rtb, "\n\t" + TertiaryLowVoltage.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }
            ///Updates node in cfg tree
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {

                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); return; }));
                        return;
                    }
                    else
                    {
                        thread_pop();
                        return;
                    }
                }
                else thread_pop();
            }

            ///Updates node in cfg tree
            public void thread_pop()
            {
                Parent_Node.setAsParent(TitleNode);
                if (enable == true)
                {
                    TitleNode.setAsParent(SecondaryChargedVoltage.Node);
                    TitleNode.setAsParent(SecondaryLowVoltage.Node);
                    TitleNode.setAsParent(Force2.Node);
                    TitleNode.setAsParent(Charge3En.Node);
                    // The third-battery nodes nest under the Charge3En node, so they appear as its
                    // children rather than beside it.
                    if (Charge3En.Option == true)
                    {
                        Charge3En.Node.setAsParent(TertiaryChargedVoltage.Node);
                        Charge3En.Node.setAsParent(TertiaryLowVoltage.Node);
                        Charge3En.Node.setAsParent(Force3.Node);
                    }
                    else
                    {//remove charge3 nodes
                        TertiaryChargedVoltage.Node.Remove();
                        TertiaryLowVoltage.Node.Remove();
                        Force3.Node.Remove();
                    }
                }
                else
                {//remove all nodes
                    SecondaryChargedVoltage.Node.Remove();
                    SecondaryLowVoltage.Node.Remove();
                    Force2.Node.Remove();
                    TertiaryChargedVoltage.Node.Remove();
                    TertiaryLowVoltage.Node.Remove();
                    Force3.Node.Remove();
                    Charge3En.Node.Remove();
                }
            }

        }/// MCS_Split

        /// <summary>
        /// Battery monitor with nominal, warning and fault voltages for a primary and a secondary
        /// battery, a debounce time, and four announcements grouped under an input selection
        /// labelled Enable Announcements.
        /// </summary>
        public class mcs_battmon : mcs_root
        {
            public UInt16Setting PrimaryNominalVoltage;
            public UInt16Setting pri_warn;
            public UInt16Setting pri_fault;
            public UInt16Setting sec_nom;
            public UInt16Setting sec_warn;
            public UInt16Setting sec_fault;
            public UInt16Setting DebounceTime;
            public mcs_input_select EnableAnnouncements;
            public mcs_announce ann_pri_warn;
            public mcs_announce ann_pri_fault;
            public mcs_announce ann_sec_warn;
            public mcs_announce ann_sec_fault;
            public bool hide_audio;

            /// <summary>
            /// ch_num and allow_desc_change pass straight to the base, whereas the other features
            /// here pass -1 and DenyChange. The voltages share 7000 and 31000 as bounds; Debounce
            /// Time is built with 0, 60 and an initial 1 in Seconds.
            /// </summary>
            public mcs_battmon(McsDevice Parent, int ch_num, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent)
                : base(Parent, mcs_bit.sys, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
            {
                PrimaryNominalVoltage = new UInt16Setting("Primary Battery Nominal Voltage", 7000, 31000, "Volts", 13500, u16_edit.millix, 0);
                pri_warn = new UInt16Setting("Primary Battery Warning Voltage", 7000, 31000, "Volts", 12500, u16_edit.millix, 1);
                ann_pri_warn = new mcs_announce("Announce Primary Battery Warning",0);
                pri_fault = new UInt16Setting("Primary Battery Fault Voltage", 7000, 31000, "Volts", 10000, u16_edit.millix, 2);
                ann_pri_fault = new mcs_announce("Announce Primary Battery Fault",1);
                sec_nom = new UInt16Setting("Secondary Battery Nominal Voltage", 7000, 31000, "Volts", 13500, u16_edit.millix, 3);
                sec_warn = new UInt16Setting("Secondary Battery Warning Voltage", 7000, 31000, "Volts", 12500, u16_edit.millix, 4);
                ann_sec_warn = new mcs_announce("Announce Secondary Battery Warning",2);
                sec_fault = new UInt16Setting("Secondary Battery Fault Voltage", 7000, 31000, "Volts", 10000, u16_edit.millix, 5);
                ann_sec_fault = new mcs_announce("Announce Secondary Battery Fault",3);
                DebounceTime = new UInt16Setting("Debounce Time", 0, 60, "Seconds", 1, u16_edit.norm, 6);
                EnableAnnouncements = new mcs_input_select(parent, "Enable Announcements",21,isEnabled,7);             
                McsDevice.lst_Summary.Add(Summary);
                McsDevice.lst_Clear.Add(Clear);
                McsDevice.lst_Inputs.Add(Add_Inputs);
                enable_changed = this.populate;
                // Each of the four announcement toggles rebuilds the tree through populate.
                ann_pri_fault.bool_changed = this.populate;
                ann_pri_warn.bool_changed = this.populate;
                ann_sec_fault.bool_changed = this.populate;
                ann_sec_warn.bool_changed = this.populate;
            }

            ///executed when adding the selection list
            private void Add_Inputs()
            {
            }

            ///Executed after reading the configuration
            private void Clear()
            {
                // EnableAnnouncements resets to mcs_bit.SystemOn instead of mcs_bit.sys, and
                // DebounceTime resets to 0 even though the constructor passes 1.
                enable = false;
                PrimaryNominalVoltage.Limit = 13500;
                pri_warn.Limit = 12500;
                ann_pri_warn.Option = false;
                pri_fault.Limit = 10000;
                ann_pri_fault.Option = false;
                sec_nom.Limit = 13500;
                sec_warn.Limit = 12500;
                ann_sec_warn.Option = false;
                sec_fault.Limit = 10000;
                DebounceTime.Limit = 0;
                ann_sec_fault.Option = false;
                EnableAnnouncements.InputBit = mcs_bit.SystemOn;
            }

            ///writes a description of this object in the information window
            private void Summary(RichTextBox rtb)
            {
                // A blank line separates the primary group from the secondary group, and each
                // announcement line is skipped when hide_audio is true.
                if (enable == true)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + PrimaryNominalVoltage.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + pri_warn.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    if (hide_audio == false)
                    {
                        rtb_add(rtb, "\n\t" + ann_pri_warn.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb_add(rtb, "\n\t" + pri_fault.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    if (hide_audio == false)
                    {
                        rtb_add(rtb, "\n\t" + ann_pri_fault.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb.AppendText("\n");
                    rtb_add(rtb, "\n\t" + sec_nom.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + sec_warn.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    if (hide_audio == false)
                    {
                        rtb_add(rtb, "\n\t" + ann_sec_warn.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb_add(rtb, "\n\t" + sec_fault.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    if (hide_audio == false)
                    {
                        rtb_add(rtb, "\n\t" + ann_sec_fault.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb_add(rtb, "\n\t" + DebounceTime.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            ///Updates node in cfg tree
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {

                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); return; }));
                        return;
                    }
                    else
                    {
                        thread_pop();
                        return;
                    }
                }
                else thread_pop();
            }

            ///Updates node in cfg tree
            public void thread_pop()
            {
                Parent_Node.setAsParent(TitleNode);
                if (enable == true)
                {
                    TitleNode.setAsParent(PrimaryNominalVoltage.Node);
                    TitleNode.setAsParent(pri_warn.Node);
                    TitleNode.setAsParent(pri_fault.Node);
                    TitleNode.setAsParent(sec_nom.Node);
                    TitleNode.setAsParent(sec_warn.Node);
                    TitleNode.setAsParent(sec_fault.Node);
                    TitleNode.setAsParent(DebounceTime.Node);
                    if (hide_audio == false)
                    {   //show announcements
                        // The announcement nodes hang beneath EnableAnnouncements, so removing
                        // that node, whether under hide_audio or when disabled, takes all four
                        // announcements out of the tree with it.
                        TitleNode.setAsParent(EnableAnnouncements.Node);
                        EnableAnnouncements.Node.setAsParent(ann_pri_warn.Node);
                        EnableAnnouncements.Node.setAsParent(ann_pri_fault.Node);
                        EnableAnnouncements.Node.setAsParent(ann_sec_warn.Node);
                        EnableAnnouncements.Node.setAsParent(ann_sec_fault.Node);
                    } 
                    else EnableAnnouncements.Node.Remove();
                }
                else
                {//remove all nodes
                    PrimaryNominalVoltage.Node.Remove();
                    pri_warn.Node.Remove();
                    pri_fault.Node.Remove();
                    sec_nom.Node.Remove();
                    sec_warn.Node.Remove();
                    sec_fault.Node.Remove();
                    DebounceTime.Node.Remove();
                    EnableAnnouncements.Node.Remove();
                }
            }

        }/// MCS_BattMon

        public partial class mcs_system : mcs_root
        {
            public ushort IdleTime;
            public ushort AwakeOpt;
            public string Hashbrown;
            public bool EditInhibit;
            public bool UploadInhibit;

            private mcsTreeNode teleNode;
            public mcs_boolean[] teleOpts;
            public mcs_boolean teleStatEn;
            public mcs_input_select[] teleStat;
            public mcs_list_select audOpts;

            /// <summary>
            /// The system settings object starts enabled and sets inh_rename, inh_disable and
            /// inh_enable. It builds the telematics status inputs and option flags and the audio
            /// frequency list, and routes clicks on its title node to title_click_handler.
            /// </summary>
            public mcs_system(McsDevice Parent, mcsTreeNode enParent)
                : base(Parent, mcs_bit.sys, -1, "System Settings", ChangeOptions.DenyChange, img_cog, img_cog, enParent, null, NotesOption.NoNotes)
            {
                McsDevice.lst_Summary.Add(Summary);
                McsDevice.lst_Clear.Add(Clear);
                McsDevice.lst_Inputs.Add(Add_Inputs);
                inh_rename = true;
                inh_disable = true;
                inh_enable = true;

                teleStatEn = new mcs_boolean("Telematics Status Enable", "Enabled", "Disabled", img_checkyes, img_checkno, 0, false);
                // Turning the telematics status flag on or off rebuilds the tree through populate.
                teleStatEn.bool_changed = this.populate;

                // Sixteen status input selections labelled 1 to 16, with 0 to 15 as their last
                // argument. They pass 48 where other inputs pass 21, and null where others pass
                // isEnabled.
                teleStat = new mcs_input_select[16];
                for (int i = 0; i < 16; i++)
                {
                    teleStat[i] = new mcs_input_select(Parent, "Telematics Status " + (i + 1), 48, null, i);
                }

                teleNode = new mcsTreeNode("Telematics Options", img_cog, img_cog, EditOptions.Mutable);
                // Each of the 16 option flags gets its own node_info whose default and user names
                // are both its label, is made renamable, and then has upd_desc called once those
                // names are in place.
                teleOpts = new mcs_boolean[16];
                for (int i = 0; i < 16; i++)
                {
                    teleOpts[i] = new mcs_boolean("Telematics Option " + (i + 1), "True", "False", img_checkyes, img_checkno, i, false);
                    teleOpts[i].info = new node_info(teleOpts[i].Node);
                    teleOpts[i].info.defaultName = "Telematics Option " + (i + 1);
                    teleOpts[i].info.userName = "Telematics Option " + (i + 1);
                    teleOpts[i].allowRename = true;
                    teleOpts[i].upd_desc();
                }

                // The three audio frequency choices carry ids 0, 1 and 2. Setting Option to 0
                // starts on the 8 KHz entry.
                List<selectItems> lst = new List<selectItems>();
                lst.Clear();
                lst.Add(new selectItems(0, "8 KHz"));
                lst.Add(new selectItems(1, "11 kHz"));
                lst.Add(new selectItems(2, "16 kHz"));
                audOpts = new mcs_list_select("Audio Frequency", lst, img_spkr, 2);
                audOpts.Option = 0;

                // enable is set directly to true after all children exist.
                enable = true;
                Hashbrown = string.Empty;

                TitleNode.Click = title_click_handler;
            }


        }
    }
}
