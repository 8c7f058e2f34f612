/*
 * Models a switched output of an McsDevice. It has three priority mode levels, each an mcs_submode
 * with its own function, activation inputs and inhibit inputs, plus optional dropout voltage,
 * dropout timer, current limit, allow-sleep and telematics settings. Constructor flags choose
 * which optional settings appear, and thread_pop reads those flags each time it rebuilds the
 * output's branch of the settings tree. populate runs thread_pop on the TreeView's thread, and
 * Clear restores the constructor's limit defaults and resets every mode level.
 */
using System;
using System.Collections.Generic;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public class mcs_out:mcs_root
        {
            public UInt16Setting VDrop;
            public UInt16Setting VDeb;
            public UInt16Setting ILim;
            public mcs_submode[] mode;

            public mcs_boolean tele_name;
            public mcs_boolean tele_data;
            public mcs_boolean allow_sleep;

            /// <summary>
            /// These flags are fixed at construction; thread_pop shows ILim, the VDrop and VDeb
            /// pair, and allow_sleep only when the matching flag is true.
            /// </summary>
            public bool use_current;
            public bool use_dropout;
            public bool use_allowSleep;

            bool _use_tele;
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

            bool _dual_polarity;
            /// <summary>
            /// Passes the value to every submode's function so its polarity can or cannot be
            /// edited. Because the setter loops over mode, it must not be set before the mode array
            /// is built, which is why the constructor assigns it last.
            /// </summary>
            public bool DualPolarity
            {
                get
                {
                    return _dual_polarity;
                }
                set
                {
                    _dual_polarity = value;
                    foreach (mcs_submode sub in mode)
                    {
                        sub.AllowPolarityEdit = value;
                    }
                }
            }

            public mcs_out(McsDevice Parent, byte ch_num, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, bool dual_polarity, mcsTreeNode NewParent, mcsTreeNode DisParent, bool UsesCurrent, bool UsesDropout, bool UsesAllowSleep) : 
                base(Parent, 0x00, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.UsesNotes)
            {
                Parent_Node = NewParent;
                use_current = UsesCurrent;
                use_dropout = UsesDropout;
                use_allowSleep = UsesAllowSleep;
                tele_name = new mcs_boolean("Send output name to telematics interface", "Enabled", "Disabled", img_checkyes, img_checkno, 0, false);
                tele_data = new mcs_boolean("Send output state to telematics interface", "Enabled", "Disabled", img_checkyes, img_checkno, 1, false);

                mode = new mcs_submode[3];
                // Each mode level gets the trailing value 2, 3 or 4, which mcs_submode stores as
                // its node's PosIndex; the telematics nodes use 0 and 1.
                mode[0] = new mcs_submode(parent, TitleNode, 1, dual_polarity, false, false, isEnabled, 2);
                mode[1] = new mcs_submode(parent, TitleNode, 2, dual_polarity, false, false, isEnabled, 3);
                mode[2] = new mcs_submode(parent, TitleNode, 3, dual_polarity, false, false, isEnabled, 4);
                // Arguments are label, minimum, maximum, unit text, default, edit style and a
                // trailing index. VDeb counts in steps of 320 ms per its unit text, so its default
                // of 9 means 2880 ms and its range of 9 to 250 covers 2.88 s to 80 s.
                VDrop = new UInt16Setting("Dropout Voltage", 7000, 31000, "Volts", 8000, u16_edit.millix, 5);
                VDeb = new UInt16Setting("Dropout Timer Index", 9, 250, "x320 mSeconds", 9, u16_edit.norm, 6);
                ILim = new UInt16Setting("Current Limit", 0, 20000, "Amps", 20000, u16_edit.millix, 7);
                allow_sleep = new mcs_boolean("Allow device to sleep even if output is on.", "Enabled", "Disabled", img_checkyes, img_checkno, 8, false);

                DualPolarity = dual_polarity;
                
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                enable_changed = populate;
            }

            void Add_Inputs()
            {

            }

            /// <summary>
            /// The limits set here repeat the constructor defaults of 8000, 9 and 20000 and must be
            /// changed together with them. The loop bounds 3, 8 and 4 match the sizes of mode,
            /// enables and inhibits, and each input slot is reset to mcs_bit.sys.
            /// </summary>
            void Clear()
            {
                enable = false;
                info.resetNameToDefault();
                VDrop.Limit = 8000;
                VDeb.Limit = 9;
                ILim.Limit = 20000;
                for (int i = 0; i < 3; i++)
                {
                    mode[i].func_clear(DualPolarity);
                    for (int j = 0; j < 8; j++)
                    {
                        mode[i].enables[j].InputBit = mcs_bit.sys;
                    }
                    for (int j = 0; j < 4; j++)
                    {
                        mode[i].inhibits[j].InputBit = mcs_bit.sys;
                    }

                }
                info.Notes = "";
            }

            // called to repopulate setting tree after user change
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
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
                    // Each mode level first refreshes its own children, then the three level nodes
                    // are placed under the title in the order 0, 1, 2.
                    mode[2].populate();
                    mode[1].populate();
                    mode[0].populate();
                    TitleNode.setAsParent(mode[0].Node);
                    TitleNode.setAsParent(mode[1].Node);
                    TitleNode.setAsParent(mode[2].Node);
                    if (use_dropout == true)
                    {
                        // VDeb hangs under VDrop rather than under the title, so the dropout timer
                        // is shown and hidden together with the dropout voltage.
                        TitleNode.setAsParent(VDrop.Node);
                        VDrop.Node.setAsParent(VDeb.Node);
                    }
                    else
                    {
                        VDeb.Node.Remove();
                        VDrop.Node.Remove();
                    }
                    if (use_current == true)
                    {
                        TitleNode.setAsParent(ILim.Node);
                    }
                    else
                        ILim.Node.Remove();
                    if (use_allowSleep == true)
                        TitleNode.setAsParent(allow_sleep.Node);
                    else
                        allow_sleep.Node.Remove();
                    TitleNode.setAsParent(NotesNode);
                }
                else
                {
                    // Disabled: every child node is removed and only the title remains, now under
                    // Dis_Parent_Node.
                    tele_name.Node.Remove();
                    tele_data.Node.Remove();
                    allow_sleep.Node.Remove();
                    mode[2].Node.Remove();
                    mode[1].Node.Remove();
                    mode[0].Node.Remove();
                    ILim.Node.Remove();
                    VDeb.Node.Remove();
                    VDrop.Node.Remove();
                    NotesNode.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }

        }
    }
}
