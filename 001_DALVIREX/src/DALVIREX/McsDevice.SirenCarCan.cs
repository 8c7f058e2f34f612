/*
 * Builds, displays and stores the settings sections for a siren, a vehicle CAN interface and
 * Modbus temperature sensors inside McsDevice. Each section draws its options into a shared tree
 * view, a printable rich-text summary and flash records. The CAN and Modbus constructors register
 * their Summary, Clear, Add_Inputs, populate, write_settings and read_settings delegates with the
 * parent device, which then calls them across sections. populate moves onto the tree view's thread
 * and calls thread_pop, which attaches or removes child nodes according to the enable flag and
 * option values, so it is rerun after those change. For the CAN section, the chosen vehicle
 * decides which set point sources and options exist, and write_settings packs the state into byte
 * blocks that read_settings reads back record by record.
 */
using canlib;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;

namespace DALVIREX
{
    public partial class McsDevice
    {

        public partial class mcs_siren : mcs_root
        {
            /// <summary>
            /// Appends the siren section to the summary box only while it is enabled. It writes the
            /// bold full name, each non-blank notes line, and then one tab-indented line per
            /// option, using the text its tree node currently shows, so the summary matches the
            /// tree labels.
            /// </summary>
            void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);

                    // Notes are split on CRLF, CR or LF alike, so line endings from any source
                    // break the text the same way; "a\r\n\r\nb" gives "a", "" and "b".
                    string[] result = Regex.Split(info.Notes, "\r\n|\r|\n");
                    // check_empty ends true when at least one line is non-empty; notes that are
                    // blank or only line breaks print nothing.
                    bool check_empty = false;
                    foreach (string str in result)
                    {
                        if (str != "") check_empty = true;
                    }
                    if (check_empty)
                    {
                        foreach (string str in result)
                        {
                            // Each non-blank line gets its own "Notes:" prefix, and blank lines
                            // such as the middle one in the example above are dropped.
                            if (str != "") rtb_add(rtb, "\n\tNotes: " + str, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                        }
                    }

                    // These option lines print in this fixed order whatever the power input bits
                    // are; only the autoscroll airhorn line below is conditional.
                    rtb_add(rtb, "\n\t" + Power1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Power2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Inhibit1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Inhibit2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Ignition.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + HornRingTransfer.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + PttEnable.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + radio.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + airhorn1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + airhorn2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + airhorn_en.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + test.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + city.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + double_time.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + intercom_en.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + VLim.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + test_vol.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);

                    rtb_add(rtb, "\n\t" + hrt_scrollonly.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + hrt_doubletaps.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + hrt_dtap_time.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + scroll_to_off.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + autostart.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + autoscroll.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    // Matches thread_pop, which attaches autoscroll_airhorn only while autoscroll
                    // is on.
                    if (autoscroll.Option)
                    {
                        rtb_add(rtb, "\n\t" + autoscroll_airhorn.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb_add(rtb, "\n\t" + bench.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + ext_sync.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + tones[0].tone.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + tones[1].tone.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + tones[2].tone.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + tones[3].tone.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + airhornTone1.tone.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + airhornTone2.tone.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);

                    // Two line breaks separate this section from the next one appended to the same
                    // box.
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            /// <summary>
            /// Rebuilds the siren subtree on the thread that owns the tree view. When the title
            /// node is not yet in any tree there is no control to marshal to, so thread_pop runs
            /// directly on the caller's thread.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    { 
                        // Invoke blocks until thread_pop has finished on the UI thread, so the
                        // tree is already rebuilt when populate returns.
                        TitleNode.TreeView.Invoke(new MethodInvoker(delegate {
                            thread_pop();
                        }));
                    }
                    else
                    {
                        thread_pop();
                    }
                }
                else
                {
                    thread_pop();
                }
            }

            /// <summary>
            /// Re-attaches the title under the parent node, then shows or hides each option node to
            /// match the enable flag, the power input bits and option values. Hidden nodes are
            /// removed rather than left in place, so calling this again after any of those change
            /// brings the tree back into line with the current state.
            /// </summary>
            public void thread_pop()
            {
                Parent_Node.setAsParent(TitleNode);

                if (enable)
                {
                    TitleNode.setAsParent(NotesNode);

                    TitleNode.setAsParent(Power1.Node);
                    TitleNode.setAsParent(Power2.Node);

                    // Everything beyond the two power nodes needs at least one power input bit to
                    // be non-zero; for example, Power1 bit 0 with Power2 bit 3 still shows the
                    // full set.
                    if ((Power1.InputBit != 0) || (Power2.InputBit != 0))
                    {
                        TitleNode.setAsParent(Inhibit1.Node);
                        TitleNode.setAsParent(Inhibit2.Node);
                        TitleNode.setAsParent(Ignition.Node);

                        TitleNode.setAsParent(VLim.Node);

                        TitleNode.setAsParent(HornRingTransfer.Node);

                        // Horn ring transfer settings hang beneath their own node and appear only
                        // when that input has a bit assigned; otherwise its three timing children
                        // are detached.
                        if (HornRingTransfer.InputBit != 0)
                        {
                            HornRingTransfer.Node.setAsParent(hrt_scrollonly.Node);

                            // In scroll-only mode the double-tap, double-tap time and
                            // scroll-to-off nodes are removed, leaving only hrt_scrollonly under
                            // the transfer node.
                            if (!hrt_scrollonly.Option)
                            {
                                HornRingTransfer.Node.setAsParent(hrt_doubletaps.Node);
                                HornRingTransfer.Node.setAsParent(hrt_dtap_time.Node);
                                HornRingTransfer.Node.setAsParent(scroll_to_off.Node);
                            }
                            else
                            {
                                hrt_doubletaps.Node.Remove();
                                hrt_dtap_time.Node.Remove();
                                scroll_to_off.Node.Remove();
                            }
                        }
                        else
                        {
                            hrt_doubletaps.Node.Remove();
                            hrt_dtap_time.Node.Remove();
                            scroll_to_off.Node.Remove();
                        }
                  
                        TitleNode.setAsParent(autostart.Node);

                        TitleNode.setAsParent(autoscroll.Node);

                        // autoscroll_airhorn is a child of autoscroll and follows its Option, as
                        // in Summary.
                        if (autoscroll.Option)
                        {
                            autoscroll.Node.setAsParent(autoscroll_airhorn.Node);
                        }
                        else
                        {
                            autoscroll_airhorn.Node.Remove();
                        }

                        TitleNode.setAsParent(tones[0].tone.Node);
                        TitleNode.setAsParent(tones[1].tone.Node);
                        TitleNode.setAsParent(tones[2].tone.Node);
                        TitleNode.setAsParent(tones[3].tone.Node);
                        // The four tone nodes and double_time are attached directly under the
                        // title, in this order.
                        TitleNode.setAsParent(double_time.Node);

                        TitleNode.setAsParent(PttEnable.Node);
                        TitleNode.setAsParent(radio.Node);

                        TitleNode.setAsParent(airhorn1.Node);

                        // The first airhorn's tone and enable nodes sit under airhorn1 and show
                        // only while airhorn1 has an input bit; airhorn2 carries only its tone.
                        if (airhorn1.InputBit != 0)
                        {
                            airhorn1.Node.setAsParent(airhornTone1.tone.Node);
                            airhorn1.Node.setAsParent(airhorn_en.Node);
                        }
                        else
                        {
                            airhorn_en.Node.Remove();
                            airhornTone1.tone.Node.Remove();
                        }

                        TitleNode.setAsParent(airhorn2.Node);

                        if (airhorn2.InputBit != 0)
                        {
                            airhorn2.Node.setAsParent(airhornTone2.tone.Node);
                        }
                        else
                        {
                            airhornTone2.tone.Node.Remove();
                        }

                        TitleNode.setAsParent(city.Node);
                        TitleNode.setAsParent(intercom_en.Node);

                        TitleNode.setAsParent(test.Node);

                        // Inside this branch test_vol is always nested under test.
                        test.Node.setAsParent(test_vol.Node);

                        TitleNode.setAsParent(bench.Node);
                        TitleNode.setAsParent(ext_sync.Node);
                    }
                    else //Power1 and Power2 bits are zero therefore options are hidden
                    {
                        // With neither power bit set, every dependent node is detached, nested
                        // ones included, so nothing from an earlier state stays visible; the power
                        // and notes nodes remain so a bit can still be assigned.
                        Inhibit1.Node.Remove();
                        Inhibit2.Node.Remove();
                        Ignition.Node.Remove();
                        HornRingTransfer.Node.Remove();
                        hrt_doubletaps.Node.Remove();
                        hrt_dtap_time.Node.Remove();
                        scroll_to_off.Node.Remove();
                        hrt_scrollonly.Node.Remove();
                        autostart.Node.Remove();
                        autoscroll.Node.Remove();
                        autoscroll_airhorn.Node.Remove();
                        tones[0].tone.Node.Remove();
                        tones[1].tone.Node.Remove();
                        tones[2].tone.Node.Remove();
                        tones[3].tone.Node.Remove();
                        airhornTone1.tone.Node.Remove();
                        airhornTone2.tone.Node.Remove();

                        PttEnable.Node.Remove();
                        radio.Node.Remove();
                        airhorn1.Node.Remove();
                        airhorn2.Node.Remove();
                        airhorn_en.Node.Remove();
                        city.Node.Remove();
                        double_time.Node.Remove();
                        intercom_en.Node.Remove();
                        test.Node.Remove();
                        test_vol.Node.Remove();

                        bench.Node.Remove();
                        ext_sync.Node.Remove();
                        VLim.Node.Remove();
                    }
                }
                else
                {
                    // A disabled siren keeps its title node under the parent but loses the power
                    // nodes and the dependent options.
                    Power1.Node.Remove();
                    Power2.Node.Remove();
                    Ignition.Node.Remove();

                    Inhibit1.Node.Remove();
                    Inhibit2.Node.Remove();
                    HornRingTransfer.Node.Remove();
                    hrt_doubletaps.Node.Remove();
                    hrt_dtap_time.Node.Remove();
                    scroll_to_off.Node.Remove();
                    autostart.Node.Remove();
                    autoscroll.Node.Remove();
                    autoscroll_airhorn.Node.Remove();
                    tones[0].tone.Node.Remove();
                    tones[1].tone.Node.Remove();
                    tones[2].tone.Node.Remove();
                    tones[3].tone.Node.Remove();
                    airhornTone1.tone.Node.Remove();
                    airhornTone2.tone.Node.Remove();

                    PttEnable.Node.Remove();
                    radio.Node.Remove();
                    airhorn1.Node.Remove();
                    airhorn2.Node.Remove();
                    airhorn_en.Node.Remove();
                    city.Node.Remove();
                    double_time.Node.Remove();
                    intercom_en.Node.Remove();
                    test.Node.Remove();
                    test_vol.Node.Remove();

                    bench.Node.Remove();
                    ext_sync.Node.Remove();
                    VLim.Node.Remove();
                }
            }

        }

