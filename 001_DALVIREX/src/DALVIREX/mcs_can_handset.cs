/*
 * Manages the tree for a CAN handset: an enable flag, a style choice whose bit mask limits which
 * of the 16 buttons may stay enabled, a set of option inputs, and a branch of tsc page and setting
 * nodes. Every change ends in populate, which runs thread_pop on the tree control's thread. When
 * enabled, thread_pop hangs the full option branch under Parent_Node; otherwise it strips that
 * branch and moves the title under Dis_Parent_Node. In both cases it then repopulates each button
 * with the current enable and style mask. Clear returns every input and limit to its starting
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace DALVIREX
{
    public partial class McsDevice
    {
        public partial class mcs_can_handset : mcs_root
        {
            /// <summary>
            /// Acts only on a disabled handset, only on the Enter key, and only after the user
            /// confirms the dialog; an enabled handset ignores the key. Once enable is set, it runs
            /// the rename handler and fires enable_changed so listeners rebuild. It then selects
            /// the title node.
            /// </summary>
            private void keyPressed(object sender, KeyPressEventArgs e)
            {
                if (!isEnabled() && (e.KeyChar == '\r') && (System.Windows.Forms.MessageBox.Show("Enable Handset?", "Enable Handset", MessageBoxButtons.OKCancel) == DialogResult.OK))
                {

                    enable = true;
                    ev_rename(null, null);
                    if (enable_changed != null) enable_changed();
                    TitleNode.TreeView.SelectedNode = TitleNode;
                }
            }
            private void Add_Inputs()
            {
            }
            private void Clear()
            {
                enable = false;
                ClearBtns.InputBit = mcs_bit.sys;
                WalkStart.InputBit = mcs_bit.sys;
                Illum.InputBit = mcs_bit.sys;
                IllumInh.InputBit = mcs_bit.sys;
                Inhibit.InputBit = mcs_bit.sys;
                ClearAll.InputBit = mcs_bit.sys;
                Idle.Limit = 0;
                Idle_Inhibit.InputBit = mcs_bit.sys;
                Style.Option = 1;
                WalkInterval.Limit = 1500;
            }
            private void Style_OnChange(object sender, EventArgs e)
            {
                ushort handset_allow;
                // en_mask holds one 16-bit allow mask per style option, and bit i governs btns[i].
                // Example: with a mask of 0x00FF, buttons 0-7 keep their state and buttons 8-15
                // are disabled. A set bit does not re-enable a button.
                handset_allow = ch_info.en_mask[Style.Option];
                TreeViewFast tvx = parent.externalTree;
                // The nested update pair with level 5 encloses both the button changes and the
                // rebuild that follows them.
                tvx.BeginNestedUpdate(5);
                for (byte i = 0; i < 16; i++)
                {
                    if ((((1 << i) & handset_allow) == 0))
                    {
                        btns[i].enable = false;
                    }
                }
                populate();
                tvx.EndNestedUpdate(5);
            }
            private void thread_pop()
            {
                TreeViewFast tvx = parent.externalTree;
                tvx.BeginNestedUpdate(6);
                if (enable)
                {
                    Parent_Node.setAsParent(TitleNode);
                    TitleNode.setAsParent(Style.Node);
                    TitleNode.setAsParent(OptNode);
                    OptNode.setAsParent(ClearBtns.Node);
                    OptNode.setAsParent(ClearAll.Node);
                    OptNode.setAsParent(WalkStart.Node);
                    OptNode.setAsParent(WalkInterval.Node);
                    OptNode.setAsParent(Illum.Node);
                    OptNode.setAsParent(IllumInh.Node);
                    OptNode.setAsParent(Inhibit.Node);
                    OptNode.setAsParent(Idle.Node);
                    OptNode.setAsParent(Idle_Inhibit.Node);
                    // The tsc page and setting branch is attached only when handset_addr is 0.
                    if (handset_addr == 0)
                    {
                        OptNode.setAsParent(tscNode);
                        tscNode.setAsParent(tscPageSelect1.Node);
                        tscPageSelect1.Node.setAsParent(tscPage1.Node);
                        tscNode.setAsParent(tscPageSelect2.Node);
                        tscPageSelect2.Node.setAsParent(tscPage2.Node);
                        tscNode.setAsParent(tscPageSelect3.Node);
                        tscPageSelect3.Node.setAsParent(tscPage3.Node);
                        tscNode.setAsParent(tscPageSelect4.Node);
                        tscPageSelect4.Node.setAsParent(tscPage4.Node);
                        tscNode.setAsParent(tscVol.Node);
                        tscNode.setAsParent(tscBright.Node);
                        tscNode.setAsParent(tscDim.Node);
                        tscNode.setAsParent(tscVib.Node);
                    }
                    TitleNode.setAsParent(btns_dis);
                }
                else
                {
                    // Disabled path: the style, option and tsc branches and btns_dis are detached,
                    // and the title moves under Dis_Parent_Node.
                    Style.Node.Remove();
                    OptNode.Remove();
                    tscNode.Remove();

                    btns_dis.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }

                // Runs after either branch, so each button's node follows both the handset enable
                // and the mask of the selected style.
                foreach (mcs_can_btn ckbox in btns)
                {
                    ckbox.populate(enable, ch_info.en_mask[Style.Option]);
                }
                tvx.EndNestedUpdate(6);
            }
            public void populate()
            {
                // With no TreeView the nodes are not in a control yet, so they are built on the
                // calling thread. Otherwise Invoke runs thread_pop on the control's thread and
                // waits for it to finish.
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
        }
    }
}
