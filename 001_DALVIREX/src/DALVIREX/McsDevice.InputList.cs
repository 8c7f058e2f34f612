/*
 * Fills the device's shared mcsd.inp_items list with one input_item per selectable bit, working
 * through each configured subsystem in turn. Each entry pairs a display name with an mcs_bit. Most
 * entries also carry the owning object's isEnabled member and section labels such as "Local" or
 * "MCS Slaves". Bits come either from a field on the configured object (flag_pos, btn_pos,
 * flag_base) or from a fixed base number plus a loop index. The only state shared between sections
 * is the list itself and the reused found flag. The vehicle CAN step can also reset the vehicle
 * selection and show a message box while the list is being built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DALVIREX
{
    public partial class McsDevice
    {
        /// <summary>
        /// Rebuilds mcsd.inp_items from the current device configuration. The list is
        /// cleared first, so each call gives a fresh list and never adds to an earlier one. Items
        /// are added in a fixed order: system bits, local inputs, slaves, expansion modules,
        /// vehicle CAN, MODBus, handsets, combo buttons, output status, then module bits. A section
        /// whose device object is null adds nothing and does not fail.
        /// </summary>
        public void build_input_list()
        {
            // Clearing first matters because every section below only appends; without it each
            // rebuild would duplicate every earlier entry.
            mcsd.inp_items.Clear();
            // These system entries pass no enable member, so they are built through a different
            // input_item overload from the device entries below.
            mcsd.inp_items.Add(new input_item("System - Always Off", mcs_bit.sys_off));
            mcsd.inp_items.Add(new input_item("System - Always On", mcs_bit.SystemOn));
            mcsd.inp_items.Add(new input_item("Button - Self", mcs_bit.sys_self, "Special"));

            // The local microphone PTT is added without any null check, so it appears even when
            // DigitalIo is null.
            mcsd.inp_items.Add(new input_item("System - Microphone PTT", mcs_bit.DigitalIoWatchdogLowPtt, "Local"));

            // s is assigned only in the CAN handset loop; found is a scratch flag reset and reused
            // by the slave, current-fault and undervoltage sections, so each of those sections
            // must clear it before use.
            string s;
            bool found;

            if (DigitalIo != null)
            {
                // Local inputs are listed in two passes, positive then negative, with every
                // channel added whether or not it is enabled; enablement travels with the item
                // through inp.isEnabled.
                foreach (InputChannel inp in DigitalIo.inp_pos)
                {
                    mcsd.inp_items.Add(new input_item(inp.info.fullName, inp.flag_pos, inp.isEnabled, "Local", "Positive Inputs"));
                }
                foreach (InputChannel inp in DigitalIo.inp_neg)
                {
                    mcsd.inp_items.Add(new input_item(inp.info.fullName, inp.flag_pos, inp.isEnabled, "Local", "Negative Inputs"));
                }
            }
            if (SerialIo != null)
            {
                // slaveId is zero-based for indexing but shown one-based, so SerialIo[0] is
                // labelled "Slave 1". Null slots are skipped, leaving no gap marker in the list.
                for (byte slaveId = 0; slaveId < SerialIo.Length; slaveId++)
                {
                    if (SerialIo[slaveId] != null)
                    {
                        // found is reset per slave so that the "Device Present" entry reflects
                        // only this slave's channels. Any enabled input or output on the slave
                        // sets it.
                        found = false;
                        foreach (InputChannel inp in SerialIo[slaveId].inp_pos)
                        {
                            mcsd.inp_items.Add(new input_item(inp.info.fullName, inp.flag_pos, inp.isEnabled, "MCS Slaves", "Slave " + (slaveId + 1), "Positive Inputs"));
                            if (inp.enable) found = true;
                        }
                        foreach (InputChannel inp in SerialIo[slaveId].inp_neg)
                        {
                            mcsd.inp_items.Add(new input_item(inp.info.fullName, inp.flag_pos, inp.isEnabled, "MCS Slaves", "Slave " + (slaveId + 1), "Negative Inputs"));
                            if (inp.enable) found = true;
                        }
                        // The output arrays are scanned only to set found; outputs add no items
                        // here. Their status bits are listed later in the output status sections.
                        foreach (mcs_out outp in SerialIo[slaveId].highpow)
                        {
                            if (outp.enable) found = true;
                        }
                        foreach (mcs_out outp in SerialIo[slaveId].lowpow)
                        {
                            if (outp.enable) found = true;
                        }
                        // The presence bit is the slave's first positive input bit plus 15. For
                        // example, if inp_pos[0].flag_pos is 100, the entry uses bit 115. This
                        // needs inp_pos to have at least one element, and it is added only when
                        // found is true.
                        if (found) mcsd.inp_items.Add(new input_item("Device Present", (mcs_bit)((ushort)SerialIo[slaveId].inp_pos[0].flag_pos + (15)), "MCS Slaves", "Slave " + (slaveId + 1)));
                    }
                }
            }
            if (LbcModules != null)
            {
                // The loop always runs eight times regardless of LbcModules.Length, so the array
                // must hold at least eight slots. The label uses the raw zero-based index, giving
                // "MCS-LBC Module 0" for the first slot.
                for (byte lbcSlave = 0; lbcSlave < 8; lbcSlave++)
                {
                    if (LbcModules[lbcSlave] != null)
                    {
                        foreach (InputChannel inp in LbcModules[lbcSlave].ins)
                        {
                            // The item name joins the module's name and the input's name, so
                            // identically named inputs on different modules stay distinguishable
                            // in the list.
                            mcsd.inp_items.Add(new input_item(LbcModules[lbcSlave].info.fullName + " " + inp.info.fullName, inp.flag_pos, inp.isEnabled, "Expansion Modules", "MCS-LBC Module " + lbcSlave, "Wired", "Positive Inputs"));
                        }
                    }
                }

            }


            flag_type sys_on = new flag_type("", mcs_bit.SystemOn);
            // The whole vehicle CAN section is skipped unless car_can exists and its isEnabled()
            // call returns true at build time.
            if (car_can != null && car_can.isEnabled())
            {
                // The CAN library connection point is looked up by matching its ID to the selected
                // vehicle option; FirstOrDefault yields null when no entry matches, which sends
                // control to the else branch.
                canlib.canlib_conpoint conpoint = canlib.conpoints.FirstOrDefault(a => a.ID == car_can.vehicle.Option);
                if (conpoint != null)
                {
                    for (int i1 = 0; i1 < conpoint.Functions.Count; i1++)
                    {
                        // Only functions with ID below 64 get an entry, because each maps to bit
                        // 1232 + ID, giving bits 1232 to 1295. For example, a function with ID 5
                        // uses bit 1237.
                        if (conpoint.Functions[i1].ID < 64)
                        {
                            // FD is tested before STD, so a function flagged as both is listed
                            // once with the "FD CAN:" prefix. A function with neither flag gets
                            // its bare name.
                            if (conpoint.Functions[i1].FD)
                            {
                                input_item inp = new input_item("FD CAN: " + conpoint.Functions[i1].Name, (mcs_bit)(1232 + conpoint.Functions[i1].ID), new string[] { "Vehicle CAN" }, conpoint.Functions[i1].Notes);
                                // An FD function is still listed when the external CAN-FD module
                                // is not selected, but it is coloured red and the error text is
                                // appended to its note so the problem is visible in the list.
                                if (conpoint.Functions[i1].FD && !car_can.ExtModule.Option)
                                {
                                    inp.col = Color.Red;
                                    inp.note += " ERR: The External CAN-FD Module has not been selected.";
                                }
                                mcsd.inp_items.Add(inp);
                            }
                            else if (conpoint.Functions[i1].STD)
                            {
                                input_item inp = new input_item("CAN: " + conpoint.Functions[i1].Name, (mcs_bit)(1232 + conpoint.Functions[i1].ID), new string[] { "Vehicle CAN" }, conpoint.Functions[i1].Notes);
                                mcsd.inp_items.Add(inp);
                            }
                            else
                            {
                                input_item inp = new input_item(conpoint.Functions[i1].Name, (mcs_bit)(1232 + conpoint.Functions[i1].ID), new string[] { "Vehicle CAN" }, conpoint.Functions[i1].Notes);
                                mcsd.inp_items.Add(inp);
                            }
                        }
                    }
                    // Analog set points are listed only when the vehicle supports them. A set
                    // point needs both a source option of 40 or more and its enable flag to
                    // qualify.
                    if (car_can.analog_supported)
                    {
                        for (int i1 = 0; i1 < car_can.SetPoints.Length; i1++)
                        {
                            if (car_can.SetPoints[i1].source.Option >= 40 && car_can.SetPoints[i1].enable)
                            {
                                // The bit is 1168 plus the set point's array index, not any ID;
                                // index 3 gives bit 1171. car_can.isEnabled is passed without
                                // parentheses, so the item receives the method as a delegate
                                // rather than its current result.
                                mcsd.inp_items.Add(new input_item("CAN: " + car_can.SetPoints[i1].point.Desc + " (" + car_can.SetPoints[i1].point.Limit.ToString() + " " + car_can.SetPoints[i1].source.selectedDetail + ")", (mcs_bit)(1168 + i1), car_can.isEnabled, "Vehicle CAN"));
                            }
                        }
                    }
                }
                else
                {
                    // When the saved vehicle has no matching connection point, the selection is
                    // reset to option 0 and the user is told. This changes the configuration
                    // during a list rebuild, and it adds no vehicle CAN entries on this call.
                    car_can.vehicle.Option = 0;
                    MessageBox.Show("Vehicle CAN has been disabled. Please check your vehicle selection and ensure your CANLib is up to date.");
                }
            }
            // Unlike the vehicle CAN check, this tests the enable field directly rather than
            // calling a method.
            if (modbus != null && modbus.enable)
            {
                for (int i1 = 0; i1 < modbus.Temps.Length; i1++)
                {
                    // A sensor fault entry exists only for temperature slots whose Option is set.
                    // Each slot i maps to bit 2016 + i, so slot 2 uses bit 2018.
                    if (modbus.Temps[i1].Option)
                    {
                        mcsd.inp_items.Add(new input_item("MODBus Fault: " + modbus.Temps[i1].Node.Text + ")", (mcs_bit)(2016 + i1), "MODBus", "Sensor Faults"));
                    }
                }
                for (int i1 = 0; i1 < modbus.SetPoints.Length; i1++)
                {
                    // Enabled MODBus set points use their own flag_pos instead of a computed bit,
                    // and carry modbus.isEnabled as their enable member.
                    if (modbus.SetPoints[i1].enable)
                    {
                        mcsd.inp_items.Add(new input_item("MODBus: " + modbus.SetPoints[i1].point.Node.Text, modbus.SetPoints[i1].flag_pos, modbus.isEnabled, "MODBus"));
                    }
                }
            }

            if (HandsetButtons != null)
            {
                // Null handset slots are skipped. Each remaining button adds exactly one entry at
                // its own flag_pos, labelled with the button's full name.
                foreach (mcs_handset_btn handsetBtn in HandsetButtons)
                {
                    if (handsetBtn != null)
                    {
                        string name = handsetBtn.info.fullName;
                        mcsd.inp_items.Add(new input_item(name, handsetBtn.flag_pos, handsetBtn.isEnabled, "Handsets", "RS485 Handset"));
                    }
                }
            }
            // The RS485 handset PTT is outside the null check, so it is listed even when no RS485
            // handset buttons exist.
            mcsd.inp_items.Add(new input_item("RS485 Handset - Microphone PTT", mcs_bit.EshOnePtt, "Handsets", "RS485 Handset"));


            if (can_hs != null)
            {
                // Exactly four CAN handset slots are read, so can_hs must hold at least four
                // entries. Each present handset adds PTT at 8 + i1, PreWalk at 400 + i1 and
                // Walking at 404 + i1. For example, i1 = 2 gives "CAN Handset 3" with bits 10, 402
                // and 406.
                for (byte i1 = 0; i1 < 4; i1++)
                {
                    if (can_hs[i1] != null)
                    {
                        mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " PTT", (mcs_bit)(8 + i1), can_hs[i1].PTTEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                        // PreWalk and Walking both use WalkEnabled, while PTT uses PTTEnabled, so
                        // the walk entries and the PTT entry can be enabled independently.
                        mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " PreWalk", (mcs_bit)(400 + i1), can_hs[i1].WalkEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                        mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " Walking", (mcs_bit)(404 + i1), can_hs[i1].WalkEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                        foreach (mcs_can_btn button in can_hs[i1].btns)
                        {
                            s = button.info.fullName;

                            // Only the low four bits of mode8 select the entry type. For example,
                            // mode8 = 21 gives 21 & 15 = 5, which is latching plus double press.
                            switch (button.mode8 & 15)
                            {
                                case 0:
                                    // Mode 0 lists the button once as momentary at btn_pos.
                                    mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " " + button.info.fullName + " Momentary", button.btn_pos, button.isEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                                    break;
                                // Mode 4 lists the button once as latching at btn_pos.
                                case 4:
                                    mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " " + button.info.fullName + " Latching", button.btn_pos, button.isEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                                    break;
                                // Mode 5 adds two entries: latching at btn_pos and a double-press
                                // entry at the separate dbl_pos bit.
                                case 5:
                                    mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " " + button.info.fullName + " Latching", button.btn_pos, button.isEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                                    mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " " + button.info.fullName + " Double Press", button.dbl_pos, button.isEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                                    break;
                                // Mode 6 adds latching at btn_pos and a long-hold entry at
                                // long_pos.
                                case 6:
                                    mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " " + button.info.fullName + " Latching", button.btn_pos, button.isEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                                    mcsd.inp_items.Add(new input_item("CAN Handset " + (i1 + 1) + " " + button.info.fullName + " Long Hold", button.long_pos, button.isEnabled, "Handsets", "CAN Handset " + (i1 + 1)));
                                    break;
                                default:
                                    // Any other mode value adds nothing for this button; continue
                                    // moves on to the next button in btns.
                                    continue;
                            }
                        }
                    }
                }
            }
            // Combo slots 0 to 7 are read by fixed index, so GroupButtons must hold at least eight
            // entries. Combo n, counted from zero, owns the four bits 624 + 4n to 627 + 4n.
            if (GroupButtons != null)
            {
                if (GroupButtons[0] != null)
                {
                    // A disabled or null combo adds nothing, and the remaining combos are still
                    // processed.
                    if (GroupButtons[0].enable)
                    {
                        // When group_type.Option is false, the combo is listed once at the second
                        // bit of its block (625 for combo 1) and takes its enable member from
                        // states[0].
                        if (!GroupButtons[0].group_type.Option)
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[0].info.fullName, (mcs_bit)625, GroupButtons[0].states[0].isEnabled, "Handsets", "Combo 1"));
                        }
                        else
                        {
                            // When group_type.Option is true, one entry per state is added at
                            // consecutive bits 624 to 627. Each entry is named from the combo and
                            // the state and carries that state's isEnabled, so states must hold at
                            // least four entries.
                            mcsd.inp_items.Add(new input_item(GroupButtons[0].info.fullName + " " + GroupButtons[0].states[0].info.fullName, (mcs_bit)624, GroupButtons[0].states[0].isEnabled, "Handsets", "Combo 1"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[0].info.fullName + " " + GroupButtons[0].states[1].info.fullName, (mcs_bit)625, GroupButtons[0].states[1].isEnabled, "Handsets", "Combo 1"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[0].info.fullName + " " + GroupButtons[0].states[2].info.fullName, (mcs_bit)626, GroupButtons[0].states[2].isEnabled, "Handsets", "Combo 1"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[0].info.fullName + " " + GroupButtons[0].states[3].info.fullName, (mcs_bit)627, GroupButtons[0].states[3].isEnabled, "Handsets", "Combo 1"));
                        }
                    }
                }
                if (GroupButtons[1] != null)
                {
                    if (GroupButtons[1].enable)
                    {
                        if (!GroupButtons[1].group_type.Option)
                        {
                            // Combo 2 uses the block 628 to 631, with the single-entry form at
                            // 629.
                            mcsd.inp_items.Add(new input_item(GroupButtons[1].info.fullName, (mcs_bit)629, GroupButtons[1].states[0].isEnabled, "Handsets", "Combo 2"));
                        }
                        else
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[1].info.fullName + " " + GroupButtons[1].states[0].info.fullName, (mcs_bit)628, GroupButtons[1].states[0].isEnabled, "Handsets", "Combo 2"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[1].info.fullName + " " + GroupButtons[1].states[1].info.fullName, (mcs_bit)629, GroupButtons[1].states[1].isEnabled, "Handsets", "Combo 2"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[1].info.fullName + " " + GroupButtons[1].states[2].info.fullName, (mcs_bit)630, GroupButtons[1].states[2].isEnabled, "Handsets", "Combo 2"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[1].info.fullName + " " + GroupButtons[1].states[3].info.fullName, (mcs_bit)631, GroupButtons[1].states[3].isEnabled, "Handsets", "Combo 2"));
                        }
                    }
                }
                if (GroupButtons[2] != null)
                {
                    if (GroupButtons[2].enable)
                    {
                        if (!GroupButtons[2].group_type.Option)
                        {
                            // Combo 3 uses the block 632 to 635, with the single-entry form at
                            // 633.
                            mcsd.inp_items.Add(new input_item(GroupButtons[2].info.fullName, (mcs_bit)633, GroupButtons[2].states[0].isEnabled, "Handsets", "Combo 3"));
                        }
                        else
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[2].info.fullName + " " + GroupButtons[2].states[0].info.fullName, (mcs_bit)632, GroupButtons[2].states[0].isEnabled, "Handsets", "Combo 3"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[2].info.fullName + " " + GroupButtons[2].states[1].info.fullName, (mcs_bit)633, GroupButtons[2].states[1].isEnabled, "Handsets", "Combo 3"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[2].info.fullName + " " + GroupButtons[2].states[2].info.fullName, (mcs_bit)634, GroupButtons[2].states[2].isEnabled, "Handsets", "Combo 3"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[2].info.fullName + " " + GroupButtons[2].states[3].info.fullName, (mcs_bit)635, GroupButtons[2].states[3].isEnabled, "Handsets", "Combo 3"));
                        }
                    }
                }
                if (GroupButtons[3] != null)
                {
                    if (GroupButtons[3].enable)
                    {
                        if (!GroupButtons[3].group_type.Option)
                        {
                            // Combo 4 uses the block 636 to 639, with the single-entry form at
                            // 637.
                            mcsd.inp_items.Add(new input_item(GroupButtons[3].info.fullName, (mcs_bit)637, GroupButtons[3].states[0].isEnabled, "Handsets", "Combo 4"));
                        }
                        else
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[3].info.fullName + " " + GroupButtons[3].states[0].info.fullName, (mcs_bit)636, GroupButtons[3].states[0].isEnabled, "Handsets", "Combo 4"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[3].info.fullName + " " + GroupButtons[3].states[1].info.fullName, (mcs_bit)637, GroupButtons[3].states[1].isEnabled, "Handsets", "Combo 4"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[3].info.fullName + " " + GroupButtons[3].states[2].info.fullName, (mcs_bit)638, GroupButtons[3].states[2].isEnabled, "Handsets", "Combo 4"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[3].info.fullName + " " + GroupButtons[3].states[3].info.fullName, (mcs_bit)639, GroupButtons[3].states[3].isEnabled, "Handsets", "Combo 4"));
                        }
                    }
                }
                if (GroupButtons[4] != null)
                {
                    if (GroupButtons[4].enable)
                    {
                        if (!GroupButtons[4].group_type.Option)
                        {
                            // Combo 5 uses the block 640 to 643, with the single-entry form at
                            // 641.
                            mcsd.inp_items.Add(new input_item(GroupButtons[4].info.fullName, (mcs_bit)641, GroupButtons[4].states[0].isEnabled, "Handsets", "Combo 5"));
                        }
                        else
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[4].info.fullName + " " + GroupButtons[4].states[0].info.fullName, (mcs_bit)640, GroupButtons[4].states[0].isEnabled, "Handsets", "Combo 5"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[4].info.fullName + " " + GroupButtons[4].states[1].info.fullName, (mcs_bit)641, GroupButtons[4].states[1].isEnabled, "Handsets", "Combo 5"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[4].info.fullName + " " + GroupButtons[4].states[2].info.fullName, (mcs_bit)642, GroupButtons[4].states[2].isEnabled, "Handsets", "Combo 5"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[4].info.fullName + " " + GroupButtons[4].states[3].info.fullName, (mcs_bit)643, GroupButtons[4].states[3].isEnabled, "Handsets", "Combo 5"));
                        }
                    }
                }
                if (GroupButtons[5] != null)
                {
                    if (GroupButtons[5].enable)
                    {
                        if (!GroupButtons[5].group_type.Option)
                        {
                            // Combo 6 uses the block 644 to 647, with the single-entry form at
                            // 645.
                            mcsd.inp_items.Add(new input_item(GroupButtons[5].info.fullName, (mcs_bit)645, GroupButtons[5].states[0].isEnabled, "Handsets", "Combo 6"));
                        }
                        else
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[5].info.fullName + " " + GroupButtons[5].states[0].info.fullName, (mcs_bit)644, GroupButtons[5].states[0].isEnabled, "Handsets", "Combo 6"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[5].info.fullName + " " + GroupButtons[5].states[1].info.fullName, (mcs_bit)645, GroupButtons[5].states[1].isEnabled, "Handsets", "Combo 6"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[5].info.fullName + " " + GroupButtons[5].states[2].info.fullName, (mcs_bit)646, GroupButtons[5].states[2].isEnabled, "Handsets", "Combo 6"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[5].info.fullName + " " + GroupButtons[5].states[3].info.fullName, (mcs_bit)647, GroupButtons[5].states[3].isEnabled, "Handsets", "Combo 6"));
                        }
                    }
                }
                if (GroupButtons[6] != null)
                {
                    if (GroupButtons[6].enable)
                    {
                        if (!GroupButtons[6].group_type.Option)
                        {
                            // Combo 7 uses the block 648 to 651, with the single-entry form at
                            // 649.
                            mcsd.inp_items.Add(new input_item(GroupButtons[6].info.fullName, (mcs_bit)649, GroupButtons[6].states[0].isEnabled, "Handsets", "Combo 7"));
                        }
                        else
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[6].info.fullName + " " + GroupButtons[6].states[0].info.fullName, (mcs_bit)648, GroupButtons[6].states[0].isEnabled, "Handsets", "Combo 7"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[6].info.fullName + " " + GroupButtons[6].states[1].info.fullName, (mcs_bit)649, GroupButtons[6].states[1].isEnabled, "Handsets", "Combo 7"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[6].info.fullName + " " + GroupButtons[6].states[2].info.fullName, (mcs_bit)650, GroupButtons[6].states[2].isEnabled, "Handsets", "Combo 7"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[6].info.fullName + " " + GroupButtons[6].states[3].info.fullName, (mcs_bit)651, GroupButtons[6].states[3].isEnabled, "Handsets", "Combo 7"));
                        }
                    }
                }
                if (GroupButtons[7] != null)
                {
                    if (GroupButtons[7].enable)
                    {
                        if (!GroupButtons[7].group_type.Option)
                        {
                            // Combo 8 uses the block 652 to 655, with the single-entry form at
                            // 653; this is the last combo block read.
                            mcsd.inp_items.Add(new input_item(GroupButtons[7].info.fullName, (mcs_bit)653, GroupButtons[7].states[0].isEnabled, "Handsets", "Combo 8"));
                        }
                        else
                        {
                            mcsd.inp_items.Add(new input_item(GroupButtons[7].info.fullName + " " + GroupButtons[7].states[0].info.fullName, (mcs_bit)652, GroupButtons[7].states[0].isEnabled, "Handsets", "Combo 8"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[7].info.fullName + " " + GroupButtons[7].states[1].info.fullName, (mcs_bit)653, GroupButtons[7].states[1].isEnabled, "Handsets", "Combo 8"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[7].info.fullName + " " + GroupButtons[7].states[2].info.fullName, (mcs_bit)654, GroupButtons[7].states[2].isEnabled, "Handsets", "Combo 8"));
                            mcsd.inp_items.Add(new input_item(GroupButtons[7].info.fullName + " " + GroupButtons[7].states[3].info.fullName, (mcs_bit)655, GroupButtons[7].states[3].isEnabled, "Handsets", "Combo 8"));
                        }
                    }
                }
            }



            // found is reset here so that the global current status entry depends only on
            // high-power outputs in this section, not on anything set earlier.
            found = false;
            if (DigitalIo != null)
            {
                // All 16 master high-power outputs are listed whether enabled or not, at bits 1360
                // to 1375. highpow must therefore hold at least 16 entries, and only enabled ones
                // set found.
                for (byte outp = 0; outp < 16; outp++)
                {
                    mcs_bit inpBit = (mcs_bit)(1360 + outp);
                    mcsd.inp_items.Add(new input_item("Master Current Fault: " + DigitalIo.highpow[outp].info.fullName, inpBit, DigitalIo.highpow[outp].isEnabled, "Local", "Output Status", "Over Current Fault"));
                    if (DigitalIo.highpow[outp].enable) found = true;
                }
            }
            // Only slaves 1 and 2 have current fault entries, so SerialIo must have at least two
            // slots even when more slaves exist.
            if (SerialIo != null)
            {
                if (SerialIo[0] != null)
                {
                    for (byte outp = 0; outp < 16; outp++)
                    {
                        // Slave 1 current faults use bits 1648 to 1663; output 4 maps to bit 1652.
                        mcs_bit inpBit = (mcs_bit)(1648 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 1 Current Fault: " + SerialIo[0].highpow[outp].info.fullName, inpBit, SerialIo[0].highpow[outp].isEnabled, "MCS Slaves", "Slave 1", "Output Status", "Over Current Fault"));
                        if (SerialIo[0].highpow[outp].enable) found = true;
                    }
                }
                if (SerialIo[1] != null)
                {
                    for (byte outp = 0; outp < 16; outp++)
                    {
                        // Slave 2 current faults use bits 1760 to 1775.
                        mcs_bit inpBit = (mcs_bit)(1760 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 2 Current Fault: " + SerialIo[1].highpow[outp].info.fullName, inpBit, SerialIo[1].highpow[outp].isEnabled, "MCS Slaves", "Slave 2", "Output Status", "Over Current Fault"));
                        if (SerialIo[1].highpow[outp].enable) found = true;
                    }
                }
            }
            // The global current status bit 1456 is listed only if at least one high-power output
            // on the master or on slaves 1 and 2 is enabled.
            if (found) mcsd.inp_items.Add(new input_item("Current Status: Global", (mcs_bit)1456, "Special"));


            // found is reset again. In this section it covers both high-power and low-power
            // outputs, unlike the current fault section, which checks only high-power outputs.
            found = false;
            if (DigitalIo != null)
            {
                // Each master high-power output gets an undervoltage entry at 1392 + outp and an
                // output-on entry at 1904 + outp, added as an adjacent pair.
                for (byte outp = 0; outp < 16; outp++)
                {
                    mcs_bit inpBit = (mcs_bit)(1392 + outp);
                    mcsd.inp_items.Add(new input_item("Master Undervoltage Fault: " + DigitalIo.highpow[outp].info.fullName, inpBit, DigitalIo.highpow[outp].isEnabled, "Local", "Output Status", "Under Voltage Fault"));
                    inpBit = (mcs_bit)(1904 + outp);
                    mcsd.inp_items.Add(new input_item("Master Output State: " + DigitalIo.highpow[outp].info.fullName, inpBit, DigitalIo.highpow[outp].isEnabled, "Local", "Output Status", "Output On"));
                    if (DigitalIo.highpow[outp].enable) found = true;
                }
                for (byte outp = 0; outp < 16; outp++)
                {
                    // Master low-power outputs follow the same pairing at 1408 + outp and 1920 +
                    // outp. For example, output 3 gives bits 1411 and 1923. lowpow must hold at
                    // least 16 entries.
                    mcs_bit inpBit = (mcs_bit)(1408 + outp);
                    mcsd.inp_items.Add(new input_item("Master Undervoltage Fault: " + DigitalIo.lowpow[outp].info.fullName, inpBit, DigitalIo.lowpow[outp].isEnabled, "Local", "Output Status", "Under Voltage Fault"));
                    inpBit = (mcs_bit)(1920 + outp);
                    mcsd.inp_items.Add(new input_item("Master Output State: " + DigitalIo.lowpow[outp].info.fullName, inpBit, DigitalIo.lowpow[outp].isEnabled, "Local", "Output Status", "Output On"));
                    if (DigitalIo.lowpow[outp].enable) found = true;
                }
            }
            if (SerialIo != null)
            {
                for (byte outp = 0; outp < 16; outp++)
                {
                    // The null check sits inside the loop, so a missing slave skips all 16
                    // iterations quietly. Slave 1 high-power outputs use 1664 + outp for
                    // undervoltage and 1936 + outp for the output state.
                    if (SerialIo[0] != null)
                    {
                        mcs_bit inpBit = (mcs_bit)(1664 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 1 Undervoltage Fault: " + SerialIo[0].highpow[outp].info.fullName, inpBit, SerialIo[0].highpow[outp].isEnabled, "MCS Slaves", "Slave 1", "Output Status", "Under Voltage Fault"));
                        inpBit = (mcs_bit)(1936 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 1 Output State: " + SerialIo[0].highpow[outp].info.fullName, inpBit, SerialIo[0].highpow[outp].isEnabled, "MCS Slaves", "Slave 1", "Output Status", "Output On"));
                        if (SerialIo[0].highpow[outp].enable) found = true;
                    }
                }
                for (byte outp = 0; outp < 16; outp++)
                {
                    if (SerialIo[0] != null)
                    {
                        // Slave 1 low-power outputs use 1680 + outp for undervoltage and 1952 +
                        // outp for the output state.
                        mcs_bit inpBit = (mcs_bit)(1680 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 1 Undervoltage Fault: " + SerialIo[0].lowpow[outp].info.fullName, inpBit, SerialIo[0].lowpow[outp].isEnabled, "MCS Slaves", "Slave 1", "Output Status", "Under Voltage Fault"));
                        inpBit = (mcs_bit)(1952 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 1 Output State: " + SerialIo[0].lowpow[outp].info.fullName, inpBit, SerialIo[0].lowpow[outp].isEnabled, "MCS Slaves", "Slave 1", "Output Status", "Output On"));
                        if (SerialIo[0].lowpow[outp].enable) found = true;
                    }
                }
                for (byte outp = 0; outp < 16; outp++)
                {
                    if (SerialIo[1] != null)
                    {
                        // Slave 2 high-power outputs use 1776 + outp for undervoltage and 1968 +
                        // outp for the output state.
                        mcs_bit inpBit = (mcs_bit)(1776 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 2 Undervoltage Fault: " + SerialIo[1].highpow[outp].info.fullName, inpBit, SerialIo[1].highpow[outp].isEnabled, "MCS Slaves", "Slave 2", "Output Status", "Under Voltage Fault"));
                        inpBit = (mcs_bit)(1968 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 2 Output State: " + SerialIo[1].highpow[outp].info.fullName, inpBit, SerialIo[1].highpow[outp].isEnabled, "MCS Slaves", "Slave 2", "Output Status", "Output On"));
                        if (SerialIo[1].highpow[outp].enable) found = true;
                    }
                }
                for (byte outp = 0; outp < 16; outp++)
                {
                    if (SerialIo[1] != null)
                    {
                        // Slave 2 low-power outputs use 1792 + outp for undervoltage and 1984 +
                        // outp for the output state, ending at 1999.
                        mcs_bit inpBit = (mcs_bit)(1792 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 2 Undervoltage Fault: " + SerialIo[1].lowpow[outp].info.fullName, inpBit, SerialIo[1].lowpow[outp].isEnabled, "MCS Slaves", "Slave 2", "Output Status", "Under Voltage Fault"));
                        inpBit = (mcs_bit)(1984 + outp);
                        mcsd.inp_items.Add(new input_item("Slave 2 Output State: " + SerialIo[1].lowpow[outp].info.fullName, inpBit, SerialIo[1].lowpow[outp].isEnabled, "MCS Slaves", "Slave 2", "Output Status", "Output On"));
                        if (SerialIo[1].lowpow[outp].enable) found = true;
                    }
                }
            }
            // The global undervoltage bit 1457 is added only when some high- or low-power output
            // checked above is enabled.
            if (found) mcsd.inp_items.Add(new input_item("Undervoltage:  Global", (mcs_bit)1457, "Special"));

            //Adding Siren Bits to the inp_item List
            if (siren != null)
            {
                // Siren status entries use named bits and all share siren.isEnabled, so they are
                // listed together whenever the siren object exists.
                mcsd.inp_items.Add(new input_item("Siren Status - Output Valid Data", mcs_bit.isl_out_ok, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - Tones Active", mcs_bit.isl_main_active, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - PTT Active", mcs_bit.isl_ptt_active, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - Tone 1 Active", mcs_bit.isl_tone1_active, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - Tone 2 Active", mcs_bit.isl_tone2_active, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - Tone 3 Active", mcs_bit.isl_tone3_active, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - Tone 4 Active", mcs_bit.isl_tone4_active, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - Overcurrent Fault", mcs_bit.isl_over_current, siren.isEnabled, "Local", "Siren"));
                mcsd.inp_items.Add(new input_item("Siren Status - Under Voltage Fault", mcs_bit.isl_under_voltage, siren.isEnabled, "Local", "Siren"));
            }
            if (split != null)
            {
                mcsd.inp_items.Add(new input_item("Split Charge - Charge 2nd Batt", mcs_bit.scl_charge2_out, split.isEnabled, "Modules", "Split Charger"));
                // The third-battery entry uses its own Charge3IsEnabled member, so it can be
                // enabled separately from the second-battery entry.
                mcsd.inp_items.Add(new input_item("Split Charge - Charge 3rd Batt", mcs_bit.scl_charge3_out, split.Charge3IsEnabled, "Modules", "Split Charger"));
            }
            if (runlock != null)
            {
                // Both runlock entries depend only on the runlock object being present; enablement
                // is carried by runlock.isEnabled.
                mcsd.inp_items.Add(new input_item("Runlock Module - Runlock Active", mcs_bit.rll_out, runlock.isEnabled, "Modules", "Runlock"));
                mcsd.inp_items.Add(new input_item("Runlock Module - Runlock Ready", mcs_bit.RelayReady, runlock.isEnabled, "Modules", "Runlock"));
            }
            if (gateway != null)
            {
                // Gateway entries are listed in a fixed set of three named bits sharing
                // gateway.isEnabled.
                mcsd.inp_items.Add(new input_item("Gateway Module - Gateway Radio", mcs_bit.gwl_gateway, gateway.isEnabled, "Modules", "Gateway"));
                mcsd.inp_items.Add(new input_item("Gateway Module - Main Radio", mcs_bit.gwl_main, gateway.isEnabled, "Modules", "Gateway"));
                mcsd.inp_items.Add(new input_item("Gateway Module - Waiting", mcs_bit.gwl_wait, gateway.isEnabled, "Modules", "Gateway"));
            }
            if (battmon != null)
            {
                // Primary and secondary battery states each get nominal, warning and fault
                // entries, all tied to battmon.isEnabled.
                mcsd.inp_items.Add(new input_item("Battery Monitor - Primary Nominal", mcs_bit.BatteryPrimaryOk, battmon.isEnabled, "Modules", "Battery Monitor"));
                mcsd.inp_items.Add(new input_item("Battery Monitor - Primary Warning", mcs_bit.bml_pri_warn, battmon.isEnabled, "Modules", "Battery Monitor"));
                mcsd.inp_items.Add(new input_item("Battery Monitor - Primary Fault", mcs_bit.bml_pri_fault, battmon.isEnabled, "Modules", "Battery Monitor"));
                mcsd.inp_items.Add(new input_item("Battery Monitor - Secondary Nominal", mcs_bit.bml_sec_ok, battmon.isEnabled, "Modules", "Battery Monitor"));
                mcsd.inp_items.Add(new input_item("Battery Monitor - Secondary Warning", mcs_bit.bml_sec_warn, battmon.isEnabled, "Modules", "Battery Monitor"));
                mcsd.inp_items.Add(new input_item("Battery Monitor - Secondary Fault", mcs_bit.bml_sec_fault, battmon.isEnabled, "Modules", "Battery Monitor"));
            }
            if (sfuncs != null)
            {
                // Null delay slots are skipped; each other one is listed once at its own flag_pos.
                foreach (mcs_sfunc sfunc in sfuncs)
                {
                    if (sfunc != null)
                    {
                        mcsd.inp_items.Add(new input_item(sfunc.info.fullName, sfunc.flag_pos, sfunc.isEnabled, "Modules", "Delays"));
                    }
                }
            }
            if (Fans != null)
            {
                foreach (FanChannel device in Fans)
                {
                    if (device != null)
                    {
                        // Each fan occupies six consecutive bits from its flag_base, offset 0 to 5
                        // in the order shown. A flag_base of 300, for example, gives bits 300 to
                        // 305. The base is cast to ushort for the addition and back to mcs_bit.
                        mcsd.inp_items.Add(new input_item(device.info.fullName + " Forward Indicator", (mcs_bit)((ushort)device.flag_base + 0), device.isEnabled, "Modules", "Fan Controller"));
                        mcsd.inp_items.Add(new input_item(device.info.fullName + " Reverse Indicator", (mcs_bit)((ushort)device.flag_base + 1), device.isEnabled, "Modules", "Fan Controller"));
                        mcsd.inp_items.Add(new input_item(device.info.fullName + " Motor Power", (mcs_bit)((ushort)device.flag_base + 2), device.isEnabled, "Modules", "Fan Controller"));
                        mcsd.inp_items.Add(new input_item(device.info.fullName + " Polarity Relay", (mcs_bit)((ushort)device.flag_base + 3), device.isEnabled, "Modules", "Fan Controller"));
                        mcsd.inp_items.Add(new input_item(device.info.fullName + " Forward Relay", (mcs_bit)((ushort)device.flag_base + 4), device.isEnabled, "Modules", "Fan Controller"));
                        mcsd.inp_items.Add(new input_item(device.info.fullName + " Reverse Relay", (mcs_bit)((ushort)device.flag_base + 5), device.isEnabled, "Modules", "Fan Controller"));
                    }
                }
            }
            if (tamper != null)
            {
                // Sixteen tamper inputs map to bits 1344 to 1359 with one-based labels, so tamper
                // 1 is bit 1344. The combined "Any Tamper" entry follows.
                for (byte inp = 0; inp < 16; inp++)
                {
                    mcsd.inp_items.Add(new input_item("Tamper " + (inp + 1) + " State", (mcs_bit)(1344 + inp), tamper.isEnabled, "Modules", "Tamper"));
                }
                mcsd.inp_items.Add(new input_item("Any Tamper", mcs_bit.sys_tamper_any, tamper.isEnabled, "Modules", "Tamper"));
            }
            if (saloon != null)
            {
                // Saloon entries cover indicators first and then lamp outputs, all using
                // saloon.isEnabled.
                mcsd.inp_items.Add(new input_item("Saloon - Master 1 Indicator", mcs_bit.sal_master_ind, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Button 1 Indicator", mcs_bit.sal_btn1_ind, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Button 2 Indicator", mcs_bit.sal_btn2_ind, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Dim Indicator", mcs_bit.SalDimIndicator, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Trauma Indicator", mcs_bit.sal_trauma_ind, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Timer Indicator", mcs_bit.SalTimerIndicator, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Lamp 1 Bright", mcs_bit.sal_on1_out, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Lamp 1 Dim", mcs_bit.sal_dim1_out, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Lamp 2 Bright", mcs_bit.sal_on2_out, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Lamp 2 Dim", mcs_bit.sal_dim2_out, saloon.isEnabled, "Modules", "Saloon Lighting"));
                mcsd.inp_items.Add(new input_item("Saloon - Trauma Lamp", mcs_bit.sal_trauma_out, saloon.isEnabled, "Modules", "Saloon Lighting"));
            }
            if (ExternalAudio != null)
            {
                // The two AIC play entries are added once, and only if at least one non-null
                // external audio device is enabled. They carry no enable member of their own.
                bool audExtEnable = false;
                foreach (mcs_audio device in ExternalAudio)
                {
                    if (device != null)
                    {
                        if (device.enable) audExtEnable = true;
                    }
                }
                if (audExtEnable)
                {
                    mcsd.inp_items.Add(new input_item("AIC - Left Play", mcs_bit.aic0_LeftPlay, "Expansion Modules", "AIC"));
                    mcsd.inp_items.Add(new input_item("AIC - Right Play", mcs_bit.aic0_RightPlay, "Expansion Modules", "AIC"));
                }
            }
            if (OrLogic != null)
            {
                // Each non-null OR gate is listed at its own flag_pos under "OR Logic".
                foreach (OrGate device in OrLogic)
                {
                    if (device != null)
                    {
                        mcsd.inp_items.Add(new input_item(device.info.fullName, device.flag_pos, device.isEnabled, "Modules", "OR Logic"));
                    }
                }
            }
            if (AndLogic != null)
            {
                // AND gates are handled the same way as OR gates, and these are the last entries
                // appended to the list.
                foreach (mcs_and device in AndLogic)
                {
                    if (device != null)
                    {
                        mcsd.inp_items.Add(new input_item(device.info.fullName, device.flag_pos, device.isEnabled, "Modules", "AND Logic"));
                    }
                }
            }
        }

    }

}