        /// <summary>
        /// Vehicle CAN interface section: a vehicle chosen from the CAN library, four on/off
        /// switches and eight set points whose sources depend on the functions that vehicle offers.
        /// </summary>
        public class mcs_car_can : mcs_root
        {
            public mcs_car_select vehicle;
            public mcs_boolean silent;
            public mcs_boolean sim;
            public mcs_boolean SpeedPulse;
            public mcs_boolean ExtModule;
            public mcs_setpoint[] SetPoints;
            /// <summary>
            /// Holds the vehicle entries (conpoints) and the function flag table; Vehicle_OnChange
            /// reads it to build set point sources, and write_settings copies the chosen vehicle's
            /// Bin bytes from it.
            /// </summary>
            public canlib.can_library canlib;

            /// <summary>
            /// Both flags are recomputed by Vehicle_OnChange from the selected vehicle's function
            /// IDs; they decide whether set points and the speed pulse option are shown and
            /// summarised.
            /// </summary>
            public bool speed_supported;
            public bool analog_supported;

            /// <summary>
            /// Creates the section with notes, builds its option controls, wires the vehicle change
            /// handler and registers the section's callbacks in its own lists and in the parent
            /// device's lists before the first populate.
            /// </summary>
            public mcs_car_can(   McsDevice Parent,
                                    string Desc,
                                    mcsTreeNode NewParent,
                                    canlib.can_library CanLib
                                    )
                : base(  Parent,
                            0,
                            -1,
                            Desc,
                            ChangeOptions.DenyChange,
                            60,
                            60,
                            NewParent,
                            null,
                            NotesOption.UsesNotes
                        )
            {
                TitleNode.PosIndex = 4;
                NotesNode.PosIndex = 0;

                // canlib must be set before Vehicle_OnChange runs, because the handler reads
                // canlib.conpoints and canlib.flags.
                canlib = CanLib;

                vehicle = new mcs_car_select("Vehicle Description",
                                                canlib,
                                                btn_x,
                                                1
                                                );

                silent = new mcs_boolean("Operating Mode",
                                            "Silent",
                                            "Passive",
                                            22,
                                            22,
                                            2,
                                            false);

                sim = new mcs_boolean("Simulator",
                                            "Enabled",
                                            "Disabled",
                                            22,
                                            22,
                                            3,
                                            false);

                SpeedPulse = new mcs_boolean("Speed Pulse",
                                            "Enabled",
                                            "Disabled",
                                            22,
                                            22,
                                            4,
                                            false);

                ExtModule = new mcs_boolean("External CAN Reader",
                                            "Enabled",
                                            "Disabled",
                                            22,
                                            22,
                                            4,
                                            false);

                // Subscribed here so that every later vehicle change recomputes the sources and
                // the supported flags.
                vehicle.OnChange += Vehicle_OnChange;

                // These two default sources (64 and 65) only seed the set points; the
                // Vehicle_OnChange call after the loop replaces them with the selected vehicle's
                // sources.
                var sources = new List<selectItems>();
                sources.Add(new selectItems(64, "RPM", "rpm"));
                sources.Add(new selectItems(65, "Speed", "Km\\h"));

                SetPoints = new mcs_setpoint[8];
                for (byte i = 0; i < SetPoints.Length; i++)
                {
                    // i runs 0 to 7, so i & 15 leaves it unchanged and the detail addresses run
                    // 1168 to 1175.
                    UInt16 detail_addr = (UInt16)(1168 + (i & 15));
                    SetPoints[i] = new mcs_setpoint(parent,
                                                    i,
                                                    detail_addr,
                                                    "SetPoint",
                                                    ChangeOptions.DenyChange,
                                                    34,
                                                    35,
                                                    TitleNode,
                                                    TitleNode,
                                                    sources,
                                                    (byte)(i + 10),
                                                    u16_edit.norm
                                                );
                }

                // Must come after SetPoints is filled, because the handler updates every set
                // point; it also sets analog_supported and speed_supported for the initial
                // vehicle.
                Vehicle_OnChange(null, null);

                enable_changed = on_enable_changed;

                lst_Summary.Add(Summary);
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);

