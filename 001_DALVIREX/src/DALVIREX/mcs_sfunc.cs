/*
 * Models a timed or latching special function of an McsDevice, chosen by Type: delay off, delay
 * on, pulse train, single pulse, toggle latch, or delay on with timer retention. It holds four
 * each of set, reset and toggle input selectors, a trigger-or-level choice for each set and reset
 * input, on and off times, and a units choice. A change of Type or enable calls populate, whose
 * thread_pop shows only the nodes the current type uses. Summary writes a formatted description of
 * an enabled function into a RichTextBox, and Clear resets every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public class mcs_sfunc:mcs_root
        {
            public mcs_input_select[] Set;
            public mcs_boolean[] setTriggers;
            public mcs_input_select[] Reset;
            public mcs_boolean[] resetTriggers;
            public mcs_input_select[] Toggle;
            public UInt16Setting OnTime;
            public UInt16Setting OffTime;
            public mcs_boolean Units;
            public mcs_bit flag_pos;
            public mcs_list_select Type;

            public mcs_sfunc(McsDevice Parent, byte ch_num, UInt16 flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent):
                base(Parent,  (mcs_bit)flag_position, ch_num, Desc, allow_desc_change,enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
            {
                // Option values 0 to 5 are what Type.Option holds and what Summary and thread_pop
                // test: 4 is the toggle latch, 0 and 1 use the Units choice, and 2, 3 and 5 use on
                // and off times in tenths of a second.
                List<selectItems> from;
                {
                    from = new List<selectItems>();
                    from.Clear();
                    from.Add(new selectItems(0, "Delay Off"));
                    from.Add(new selectItems(1, "Delay On"));
                    from.Add(new selectItems(2, "Pulse Train (Timer Units 0.1 Seconds)"));
                    from.Add(new selectItems(3, "Single Pulse (Timer Units 0.1 Seconds)"));
                    from.Add(new selectItems(4, "Toggle Latch"));
                    from.Add(new selectItems(5, "Delay On (with Timer Retention)"));
                }
                // The running counter c gives each created item its trailing argument in turn:
                // Type 0, Set 1 to 4, Reset 5 to 8, Toggle 9 to 12, OnTime 13, OffTime 14 and
                // Units 15. Adding an item in the middle shifts every later value.
                byte c = 0;
                Type = new mcs_list_select("Functions Type", from, 13, c++);

                Set = new mcs_input_select[4];
                setTriggers = new mcs_boolean[4];
                for (int i = 0; i < 4; i++)
                {
                    Set[i] = new mcs_input_select(parent, "Set", 21, isEnabled, c++);
                    // Every trigger choice gets 0 as its trailing argument; these choices are
                    // shown only as children of their Set or Reset node, and only under type 4.
                    setTriggers[i] = new mcs_boolean("Type", "Trigger", "Level", 21, 21, 0);
                }

                Reset = new mcs_input_select[4];
                resetTriggers = new mcs_boolean[4];
                for (int i = 0; i < 4; i++)
                {
                    Reset[i] = new mcs_input_select(parent, "Reset", 21, isEnabled, c++);
                    resetTriggers[i] = new mcs_boolean("Type", "Trigger", "Level", 21, 21, 0);
                }

                Toggle = new mcs_input_select[4];
                for (int i = 0; i < 4; i++)
                {
                    Toggle[i] = new mcs_input_select(parent, "Toggle", 21, isEnabled, c++);
                }

                // Both times range from 1 to 6000 with a default of 10; for types 2, 3 and 5 they
                // count tenths of a second, so 10 means 1.0 s.
                OnTime = new UInt16Setting("Time", 1, 6000, "", 10, u16_edit.norm, c++);
                OffTime = new UInt16Setting("Off Time", 1, 6000, "", 10, u16_edit.norm, c++);
                Units = new mcs_boolean("Units", "Minutes", "Seconds", 13, 13, c++);
                flag_pos = (mcs_bit)flag_position;

                lst_Summary.Add(Summary);
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                enable_changed = populate;
                // Hooking OnChange makes a type change rebuild the tree, so the visible nodes
                // follow the new type.
                Type.OnChange += Type_OnChange;
            }

            private void Type_OnChange(object sender, EventArgs e)
            {
                populate();
            }

            void Add_Inputs()
            {

            }

            /// <summary>
            /// Resets to Type 0 (delay off), each input slot to mcs_bit.sys, each trigger choice
            /// and Units to false, and both times to 10. The array loops run to Length, so they
            /// follow any change in array size.
            /// </summary>
            void Clear()
            {
                enable = false;
                for (int i = 0; i < Set.Length; i++)
                {
                    Set[i].InputBit = mcs_bit.sys;
                }
                for (int i = 0; i < setTriggers.Length; i++)
                {
                    setTriggers[i].Option = false;
                }
                for (int i = 0; i < Reset.Length; i++)
                {
                    Reset[i].InputBit = mcs_bit.sys;
                }
                for (int i = 0; i < resetTriggers.Length; i++)
                {
                    resetTriggers[i].Option = false;
                }
                for (int i = 0; i < Toggle.Length; i++)
                {
                    Toggle[i].InputBit = mcs_bit.sys;
                }
                OnTime.Limit = 10;
                OffTime.Limit = 10;
                Units.Option = false;
                Type.Option = 0;
            }

            /// <summary>
            /// Writes nothing for a disabled function, and skips input selectors whose InputBit is
            /// 0. The time lines depend on Type: 0 and 1 print OnTime raw followed by the Units
            /// text, 4 prints no time, and the rest divide both times by 10, so OnTime 25 and
            /// OffTime 5 print as 2.5 and 0.5 Seconds.
            /// </summary>
            void Summary(System.Windows.Forms.RichTextBox rtb)
            {
                if (enable == true)
                {
                    rtb_add(rtb, info.fullName, System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Bold, 9);
                    
                    rtb_add(rtb, "\n\t" + Type.Node.Text, System.Drawing.Color.DarkBlue, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                    for (int i = 0; i < Set.Length; i++)
                    {
                        if (Set[i].InputBit != 0)
                        {
                            rtb_add(rtb, "\n\t" + Set[i].Node.Text, System.Drawing.Color.DarkBlue, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                        }
                    }
                    for (int i = 0; i < Reset.Length; i++)
                    {
                        if (Reset[i].InputBit != 0)
                        {
                            rtb_add(rtb, "\n\t" + Reset[i].Node.Text, System.Drawing.Color.DarkBlue, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                        }
                    }
                    for (int i = 0; i < Toggle.Length; i++)
                    {
                        if (Toggle[i].InputBit != 0)
                        {
                            rtb_add(rtb, "\n\t" + Toggle[i].Node.Text, System.Drawing.Color.DarkBlue, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                        }
                    }
                    if ((Type.Option == 0) || (Type.Option == 1))
                    {
                        rtb_add(rtb, "\n\t" + OnTime.Limit.ToString(), System.Drawing.Color.DarkBlue, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                        rtb_add(rtb, " " + Units.OptionStr(), System.Drawing.Color.DarkBlue, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                    }
                    else if (Type.Option != 4)
                    {
                        double t;
                        t = OnTime.Limit;
                        t = t / 10.0;
                        double t2;
                        t2 = OffTime.Limit;
                        t2 = t2 / 10;
                        rtb_add(rtb, "\n\tOn Time: " + t.ToString() + " Seconds", System.Drawing.Color.Red, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                        rtb_add(rtb, "\tOff Time: " + t2.ToString() + " Seconds", System.Drawing.Color.Red, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                    }
                    // Two line breaks end the entry and leave a blank line after it.
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                    
                }
            }

            /// <summary>
            /// Runs thread_pop through Invoke when called off the TreeView's thread; a title node
            /// not yet in a tree is rebuilt directly.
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

            public void thread_pop()
            {
                if (enable == true)
                {
                    Parent_Node.setAsParent(TitleNode);
                    TitleNode.setAsParent(Type.Node);
                    for (int i = 0; i < Set.Length; i++)
                    {
                        TitleNode.setAsParent(Set[i].Node);
                        // Under the toggle latch, each Set node, and below each Reset node,
                        // carries its trigger choice as a child; for the other types the trigger
                        // nodes are removed.
                        if (Type.Option == 4)
                            Set[i].Node.setAsParent(setTriggers[i].Node);
                        else
                            setTriggers[i].Node.Remove();
                    }
                    for (int i = 0; i < Reset.Length; i++)
                    {
                        TitleNode.setAsParent(Reset[i].Node);
                        if (Type.Option == 4)
                            Reset[i].Node.setAsParent(resetTriggers[i].Node);
                        else
                            resetTriggers[i].Node.Remove();
                    }
                    if (Type.Option == 4)
                    {
                        for (int i = 0; i < Toggle.Length; i++)
                        {
                            TitleNode.setAsParent(Toggle[i].Node);
                        }
                    }
                    // Timed types: 2, 3 and 5 show OffTime and hide Units, 0 and 1 show Units and
                    // hide OffTime, and all of them show OnTime. The loop also removes the trigger
                    // and toggle nodes, which only type 4 uses.
                    if (Type.Option != 4)
                    {
                        if (Type.Option > 1)
                        {
                            TitleNode.setAsParent(OffTime.Node);
                            Units.Node.Remove();
                        }
                        else
                        {
                            TitleNode.setAsParent(Units.Node);
                            OffTime.Node.Remove();
                        }
                        TitleNode.setAsParent(OnTime.Node);
                        for (int i = 0; i < 4; i++)
                        {
                            setTriggers[i].Node.Remove();
                            resetTriggers[i].Node.Remove();
                            Toggle[i].Node.Remove();
                        }
                    }
                    else
                    {
                        // The toggle latch uses no timing, so the three time nodes are removed.
                        Units.Node.Remove();
                        OffTime.Node.Remove();
                        OnTime.Node.Remove();
                    }
                }
                else
                {
                    // Disabled: the selector, type and timing nodes are removed and the title
                    // moves under Dis_Parent_Node.
                    for (int i = 0; i < Set.Length; i++)
                    {
                        Set[i].Node.Remove();
                    }
                    for (int i = 0; i < Reset.Length; i++)
                    {
                        Reset[i].Node.Remove();
                    }
                    for (int i = 0; i < Toggle.Length; i++)
                    {
                        Toggle[i].Node.Remove();
                    }
                    Units.Node.Remove();
                    Type.Node.Remove();
                    OnTime.Node.Remove();
                    OffTime.Node.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
    }
}
