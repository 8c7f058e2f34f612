/*
 * Builds the configuration tree entries for system settings, simple handset buttons, CAN handset
 * buttons with their colour states, and CAN handsets. Each class registers its Clear, Summary and
 * input callbacks in lists held by its base class, and rebuilds its own tree branch through
 * populate, which moves thread_pop onto the tree view's UI thread when needed. A CAN button's mode
 * byte decides which child nodes it shows and whether it hangs under its handset or under that
 * handset's unused-buttons node. The handset passes its own populate as every button's
 * enable_changed, so a change to any button reattaches the whole handset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DALVIREX
{
	public partial class McsDevice
	{
		public partial class mcs_system : mcs_root
		{
			void title_click_handler(object sender, TreeNodeMouseClickEventArgs e)
			{
				if (e.Button == MouseButtons.Right)
				{
					// The settings dialog is modal and edits the parent device directly; only
					// after it closes is the tree re-enabled or locked, following the possibly
					// changed EditInhibit flag, and then repainted.
					frm_system newForm= new frm_system(parent);
					newForm.ShowDialog();
					newForm.Dispose();
                    TitleNode.TreeView.Enabled = !(parent.system.EditInhibit);
                    TitleNode.TreeView.Invalidate();
                }
			}

			void Add_Inputs()
			{
			}

			/// <summary>
			/// Restores defaults: sleep off (IdleTime 0), no wake sources, editing and upload
			/// allowed, and audio option index 0.
			/// </summary>
			void Clear()
			{
				IdleTime=0;
				AwakeOpt=0;
				EditInhibit = false;
				UploadInhibit = false;
				audOpts.Option = 0;
			}

			/// <summary>
			/// Appends nothing when the section is disabled; otherwise writes a bold heading
			/// followed by tab-indented lines, ending with a blank line so the next section's
			/// summary starts apart.
			/// </summary>
			void Summary(RichTextBox rtb)
			{
				if (enable)
				{
					rtb_add(rtb, "System Settings\n", Color.Black, "Tahoma", FontStyle.Bold, 9);
					if (EditInhibit)
					{
						rtb_add(rtb, "\tEdit Inhibited.\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
					}
					else
					{
						rtb_add(rtb, "\tEdit Allowed.\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
					}
					rtb_add(rtb, "\tDefault Audio Frequency: " + audOpts.selectedDetail + " .\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
					// An IdleTime of zero means sleep is off, so the idle and wake lists are only
					// printed when a timeout is set.
					if (IdleTime == 0)
					{
						rtb_add(rtb, "\tSleep Mode not Enabled.\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
					}
					else
					{
						rtb_add(rtb, "\tIdle Time before Sleeping: ", Color.Black, "Tahoma", FontStyle.Regular, 8);
						// IdleTime is in seconds; for example 3725 is shown as "3725 Seconds
						// (1h:2m:5s)".
						TimeSpan t = TimeSpan.FromSeconds(IdleTime);
						var answer = string.Format(" ({0}h:{1}m:{2}s)", t.Hours, t.Minutes, t.Seconds);
						rtb_add(rtb, IdleTime.ToString() + " Seconds " + answer, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t The following will reset the Idle Timer:", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Active Timers", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Active Outputs", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Active Combination Buttons", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Active Gateway Module", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Active Siren Module", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Active Cooling Fan", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t The following will wake up the system:", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Legacy Handsets", Color.Black, "Tahoma", FontStyle.Regular, 8);
						rtb_add(rtb, "\n\t\t Active CAN Handset Buttons", Color.Black, "Tahoma", FontStyle.Regular, 8);

						// AwakeOpt is a bit mask of extra wake sources: bits 0 to 11 each select
						// the digital input at the same position in DigitalIo.inp_pos, and bit 12
						// (4096) selects vehicle CAN.
						if (AwakeOpt > 0)
						{
							for (byte i = 0; i < 12; i++)
							{
								// For example AwakeOpt 0x1005 lists input 0, input 2 and then
								// Vehicle CAN.
								if ((AwakeOpt & (1 << i)) > 0)
								{
									string aname = parent.DigitalIo.inp_pos[i].info.fullName;
									if (parent.DigitalIo.inp_pos[i].activeLow)
										aname += " (Active Low)";
									rtb_add(rtb, "\n\t\t " + aname, Color.Blue, "Tahoma", FontStyle.Regular, 8);
								}
							}

							if ((AwakeOpt & 4096) > 0)
							{
								rtb_add(rtb, "\n\t\t Vehicle CAN", Color.Blue, "Tahoma", FontStyle.Regular, 8);
							}
						}
					}
					rtb.AppendText("\n");
					rtb.AppendText("\n");
				}
			}

			/// <summary>
			/// When the node is not yet in a tree, or the caller is already on the UI thread, the
			/// rebuild runs directly; otherwise Invoke blocks until the UI thread has finished it.
			/// </summary>
			public void populate()
			{
				if (TitleNode.TreeView != null)
				{
					if (TitleNode.TreeView.InvokeRequired)
					{
						TitleNode.TreeView.Invoke((MethodInvoker)delegate ()
						{
							thread_pop();
						});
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

			public void thread_pop()
			{
				// Reattaches this section and rebuilds its children in a fixed order: the
				// status-enable node, the telemetry options node with its 16 entries, and the
				// audio option.
				Parent_Node.setAsParent(TitleNode);

				TitleNode.setAsParent(teleStatEn.Node);

				// The 16 status entries are only shown while their enable option is set; when it
				// is cleared they are taken out of the tree but keep their objects and values.
				if (teleStatEn.Option)
				{
					for (int i = 0; i < 16; i++)
					{
						teleStatEn.Node.setAsParent(teleStat[i].Node);
					}
				}
				else
				{
					for (int i = 0; i < 16; i++)
					{
						teleStat[i].Node.Remove();
					}
				}

				TitleNode.setAsParent(teleNode);
				for (int i = 0; i < 16; i++)
				{
					teleNode.setAsParent(teleOpts[i].Node);
				}

				TitleNode.setAsParent(audOpts.Node);
			}
		}

		/// <summary>
		/// A plain on/off handset button: its state is just the enable flag and its name, and its
		/// tree node is always placed under the parent node.
		/// </summary>
		public class mcs_handset_btn : mcs_root
		{
			public mcs_bit flag_pos;
			int channel;
			public mcs_handset_btn(McsDevice Parent, int ch_num, UInt16 flag_position,
				string Desc, ChangeOptions allow_desc_change,
				int enabled_idx, int disabled_idx,
				mcsTreeNode NewParent, string[] CommonNames)
				: base(Parent, (mcs_bit)flag_position, ch_num, Desc, allow_desc_change,
					enabled_idx, disabled_idx,
					NewParent, null, NotesOption.NoNotes, CommonNames)
			{
				channel = ch_num;
				// The same flag position is also passed to the base constructor as the button's
				// bit.
				flag_pos = (mcs_bit)flag_position;

				// Registering in the base lists lets the device clear, summarise and gather inputs
				// from every item without knowing its type.
				lst_Summary.Add(Summary);
				lst_Clear.Add(Clear);
				lst_Inputs.Add(Add_Inputs);

				// Toggling enable rebuilds only this button's node.
				enable_changed = populate;
			}

			void Add_Inputs()
			{
			}

			/// <summary>
			/// Clearing disables the button and puts back its default name.
			/// </summary>
			void Clear()
			{
				enable = false;   //Handset Button
				info.resetNameToDefault();
			}

			void Summary(RichTextBox rtb)
			{
				// Disabled buttons leave nothing in the summary; enabled ones print their full
				// name and a blank line.
				if (enable)
				{
					rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
					rtb_add(rtb, "\n\n", Color.Black, "Tahoma", FontStyle.Regular, 8);
				}
			}

			public void populate()
			{
				if (TitleNode.TreeView != null)
				{
					if (TitleNode.TreeView.InvokeRequired)
					{
						TitleNode.TreeView.Invoke((MethodInvoker)delegate ()
						{
							thread_pop();
						});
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

			public void thread_pop()
			{
				Parent_Node.setAsParent(TitleNode);
			}
		}

		/// <summary>
		/// One colour choice (palette index plus a dimmed flag) for a button state, shown as a tree
		/// node whose icon is the chosen colour.
		/// </summary>
		public class mcs_btn_col
		{
			mcsTreeNode Parent_Node;
			public mcsTreeNode Node;
			string Desc;
			byte _colour;
			public byte Colour
			{
				get { return _colour; }
				set {
					// The setter only refreshes the node when the value actually changes, so
					// setting the same colour again does not fire changed.
					if (_colour != value)
					{
						_colour = value;
						update_node();
					}
				}
			}
			/// <summary>
			/// Called at the end of every node refresh; left null, nothing is notified.
			/// </summary>
			public void_func changed;
			Boolean _dim;
			public Boolean Dim
			{
				get { return _dim; }
				set {
					if (value != _dim)
					{
						_dim = value;
						update_node();
					}
				}
			}

			public mcs_btn_col(string Description, mcsTreeNode ParentNode, bool DimState, int PosIndex)
			{
				// The node must exist and Desc must be set before Dim is assigned, because a
				// changed Dim calls update_node, which writes to Node and reads Desc.
				Node = new mcsTreeNode(click_handler, null, PosIndex);
				Node.KeyPress = aKeyPress;
				Desc = Description;
				Dim = DimState;
				Parent_Node = ParentNode;
				// Starting _colour at 255 makes the assignment of 48 a real change, so update_node
				// runs once even when DimState is false and the Dim setter skipped it.
				_colour = 255;
				Colour = 48;
			}

			void aKeyPress(object sender, KeyPressEventArgs e)
			{
				// Enter (char 13) is treated as a right-click at the node's own position, opening
				// the same colour dialog from the keyboard.
				if (e.KeyChar == 13)
				{
					TreeNodeMouseClickEventArgs tnmce = new TreeNodeMouseClickEventArgs(Node, MouseButtons.Right, 1, Node.Bounds.X, Node.Bounds.Y);
					click_handler(sender, tnmce);
				}
			}

			void ev_colour(object sender, EventArgs e)
			{
				// The dialog opens with the current colour and dim state; after it closes both
				// results are written back through the setters, so the node only refreshes if
				// something differs.
				frm_col colourForm = new frm_col(Colour, _dim);
				colourForm.ShowDialog();
				Colour = colourForm.result_idx;
				Dim = colourForm.result_dim;
				colourForm.Dispose();
			}

			public void click_handler(object sender, TreeNodeMouseClickEventArgs e)
			{
				if (e.Button == MouseButtons.Right)
				{
					ev_colour(null, null);
				}
			}

			/// <summary>
			/// Builds the label from the description plus " (Dimmed)" and picks the icon from the
			/// colour image block.
			/// </summary>
			public void update_node()
			{
				string text = "";
				if (Dim)
				{
					text += " (Dimmed)";
				}

				Node.Text = Desc + text;
				// Icon index is the block start plus the palette index, with dimmed icons 64
				// entries further on; for example colour 48 dimmed gives btn_col_idx + 112.
				Node.SelectedImageIndex = DALVIREX.McsDevice.btn_col_idx + _colour;
				Node.ImageIndex = DALVIREX.McsDevice.btn_col_idx + _colour;
				if (_dim)
				{
					Node.SelectedImageIndex += 64;
					Node.ImageIndex += 64;
				}

				changed?.Invoke();
			}
		}

		/// <summary>
		/// A configurable CAN handset button: enable flag, mode byte, off/on colours, indicator
		/// inputs and two alternate colour states under an Advanced node.
		/// </summary>
		public class mcs_can_btn : mcs_root
		{
			/// <summary>
			/// Each bit position is the base passed in plus the channel number, so button 3 with a
			/// btn_position base of 100 uses bit 103.
			/// </summary>
			public mcs_bit btn_pos;
			public mcs_bit dbl_pos;
			public mcs_bit long_pos;
			/// <summary>
			/// The low nibble holds the mode: 0 momentary, 4 latching, 5 latching with double
			/// click, 6 latching with long hold, 8 to 15 control button for group button 0 to 7.
			/// Mode changes keep the high nibble.
			/// </summary>
			public byte mode8;

			public const byte btn_mode_simple = 0x80;
			public const byte btn_mode_momentary = 0x00;
			public const byte btn_mode_latch = 0x04;
			public const byte btn_mode_group = 0x08;

			public mcs_input_select indOn;
			public mcs_input_select ind1;
			public mcs_input_select ind2;


			public mcs_btn_col off_state;
			public mcs_btn_col on_state;
			public mcs_btn_col alt1;
			public mcs_btn_col alt2;


			mcsTreeNode advancedNode;
			private int handset_idx;
			private int idx;
			private ushort btn_en_mask;
			bool handset_en;

			public mcs_can_btn(McsDevice Parent, int Handset, int ch_num, UInt16 btn_position, UInt16 long_position, UInt16 dbl_position,
				string Desc, ChangeOptions allow_desc_change,
				int enabled_idx, int disabled_idx,
				mcsTreeNode NewParent, mcsTreeNode DisParent, void_func hs_pop, string[] CommonNames)
				: base(Parent, (mcs_bit)(btn_position + ch_num), ch_num, Desc, allow_desc_change,
					enabled_idx, disabled_idx,
					NewParent, DisParent, NotesOption.NoNotes, CommonNames)
			{
				// The base title handlers are replaced so right-click and Enter open this button's
				// mode menu.
				TitleNode.Click = title_mode_click_handler;
				TitleNode.KeyPress = aKeyPress;

				handset_idx = Handset;
				idx = ch_num;
				btn_pos = (mcs_bit)(btn_position + ch_num);
				dbl_pos = (mcs_bit)(dbl_position + ch_num);
				long_pos = (mcs_bit)(long_position + ch_num);

				lst_Clear.Add(Clear);
				lst_Inputs.Add(Add_Inputs);

				enable_changed = hs_pop;

				// Off defaults to dimmed and On to undimmed; the numbers after the flags give the
				// order of the children under the title node.
				off_state = new mcs_btn_col("Off", TitleNode, true, 0);
				on_state = new mcs_btn_col("On", TitleNode, false, 3);
				indOn = new mcs_input_select(parent, "Indicator Input", 0, isEnabled, 0);
				// By default the On indicator follows this button's own bit.
				indOn.InputBit = btn_pos;


				// The Advanced subtree with both alternate colours and their indicators is built
				// once here; thread_pop only attaches or detaches advancedNode as a whole.
				advancedNode = new mcsTreeNode("Advanced", img_adv, img_adv);
				advancedNode.PosIndex = 1;

				alt1 = new mcs_btn_col("Alternate 1", TitleNode, false, 0);
				ind1 = new mcs_input_select(parent, "Indicator Input", 0, isEnabled, 0);
				// The alternate indicators default to mcs_bit.sys, the same value Clear puts back.
				ind1.InputBit = mcs_bit.sys;
				alt2 = new mcs_btn_col("Alternate 2", TitleNode, false, 1);
				ind2 = new mcs_input_select(parent, "Indicator Input", 0, isEnabled, 0);
				ind2.InputBit = mcs_bit.sys;

				advancedNode.Nodes.Add(alt1.Node);
				alt1.Node.Nodes.Add(ind1.Node);
				advancedNode.Nodes.Add(alt2.Node);
				alt2.Node.Nodes.Add(ind2.Node);
			}


			/// <summary>
			/// Opens the rename dialog just to the right of the title node, offset by the active
			/// form's position, or at 10,10 when no form is active.
			/// </summary>
			void rename()
			{
				Rectangle rect = TitleNode.Bounds;
				rect.X += rect.Width + 10;

				frm_edit renForm = new frm_edit();
				// In a MaskedTextBox each 'a' is an optional letter or digit, so this allows up to
				// 32 characters; trailing padding spaces are trimmed from the stored name first.
				renForm.maskedTextBox1.Mask = new string('a', 32);
				renForm.maskedTextBox1.Text = info.userName.TrimEnd(' ');
				renForm.ChoiceBox.Text = info.userName.TrimEnd(' ');
				renForm.ChoiceBox.Items.Clear();

				if (parent.btn_names != null)
				{
					// The drop-down is prefilled with the device's list of common button names
					// when it has one.
					renForm.ChoiceBox.Items.AddRange(parent.btn_names);
				}

				renForm.maskedTextBox1.PromptChar = ' ';
				if (Form.ActiveForm != null)
				{
					renForm.Left = rect.X + Form.ActiveForm.Left;
					renForm.Top = rect.Y + Form.ActiveForm.Top;
				}
				else
				{
					renForm.Left = 10;
					renForm.Top = 10;
				}
				renForm.Text = "Edit Description for " + info.defaultName.TrimEnd();
				renForm.edt_type = 2;
				renForm.ShowDialog();
				// The new name is taken from the choice box, and only when the dialog was closed
				// with OK; cancelling leaves the name as it was.
				if (renForm.ok_pressed)
				{
					info.userName = renForm.ChoiceBox.Text;
					update_node();
				}
				renForm.Dispose();
			}

			/// <summary>
			/// Runs after any change of enable or mode from the menu, in this order: prompt for a
			/// name the first time an unnamed button is enabled, rebuild the handset branch, select
			/// this node, rebuild the device input list, then refresh each input selector whose
			/// input bit is non-zero and equal to this button's info.flag, so their displayed names
			/// stay current.
			/// </summary>
			void can_btn_modified()
			{
				if ((info.isUserNameSet == false) && (enable))
				{
					rename();
				}

				enable_changed?.Invoke();

				if (isEnabled())
				{
					TitleNode.TreeView.SelectedNode = TitleNode;
				}

				parent.build_input_list();

				foreach (mcs_input_select inp_sel in parent.mcsd.inp_selects)
				{
					if ((inp_sel.InputBit != 0) && (inp_sel.InputBit == info.flag))
						inp_sel.Refresh();
				}
			}

			/// <summary>
			/// Builds one mode menu item, ticked when the button is enabled and its low nibble
			/// equals Value; for example mode8 0x85 ticks "Latching &amp; Double Click" (5).
			/// </summary>
			MenuItem add_btn_mode(string Description, byte Value)
			{
				MenuItem md = new MenuItem(Description);
				if (((mode8 & 0xF) == Value) && (enable))
				{
					md.Checked = true;
				}
				md.Click += (a_sender, eventArgs) =>
				{
					// Choosing any mode also enables the button.
					enable = true;
					mode8 &= 0xF0;
					mode8 |= Value;

					can_btn_modified();
				};
				return md;
			}

			void aKeyPress(object sender, KeyPressEventArgs e)
			{
				if (e.KeyChar == 13)
				{
					TreeNodeMouseClickEventArgs tnmce = new TreeNodeMouseClickEventArgs(TitleNode, MouseButtons.Right, 1, TitleNode.Bounds.X, TitleNode.Bounds.Y);
					title_mode_click_handler(sender, tnmce);
				}
			}

			void title_mode_click_handler(object sender, TreeNodeMouseClickEventArgs e)
			{
				if (e.Button == MouseButtons.Right)
				{
					// The menu is rebuilt on every right-click, so it reflects the current enable
					// state, mode, enabled group buttons and handset list.
					ContextMenu contextMenu1 = new ContextMenu();
					MenuItem menuItem;

					if (enable)
					{
						menuItem = new MenuItem("Disable");
						menuItem.Click += (a_sender, eventArgs) =>
						{
							enable = false;
							can_btn_modified();
						};
						contextMenu1.MenuItems.Add(menuItem);
					}
					contextMenu1.MenuItems.Add(add_btn_mode("Momentary", btn_mode_momentary));
					contextMenu1.MenuItems.Add(add_btn_mode("Latching", btn_mode_latch));
					contextMenu1.MenuItems.Add(add_btn_mode("Latching & Double Click", btn_mode_latch + 1));
					contextMenu1.MenuItems.Add(add_btn_mode("Latching & Long Hold", btn_mode_latch + 2));
					bool complete = true;
					bool any = false;
					// Only enabled group buttons get an entry; the complete flag makes exactly one
					// separator appear before the first of them, and the group index i is added to
					// btn_mode_group to form the mode value.
					for (byte i = 0; i < 8; i++)
					{
						if ((parent.GroupButtons != null) && (parent.GroupButtons[i].enable))
						{
							if (complete)
							{
								complete = false;
								contextMenu1.MenuItems.Add("-");
							}
							contextMenu1.MenuItems.Add(add_btn_mode("Control Button for " + parent.GroupButtons[i].info.fullName, (byte)(btn_mode_group + i)));
							any = true;
						}
					}

					// Group control buttons get no Rename entry, matching thread_pop, which shows
					// them greyed out with no children.
					if (((mode8 & 8) == 0) && (enable))
					{
						if (any)
						{
							contextMenu1.MenuItems.Add("-");
							any = false;
						}
						menuItem = new MenuItem("Rename");
						menuItem.Click += (a_sender, eventArgs) =>
						{
							rename();
						};
						contextMenu1.MenuItems.Add(menuItem);
					}

					if (enable)
					{
						contextMenu1.MenuItems.Add("-");

						menuItem = new MenuItem("Swap");

						// The Swap submenu lists every button of every CAN handset except this
						// one; each item's Tag carries both handset and button indices for the
						// click handler.
						for (int hs = 0; hs < parent.can_hs.Length; hs++)
						{
							MenuItem hsmi = new MenuItem(parent.can_hs[hs].info.fullName);

							for (int btn = 0; btn < parent.can_hs[hs].btns.Length; btn++)
							{
								if ((hs != handset_idx) || (btn != idx))
								{
									MenuItem btnmi = new MenuItem(parent.can_hs[hs].btns[btn].info.fullName);
									swaps tt = new swaps((byte)handset_idx, (byte)idx, (byte)hs, (byte)btn);
									btnmi.Tag = tt;
									btnmi.Click += (a_sender, eventArgs) =>
									{
										swaps s = (swaps)((MenuItem)a_sender).Tag;
										// The swap only runs after the user confirms with Yes.
										if (MessageBox.Show("Are you sure you want to swap \n\n" + parent.can_hs[handset_idx].info.fullName + " " + info.fullName + "\n\n with \n\n" + parent.can_hs[s.HandsetB].info.fullName + " " + parent.can_hs[s.HandsetB].btns[s.btn_b].info.fullName + " ?", "Button Swap", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
										{
											parent.swap_button(s.HandsetA, s.btn_a, s.HandsetB, s.btn_b);
										}
									};
									hsmi.MenuItems.Add(btnmi);
								}
							}
							menuItem.MenuItems.Add(hsmi);
						}
						contextMenu1.MenuItems.Add(menuItem);
					}

					contextMenu1.Show(TitleNode.TreeView, new Point(e.X, e.Y));
				}
			}

			void Add_Inputs()
			{
			}

			/// <summary>
			/// Defaults: disabled, default name, plain latching mode, colour 48 for both states
			/// with Off dimmed, the On indicator on the button's own bit and the alternates on
			/// mcs_bit.sys.
			/// </summary>
			void Clear()
			{
				enable = false;   //Handset Button
				info.resetNameToDefault();
				mode8 = btn_mode_latch;

				off_state.Colour = 48;
				off_state.Dim = true;
				on_state.Colour = 48;
				on_state.Dim = false;

				indOn.InputBit = btn_pos;
				ind1.InputBit = mcs_bit.sys;
				ind2.InputBit = mcs_bit.sys;
			}

			/// <summary>
			/// Counts enabled buttons below this one in btn_en_mask; for example mask 0b1011 and
			/// idx 3 gives 2.
			/// </summary>
			int pos_in_mask()
			{
				byte pos = 0;
				for (byte i = 0; i < idx; i++)
				{
					if ((((1 << i) & btn_en_mask) > 0))
						pos++;
				}
				return pos;
			}

			public void populate()
			{
				if (TitleNode.TreeView != null)
				{
					if (TitleNode.TreeView.InvokeRequired)
					{
						TitleNode.TreeView.Invoke((MethodInvoker)delegate ()
						{
							thread_pop();
						});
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

			public void thread_pop()
			{
				// The button only appears at all if its handset is enabled and its own bit is set
				// in the handset's button mask; for example mask 0x00FF removes buttons 8 to 15
				// from the tree entirely.
				if ((handset_en) && ((1 << (idx) & btn_en_mask) > 0))
				{
					if (enable)
					{
						Parent_Node.setAsParent(TitleNode);
						// The group test must come before the latch test: group modes 12 to 15
						// also have bit 2 set, but they are greyed out with no children rather
						// than treated as latching.
						if ((mode8 & 8) == 0)
						{
							TitleNode.ForeColor = Color.Black;
							TitleNode.setAsParent(off_state.Node);
							TitleNode.setAsParent(on_state.Node);
							// Latching modes (4, 5, 6) show only the two colours; momentary also
							// shows the On indicator input and the Advanced alternates.
							if ((mode8 & btn_mode_latch) > 0)
							{
								indOn.Node.Remove();
								advancedNode.Remove();
							}
							else
							{
								on_state.Node.setAsParent(indOn.Node);
								TitleNode.setAsParent(advancedNode);
							}
						}
						else
						{
							TitleNode.ForeColor = Color.LightGray;
							off_state.Node.Remove();
							on_state.Node.Remove();
							indOn.Node.Remove();
							advancedNode.Remove();
						}
					}
					else
					{
						// A disabled button is greyed out, stripped of its children and moved
						// under the handset's unused-buttons node.
						TitleNode.ForeColor = Color.LightGray;

						off_state.Node.Remove();
						on_state.Node.Remove();
						indOn.Node.Remove();
						advancedNode.Remove();
						Dis_Parent_Node.setAsParent(TitleNode);
					}
				}
				else
				{
					TitleNode.Remove();
				}
			}

			/// <summary>
			/// Stores the handset's enable state and button mask that thread_pop checks, then
			/// rebuilds.
			/// </summary>
			public void populate(Boolean HandSet_Enabled, UInt16 mask)
			{
				handset_en = HandSet_Enabled;
				btn_en_mask = mask;
				populate();
			}

			/// <summary>
			/// Records the two buttons, each as a handset index and a button index, that a Swap
			/// menu item exchanges.
			/// </summary>
			class swaps
			{
				public byte HandsetA;
				public byte HandsetB;
				public byte btn_a;
				public byte btn_b;

				public swaps(byte HSA, byte BTNA, byte HSB, byte BTNB)
				{
					HandsetA = HSA;
					HandsetB = HSB;
					btn_a = BTNA;
					btn_b = BTNB;
				}
			}
		}

		public partial class mcs_can_handset : mcs_root
		{
			public mcs_can_btn[] btns;
			public mcsTreeNode btns_dis;

			public mcs_input_select ClearBtns;
			public mcs_input_select WalkStart;
			public mcs_input_select Illum;
			public mcs_input_select IllumInh;
			public mcs_input_select Inhibit;
			public mcs_input_select ClearAll;
			public UInt16Setting Idle;
			public mcs_input_select Idle_Inhibit;
			public mcs_list_select Style;
			public UInt16Setting WalkInterval;

			public mcs_input_select tscPageSelect1;
			public UInt16Setting tscPage1;

			public mcs_input_select tscPageSelect2;
			public UInt16Setting tscPage2;

			public mcs_input_select tscPageSelect3;
			public UInt16Setting tscPage3;

			public mcs_input_select tscPageSelect4;
			public UInt16Setting tscPage4;

			public UInt16Setting tscVol;
			public UInt16Setting tscBright;
			public UInt16Setting tscDim;
			public mcs_boolean tscVib;

			mcsTreeNode OptNode;
			mcsTreeNode tscNode;
			int handset_addr;

			public mcs_can_handset(McsDevice Parent, int Handset, UInt16 btn_base, UInt16 long_base, UInt16 dbl_base,
				string Desc, ChangeOptions allow_desc_change,
				int enabled_idx, int disabled_idx,
				mcsTreeNode NewParent, mcsTreeNode DisParent, void_func hs_pop, string[] CommonNames)
				: base(Parent, 0, Handset, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
			{
				handset_addr = Handset;
				// Disabled buttons are parked under this node; its position index of 200 is larger
				// than any other given to the handset's children.
				btns_dis = new mcsTreeNode("Unused Buttons", btn_x, btn_x, 200);
				btns_dis.Click = dis_click;
				TitleNode.KeyPress = keyPressed;

				List<selectItems> l = new List<selectItems>();
				l.Clear();
				// Address 0 offers every handset type; any other address offers all but the last
				// entry of the type list.
				int ichg = ch_info.type_desc.Length;
				if (handset_addr > 0)
				{
					ichg = ch_info.type_desc.Length - 1;
				}
				for (int i = 0; i < ichg; i++)
				{
					l.Add(new selectItems(i, ch_info.type_desc[i]));
				}

				Style = new mcs_list_select("Handset Type", l, btn_x);

				// Each of the 16 buttons gets this handset's populate as its enable callback, so
				// enabling or disabling one button rebuilds the whole handset branch.
				btns = new mcs_can_btn[16];
				for (byte i = 0; i < 16; i++)
				{
					btns[i] = new mcs_can_btn(Parent, Handset, i, btn_base, long_base, dbl_base,
						"Button", ChangeOptions.AllowChange,
						btn_basic, btn_x,
						TitleNode, btns_dis, populate, CommonNames);
				}

				ClearBtns = new mcs_input_select(parent, "Clear Button", btn_x, isEnabled);
				ClearAll = new mcs_input_select(parent, "External Clear", btn_x, isEnabled, 1);
				WalkStart = new mcs_input_select(parent, "Walk Test Start", btn_x, isEnabled, 2);

				// The range is 1000 to 10000 with a default of 1500, entered through the millix
				// edit mode.
				WalkInterval = new UInt16Setting("Walk Test Interval", 1000, 10000, "Seconds", 1500, u16_edit.millix, 3);

				Illum = new mcs_input_select(parent, "Dim Illumination", btn_x, isEnabled, 4);
				IllumInh = new mcs_input_select(parent, "Inhibit Illumination", btn_x, isEnabled, 5);
				Inhibit = new mcs_input_select(parent, "Inhibit", btn_x, isEnabled, 6);


				Idle = new UInt16Setting("Idle Timer", 0, 65000, "Seconds", 0, u16_edit.norm, 7);
				Idle_Inhibit = new mcs_input_select(parent, "Idle Inhibit", btn_x, isEnabled, 8);

				tscNode = new mcsTreeNode("Touch Screen Options", btn_x, btn_x, 9);

				// The four touch-screen page selects each hold their page number as a child node;
				// the last argument of each setting gives its order under its parent.
				tscPageSelect1 = new mcs_input_select(parent, "Touch Screen Page Select 1", btn_x, isEnabled, 0);
				tscPage1 = new UInt16Setting("Page Number", 0, 250, "", 0, u16_edit.norm, 0);
				tscPageSelect2 = new mcs_input_select(parent, "Touch Screen Page Select 2", btn_x, isEnabled, 1);
				tscPage2 = new UInt16Setting("Page Number", 0, 250, "", 1, u16_edit.norm, 0);

				tscPageSelect3 = new mcs_input_select(parent, "Touch Screen Page Select 3", btn_x, isEnabled, 2);
				tscPage3 = new UInt16Setting("Page Number", 0, 250, "", 2, u16_edit.norm, 0);
				tscPageSelect4 = new mcs_input_select(parent, "Touch Screen Page Select 4", btn_x, isEnabled, 3);
				tscPage4 = new UInt16Setting("Page Number", 0, 250, "", 3, u16_edit.norm, 0);

				tscVol = new UInt16Setting("Volume", 0, 100, "%", 100, u16_edit.norm, 4);
				tscBright = new UInt16Setting("Full Brightness", 0, 100, "%", 100, u16_edit.norm, 5);
				tscDim = new UInt16Setting("Dimmed Brightness", 0, 100, "%", 75, u16_edit.norm, 6);
				tscVib = new mcs_boolean("Vibration", "Enable", "Disable", img_checkyes, img_checkno, 7, true);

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


				lst_Clear.Add(Clear);
				lst_Inputs.Add(Add_Inputs);
				enable_changed = hs_pop;
				Style.OnChange += Style_OnChange;

				// The Options node groups the clear, walk test, illumination, inhibit and idle
				// inputs and ends with the touch-screen subtree.
				OptNode = new mcsTreeNode("Options", btn_x, btn_x, 20);
				OptNode.setAsParent(ClearBtns.Node);
				OptNode.setAsParent(ClearAll.Node);
				OptNode.setAsParent(WalkStart.Node);
				OptNode.setAsParent(WalkInterval.Node);
				OptNode.setAsParent(Illum.Node);
				OptNode.setAsParent(IllumInh.Node);
				OptNode.setAsParent(Inhibit.Node);

				OptNode.setAsParent(Idle.Node);
				OptNode.setAsParent(Idle_Inhibit.Node);
				OptNode.setAsParent(tscNode);
			}



			/// <summary>
			/// True only when the handset is enabled and style option 10 is selected.
			/// </summary>
			public Boolean PTTEnabled()
			{
				return ((Style.Option==10) && (enable));
			}

			/// <summary>
			/// Walk test counts as enabled when the handset is enabled and an input has been
			/// assigned to start it.
			/// </summary>
			public Boolean WalkEnabled()
			{
				return ((WalkStart.InputBit != 0) && (enable));
			}

			/// <summary>
			/// Turns every currently disabled button into an enabled momentary button; buttons
			/// already enabled keep their mode. The nested update id 3 must match on begin and end
			/// so the tree redraws once for the batch.
			/// </summary>
			void EnMoment(object sender, EventArgs e)
			{
				TreeViewFast tv = parent.externalTree;
				tv.BeginNestedUpdate(3);
				foreach (mcs_can_btn cbtn in btns)
				{
					if (!cbtn.enable)
					{
						cbtn.mode8 = mcs_can_btn.btn_mode_momentary;
						cbtn.enable = true;
						// The callback is invoked directly instead of going through the button's
						// menu path, so no rename dialog appears for each button.
						cbtn.enable_changed?.Invoke();
					}
				}
				tv.EndNestedUpdate(3);
			}

			/// <summary>
			/// Same as EnMoment but sets plain latching mode and uses nested update id 4.
			/// </summary>
			void EnLatch(object sender, EventArgs e)
			{
				TreeViewFast tv = parent.externalTree;
				tv.BeginNestedUpdate(4);
				foreach (mcs_can_btn cbtn in btns)
				{
					if (!cbtn.enable)
					{
						cbtn.mode8 = mcs_can_btn.btn_mode_latch;
						cbtn.enable = true;
						cbtn.enable_changed?.Invoke();
					}
				}
				tv.EndNestedUpdate(4);
			}

			/// <summary>
			/// Right-clicking the unused-buttons node offers to enable all of them at once, as
			/// momentary or latching.
			/// </summary>
			void dis_click(object sender, TreeNodeMouseClickEventArgs e)
			{
				if (e.Button == MouseButtons.Right)
				{
					ContextMenu contextMenu1 = new ContextMenu();

					contextMenu1.MenuItems.Add("Enable all unused buttons as Momentary", new EventHandler(EnMoment));
					contextMenu1.MenuItems.Add("Enable all unused buttons as Latching", new EventHandler(EnLatch));

					contextMenu1.Show(TitleNode.TreeView, new Point(e.X, e.Y));
				}
			}
		}
	}
}