                // Registering with the parent device lets it summarise, clear, populate, write and
                // read this section together with the other sections.
                Parent.lstSum.Add(Summary);
                Parent.lstClr.Add(Clear);
                Parent.lstInp.Add(Add_Inputs);
                Parent.lstPop.Add(populate);
                Parent.lstWriteSet.Add(write_settings);
                Parent.lstReadSet.Add(read_settings);

                populate();
            }
            /// <summary>
            /// Recomputes what the selected vehicle supports. It looks for conpoints entries whose
            /// ID equals vehicle.Option and treats each of their functions with ID 64 or above as
            /// an analog source, with ID 65 also marking speed as supported. A vehicle with no such
            /// functions, or not found in the library, leaves both flags false and gives the set
            /// points an empty source list.
            /// </summary>
            private void Vehicle_OnChange(object sender, EventArgs e)
            {
                analog_supported = false;
                speed_supported = false;

                var sources = new List<selectItems>();
                for (int i = 0; i < canlib.conpoints.Count; i++)
                {
                    if (canlib.conpoints[i].ID == vehicle.Option)
                    {
                        for (int j = 0; j < canlib.conpoints[i].Functions.Count; j++)
                        {
                            if (canlib.conpoints[i].Functions[j].ID >= 64)
                            {
                                analog_supported = true;
                                if (canlib.conpoints[i].Functions[j].ID == 65)
                                {
                                    speed_supported = true;
                                }
                                // Name and unit default to "err" and are replaced from the flag
                                // table when a flag with the same ID exists. The function's own
                                // Name takes priority over the flag name when it is not null,
                                // while the unit always comes from the table. For example,
                                // function 65 with a null Name and a flag 65 named Speed gives
                                // "Speed" with that flag's unit.
                                string new_name = "err";
                                string new_unit = "err";
                                var fc = canlib.flags.Find(a => a.ID == canlib.conpoints[i].Functions[j].ID);
                                if (fc != null)
                                {
                                    new_name = fc.Name;
                                    new_unit = fc.Units;
                                }
                                sources.Add(new selectItems(canlib.conpoints[i].Functions[j].ID,
                                                            canlib.conpoints[i].Functions[j].Name ?? new_name,
                                                            new_unit
                                                            ));
                            }
                        }
                    }
                }

                // Every set point receives the same list, then the tree is rebuilt so the set
                // points and speed pulse appear or vanish with the new flags.
                for (byte i = 0; i < SetPoints.Length; i++)
                {
                    SetPoints[i].Update(sources);
                }

                populate();
            }

