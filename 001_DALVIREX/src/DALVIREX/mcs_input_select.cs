/*
 * Builds the right-click menu for choosing an input. It refreshes the parent's input list and adds
 * every enabled input item, either at the top level or inside nested submenus named by its
 * category path. Entries are coloured and given tooltips from their note, and the menu ends with
 * an invert or uninvert item chosen by the top bit of InputBit. Clicks on input entries go to
 * InputSelectClick with the input_item in Tag. A nested renderer recolours item text from the same
 * note codes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace DALVIREX
{
    partial class McsDevice
    {
        public partial class mcs_input_select
        {
            #region context_menus
            public void click_handler(object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {

                    // Refreshing first means the menu matches the current input list each time it
                    // opens.
                    parent.build_input_list();
                    ContextMenuStrip cms = new ContextMenuStrip();
                    if (cms != null)
                    {
                        foreach (input_item ii in parent.mcsd.inp_items)
                        {
                            if (ii.enabled)
                            {
                                // Items with no category path go straight onto the top level, in
                                // list order.
                                if ((ii.cat == null) || (ii.cat.Length < 1))
                                {
                                    ToolStripMenuItem mi = new ToolStripMenuItem(ii.description.Trim());
                                    mi.Tag = ii;
                                    mi.Click += InputSelectClick;
                                    cms.Items.Add(mi);
                                }
                                else
                                {
                                    ToolStripMenuItem parent_mi = new ToolStripMenuItem();
                                    int category_index = 0;
                                    ContextMenuStrip start = cms;
                                    // Walks the category path one level at a time, reusing a
                                    // submenu with matching text or creating it. For example, cat
                                    // {"Doors","Front"} puts the item under Doors > Front, and a
                                    // later item with the same path joins that submenu.
                                    while (category_index < ii.cat.Length)
                                    {
                                        bool found = false;
                                        int count = 0;
                                        if (category_index == 0)
                                        {
                                            // At the top level, only items that already have
                                            // submenu entries count as categories. A plain input
                                            // whose text equals a category name is not reused as
                                            // its submenu.
                                            while ((count < start.Items.Count) && !found)
                                            {
                                                if ((start.Items[count] as ToolStripMenuItem).DropDownItems.Count > 0)
                                                {
                                                    if (start.Items[count].Text == ii.cat[category_index])
                                                    {
                                                        found = true;
                                                        // Setting found ends the loop without incrementing,
                                                        // so count still indexes the match used below.
                                                        continue;
                                                    }
                                                }
                                                count++;
                                            }
                                            if (found)
                                            {
                                                parent_mi = (start.Items[count] as ToolStripMenuItem);
                                            }
                                            else
                                            {
                                                parent_mi = new ToolStripMenuItem(ii.cat[category_index]);
                                                start.Items.Add(parent_mi);
                                            }
                                        }
                                        else
                                        {
                                            while ((count < parent_mi.DropDownItems.Count) && !found)
                                            {
                                                if (parent_mi.DropDownItems.Count > 0)
                                                {
                                                    if (parent_mi.DropDownItems[count].Text == ii.cat[category_index])
                                                    {
                                                        found = true;
                                                        continue;
                                                    }
                                                }
                                                count++;
                                            }

                                            if (found)
                                            {
                                                parent_mi = (parent_mi.DropDownItems[count] as ToolStripMenuItem);
                                            }
                                            else
                                            {
                                                ToolStripMenuItem tmi = new ToolStripMenuItem(ii.cat[category_index]);
                                                parent_mi.DropDownItems.Add(tmi);
                                                parent_mi = tmi;
                                            }
                                        }
                                        category_index++;
                                    }
                                    ToolStripMenuItem child = new ToolStripMenuItem(ii.description.Trim());
                                    child.Tag = ii;
                                    child.Click += InputSelectClick;
                                    if (!string.IsNullOrEmpty(ii.note))
                                    {
                                        // A note starting with '!' paints the entry red, and one
                                        // starting with '*' paints it orange-red; any other note
                                        // uses the item's own colour. The tooltip drops all
                                        // leading '!' and '*' characters, so "!*Check wiring"
                                        // becomes "Check wiring".
                                        if (ii.note[0] == '!')
                                        {
                                            child.ForeColor = System.Drawing.Color.Red;
                                        }
                                        else if (ii.note[0] == '*')
                                        {
                                            child.ForeColor = System.Drawing.Color.OrangeRed;
                                        }
                                        else
                                        {
                                            child.ForeColor = ii.col;
                                        }
                                        child.ToolTipText = ii.note.TrimStart(new char[] { '!', '*' });
                                    }
                                    else
                                    {
                                        child.ForeColor = ii.col;
                                    }
                                    parent_mi.DropDownItems.Add(child);
                                }
                            }
                        }
                    }
                    // This "-" item always sits after the input entries and before the invert
                    // item.
                    cms.Items.Add(new ToolStripMenuItem("-"));

                    // Bit 15 (0x8000) of InputBit marks the input as inverted, so the menu offers
                    // the opposite action. Both labels use the same invert_click_handler.
                    if (((ushort)InputBit & 0x8000) > 0)
                    {
                        ToolStripMenuItem inv = new ToolStripMenuItem(str_uninvert);
                        inv.Click += invert_click_handler;
                        cms.Items.Add(inv);
                    }
                    else
                    {
                        ToolStripMenuItem inv = new ToolStripMenuItem(str_invert);
                        inv.Click += invert_click_handler;
                        cms.Items.Add(inv);
                    }
                    // The sender must be the TreeView itself, because the menu is shown relative
                    // to it.
                    cms.Show((TreeView)sender, new System.Drawing.Point(e.X, e.Y));
                }
            }
            private class mcsRenderer : ToolStripProfessionalRenderer
            {
                protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
                {
                    // Any item with a Tag is taken to hold an input_item. Notes starting with '!'
                    // give red, '*' gives orange-red, and any other non-empty note gives dark
                    // green. Untagged items and empty notes keep the default colour.
                    if (e.Item.Tag != null)
                    {
                        string note = (e.Item.Tag as input_item).note;
                        if ((note != null) && (note.Length > 0))
                        {
                            if (note[0] == '!')
                            {
                                e.TextColor = System.Drawing.Color.Red;
                            }
                            else if (note[0] == '*')
                            {
                                e.TextColor = System.Drawing.Color.OrangeRed;
                            }
                            else
                                e.TextColor = System.Drawing.Color.DarkGreen;
                        }
                    }

                    base.OnRenderItemText(e);
                }
            }
            #endregion

        }
    }
}
