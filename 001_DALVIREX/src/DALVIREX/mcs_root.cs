/*
 * Defines the shared pieces behind each configurable item in the device tree. mcs_data keeps the
 * device's lists of inputs, input selects and node info, and hands out link references from one
 * counter. mcs_root ties a node_info name to a tree title node and manages enable state, colour,
 * dimming, renaming, notes and the right-click menu. Its changes are pushed to the node image and
 * text and to any input select that refers to its flag. mcs_input_select stores a 16-bit input
 * reference whose top bit marks NOT, and shows it as node text. It registers its Refresh in
 * McsDevice.lst_Refresh so the whole set can be redrawn after names change.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO.Compression;
using System.Collections.Generic;

namespace DALVIREX
{
    partial class McsDevice
    {
        /// <summary>
        /// Holds the device's input items, input selects and node info. Both add methods draw from
        /// the same counter, so link references are unique across selects and node info together.
        /// </summary>
        public class mcs_data
        {
            /// <summary>
            /// Starts at 0 and is increased by each inp_selects_Add and node_inf_Add. For example,
            /// a node info, then a select, then another node info receive 0, 1 and 2.
            /// </summary>
            private uint linkref_master;
            public List<input_item> inp_items;
            public List<mcs_input_select> inp_selects;
            public List<node_info> node_inf;

            public void inp_selects_Add(mcs_input_select item)
            {
                item.linkref = this.linkref_master;
                this.linkref_master++;
                this.inp_selects.Add(item);

            }

            public uint node_inf_Add(node_info item)
            {
                this.node_inf.Add(item);

                var current_linkref = this.linkref_master;

                this.linkref_master += 1;

                return current_linkref;
            }

            public mcs_data()
            {
                this.inp_items = new List<input_item>();
                this.inp_selects = new List<mcs_input_select>();
                this.node_inf = new List<node_info>();

            }

            /// <summary>
            /// Returns the description of the first input item whose location matches. A disabled
            /// item has the character U+0015 appended. When nothing matches, the result is U+0015
            /// followed by "Invalid".
            /// </summary>
            public string get_input_desc(mcs_bit input_num)
            {
                foreach (var lp in this.inp_items)
                {
                    if (lp.location == input_num)
                    {
                        if (lp.enabled)
                            return lp.description;
                        else
                            return lp.description + '\u0015';
                    }
                }
                return '\u0015' + "Invalid";
            }
        }

        /// <summary>
        /// A tree-backed configuration item. Setters that change state call update_node, which
        /// redraws the title node and then fires changed.
        /// </summary>
        public class mcs_root
        {
            public McsDevice parent;
            public node_info info;
            public mcsTreeNode Parent_Node;
            public mcsTreeNode Dis_Parent_Node;
            public mcsTreeNode TitleNode;
            public mcsTreeNode NotesNode;
            private int enabled_img_idx;
            private int disabled_img_idx;
            public ChangeOptions mod_desc;
            public string[] common_names;
            public ev_func group_edit_func;
            public bool inh_rename = false;
            public bool inh_disable = false;
            public bool inh_enable = false;
            public bool has_notes = false;
            public List<MenuItem> rightclick;

            /// <summary>
            /// Wired to info.nameChanged in both construction paths. It redraws this item's node
            /// and every input select that points at this item's flag.
            /// </summary>
            private void name_changed()
            {
                this.upd_t_node();
                this.upd_inp_selects();
            }

            /// <summary>
            /// Compares only the low 15 bits of each select's input, so an inverted reference still
            /// matches. For example, 0x8005 matches flag 0x0005. Selects with input 0 are skipped.
            /// </summary>
            private void upd_inp_selects()
            {
                //update input selects with this name
                if(this.parent!=null)
                {
                    this.parent.build_input_list();
                    foreach (mcs_input_select lp in this.parent.mcsd.inp_selects)
                    {
                        if (lp.InputBit != 0 && ((ushort)lp.InputBit & 0x7FFF) == (ushort)this.info.flag)
                        {
                            lp.Refresh();
                        }
                    }
                }
            }

            /// <summary>
            /// True only for items built by the colour-button constructor. It switches upd_t_node
            /// and the context menu to colour behaviour.
            /// </summary>
            private bool col_btn = false;
            private byte _colour;
            /// <summary>
            /// Index into the 64 colour swatches. Setting the value it already holds does nothing.
            /// </summary>
            public byte Colour
            {
                get { return this._colour; }
                set
                {
                    if (this._colour != value)
                    {
                        this._colour = value;
                        this.update_node();
                    }
                }
            }
            private byte _alt_color;
            public byte AltColour
            {
                get { return this._alt_color; }
                set
                {
                    if (this._alt_color != value)
                    {
                        this._alt_color = value;
                        this.update_node();
                    }
                }
            }

            private bool dim = false;

            public ushort Effects = 0;

            /// <summary>
            /// Selects the dimmed swatch block and adds " (Dimmed)" to the title text, but only for
            /// colour buttons.
            /// </summary>
            public bool Dim
            {
                get
                {
                    return this.dim;
                }

                set
                {
                    if(value!=this.dim)
                    {
                        this.dim = value;
                        this.update_node();
                    }
                }
            }

            private bool altDim = false;

            public bool AltDim
            {
                get
                {
                    return this.altDim;
                }

                set
                {
                    if (value != this.altDim)
                    {
                        this.altDim = value;
                        this.update_node();
                    }
                }
            }

            public void_func changed;
            public void_func enable_changed;

            private bool _enable;
            /// <summary>
            /// A real change refreshes the input selects that refer to this item, because their
            /// text depends on whether the input is enabled, and then redraws the node.
            /// </summary>
            public bool enable
            {
                get { return this._enable; }
                set
                {
                    if(value != this._enable)
                    {
                        this._enable = value;
                        this.upd_inp_selects();
                        this.update_node();
                    }
                }
            }

            public bool isEnabled()
            {
                return this._enable;
            }

            public string ret_desc()
            {
                return this.info.userName;
            }

            /// <summary>
            /// Shared setup for the general constructors. With a null Parent, no link reference is
            /// assigned. An index of -1 uses Desc unchanged; otherwise the 1-based index is
            /// appended, so "Output" with index 2 becomes "Output 3".
            /// </summary>
            public void init_root(McsDevice Parent, mcs_bit flag_loc, int index, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode EnParent, mcsTreeNode DisabledParent, NotesOption HasNotes)
            {
                this.parent = Parent;
                if (HasNotes == NotesOption.UsesNotes)
                    this.has_notes = true;
                //title node;
                this.TitleNode = new mcsTreeNode(this.title_click_handler, this.isEnabled, index);
                this.Parent_Node = EnParent;
                this.Dis_Parent_Node = DisabledParent;

                //node info
                this.info = new node_info(this.TitleNode);
                if(this.parent!=null)
                    this.info.LinkRef = this.parent.mcsd.node_inf_Add(this.info);
                this.info.nameChanged += this.name_changed;
                this.info.flag = flag_loc;

                this.mod_desc = allow_desc_change;
                if (index == -1)
                {
                    this.info.defaultName = Desc;
                }
                else
                {
                    this.info.defaultName = Desc + " " + (index + 1).ToString();
                }
                this.info.resetNameToDefault();

                if(this.has_notes)
                {
                    this.NotesNode = new mcsTreeNode(this.notes_click_handler, null, 0);
                    this.NotesNode.Text = "Notes";
                    this.NotesNode.SelectedImageIndex = img_pencil;
                    this.NotesNode.ImageIndex = img_pencil;
                }

                this.enabled_img_idx = enabled_idx;
                this.disabled_img_idx = disabled_idx;
                // The field is set to true so that the assignment to false goes through the
                // setter. The item then starts disabled with its disabled image drawn and its
                // selects refreshed.
                this._enable = true;
                this.enable = false;
            }

            public mcs_root(McsDevice Parent, mcs_bit flag_loc, int index, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode EnParent, mcsTreeNode DisabledParent, NotesOption HasNotes, bool hide_default)
            {
                this.init_root(Parent, flag_loc, index, Desc, allow_desc_change, enabled_idx, disabled_idx, EnParent, DisabledParent, HasNotes);
                this.info.hide_default = hide_default;
            }

            public mcs_root(McsDevice Parent, mcs_bit flag_loc, int index, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode EnParent, mcsTreeNode DisabledParent, NotesOption HasNotes)
            {
                this.init_root(Parent, flag_loc, index, Desc, allow_desc_change, enabled_idx, disabled_idx, EnParent, DisabledParent, HasNotes);
            }

            public mcs_root(McsDevice Parent, mcs_bit flag_loc, int index, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode EnParent, mcsTreeNode DisabledParent, NotesOption HasNotes, string[] CommonNames)
            {
                this.init_root(Parent, flag_loc, index, Desc, allow_desc_change, enabled_idx, disabled_idx, EnParent, DisabledParent, HasNotes);
                this.common_names = CommonNames;
            }

            /// <summary>
            /// Colour-button constructor. Parent is dereferenced here, so it must not be null.
            /// There is no separate disabled parent node. Both image indexes are btn_x because
            /// upd_t_node picks colour or btn_act_off images for these items.
            /// </summary>
            public mcs_root(McsDevice Parent, mcs_bit flag_loc, int ch_num, string Desc, ChangeOptions allow_desc_change, mcsTreeNode NewParent)
            {
                this.parent = Parent;
                //title node;
                this.TitleNode = new mcsTreeNode(this.title_click_handler, this.isEnabled, 0);
                this.Parent_Node = NewParent;
                this.Dis_Parent_Node = null;

                //node info
                this.info = new node_info(this.TitleNode);
                this.info.LinkRef = this.parent.mcsd.node_inf_Add(this.info);
                this.info.nameChanged += this.name_changed;
                this.info.flag = flag_loc;
                this.col_btn = true;
                this.mod_desc = allow_desc_change;
                if (ch_num == -1)
                {
                    this.info.userName = Desc;
                }
                else
                {
                    this.info.userName = Desc + " " + (ch_num + 1).ToString();
                }
                this.info.resetNameToDefault();

                this.enabled_img_idx = McsDevice.btn_x;
                this.disabled_img_idx = McsDevice.btn_x;
                this._enable = true;
                this.enable = false;
                // Set to 255 first so that assigning 48 counts as a change, which redraws the node
                // and fires changed.
                this._colour = 255;
                this.Colour = 48;

            }

            private delegate void SetUPDCallBack();

            /// <summary>
            /// When called off the UI thread, it queues itself on the tree's thread with
            /// BeginInvoke and returns at once. For a colour button the image is btn_col_idx +
            /// colour, plus 64 when dimmed. For example, with btn_col_idx 10, colour 48 and dim
            /// set, the image is 122.
            /// </summary>
            public void upd_t_node()
            {
                if (this.TitleNode.TreeView != null && this.TitleNode.TreeView.InvokeRequired)
                {
                    SetUPDCallBack d = new SetUPDCallBack(this.upd_t_node);
                    this.TitleNode.TreeView.BeginInvoke(d);
                }
                else
                {
                    string descr;
                    if (this.Dim == true)
                    {
                        descr = " (Dimmed)";
                    }
                    else
                    {
                        descr = "";
                    }

                    if (this.col_btn == true)
                    {
                        this.TitleNode.Text = this.info.fullName + descr;
                        if (this._enable == true)
                        {
                            this.TitleNode.SelectedImageIndex = McsDevice.btn_col_idx + this._colour;
                            this.TitleNode.ImageIndex = McsDevice.btn_col_idx + this._colour;
                            if (this.dim == true)
                            {
                                this.TitleNode.SelectedImageIndex = this.TitleNode.SelectedImageIndex + 64;
                                this.TitleNode.ImageIndex = this.TitleNode.ImageIndex + 64;
                            }
                        }
                        else
                        {
                            // A disabled colour button shows the "Act Off" icon whatever its
                            // colour.
                            this.TitleNode.SelectedImageIndex = McsDevice.btn_act_off;
                            this.TitleNode.ImageIndex = McsDevice.btn_act_off;
                        }
                    }
                    else
                    {
                        this.TitleNode.Text = this.info.fullName;
                        if (this._enable == true)
                        {
                            this.TitleNode.ImageIndex = this.enabled_img_idx;
                            this.TitleNode.SelectedImageIndex = this.enabled_img_idx;
                        }
                        else
                        {
                            this.TitleNode.ImageIndex = this.disabled_img_idx;
                            this.TitleNode.SelectedImageIndex = this.disabled_img_idx;
                        }
                    }
                }
            }
 

            public void update_node()
            {
                this.upd_t_node();
                if (this.changed != null)
                    this.changed();
            }

            /// <summary>
            /// Opens the colour dialog modally and then applies its result_idx and result_dim. Each
            /// property that differs triggers its own update_node.
            /// </summary>
            private void ev_colour(Object sender, EventArgs e)
            {
                frm_col dlg = new frm_col(this.Colour, this.dim);
                dlg.ShowDialog();
                this.Colour = dlg.result_idx;
                this.Dim = dlg.result_dim;
                dlg.Dispose();
            }

            /// <summary>
            /// After toggling, enabling offers the rename dialog when renaming is allowed, then the
            /// colour dialog for colour buttons. enable_changed fires whether the item was enabled
            /// or disabled.
            /// </summary>
            private void ev_enable(Object sender, EventArgs e)
            {
                this.enable = !this.enable;

                if (this.enable == true)
                {
                    if (this.mod_desc == ChangeOptions.AllowChange && this.inh_rename == false)
                        this.ev_rename(sender, e);
                    if (this.col_btn == true)
                        this.ev_colour(sender, e);
                }
                if (this.enable_changed != null)
                    this.enable_changed();
            }

            /// <summary>
            /// The node is redrawn and changed is fired only when renameNode returns true.
            /// </summary>
            public void ev_rename(Object sender, EventArgs e)
            {
                if (McsDevice.renameNode(this.TitleNode, this.info))
                {
                    this.update_node();
                }
            }
            /// <summary>
            /// Handles right clicks only. An enabled item offers disable, rename and colour
            /// entries, each unless inhibited or not applicable. A disabled item offers only
            /// Enable. Any extra items in rightclick are appended last, and the menu opens at the
            /// click point in the tree view.
            /// </summary>
            private void title_click_handler(Object o, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    ContextMenu m = new ContextMenu();
                    if (this.enable == true)
                    {
                        if (this.inh_disable == false)
                            m.MenuItems.Add("Disable", this.ev_enable);
                        if (this.mod_desc == ChangeOptions.AllowChange && this.inh_rename == false)
                            m.MenuItems.Add("Rename...", this.ev_rename);
                        if (this.col_btn == true)
                        {
                            m.MenuItems.Add("Change Colour...", this.ev_colour);
                            if (this.group_edit_func != null)
                                m.MenuItems.Add("Edit Grouped Buttons...", this.group_edit_func.Invoke);
                        }
                    }
                    else
                    {
                        if (this.inh_enable == false)
                            m.MenuItems.Add("Enable", this.ev_enable);
                    }
                    if (this.rightclick != null)
                    {
                        foreach (var lp in this.rightclick)
                        {
                            m.MenuItems.Add(lp);
                        }
                    }
                    m.Show(this.TitleNode.TreeView, new Point(e.X, e.Y));
                }
            }

            private void notes_click_handler(Object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    frm_edit fm = new frm_edit();
                    fm.edt_type = 1;
                    Rectangle rect = this.NotesNode.Bounds;
                    // Puts the notes editor 10 pixels to the right of the notes node. Node bounds
                    // are relative to the tree, so the active form's position is added, if a form
                    // is active.
                    rect.X += rect.Width + 10;
                    fm.Left = rect.X + (Form.ActiveForm?.Left ?? 0);
                    fm.Top = rect.Y + (Form.ActiveForm?.Top ?? 0);

                    fm.richTextBox1.Text = this.info.Notes;
                    fm.ShowDialog();
                    // Notes are kept only when the editor reports OK.
                    if (fm.ok_pressed == true)
                    {
                        this.info.Notes = fm.richTextBox1.Text;
                    }
                    fm.Dispose();
                }
            }
        }
        
        public partial class mcs_input_select
        {
            private McsDevice parent;
            private mcs_bit _input_bit;
            /// <summary>
            /// Bit 15 (0x8000) marks the input as inverted, and the low 15 bits give its location.
            /// A value of 0 means unassigned. Only a real change refreshes the text and fires
            /// input_changed.
            /// </summary>
            public mcs_bit InputBit
            {
                get
                {
                    return this._input_bit;
                }
                set
                {
                    if(this._input_bit != value)
                    {
                        this._input_bit = value;
                        this.Refresh();
                        if (this.input_changed != null)
                            this.input_changed();
                    }
                }
            }
            public mcsTreeNode Node;
            public string Desc;
            public mcs_bool_func owner_enable;

            const string str_uninvert = "Uninvert (Remove NOT)";
            const string str_invert = "Invert (NOT)";

            public void_func input_changed;
            public uint linkref;

            /// <summary>
            /// The field is preset to SystemOn before sys is assigned through the property, whose
            /// setter refreshes and notifies only when the value differs. Refresh is added to the
            /// static lst_Refresh list, which is shared by all device instances. A link reference
            /// is assigned only when Parent is not null.
            /// </summary>
            public mcs_input_select(McsDevice Parent, string NewDesc, int img_idx, mcs_bool_func ownerEnable, int PosIndex = 0)
            {
                this.parent = Parent;
                this.owner_enable = ownerEnable;
                this.Desc = NewDesc;
                this.Node = new mcsTreeNode(this.click_handler,null, PosIndex);
                this.Node.KeyPress += aKeyPress;
                this.Node.ImageIndex = img_idx;
                this.Node.SelectedImageIndex = img_idx;
                this._input_bit = mcs_bit.SystemOn;
                this.InputBit = mcs_bit.sys;
                McsDevice.lst_Refresh.Add(this.Refresh);
                if(this.parent!=null)
                    this.parent.mcsd.inp_selects_Add(this);
            }

            /// <summary>
            /// Does nothing without a parent. If the low 15 bits are zero, the text reads
            /// "Unassigned \ Always Off" even when bit 15 is set. Otherwise bit 15 adds "NOT "
            /// before the description, so 0x8003 shows "NOT " followed by input 3's description.
            /// </summary>
            public void Refresh()
            {
                if (this.parent != null)
                {
                    string new_text = "";

                    ushort st = (ushort)this._input_bit;
                    st &= 0x7fff;

                    if (st == 0)
                    {
                        new_text = "Unassigned \\ Always Off";
                    }
                    else
                    {
                        if (((ushort)this._input_bit & 0x8000) > 0)
                        {
                            new_text = "NOT ";
                        }

                        new_text = new_text + this.parent.mcsd.get_input_desc((mcs_bit)st);

                    }

                    McsDevice.safe_node_text(Node, this.Desc + ":     " + new_text);
                }
            }

            /// <summary>
            /// The clicked menu item's Tag must hold the input_item to select, and its location
            /// replaces the whole value, including bit 15.
            /// </summary>
            private void InputSelectClick(Object sender, EventArgs e)
            {
                input_item dit = (input_item)(((ToolStripMenuItem)sender).Tag);
                this.InputBit = dit.location;
            }

            /// <summary>
            /// Clears bit 15 when the item reads "Uninvert (Remove NOT)" or the raw value is below
            /// 2, so 0 and 1 are never inverted. Otherwise it sets the bit, so 0x0005 becomes
            /// 0x8005.
            /// </summary>
            public void invert_click_handler(Object sender, EventArgs e)
            {
                var item = ((ToolStripMenuItem)sender);
                ushort st = (ushort)this.InputBit;
                if (item.Text == str_uninvert || st < 2)
                {
                    st = (ushort)(st & 0x7fff);
                }
                else
                {
                    st = (ushort)(st | 0x8000);
                }
                this.InputBit = (mcs_bit)st;
            }


            /// <summary>
            /// Pressing Enter acts like a right click at the node's top-left corner, so the
            /// keyboard opens the same handler as the mouse.
            /// </summary>
            private void aKeyPress(Object o, KeyPressEventArgs e)
            {
                if (e.KeyChar == '\r')
                {
                    TreeNodeMouseClickEventArgs e0 = new TreeNodeMouseClickEventArgs(this.Node, MouseButtons.Right, 1, this.Node.Bounds.X, this.Node.Bounds.Y);
                    this.click_handler(o, e0);
                }
            }
        }
    }
}
