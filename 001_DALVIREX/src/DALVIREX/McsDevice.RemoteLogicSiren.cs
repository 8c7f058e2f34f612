/*
 * Nested in McsDevice, these classes each build a group of settings, register clear and input
 * callbacks with lists held by mcs_root, and show or hide their tree nodes when enable changes.
 * The soft remote lists XAML layout files from a folder beside the executable. Whenever the chosen
 * layout changes, it reads that file through SoftRemoteXAMLReader, whose events fill a fixed table
 * of pages and buttons plus analog and CAN description lists and bit masks, and then it rebuilds
 * its "Buttons" tree. The setpoint, AND and OR classes wrap a source list or four input selectors,
 * and the siren class gathers a siren's inputs, tones, limits and flags and restores them to
 * defaults in Clear. The soft remote, setpoint, AND and OR classes all route tree changes through
 * populate, which runs thread_pop on the tree view's own thread when needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Soft_Remote_XAML_Reader;


namespace DALVIREX
{
    public partial class McsDevice
    {
        #region Types
        #region SoftRemote
        /// <summary>
        /// Holds the soft remote settings: the layout choice, dim, show, hide and toggle inputs,
        /// navigation inputs with eight "Goto Page" targets, and eight aux inputs whose labels can
        /// be set from the layout file.
        /// </summary>
        public class SoftRemoteControl : mcs_root
        {
            /// <summary>
            /// Option is an index into xml_files, because the constructor numbers each list item
            /// with the same index i that it uses for the file array.
            /// </summary>
            public mcs_list_select type;
            public mcs_input_select Illum, Show, Hide, ShowHide, NavNext, NavPrev;
            public mcs_input_select[] Aux, NavPageSel;
            public UInt16Setting[] NavPageNum;

            /// <summary>
            /// xml_files stays null when the folder is missing, so every use checks for null first.
            /// </summary>
            string xml_path;
            string[] xml_files;
            /// <summary>
            /// Sixteen page slots indexed by the page ID read from the file; Sr_xml_ButtonRead
            /// drops any page ID of 16 or more.
            /// </summary>
            mdt_page[] pages;
            byte[] btn_links;

            mcsTreeNode CtrlNode;
            mcsTreeNode NavNode;
            mcsTreeNode PageNode;
            mcsTreeNode AuxNode;
            /// <summary>
            /// These summaries and masks are rebuilt on every layout change, one entry and one bit
            /// per description read.
            /// </summary>
            List<string> AnalogSummary, CANSummary;
            ulong AnalogMask, CANMask;
            byte AuxMask;

            public SoftRemoteControl(McsDevice Parent, string Desc, int enabled_idx, int disabled_idx, mcsTreeNode NewParent) : base(Parent, 0, -1, Desc, ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
            {
                List<selectItems> things = new List<selectItems>();
                things.Clear();

                // The folder is "Files\SoftRemote" next to the running executable, so the list
                // depends on where the program is installed and not on the working directory.
                xml_path = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "Files", "SoftRemote");
                if (Directory.Exists(xml_path))
                {
                    // Only names that start with "MDT000" and end in ".xaml" are listed, and
                    // Directory.GetFiles does not promise any order. Each file's position in this
                    // array becomes its selection value.
                    xml_files = Directory.GetFiles(xml_path, "MDT000*.xaml");
                    if (xml_files != null)
                      for (int i = 0; i < xml_files.Length; i++)
                      {
                         string t = Path.GetFileName(xml_files[i]);
                         // The display name is the text after the first underscore in the file
                         // name, without the extension. If the name has no underscore, IndexOf
                         // returns -1 and the whole name is kept.
                         t = t.Substring(1 + t.IndexOf('_'));
                         // For example, "MDT0001_Patrol.xaml" is cut to "Patrol.xaml" and then
                         // shown as "Patrol".
                         things.Add(new selectItems(i, Path.GetFileNameWithoutExtension(t)));
                      }
                }

                PageNode = new mcsTreeNode("Buttons");
                NavNode = new mcsTreeNode("Navigation");
                CtrlNode = new mcsTreeNode("Control");
                AuxNode = new mcsTreeNode("Auxilliary");

                // Every slot is filled up front so the reset loop in Type_OnChange can index it
                // without null checks.
                pages = new mdt_page[16];
                for (byte i = 0; i < pages.Length; i++)
                    pages[i] = new mdt_page();

                btn_links = new byte[256];
                #region Inputs
                // inp_idx is read and then incremented on each use, so construction order sets
                // each child's position index.
                int inp_idx = 0;

                type = new mcs_list_select("Soft Remote Type", things, btn_x, inp_idx++);
                // Subscribing here means a new choice in the list reloads the pages, masks and
                // summaries from the selected file.
                type.OnChange += Type_OnChange;

                Illum = new mcs_input_select(parent, "Dim Illumination", btn_x, isEnabled, inp_idx++);

                Show = new mcs_input_select(parent, "Show Soft Remote", btn_x, isEnabled, inp_idx++);
                Hide = new mcs_input_select(parent, "Hide Soft Remote", btn_x, isEnabled, inp_idx++);
                ShowHide = new mcs_input_select(parent, "Toggle Soft Remote", btn_x, isEnabled, inp_idx++);
     
                NavNext = new mcs_input_select(parent, "Next Page", btn_x, isEnabled, inp_idx++);
                NavPrev = new mcs_input_select(parent, "Previous Page", btn_x, isEnabled, inp_idx++);

                Aux = new mcs_input_select[8];
                for (int i = 0; i < Aux.Length; i++)
                    Aux[i] = new mcs_input_select(parent, "Aux " + i.ToString(), btn_x, isEnabled, inp_idx++);
                NavPageSel = new mcs_input_select[8];
                NavPageNum = new UInt16Setting[8];
                for (int i = 0; i < NavPageSel.Length; i++)
                {
                    NavPageSel[i] = new mcs_input_select(parent, "Goto Page", btn_x, isEnabled, inp_idx++);
                    // Each number setting takes its own index, so the selectors and page numbers
                    // alternate in position. The range is 1 to 8.
                    NavPageNum[i] = new UInt16Setting("Page Number", 1, 8, "", 0, u16_edit.norm, inp_idx++);
                    // The page number node sits under its "Goto Page" node, so it moves with that
                    // node.
                    NavPageSel[i].Node.Nodes.Add(NavPageNum[i].Node);
                    // The number is constructed with 0, outside its 1 to 8 range, so the current
                    // value is set to 1 here.
                    NavPageNum[i].Limit = 1;
                }
                #endregion

                lst_Summary.Add(Summary);
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                // With populate as enable_changed, turning the control on or off attaches or
                // removes the child nodes.
                enable_changed = populate;

                #region Node Setup
                // Both lists must exist before the constructor's final call to Type_OnChange,
                // which clears them.
                AnalogSummary = new List<string>();
                CANSummary = new List<string>();

                // These group nodes are attached under TitleNode only by thread_pop when the
                // control is enabled.
                CtrlNode.Nodes.Add(Show.Node);
                CtrlNode.Nodes.Add(Hide.Node);
                CtrlNode.Nodes.Add(ShowHide.Node);

                NavNode.Nodes.Add(NavPrev.Node);
                NavNode.Nodes.Add(NavNext.Node);
                for (int i = 0; i < NavPageSel.Length; i++)
                    NavNode.Nodes.Add(NavPageSel[i].Node);

                for (int i = 0; i < Aux.Length; i++)
                    AuxNode.Nodes.Add(Aux[i].Node);
                #endregion

                // Loads whichever file the current selection points at. If no files were found,
                // the guard in Type_OnChange skips everything and PageNode stays empty.
                Type_OnChange(null, null);
            }
            public byte[] xmlbytes()
            {
                // Returns null when no files were listed, when the option is out of range, or when
                // the file has been removed since it was listed.
                if (xml_files != null && type.Option < xml_files.Length && File.Exists(xml_files[type.Option]))
                    return File.ReadAllBytes(xml_files[type.Option]);
                return null;
            }
            private void Type_OnChange(object sender, EventArgs e)
            {
                // When the selection is out of range nothing is reset, so the pages and masks from
                // the last good load remain.
                if (xml_files != null && type.Option < xml_files.Length)
                {
                    // Every page and button is cleared first, so entries missing from the new file
                    // do not carry over from the previous one.
                    for (int i = 0; i < pages.Length; i++)
                    {
                        pages[i].enabled = false;
                        pages[i].name = "";

                        for (int j = 0; j < pages[i].Buttons.Length; j++)
                        {
                            pages[i].Buttons[j].enabled = false;
                            pages[i].Buttons[j].name = "";
                        }
                    }

                    // Summaries and masks are reset for the same reason, because the read handlers
                    // only append and OR in bits.
                    AnalogSummary.Clear();
                    CANSummary.Clear();
                    AnalogMask = 0;
                    CANMask = 0;
                    AuxMask = 0;


                    // The handlers are attached before ReadStart. The code after ReadStart reads
                    // pages straight away, so it relies on the events being raised before
                    // ReadStart returns.
                    var sr_xml = new SoftRemoteXAMLReader(xml_files[type.Option]);
                    sr_xml.ButtonRead += Sr_xml_ButtonRead;
                    sr_xml.CANBitDescriptionRead += Sr_xml_CANBitDescriptionRead;
                    sr_xml.AnalogDescriptionRead += Sr_xml_AnalogDescriptionRead;
                    sr_xml.CustomCANBitDescriptionRead += Sr_xml_CustomCANBitDescriptionRead;
                    sr_xml.ReadStart();

                    // Rebuilt from scratch: each enabled page becomes one child holding a text
                    // node for each enabled button.
                    PageNode.Nodes.Clear();
                    for (int i = 0; i < pages.Length; i++)
                    {
                        if (pages[i].enabled)
                        {
                            mcsTreeNode temp = new mcsTreeNode(pages[i].name);
                            for(int j = 0; j < pages[i].Buttons.Length; j++)
                            {
                                if (pages[i].Buttons[j].enabled)
                                {
                                    // Each label is the button name followed, in brackets, by
                                    // names looked up in parent.can_hs through the button's stored
                                    // handset indexes.
                                    temp.Nodes.Add(pages[i].Buttons[j].name + " (" + parent.can_hs[pages[i].Buttons[j].HoldState].info.fullName + " " + parent.can_hs[pages[i].Buttons[j].hs_idx].btns[pages[i].Buttons[j].hs_idx].info.fullName + ")");
                                }
                            }
                            PageNode.Nodes.Add(temp);
                        }
                    }

                    // Re-applies the tree so the rebuilt page nodes appear if the control is
                    // enabled.
                    populate();

                }
            }
            private void Sr_xml_CustomCANBitDescriptionRead(object sender, CANBitDescriptionEventArgs e)
            {
               // Only IDs 0 to 7 map to an aux input; any larger ID is ignored.
               if ((byte)e.ID < Aux.Length)
               {
                  Aux[(byte)e.ID].Desc = e.Description;
                  Aux[(byte)e.ID].Refresh();
                  // For example, ID 3 relabels Aux[3] and sets bit 0x08 in AuxMask.
                  AuxMask |= (byte)(1 << (byte)e.ID);
               }
            }

            private void Sr_xml_AnalogDescriptionRead(object sender, AnalogDescriptionEventArgs e)
            {
                // Stored as the description with its units in brackets, such as "Oil Pressure
                // (psi)".
                AnalogSummary.Add(e.Description + " (" + e.Units + ")");
                // The shift is done in 64 bits, so IDs 0 to 63 each land on their own bit.
                ulong bit = 1UL << (byte)e.ID;
                AnalogMask |= bit;
            }
            private void Sr_xml_CANBitDescriptionRead(object sender, CANBitDescriptionEventArgs e)
            {
                CANSummary.Add(e.Description);
                // Same as the analog mask.
                ulong bit = 1UL << (byte)e.ID;
                CANMask |= bit;
            }
            /// <summary>
            /// Fills the page table from one button entry in the layout file.
            /// </summary>
            private void Sr_xml_ButtonRead(object sender, SoftRemoteButtonEventArgs e)
            {
                // A page ID of 0xF together with a button ID of 0xF is skipped; any other pair is
                // handled.
                if(e.Page.ID != 0xF || e.Button.ID != 0xF)
                {
                    if (e.Page.ID < pages.Length)
                    {
                        // A page is named by each of its buttons in turn, so the last button read
                        // sets the page name.
                        pages[e.Page.ID].enabled = true;
                        pages[e.Page.ID].name = e.Page.Name;
                        if (e.Button.ID < pages[e.Page.ID].Buttons.Length)
                        {
                            pages[e.Page.ID].Buttons[e.Button.ID].enabled = true;
                            pages[e.Page.ID].Buttons[e.Button.ID].name = e.Button.Name;
                            if ((byte)e.HandsetID != 0xFF || (byte)e.HandsetID != 0xFF)
                            {
                                // Both indexes come from the same handset ID and are later used to
                                // look up parent.can_hs when the button labels are built.
                                pages[e.Page.ID].Buttons[e.Button.ID].HoldState = (byte)e.HandsetID;
                                pages[e.Page.ID].Buttons[e.Button.ID].hs_idx = (byte)e.HandsetID;
                            }
                        }
                    }
                }
            }
            private void Add_Inputs()
            {
            }
            private void Clear()
            {
                // Only turns the control off; the selected layout and input choices are kept.
                enable = false;
            }
            /// <summary>
            /// Writes the bold title, the CAN descriptions one per line, a blank line, the analog
            /// descriptions, and then two more blank lines.
            /// </summary>
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb.AppendText("\n");
                    foreach (string v in CANSummary)
                        rtb.AppendText(v + "\n");

                    rtb.AppendText("\n");
                    foreach (string v in AnalogSummary)
                        rtb.AppendText(v + "\n");
                    rtb.AppendText("\n");

                    rtb.AppendText("\n");
                }
            }

            public void populate()
            {
                // A node outside any tree has no thread to marshal to, so thread_pop runs directly
                // in that case.
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        // Invoke blocks until thread_pop has finished on the tree view's thread.
                        // The return prevents a second run on the caller's thread.
                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); }));
                        return;
                    }
                    thread_pop();
                }
                else
                    thread_pop();
            }

            public void thread_pop()
            {
                // The title node stays under Parent_Node even when disabled; only its children are
                // added or removed.
                Parent_Node.setAsParent(TitleNode);
                if (enable)
                {
                    TitleNode.setAsParent(type.Node);
                    TitleNode.setAsParent(Illum.Node);
                    TitleNode.setAsParent(CtrlNode);
                    TitleNode.setAsParent(NavNode);
                    TitleNode.setAsParent(PageNode);
                    TitleNode.setAsParent(AuxNode);
                }
                else
                {
                    type.Node.Remove();
                    Illum.Node.Remove();
                    PageNode.Remove();
                    CtrlNode.Remove();
                    NavNode.Remove();
                    AuxNode.Remove();
                }
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Pairs a source list with a 16-bit value whose units and label follow the chosen source.
        /// </summary>
        public class mcs_setpoint : mcs_root
        {
            public UInt16Setting point;
            public mcs_list_select source;
            /// <summary>
            /// This initial value is replaced by the constructor's flag_position.
            /// </summary>
            public mcs_bit flag_pos = 0x0000;
            public mcs_setpoint(McsDevice Parent, byte ch_num, ushort flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent, List<selectItems> sources, int PosIndex, u16_edit editType) :
                base(Parent, 0, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)

            {
                source = new mcs_list_select("Setpoint Source", sources, enabled_idx, 0);
                source.OnChange += Source_OnChange;
                // The value can hold the full 0 to 0xFFFF range, and editType sets how it is
                // edited.
                point = new UInt16Setting("", 0, 0xFFFF, "", 0, editType, 1);

                flag_pos = (mcs_bit)flag_position;

                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                enable_changed = populate;
                // Sets where the title node sits among its siblings.
                TitleNode.PosIndex = PosIndex;
            }
            private void Source_OnChange(object sender, EventArgs e)
            {
                // Units come from the chosen item's detail text, and a source named "Speed" gives
                // the label "Speed SetPoint".
                point.units = source.selectedDetail;
                point.Desc = source.selectedName + " SetPoint";
            }

            public void Update(List<selectItems> NewSources)
            {
                // Replaces the choices offered in the source list.
                source.items = NewSources;
            }
            private void Add_Inputs()
            {
            }
            /// <summary>
            /// Disables the setpoint and zeroes its value.
            /// </summary>
            private void Clear()
            {
                enable = false;
                point.Limit = 0x0000;
            }
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    // Prints the value followed directly by the literal text "Units".
                    rtb_add(rtb, "\n\t Setpoint : " + point.Limit.ToString() + "Units", Color.Red, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }
            /// <summary>
            /// Same pattern as the soft remote: runs thread_pop on the tree view's thread when
            /// called from another thread.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); }));
                        return;
                    }
                    thread_pop();
                }
                else
                    thread_pop();
            }

            public void thread_pop()
            {
                // The title always goes under Parent_Node, while the source and value nodes are
                // added only when enabled.
                Parent_Node.setAsParent(TitleNode);
                if (enable)
                {

                    node_add(TitleNode, source.Node);
                    node_add(TitleNode, point.Node);
                }
                else
                {
                    point.Node.Remove();
                    source.Node.Remove();
                }
            }
        }
        /// <summary>
        /// Four input selectors labelled "AND Input 0" to "AND Input 3". flag_position is also
        /// passed to mcs_root as the control's own bit.
        /// </summary>
        public class mcs_and : mcs_root
        {
            public mcs_input_select[] src;
            public mcs_bit flag_pos = 0x0000;
            public mcs_and(McsDevice Parent, byte ch_num, ushort flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent) :
                base(Parent, (mcs_bit)flag_position, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)

            {
                src = new mcs_input_select[4];
                for (byte i = 0; i < src.Length; i++)
                    src[i] = new mcs_input_select(parent, "AND Input " + i.ToString(), 21, isEnabled, i);

                flag_pos = (mcs_bit)flag_position;

                lst_Summary.Add(Summary);
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                enable_changed = populate;
                
            }
            private void Add_Inputs()
            {
            }
            /// <summary>
            /// Disables the gate and sets all four inputs to SystemOn.
            /// </summary>
            private void Clear()
            {
                enable = false;
                for (byte i = 0; i < src.Length; i++)
                    src[i].InputBit = mcs_bit.SystemOn;
            }
            /// <summary>
            /// Lists each input's current node text under the bold title.
            /// </summary>
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    for (byte i = 0; i < src.Length; i++)
                        rtb_add(rtb, "\n\t" + src[i].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            /// <summary>
            /// Runs thread_pop on the tree view's thread when needed, as in the classes above.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); }));
                        return;
                    }
                    thread_pop();
                }
                else
                    thread_pop();
            }
            /// <summary>
            /// When enabled, the title goes under Parent_Node with its four inputs. When disabled,
            /// the inputs are removed and the title moves under Dis_Parent_Node, so it stays
            /// visible in the disabled group.
            /// </summary>
            public void thread_pop()
            {
                if (enable)
                {
                    Parent_Node.setAsParent(TitleNode);
                    foreach (mcs_input_select n in src)
                        TitleNode.setAsParent(n.Node);
                }
                else
                {
                    foreach (mcs_input_select n in src)
                        n.Node.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
        /// <summary>
        /// Same shape as mcs_and, with inputs labelled "OR Input 0" to "OR Input 3".
        /// </summary>
        public class OrGate : mcs_root
        {
            public mcs_input_select[] src;
            public mcs_bit flag_pos = 0x0000;
            public OrGate(McsDevice Parent, byte ch_num, ushort flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent) :
                base(Parent, (mcs_bit)flag_position, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)

            {

                src = new mcs_input_select[4];
                for (byte i = 0; i < src.Length; i++)
                    src[i] = new mcs_input_select(parent, "OR Input " + i.ToString(), 21, isEnabled, i);

                flag_pos = (mcs_bit)flag_position;

                lst_Summary.Add(Summary);
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                enable_changed = populate;
                
            }
            private void Add_Inputs()
            {
            }
            /// <summary>
            /// Disables the gate and sets all four inputs to mcs_bit.sys.
            /// </summary>
            private void Clear()
            {
                enable = false;
                for (byte i = 0; i < src.Length; i++)
                    src[i].InputBit = mcs_bit.sys;
            }
            /// <summary>
            /// Lists each input's current node text under the bold title.
            /// </summary>
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    for (byte i = 0; i < src.Length; i++)
                        rtb_add(rtb, "\n\t" + src[i].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            /// <summary>
            /// Runs thread_pop on the tree view's thread when needed.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new MethodInvoker(() => { thread_pop(); }));
                        return;
                    }
                    thread_pop();
                }
                else
                    thread_pop();
            }
            /// <summary>
            /// Same moves as mcs_and.thread_pop, except the inputs are attached with node_add.
            /// </summary>
            public void thread_pop()
            {
                if (enable)
                {
                    Parent_Node.setAsParent(TitleNode);
                    foreach (mcs_input_select n in src)
                        node_add(TitleNode, n.Node);
                }
                else
                {
                    foreach (mcs_input_select n in src)
                        n.Node.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
        public partial class mcs_siren : mcs_root
        {
            /// <summary>
            /// The siren's input selections, all of which Clear resets to mcs_bit.sys.
            /// </summary>
            public mcs_input_select Power1, Power2, Ignition, Inhibit1, Inhibit2, HornRingTransfer, PttEnable, radio, airhorn1, airhorn2, airhorn_en, test, city, double_time, intercom_en;
            public mcs_tone_select airhornTone1, airhornTone2;
            public UInt16Setting VLim, hrt_dtap_time;
            public mcs_boolean hrt_doubletaps, scroll_to_off, autostart, hrt_scrollonly, autoscroll, autoscroll_airhorn, bench, ext_sync;
            public mcs_tone_select[] tones;
            public UInt16Setting test_vol;

            /// <summary>
            /// Unlike the other classes here, this one uses notes.
            /// </summary>
            public mcs_siren(McsDevice Parent, string Desc, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, List<selectItems> mcsTones) :
                base(Parent, 0, -1, Desc, ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.UsesNotes)
            {
                int idx = 0;
                // Places the notes node first among the title's children.
                NotesNode.PosIndex = 0;

                Power1 = new mcs_input_select(parent, "Enable", 0x15, isEnabled, idx++);
                // Assigning populate to input_changed means that any change to this input re-runs
                // the tree layout; the same is done for the other inputs that set input_changed
                // below.
                Power1.input_changed = populate;
                Power2 = new mcs_input_select(parent, "Enable", 0x15, isEnabled, idx++);
                Power2.input_changed = populate;
                Inhibit1 = new mcs_input_select(parent, "Inhibit", 0x15, isEnabled, idx++);
                Inhibit1.input_changed = populate;
                Inhibit2 = new mcs_input_select(parent, "Inhibit", 0x15, isEnabled, idx++);
                Inhibit2.input_changed = populate;
                Ignition = new mcs_input_select(parent, "Ignition", 0x15, isEnabled, idx++);
                Ignition.input_changed = populate;
                // Range 7000 to 31000 labelled Volts, starting at 8000; Clear restores 8000.
                VLim = new UInt16Setting("Dropout Voltage", 7000, 31000, "Volts", 8000, u16_edit.millix, idx++);
                // Range 100 to 1500 ms, starting at 600; Clear restores 600.
                hrt_dtap_time = new UInt16Setting("Double Tap Time", 100, 1500, "mSecs", 600, u16_edit.norm, idx++);

                HornRingTransfer = new mcs_input_select(parent, "Horn Ring Transfer", 0x15, isEnabled, idx++);
                HornRingTransfer.input_changed = populate;

                // These three flags use fixed position indexes 0, 1 and 3 rather than idx, so idx
                // does not advance for them.
                hrt_scrollonly = new mcs_boolean("HRT Scroll Only", "Enabled", "Disabled", img_checkyes, img_checkno, 0, false);
                hrt_scrollonly.bool_changed = populate;
                hrt_doubletaps = new mcs_boolean("Taps To Start", "Double", "Single", 0x16, 0x16, 1, false);

                scroll_to_off = new mcs_boolean("HRT Scroll to Off", "Enabled", "Normal", 0x16, 0x16, 3, false);

                autostart = new mcs_boolean("Auto Start", "Enabled", "Disabled", img_checkyes, img_checkno, idx++, false);
                autostart.bool_changed = populate;

                autoscroll = new mcs_boolean("Auto Scroll", "Enabled", "Disabled", img_checkyes, img_checkno, idx++, false);
                autoscroll.bool_changed = populate;


                // Four main tones. The fourth constructor argument is true here and false for the
                // two airhorn tones.
                tones = new mcs_tone_select[4];
                for (int i = 0; i < 4; i++)
                {
                    // Each tone takes the next idx, so the tones sit in order after the flags
                    // above.
                    tones[i] = new mcs_tone_select(parent, TitleNode, "Tone " + i.ToString(), mcsTones, true, isEnabled, idx++);
                    tones[i].tone.Node.SelectedImageIndex = 21;
                    tones[i].tone.Node.ImageIndex = 21;
                }
                airhornTone1 = new mcs_tone_select(parent, TitleNode, "Airhorn Tone", mcsTones, false, isEnabled, idx++);
                airhornTone1.tone.Node.SelectedImageIndex = 21;
                airhornTone1.tone.Node.ImageIndex = 21;
                airhornTone2 = new mcs_tone_select(parent, TitleNode, "Airhorn 2nd Tone", mcsTones, false, isEnabled, idx++);
                airhornTone2.tone.Node.SelectedImageIndex = 21;
                airhornTone2.tone.Node.ImageIndex = 21;

                double_time = new mcs_input_select(parent, "Double Time", 0x15, isEnabled, idx++);
                PttEnable = new mcs_input_select(parent, "PTT Enable", 0x15, isEnabled, idx++);
                radio = new mcs_input_select(parent, "Radio Enable", 0x15, isEnabled, idx++);
                airhorn1 = new mcs_input_select(parent, "Air Horn", 0x15, isEnabled, idx++);
                airhorn1.input_changed = populate;
                airhorn2 = new mcs_input_select(parent, "Air Horn 2", 0x15, isEnabled, idx++);
                airhorn2.input_changed = populate;

                airhorn_en = new mcs_input_select(parent, "Independant Air Horn Enable", 0x15, isEnabled, idx++);
                city = new mcs_input_select(parent, "City Mode", 0x15, isEnabled, idx++);
                intercom_en = new mcs_input_select(parent, "Intercom (MCS-8-DI Only)", 0x15, isEnabled, idx++);
                test = new mcs_input_select(parent, "Test Mode", 0x15, isEnabled, idx++);

                //bits
                bench = new mcs_boolean("Bench Mode", "Enabled", "Disabled", 0x16, 0x16, idx++, false);
                ext_sync = new mcs_boolean("External Sync Output", "Enabled", "Disabled", 0x16, 0x16, idx++, false);
                autoscroll_airhorn = new mcs_boolean("Sound Airhorn On Scroll", "Enabled", "Disabled", img_checkyes, img_checkno, idx++, false);

                // Range 1 to 32, starting at 14, with position index 0; Clear restores 14.
                test_vol = new UInt16Setting("Test Volume", 1, 32, "", 14, u16_edit.norm, 0);

                lst_Summary.Add(Summary);
                lst_Clear.Add(Clear);
                lst_Inputs.Add(Add_Inputs);
                // Registers the summary, clear and input callbacks, and makes a change of enable
                // call populate.
                enable_changed = populate;

            }
            private void Add_Inputs()
            {
            }
            /// <summary>
            /// Restores every setting to its default: the control is disabled, inputs are set to
            /// mcs_bit.sys, flags are set to false, and the numbers go back to their constructor
            /// values.
            /// </summary>
            private void Clear()
            {
                enable = false;
                Power1.InputBit = mcs_bit.sys;
                Power2.InputBit = mcs_bit.sys;
                Ignition.InputBit = mcs_bit.sys;
                Inhibit1.InputBit = mcs_bit.sys;
                Inhibit2.InputBit = mcs_bit.sys;
                for (int i = 0; i < 4; i++)
                {
                    // Main tones reset to option 0 and their activate inputs to mcs_bit.sys.
                    tones[i].tone.Option = 0;
                    tones[i].activate.InputBit = mcs_bit.sys;
                }
                // Both airhorn tones reset to option 50 rather than 0.
                airhornTone1.tone.Option = 50;
                airhornTone2.tone.Option = 50;

                HornRingTransfer.InputBit = mcs_bit.sys;
                hrt_doubletaps.Option = false;
                hrt_scrollonly.Option = false;
                scroll_to_off.Option = false;
                PttEnable.InputBit = mcs_bit.sys;
                radio.InputBit = mcs_bit.sys;
                airhorn1.InputBit = mcs_bit.sys;
                airhorn2.InputBit = mcs_bit.sys;
                airhorn_en.InputBit = mcs_bit.sys;
                test.InputBit = mcs_bit.sys;
                city.InputBit = mcs_bit.sys;
                double_time.InputBit = mcs_bit.sys;
                intercom_en.InputBit = mcs_bit.sys;
                bench.Option = false;
                ext_sync.Option = false;
                autoscroll.Option = false;
                autostart.Option = false;
                autoscroll_airhorn.Option = false;
                // These match the defaults passed to the constructors: 8000, 600 and 14.
                VLim.Limit = 8000;
                hrt_dtap_time.Limit = 600;
                test_vol.Limit = 14;
            }
             

        }
        #endregion
        #endregion
    }
}