            /// <summary>
            /// Registered like the other callbacks but adds nothing for this section.
            /// </summary>
            void Add_Inputs()
            {
                
            }

            /// <summary>
            /// Resets the section to its defaults: disabled, empty notes, vehicle 0, all switches
            /// off, and every set point's source and limit set to 0.
            /// </summary>
            void Clear()
            {
                enable = false;

                info.Notes = "";

                vehicle.Option = 0;
                silent.Option = false;
                sim.Option = false;
                SpeedPulse.Option = false;
                ExtModule.Option = false;
                for (int i = 0; i < SetPoints.Length; i++)
                {
                    SetPoints[i].source.Option = 0;
                    SetPoints[i].point.Limit = 0;
                }
            }

            /// <summary>
            /// Set point lines print only when the vehicle has analog functions, and only for
            /// enabled set points, numbered from 1, for example "SetPoint 3: Speed 80 Km\h". The
            /// speed pulse line needs speed support, while the external reader line always prints.
            /// </summary>
            void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);

                    rtb_add(rtb, "\n\t" + vehicle.Node.Text + "\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + silent.Node.Text + "\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + sim.Node.Text + "\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
                    if (analog_supported)
                    {
                        for (int i = 0; i < SetPoints.Length; i++)
                        {
                            if (SetPoints[i].enable)
                            {
                                string selected_source = SetPoints[i].source.selectedName;
                                string limit = SetPoints[i].point.Limit.ToString();
                                string selected_unit = SetPoints[i].source.selectedDetail;
                                rtb_add(rtb, "\n\t SetPoint " + (i + 1).ToString() + ": " + selected_source + " " + limit + " " + selected_unit + " \n", Color.Black, "Tahoma", FontStyle.Regular, 8);
                            }
                        }
                    }

                    if (speed_supported)
                    {
                        rtb_add(rtb, "\n\t" + SpeedPulse.Node.Text + "\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb_add(rtb, "\n\t" + ExtModule.Node.Text + "\n", Color.Black, "Tahoma", FontStyle.Regular, 8);

                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }
            /// <summary>
            /// Rebuilds the tree first; then, when isEnabled reports true, the vehicle selector's
            /// right_click is called with a null argument.
            /// </summary>
            public void on_enable_changed()
            {
                populate();

                if (isEnabled())
                {
                    vehicle.right_click(null);
                }
            }

            /// <summary>
            /// Uses the same marshalling as the siren's populate: thread_pop runs through Invoke
            /// when called off the tree view's thread, and directly otherwise or when the title is
            /// not yet in a tree.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        
                        TitleNode.TreeView.Invoke(new MethodInvoker(delegate
                        {
                            thread_pop();
                        }));
                    }
                    else
                    {
                        thread_pop();
                    }

                }
                else
                {
                    thread_pop();
                }
            }

            /// <summary>
            /// When enabled, attaches the vehicle, notes, mode and external reader nodes under the
            /// title, then lets each set point populate itself or detaches it depending on
            /// analog_supported; SpeedPulse follows speed_supported.
            /// </summary>
            public void thread_pop()
            {
                Parent_Node.setAsParent(TitleNode);

                if (enable)
                {
                    TitleNode.setAsParent(vehicle.Node);
                    TitleNode.setAsParent(NotesNode);
                    TitleNode.setAsParent(silent.Node);
                    TitleNode.setAsParent(sim.Node);
                    TitleNode.setAsParent(ExtModule.Node);

                    // Set points are not attached here; each was constructed with this TitleNode
                    // and attaches its own nodes in its populate.
                    for (byte i = 0; i < SetPoints.Length; i++)
                    {
                        if (analog_supported)
                        {
                            SetPoints[i].populate();
                        }
                        else
                        {
                            SetPoints[i].TitleNode.Remove();
                        }
                    }

                    if (speed_supported)
                    {
                        TitleNode.setAsParent(SpeedPulse.Node);
                    }
                    else
                    {
                        SpeedPulse.Node.Remove();
                    }
                }
                else
                {
                    // A disabled section shows only its title.
                    TitleNode.Nodes.Clear();
                }
            }

            /// <summary>
            /// Writes this section as flash records through AddFlash. It adds one main block with
            /// the flags, the vehicle and that vehicle's parameter bytes, followed by one 41-byte
            /// block for each of the eight set points.
            /// </summary>
            public void write_settings(bool force, FlashData AddFlash)
            {
                // The non-short-circuit | checks both flags; force lets a disabled section still
                // be written, with its enable bit left clear.
                if (enable | force)
                {
                    // para is the entry for the selected vehicle ID; its Bin bytes are copied into
                    // the block. A vehicle missing from the library is written without them.
                    var para = canlib.conpoints.Find(a => a.ID == vehicle.Option) ?? new canlib.canlib_conpoint(canlib, 0, vehicle.Option, "", "", new byte[0]);

                    // The header takes 7 bytes before the parameter bytes, so a vehicle with a
                    // 10-byte Bin gives a 17-byte block, and a vehicle missing from the library
                    // gives a 7-byte block.
                    int Size = (sizeof(byte) + //mcs_rec
                                sizeof(byte) + //section
                                sizeof(byte) + //options
                                (2 * sizeof(byte)) + //vehicle
                                (2 * sizeof(byte)) + //detail size
                                para.Bin.Length
                                );
                    int b = 0;
                    byte[] BlockA = new byte[Size];
                    // The first two bytes are the record type and section named in the size list;
                    // read_settings takes the flags from byte 2 and the vehicle from byte 3.
                    BlockA[b++] = 121;
                    BlockA[b++] = 0;

                    // Flag bits are 1 enable, 2 silent, 4 simulator, 8 speed pulse and 16 external
                    // reader; an enabled section with only the simulator on stores 1 | 4 = 5.
                    BlockA[b] = 0;
                    if (enable) BlockA[b] |= 1;
                    if (silent.Option) BlockA[b] |= 2;
                    if (sim.Option) BlockA[b] |= 4;
                    if (SpeedPulse.Option) BlockA[b] |= 8;
                    if (ExtModule.Option) BlockA[b] |= 16;
                    b++;
                    BlockA[b++] = byte0(vehicle.Option);
                    BlockA[b++] = byte1(vehicle.Option);

                    // The parameter length is stored before the bytes themselves; the cast to
                    // UInt16 keeps only the low 16 bits of the length.
                    BlockA[b++] = byte0((UInt16)para.Bin.Length);
                    BlockA[b++] = byte1((UInt16)para.Bin.Length);
                    // The parameter bytes are copied unchanged and end exactly at Size.
                    for (int i = 0; i < para.Bin.Length; i++)
                    {
                        BlockA[b++] = para.Bin[i];
                    }
                    // The main block is added before the set point blocks, so the sequence is the
                    // header first, then points 0 to 7.
                    AddFlash(BlockA);

                    for (byte i = 0; i < SetPoints.Length; i++)
                    {
                        // Layout: bytes 0-2 hold the record type, section and index, byte 3 the
                        // flags, bytes 4-5 the source ID, 6-7 the limit, and 8-23 and 24-39 two
                        // 16-character name fields; byte 40 stays 0.
                        byte[] iBlockA = new byte[41]; //mcs_rec, section, point index, flags, source, limit, name[16], name[16]
                        iBlockA[0] = 118;
                        iBlockA[1] = 0;
                        iBlockA[2] = i; //POINT selected index

                        // Only bit 0 of the flags byte is used. A new array starts zeroed, so a
                        // disabled point writes 0.
                        if (SetPoints[i].enable)
                        {
                            iBlockA[3] |= 0b00001;
                        }

                        iBlockA[4] = byte0(SetPoints[i].source.Option);
                        iBlockA[5] = byte1(SetPoints[i].source.Option);

                        iBlockA[6] = byte0(SetPoints[i].point.Limit);
                        iBlockA[7] = byte1(SetPoints[i].point.Limit);

                        // The selected source name is cut to 16 characters or padded with spaces,
                        // and each char is cast to a byte, keeping its low 8 bits; "Speed" becomes
                        // "Speed" followed by 11 spaces.
                        for (int j = 0; j < 16; j++) //name
                        {
                            if(SetPoints[i].source.selectedName.Length > j)
                            {
                                iBlockA[8 + j] = (byte)SetPoints[i].source.selectedName[j];
                            }
                            else
                            {
                                iBlockA[8 + j] = (byte)' ';           
                            }
                        }

                        // The second field is filled from selectedName in the same way as the
                        // first.
                        for (int j = 0; j < 16; j++) //name
                        {
                            if (SetPoints[i].source.selectedName.Length > j)
                            {
                                iBlockA[24 + j] = (byte)SetPoints[i].source.selectedName[j];
                            }
                            else
                            {
                                iBlockA[24 + j] = (byte)' ';
                            }
                        }
                        AddFlash(iBlockA);
                    }
                }
            }

            /// <summary>
            /// Restores state from one flash record, choosing the layout by its first byte. It
            /// returns true for the record types listed here and false for any other.
            /// </summary>
            public bool read_settings(byte[] data)
            {
                switch ((nordatec.mcs_rec)data[0])
                {
                    case nordatec.mcs_rec.car_can_v1:
                        {
                            // Every car_can version keeps the flag bits in byte 2 and the vehicle
                            // ID at byte 3; v1, v3 and v4 read nothing more.
                            enable = check_bit(data[2], 1);
                            silent.Option = check_bit(data[2], 2);
                            sim.Option = check_bit(data[2], 4);
                            SpeedPulse.Option = check_bit(data[2], 8);
                            ExtModule.Option = check_bit(data[2], 16);

                            vehicle.Option = u16_from_array(ref data, 3);
                        }
                        return true;

                    case nordatec.mcs_rec.car_can_v2:
                        {
                            enable = check_bit(data[2], 1);
                            silent.Option = check_bit(data[2], 2);
                            sim.Option = check_bit(data[2], 4);
                            SpeedPulse.Option = check_bit(data[2], 8);
                            ExtModule.Option = check_bit(data[2], 16);

                            vehicle.Option = u16_from_array(ref data, 3);

                            // v2 records carry four limits at bytes 5, 7, 9 and 11; the first four
                            // set points get source 65 and those limits, and the other four are
                            // left unchanged.
                            for (byte i = 0; i < 4; i++)
                            {
                                SetPoints[i].source.Option = 65;
                                SetPoints[i].point.Limit = u16_from_array(ref data, (byte)(5 + (i * 2)));
                            }
                        }

                        return true;

                    case nordatec.mcs_rec.car_can_v3:
                        {
                            enable = check_bit(data[2], 1);
                            silent.Option = check_bit(data[2], 2);
                            sim.Option = check_bit(data[2], 4);
                            SpeedPulse.Option = check_bit(data[2], 8);
                            ExtModule.Option = check_bit(data[2], 16);

                            vehicle.Option = u16_from_array(ref data, 3);
                        }
                        return true;

                    case nordatec.mcs_rec.car_can_v4:
                        {
                            enable = check_bit(data[2], 1);
                            silent.Option = check_bit(data[2], 2);
                            sim.Option = check_bit(data[2], 4);
                            SpeedPulse.Option = check_bit(data[2], 8);
                            ExtModule.Option = check_bit(data[2], 16);

                            vehicle.Option = u16_from_array(ref data, 3);
                        }
                        return true;

                    case nordatec.mcs_rec.car_can_setpoints_v1:
                        {
                            // Byte 2 selects the set point, and an index of 8 or more is skipped
                            // while still returning true. Source and limit are read from bytes 4
                            // and 6, matching write_settings; the name fields are not read back.
                            byte i = data[2];
                            if (i < SetPoints.Length)
                            {
                                SetPoints[i].enable = check_bit(data[3], 1);

                                SetPoints[i].source.Option = u16_from_array(ref data, 4);

                                SetPoints[i].point.Limit = u16_from_array(ref data, 6);
                            }
                        }
                        return true;

                    default:
                        return false;
                }
            }
        }

        public partial class mcs_modbus : mcs_root
        {
            /// <summary>
            /// Four temperature sensor switches, plus eight set points whose sources are those
            /// sensors.
            /// </summary>
            public mcs_boolean[] Temps;
            public mcs_setpoint[] SetPoints;

            /// <summary>
            /// Creates the section without notes. Each sensor gets a switch and a matching source,
            /// IDs 71 to 74 in Deg C, and all eight set points share these sources and edit their
            /// limits with u16_edit.deci.
            /// </summary>
            public mcs_modbus( McsDevice Parent,
                                mcsTreeNode NewParent
                                )
                : base(  Parent,
                            0,
                            -1,
                            "Modbus Sensors",
                            ChangeOptions.DenyChange,
                            60,
                            60,
                            NewParent,
                            null,
                            NotesOption.NoNotes
                        )
            {
                TitleNode.PosIndex = 5;

                var temp_sources = new List<selectItems>();
                // i counts up alongside j, so the switches receive indices 0 to 3.
                int i = 0;
                Temps = new mcs_boolean[4];
                for (byte j = 0; j < Temps.Length; j++)
                {
                    string label = "Temperature Sensor #" + (j + 1).ToString();
                    Temps[j] = new mcs_boolean( label,
                                                "Enabled",
                                                "Disabled",
                                                17,
                                                18,
                                                (byte)(i++),
                                                false
                                            );

                    temp_sources.Add(new selectItems(71 + j,
                                                            label,
                                                            "Deg C"
                                                        )
                                                );
                }

                SetPoints = new mcs_setpoint[8];
                for (byte j = 0; j < SetPoints.Length; j++)
                {
                    // j runs 0 to 7, so the detail addresses run 2000 to 2007.
                    UInt16 detail_addr = (UInt16)(2000 + (j & 15));
                    SetPoints[j] = new mcs_setpoint(parent,
                                                    j,
                                                    detail_addr,
                                                    "SetPoint",
                                                    ChangeOptions.DenyChange,
                                                    34,
                                                    35,
                                                    TitleNode,
                                                    TitleNode,
                                                    temp_sources,
                                                    (byte)(j + 10),
                                                    u16_edit.deci
                                                );
                }

                enable_changed = on_enable_changed;

                lst_Summary.Add(Summary);
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);

                // Registration with the parent device mirrors the CAN section, so this section is
                // summarised, cleared, populated, written and read together with the others.
                Parent.lstSum.Add(Summary);
                Parent.lstClr.Add(Clear);
                Parent.lstInp.Add(Add_Inputs);
                Parent.lstPop.Add(populate);
                Parent.lstWriteSet.Add(write_settings);
                Parent.lstReadSet.Add(read_settings);

                populate();
            }

            void Add_Inputs()
            {

            }

            /// <summary>
            /// Resets every set point's source and limit to 0 and switches every sensor off.
            /// </summary>
            void Clear()
            {
                enable = false;

                info.Notes = "";

                for (int i = 0; i < SetPoints.Length; i++)
                {
                    SetPoints[i].source.Option = 0;
                    SetPoints[i].point.Limit = 0;
                }

                for (int i = 0; i < Temps.Length; i++)
                {
                    Temps[i].Option = false;
                }
            }

            /// <summary>
            /// Lists only enabled sensors and enabled set points; with no support flag here, an
            /// enabled set point always prints.
            /// </summary>
            void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);

                    for (int i = 0; i < Temps.Length; i++)
                    {
                        if (Temps[i].Option)
                        {
                            rtb_add(rtb, "\n\t Temperature Sensor " + (i + 1).ToString() + ": Enabled\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
                        }
                    }

                    for (int i = 0; i < SetPoints.Length; i++)
                    {
                        if (SetPoints[i].enable)
                        {
                            string selected_source = SetPoints[i].source.selectedName;
                            string limit = SetPoints[i].point.Limit.ToString();
                            string selected_unit = SetPoints[i].source.selectedDetail;
                            rtb_add(rtb, "\n\t SetPoint " + (i + 1).ToString() + ": " + selected_source + " " + limit + " " + selected_unit + " \n", Color.Black, "Tahoma", FontStyle.Regular, 8);
                        }
                    }

                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }
            public void on_enable_changed()
            {  
                populate();
            }
                

            /// <summary>
            /// Uses the same marshalling as the other sections: Invoke when called off the tree
            /// view's thread, and a direct call otherwise or when the title is not yet in a tree.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                   if (TitleNode.TreeView.InvokeRequired)
                   {

                       TitleNode.TreeView.Invoke(new MethodInvoker(delegate
                       {
                           thread_pop();
                       }));
                   }
                   else
                   {
                       thread_pop();
                   }

                }
                else
                {
                   thread_pop();
                }
            }

            /// <summary>
            /// When enabled, attaches the four sensor switches and lets each set point populate
            /// itself. A disabled section removes the set point and sensor nodes one by one instead
            /// of clearing all the title's children.
            /// </summary>
            public void thread_pop()
            {
                Parent_Node.setAsParent(TitleNode);

                if (enable)
                {
                    for (byte i = 0; i < Temps.Length; i++)
                    {
                        TitleNode.setAsParent(Temps[i].Node);
                    }

                    for (byte i = 0; i < SetPoints.Length; i++)
                    {
                        SetPoints[i].populate();
                    }
                }
                else
                {
                    for (byte i = 0; i < SetPoints.Length; i++)
                    {
                        SetPoints[i].TitleNode.Remove();
                    }

                    for (byte i = 0; i < Temps.Length; i++)
                    {
                        Temps[i].Node.Remove();
                    }
                }
            }
        }
    }
}
