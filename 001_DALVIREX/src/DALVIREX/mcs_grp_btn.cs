/*
 * Models group buttons that each have four states. mcs_grp_btn owns a button-type flag, an
 * external trigger input and a fixed array of four mcs_grp_col states. Enabling or disabling the
 * button, or flipping its type, makes populate rebuild the button's own nodes and then push its
 * enable and type into every state. Each state then decides whether its node is shown and inserts
 * itself by index under the button's title. States 0 and 1 are locked enabled, and states 1 to 3
 * can open a dialog that edits their four-entry hs_group array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
namespace DALVIREX
{
    public partial class McsDevice
    {
        public class mcs_grp_col : mcs_root
        {
            McsDevice lcl_mcs;
            /// <summary>
            /// grp_enable and grp_type are copies of the owning button's enable and
            /// group_type.Option. They are written only by populate(bool, bool) and read by
            /// thread_pop to decide whether the state is visible.
            /// </summary>
            bool grp_enable;
            bool grp_type;
            byte state_idx;
            byte grp_idx;
            public mcs_input_select Set;
            public mcs_input_select Trigger;
            public mcs_boolean TrigCanClear;
            public ushort[] hs_group;
            public mcs_grp_col(McsDevice Parent, byte StateIndex, ushort btn_position, string Description, ChangeOptions allow_desc_change, mcsTreeNode ParentNode, bool DimState, byte GroupIndex, bool allow_grp_edit, McsDevice MCS)
                : base(Parent, 0, StateIndex, Description, allow_desc_change, ParentNode)
            {

                lcl_mcs = MCS;
                // Default names count from one. Example: Description "State" with StateIndex 2
                // becomes "State 3".
                info.defaultName = Description + " " + (StateIndex + 1).ToString();
                Dim = DimState;
                state_idx = StateIndex;
                grp_idx = GroupIndex;
                Set = new mcs_input_select(parent, "Set", 21, new mcs_bool_func(isEnabled), 0);
                Trigger = new mcs_input_select(parent, "Trigger (Momentary)", 21, new mcs_bool_func(isEnabled), 1);
                TrigCanClear = new mcs_boolean("Allow Trigger to Cancel", "Cancel Allowed", "Cancel not allowed", img_checkyes, img_checkno, 0, false);
                TitleNode.Nodes.Add(Set.Node);
                TitleNode.Nodes.Add(Trigger.Node);
                Trigger.Node.Nodes.Add(TrigCanClear.Node);
                hs_group = new ushort[4];
                // Only states built with allow_grp_edit get an edit handler. mcs_grp_btn passes
                // false for state 0 and true for states 1 to 3.
                if (allow_grp_edit)
                {
                    group_edit_func = new ev_func(ev_group_edit);
                }
                // State 0 is the fixed "Off" state: it is enabled, and both disabling and renaming
                // are locked.
                if (state_idx == 0)
                {
                    info.defaultName = "Off";
                    enable = true;
                    inh_disable = true;
                    inh_rename = true;
                }
                // State 1 is also locked enabled, but unlike state 0 it can still be renamed.
                if (state_idx == 01)
                {
                    enable = true;
                    inh_disable = true;
                }
                lst_Summary.Add(Summary);
                lst_Clear.Add(new void_func(Clear));
                lst_Inputs.Add(Add_Inputs);
                // Because enable_changed points at populate, any change to this state's enable
                // rebuilds its node.
                enable_changed = new void_func(populate);
            }

            private void Add_Inputs()
            {

            }

            private void Clear()
            {
                // After the name and the four group entries are wiped, states 0 and 1 get their
                // locked-on enable back, while states 2 and 3 return to disabled.
                info.resetNameToDefault();
                for (byte i = 0; i < 4; i++)
                {
                    hs_group[i] = 0;
                }
                if (state_idx == 0 || state_idx == 1)
                {
                    enable = true;
                }
                else enable = false;

            }
            private void Summary(RichTextBox rtb)
            {
            }
            private void ev_group_edit(object sender, EventArgs e)
            {
                // The form receives the current array together with the group and state indices.
                // After the modal dialog closes, hs_group is replaced by the array the form
                // exposes, and the form is then disposed.
                frm_group_edit newform = new frm_group_edit(hs_group, grp_idx, state_idx, lcl_mcs);
                newform.ShowDialog();
                hs_group = newform.groups;
                newform.Dispose();
            }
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
                // The node is detached first, so it can either be reinserted at its indexed
                // position or left out.
                TitleNode.Remove();
                TitleNode.Text = info.fullName;
                // State 0 always shows its default name. State 1 shows its default name while the
                // owning button's group_type option is false, so a name typed for state 1 is reset
                // in that mode.
                if (state_idx == 0 || (state_idx == 1 && !lcl_mcs.GroupButtons[grp_idx].group_type.Option))
                {
                    info.resetNameToDefault();
                    TitleNode.Text = info.fullName;
                }


                // A state is visible only while its group is enabled; when grp_type is false, only
                // states 0 and 1 qualify. A visible state is inserted at index state_idx + 1 under
                // the button's title. Example: state 2 of an enabled group with type false stays
                // detached.
                if (grp_enable && (grp_type || state_idx < 2))
                {
                    node_ins(Parent_Node, TitleNode, state_idx + 1);

                }
                else TitleNode.Remove();


            }
            /// <summary>
            /// mcs_grp_btn.thread_pop calls this to hand the button's enable and type down before
            /// the rebuild.
            /// </summary>
            public void populate(bool GroupEnable, bool GroupType)
            {
                grp_enable = GroupEnable;
                grp_type = GroupType;
                populate();
            }
        }
        public class mcs_grp_btn : mcs_root
        {
            public mcs_grp_col[] states;
            public mcs_input_select trigger;
            int grp_idx;
            McsDevice lcl_mcs;
            public mcs_boolean group_type;
            public mcs_grp_btn(McsDevice Parent, int GroupIndex, ushort btn_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent, McsDevice MCS)
                : base(Parent, (mcs_bit)btn_position, GroupIndex, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
            {
                lcl_mcs = MCS;
                grp_idx = GroupIndex;
                lst_Summary.Add(Summary);
                lst_Clear.Add(new void_func(Clear));
                lst_Inputs.Add(Add_Inputs);
                // enable_changed and group_type.bool_changed both point at populate. Enabling the
                // button or switching its type therefore rebuilds the button and all four states.
                enable_changed = new void_func(populate);
                states = new mcs_grp_col[4];
                // State 0 is dimmed, keeps its description fixed and has no group editor. States 1
                // to 3 allow both renaming and group editing.
                states[0] = new mcs_grp_col(parent, 0, 0, "State", ChangeOptions.DenyChange, TitleNode, true, (byte)grp_idx, false, lcl_mcs);
                states[1] = new mcs_grp_col(parent, 1, 0, "State", ChangeOptions.AllowChange, TitleNode, false, (byte)grp_idx, true, lcl_mcs);
                for (byte i = 2; i < 4; i++)
                {
                    states[i] = new mcs_grp_col(parent, i, 0, "State", ChangeOptions.AllowChange, TitleNode, false, (byte)grp_idx, true, lcl_mcs);
                }
                group_type = new mcs_boolean("Button Type", "Advanced Multi-State", "Combo Button", (byte)enabled_idx, (byte)enabled_idx, 0, false);
                group_type.bool_changed = populate;
                trigger = new mcs_input_select(parent, "External Trigger(Momentary)", 21, new mcs_bool_func(isEnabled), 1);
            }

            private void Add_Inputs()
            {

            }
            private void Clear()
            {
                // Disables the button and restores its default name.
                enable = false;
                info.resetNameToDefault();
            }
            private void Summary(RichTextBox rtb)
            {
            }
            /// <summary>
            /// The type and trigger nodes are attached only while the button is enabled. Otherwise
            /// they are detached and the title moves under Dis_Parent_Node. The four states are
            /// repopulated in both cases, so disabling the button also detaches every state node.
            /// </summary>
            public void thread_pop(McsDevice mcs)
            {
                if (enable)
                {
                    Parent_Node.setAsParent(TitleNode);
                    TitleNode.setAsParent(group_type.Node);
                    TitleNode.setAsParent(trigger.Node);
                }
                else
                {
                    group_type.Node.Remove();
                    trigger.Node.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
                states[0].populate(enable, group_type.Option);
                states[1].populate(enable, group_type.Option);
                states[2].populate(enable, group_type.Option);
                states[3].populate(enable, group_type.Option);
            }

            public void populate()
            {
                // With no TreeView the rebuild runs on the calling thread. Otherwise Invoke moves
                // it onto the control's thread when the caller is on another one.
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke((MethodInvoker)delegate
                        {
                            thread_pop(lcl_mcs);
                        });
                    }
                    else
                    {
                        thread_pop(lcl_mcs);
                    }
                }
                else thread_pop(lcl_mcs);
            }
        }
    }
}
