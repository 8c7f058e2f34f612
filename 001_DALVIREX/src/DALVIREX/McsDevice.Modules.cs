/*
 * Defines configuration modules for an McsDevice: a fan channel, a tamper module, saloon lighting,
 * a PWM serial controller and a data stream, plus small page and button holder classes. Each
 * module constructor builds its input selectors and settings, then adds its Summary, Clear and
 * Add_Inputs methods to the shared static lists on McsDevice and sets enable_changed to populate.
 * populate runs thread_pop on the tree view's thread when one is attached, and thread_pop hangs
 * the module's child nodes under its title node or removes them, depending on enable. Clear
 * switches a module off and resets its values, and Summary writes a coloured rich-text report, but
 * only for enabled modules.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Web;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.Script.Serialization;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Threading;
using System.Security.Principal;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace DALVIREX
{
	public partial class McsDevice
	{
		#region MODULES

		//External --- F/R Control
		public partial class FanChannel : mcs_root
		{
			/// <summary>
			/// When enabled, moves the title node under Parent_Node and hangs the nine forward,
			/// reverse, stop, tap and time nodes beneath it. When disabled, removes those children
			/// first and then moves the bare title node under Dis_Parent_Node, so the title appears
			/// in a different branch depending on enable.
			/// </summary>
			public void thread_pop()
			{
				if(enable)
				{
					Parent_Node.setAsParent(TitleNode);
					TitleNode.setAsParent(ForwardInput1.Node);
					TitleNode.setAsParent(ForwardInput2.Node);
					TitleNode.setAsParent(ReverseInput1.Node);
					TitleNode.setAsParent(ReverseInput2.Node);
					TitleNode.setAsParent(Stop1.Node);
					TitleNode.setAsParent(Stop2.Node);
					TitleNode.setAsParent(TapInput1.Node);
					TitleNode.setAsParent(TapInput2.Node);
					TitleNode.setAsParent(Time.Node);
				}
				else
				{
					ForwardInput1.Node.Remove();
					ForwardInput2.Node.Remove();
					ReverseInput1.Node.Remove();
					ReverseInput2.Node.Remove();
					Stop1.Node.Remove();
					Stop2.Node.Remove();
					TapInput1.Node.Remove();
					TapInput2.Node.Remove();
					Time.Node.Remove();
					Dis_Parent_Node.setAsParent(TitleNode);
				}
			}
		}

		//External --- Tamper Control
		public class mcs_tamper : mcs_root
		{
			/// <summary>
			/// Sixteen tamper input selectors, numbered 0 to 15 by their last constructor argument.
			/// </summary>
			public mcs_input_select[] Tamper;
			public mcs_input_select ClearAll;
			public UInt16Setting ClearTime, DebTime;
			/// <summary>
			/// Set once in the constructor by casting the caller's ushort position straight to
			/// mcs_bit.
			/// </summary>
			public mcs_bit flag_base;

			/// <summary>
			/// Builds the selectors and settings, then registers callbacks. enable_changed is set
			/// last, so populate is only wired up after every node it touches already exists.
			/// </summary>
			public mcs_tamper(McsDevice Parent, ushort flag_base_pos, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent) : base(Parent, 0, -1, "Tamper Module", allow_desc_change, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
			{
				Tamper = new mcs_input_select[16];

				for(byte i=0;i<16;i++)
				{
					// The label is one-based ("Tamper Input 1" to "Tamper Input 16"), while the
					// index passed in is zero-based.
					Tamper[i] = new mcs_input_select(parent, "Tamper Input " + (i+1).ToString(), 0x15, isEnabled, i);
				}

				ClearAll = new mcs_input_select(parent, "Clear All", 0x15, isEnabled, 0);
				ClearTime = new UInt16Setting("Clear Hold Time", 1, 20, "", 3, u16_edit.norm, 1);
				DebTime = new UInt16Setting("Debounce Time", 100, 20000, "Seconds", 30, u16_edit.millix, 2);

				flag_base = (mcs_bit)flag_base_pos;

				// Every constructed instance appends its own methods to the static lists, so the
				// device reaches this module's summary, reset and input handling through those
				// lists. Building a second instance adds a second set of entries.
				McsDevice.lst_Summary.Add(Summary); McsDevice.lst_Clear.Add(Clear); McsDevice.lst_Inputs.Add(Add_Inputs);
				// Assigning populate here makes any change to enable rebuild this module's part of
				// the tree.
				enable_changed = populate;

			}

			/// <summary>
			/// Does nothing for this module, but it is still called through lst_Inputs.
			/// </summary>
			void Add_Inputs()
			{

			}

			/// <summary>
			/// Turns the module off first, then returns every selector to mcs_bit.sys, the value
			/// Summary treats as unassigned, and sets both time limits.
			/// </summary>
			void Clear()
			{
				enable = false;
				for(byte i=0;i<16;i++)
				{
					Tamper[i].InputBit = mcs_bit.sys;
				}
				ClearAll.InputBit = mcs_bit.sys;

				ClearTime.Limit = 3;
				DebTime.Limit = 10;

			}

			/// <summary>
			/// Writes nothing when the module is disabled. Tamper inputs are listed only if
			/// assigned, in dark blue. The Clear All line and both times are always written, the
			/// times in red, and two newlines separate this block from the next module.
			/// </summary>
			void Summary(RichTextBox rtb)
			{
				if(enable)
				{
					rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);

					for(byte i=0;i<16;i++)
					{
					if(Tamper[i].InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + Tamper[i].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					}

					rtb_add(rtb, "\n\t" + ClearAll.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					rtb_add(rtb, "\n\tClear All Time: " + ClearTime.Limit.ToString() + " Seconds.", Color.Red, "Tahoma", FontStyle.Regular, 8);
					rtb_add(rtb, "\n\tDebounce Time: " + DebTime.Limit.ToString() + " Seconds.", Color.Red, "Tahoma", FontStyle.Regular, 8);
					rtb.AppendText("\n");
					rtb.AppendText("\n");
				}
			}

			/// <summary>
			/// If the title node is not yet in a tree view, thread_pop runs directly. If it is in
			/// one and the caller is on another thread, Invoke blocks until the UI thread has run
			/// thread_pop, so the tree is only changed from its own thread.
			/// </summary>
			public void populate()
			{
				if(TitleNode.TreeView != null)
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
			/// The title node goes under Parent_Node in both branches, so a disabled tamper module
			/// still shows its title, just without children.
			/// </summary>
			public void thread_pop()
			{
				Parent_Node.setAsParent(TitleNode);

				if (enable)
				{
					for(byte i=0;i<16;i++)
					{
						node_add(TitleNode, Tamper[i].Node);
					}
					node_add(TitleNode, ClearAll.Node);
					// ClearTime is nested under the Clear All node rather than under the title.
					node_add(ClearAll.Node, ClearTime.Node);
					node_add(TitleNode, DebTime.Node);
				}
				else
				{
					for(byte i=0;i<16;i++)
					{
						Tamper[i].Node.Remove();
					}
					// ClearTime is removed explicitly along with ClearAll.
					ClearTime.Node.Remove();
					ClearAll.Node.Remove();
					DebTime.Node.Remove();
				}
			}
		}

		//External --- Saloon Lighting Control
		public class mcs_saloon : mcs_root
		{
			/// <summary>
			/// Ten input selectors, plus an auto cancel time and a flag, all numbered by one
			/// running index in the constructor.
			/// </summary>
			public mcs_input_select
				DoorSwitch1, DoorSwitch2,
				DoorButton1, DoorButton2,
				Dimmed, Master,
				Saloon1, Saloon2, Trauma, Inhibit;

			public UInt16Setting DoorTime;
			public mcs_boolean FullOnDim;
			
			public mcs_saloon(McsDevice Parent, int enabled_idx, int disabled_idx, mcsTreeNode NewParent) : base(Parent, 0x00, -1, "Saloon Lighting Module", ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
			{
				// Running index handed to each item in creation order: Master is 0, Saloon1 1,
				// Saloon2 2, Trauma 3, Dimmed 4, DoorButton1 5, DoorSwitch1 6, DoorButton2 7,
				// DoorSwitch2 8, DoorTime 9, FullOnDim 10, Inhibit 11.
				ushort i = 0;

				// The five lighting buttons and Inhibit pass 0x08 as their third argument.
				Master = new mcs_input_select(parent, "Master Button", 0x08, isEnabled, (byte)i++);
				Saloon1 = new mcs_input_select(parent, "Saloon 1 Button", 0x08, isEnabled, (byte)i++);
				Saloon2 = new mcs_input_select(parent, "Saloon 2 Button", 0x08, isEnabled, (byte)i++);
				Trauma = new mcs_input_select(parent, "Trauma Button", 0x08, isEnabled, (byte)i++);
				Dimmed = new mcs_input_select(parent, "Dim Button", 0x08, isEnabled, (byte)i++);
				// The door buttons and switches pass 0x00 as their third argument, unlike the
				// buttons above.
				DoorButton1 = new mcs_input_select(parent, "Door Button 1", 0x00, isEnabled, (byte)i++);
				DoorSwitch1 = new mcs_input_select(parent, "Door Switch 1", 0x00, isEnabled, (byte)i++);
				DoorButton2 = new mcs_input_select(parent, "Door Button 2", 0x00, isEnabled, (byte)i++);
				DoorSwitch2 = new mcs_input_select(parent, "Door Switch 2", 0x00, isEnabled, (byte)i++);
				DoorTime = new UInt16Setting("Auto Cancel Time", 1, 10000, "Seconds", 3, u16_edit.norm, (byte)i++);
				// Starts out false here, while Clear sets it to true.
				FullOnDim = new mcs_boolean("Enable Bright Output when Dim Output Active", "Enabled", "Disabled", img_checkyes, img_checkno, (byte)i++, false);
				Inhibit = new mcs_input_select(parent, "Inhibit", 0x08, isEnabled, (byte)i++);

				McsDevice.lst_Summary.Add(Summary); McsDevice.lst_Clear.Add(Clear); McsDevice.lst_Inputs.Add(Add_Inputs);
				enable_changed = populate;
			}

			void Add_Inputs()
			{

			}

			/// <summary>
			/// Resets every selector to unassigned, sets the auto cancel time to 60 and turns
			/// FullOnDim on.
			/// </summary>
			void Clear()
			{
				enable = false;
				DoorSwitch1.InputBit = mcs_bit.sys;
				DoorSwitch2.InputBit = mcs_bit.sys;
				DoorButton1.InputBit = mcs_bit.sys;
				DoorButton2.InputBit = mcs_bit.sys;
				Dimmed.InputBit = mcs_bit.sys;
				Master.InputBit = mcs_bit.sys;
				Inhibit.InputBit = mcs_bit.sys;
				Saloon1.InputBit = mcs_bit.sys;
				Saloon2.InputBit = mcs_bit.sys;
				Trauma.InputBit = mcs_bit.sys;
				DoorTime.Limit = 60;
				FullOnDim.Option = true;
			}

			/// <summary>
			/// Each input is listed only when assigned. The auto cancel time and the FullOnDim node
			/// text are always written, in red.
			/// </summary>
			void Summary(RichTextBox rtb)
			{
				if(enable)
				{
					rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);

					if(DoorSwitch1.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + DoorSwitch1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(DoorSwitch2.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + DoorSwitch2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(DoorButton1.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + DoorButton1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(DoorButton2.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + DoorButton2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(Dimmed.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + Dimmed.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(Master.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + Master.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(Saloon1.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + Saloon1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(Saloon2.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + Saloon2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(Trauma.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + Trauma.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					if(Inhibit.InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + Inhibit.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					rtb_add(rtb, "\n\tAuto Cancel Time: " + DoorTime.Limit.ToString() + " Seconds.", Color.Red, "Tahoma", FontStyle.Regular, 8);
					rtb_add(rtb, "\n\t" + FullOnDim.Node.Text, Color.Red, "Tahoma", FontStyle.Regular, 8);
					rtb.AppendText("\n");
					rtb.AppendText("\n");
				}
			}

			public void populate()
			{
				if(TitleNode.TreeView != null)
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
			/// When enabled, children are attached in the same order as the constructor's running
			/// index, Master through Inhibit. The title node is moved under Parent_Node whether or
			/// not the module is enabled.
			/// </summary>
			public void thread_pop()
			{
				Parent_Node.setAsParent(TitleNode);

				if (enable)
				{


					TitleNode.setAsParent(Master.Node);
					TitleNode.setAsParent(Saloon1.Node);
					TitleNode.setAsParent(Saloon2.Node);
					TitleNode.setAsParent(Trauma.Node);
					TitleNode.setAsParent(Dimmed.Node);
					TitleNode.setAsParent(DoorButton1.Node);
					TitleNode.setAsParent(DoorSwitch1.Node);
					TitleNode.setAsParent(DoorButton2.Node);
					TitleNode.setAsParent(DoorSwitch2.Node);
					TitleNode.setAsParent(DoorTime.Node);
					TitleNode.setAsParent(FullOnDim.Node);
					TitleNode.setAsParent(Inhibit.Node);
				}
				else
				{
					DoorSwitch1.Node.Remove();
					DoorSwitch2.Node.Remove();
					DoorButton1.Node.Remove();
					DoorButton2.Node.Remove();
					Dimmed.Node.Remove();
					Master.Node.Remove();
					Saloon1.Node.Remove();
					Saloon2.Node.Remove();
					Trauma.Node.Remove();
					DoorTime.Node.Remove();
					FullOnDim.Node.Remove();
					Inhibit.Node.Remove();
				}
			}
		}

		/// <summary>
		/// Fifteen output channel selectors plus one transmission-enable selector.
		/// </summary>
		public class mcs_opti : mcs_root
		{
			public mcs_input_select[] OptiOut;
			public mcs_input_select EnTx;

			public mcs_opti(McsDevice Parent, int enabled_idx, int disabled_idx, mcsTreeNode NewParent) : base(Parent, 0, -1, "PWM Serial Controller", ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
			{
				// EnTx takes index 0 and the output channels take 1 to 15. Each channel's label is
				// x + 1, so it matches its index.
				byte i = 0;
				byte x = 0;

				EnTx = new mcs_input_select(parent, "Enable Transmission [on Low Power Output 10]", 0x15, isEnabled, i++);
				OptiOut = new mcs_input_select[15];
				for (x=0; x<15; x++)
				{
					OptiOut[x] = new mcs_input_select(parent, "Output Channel " + (x + 1).ToString(), 0x15, isEnabled, i++);
				}

				McsDevice.lst_Summary.Add(Summary); McsDevice.lst_Clear.Add(Clear); McsDevice.lst_Inputs.Add(Add_Inputs);
				enable_changed = populate;
			}

			void Add_Inputs()
			{

			}

			/// <summary>
			/// Disables the module and returns all 16 selectors to unassigned.
			/// </summary>
			void Clear()
			{
				byte x = 0;

				enable = false;
				for (x=0; x<15; x++)
				{
					OptiOut[x].InputBit = mcs_bit.sys;
				}
				EnTx.InputBit = mcs_bit.sys;
			}

			/// <summary>
			/// Output channels appear only when assigned. The EnTx line is always written for an
			/// enabled module.
			/// </summary>
			void Summary(RichTextBox rtb)
			{
				byte x = 0;

				if (enable)
				{
					rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
					for (x=0; x<15; x++)
					{
						if(OptiOut[x].InputBit != mcs_bit.sys) rtb_add(rtb, "\n\t" + OptiOut[x].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					}
					rtb_add(rtb, "\n\t" + EnTx.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					rtb.AppendText("\n");
					rtb.AppendText("\n");
				}
			}

			public void populate()
			{
				if(TitleNode.TreeView != null)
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
			/// EnTx is attached with setAsParent ahead of the 15 output nodes, which go through
			/// node_add.
			/// </summary>
			public void thread_pop()
			{
				byte x = 0;

				Parent_Node.setAsParent(TitleNode);

				if (enable)
				{
					TitleNode.setAsParent(EnTx.Node);
					for (x=0; x<15; x++)
					{
						
						node_add(TitleNode, OptiOut[x].Node);
					}
				}
				else
				{
					for (x=0; x<15; x++)
					{
						OptiOut[x].Node.Remove();
					}
					EnTx.Node.Remove();
				}
			}
		}

		/// <summary>
		/// A data stream module. Format picks the stream type. TransmitFlags choose which data
		/// groups are sent, and 32 monitor inputs sit in groups of eight under the four
		/// configurable flag entries.
		/// </summary>
		public class mcs_stream : mcs_root
		{
			public mcs_input_select[] monitors;
			public mcs_boolean[] TransmitFlags;
			public mcs_list_select Format;

			/// <summary>
			/// Read-only view of Format.Option: 0 for Legacy, 1 for Simple, 2 for Exclusive, On
			/// Change.
			/// </summary>
			public ushort SelectedFormat
			{
				get
				{
					return Format.Option;
				}
			}

			/// <summary>
			/// Indices run on from a single counter: Format gets 0, TransmitFlags[0..25] get 1 to
			/// 26, and monitors[0..31] get 27 to 58.
			/// </summary>
			public mcs_stream(McsDevice Parent, string Desc, int enabled_idx, int disabled_idx, mcsTreeNode NewParent) : base(Parent, 0, -1, Desc, ChangeOptions.DenyChange, enabled_idx, disabled_idx, NewParent, null, NotesOption.NoNotes)
			{
				int i = 0;

				monitors = new mcs_input_select[32];
				// The list values 0, 1 and 2 are the Format.Option values tested in
				// Format_OnChange and thread_pop.
				List<selectItems> lst = new System.Collections.Generic.List<selectItems>();
				lst.Clear();
				lst.Add(new selectItems(0, "Type 0: Legacy"));
				lst.Add(new selectItems(1, "Type 1: Simple"));
				lst.Add(new selectItems(2, "Type 2: Exclusive, On Change"));
				Format = new mcs_list_select("Data Stream Format", lst, 13, (byte)i++);

				// The array has 32 slots, but only 0 to 25 are filled. Slots 26 to 31 stay null,
				// which is why later loops over 32 entries check for null.
				TransmitFlags = new mcs_boolean[32];
				TransmitFlags[0] = new mcs_boolean("HP Outputs 1~8", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[1] = new mcs_boolean("HP Outputs 9~16", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[2] = new mcs_boolean("LP Outputs 1~8", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[3] = new mcs_boolean("LP Outputs 9~16", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[4] = new mcs_boolean("Positive Inputs", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[5] = new mcs_boolean("Negative Inputs", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[6] = new mcs_boolean("CAN Handset 1", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[7] = new mcs_boolean("CAN Handset 2", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[8] = new mcs_boolean("CAN Handset 3", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[9] = new mcs_boolean("CAN Handset 4", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[10] = new mcs_boolean("Combinations 1~4", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[11] = new mcs_boolean("Combinations 5~8", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[12] = new mcs_boolean("CAN Data 1", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[13] = new mcs_boolean("CAN Data 2", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[14] = new mcs_boolean("CAN Data 3", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[15] = new mcs_boolean("CAN Data 4", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[16] = new mcs_boolean("CAN Data RPM", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[17] = new mcs_boolean("CAN Data Speed", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[18] = new mcs_boolean("Primary Battery Voltage", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[19] = new mcs_boolean("Seconda`ry Battery Voltage", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[20] = new mcs_boolean("Configurable Flags 1", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[21] = new mcs_boolean("Configurable Flags 2", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[22] = new mcs_boolean("Configurable Flags 3", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[23] = new mcs_boolean("Configurable Flags 4", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[24] = new mcs_boolean("System Flags 1", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);
				TransmitFlags[25] = new mcs_boolean("System Flags 2", "Transmit", "Ignore", img_checkyes, img_checkno, (byte)i++, false);

				for(byte x=0; x<32; x++)
				{
					monitors[x] = new mcs_input_select(parent, "Configurable Monitor Input " + (x + 1).ToString(), 0x15, isEnabled, i++);
				}

				McsDevice.lst_Summary.Add(Summary); McsDevice.lst_Clear.Add(Clear); McsDevice.lst_Inputs.Add(Add_Inputs);
				enable_changed = populate;
				// Flags 20 to 23 each gate a group of eight monitors, so toggling any of them
				// reruns populate to show or hide that group.
				TransmitFlags[20].bool_changed = populate;
				TransmitFlags[21].bool_changed = populate;
				TransmitFlags[22].bool_changed = populate;
				TransmitFlags[23].bool_changed = populate;
				Format.OnChange += Format_OnChange;

			}

			/// <summary>
			/// Format 1 or 2 turns use_tele on for the 16 low-power and 16 high-power outputs and
			/// the 12 positive and 12 negative inputs in parent.DigitalIo. Format 0 turns it off.
			/// The tree is then rebuilt, because the format decides which nodes are shown.
			/// </summary>
			private void Format_OnChange(object sender, EventArgs e)
			{
				bool active = false;
				if((Format.Option == 1) || (Format.Option == 2))
				{
					active = true;
				}

				for(int i = 0; i < 16; i ++)
				{
					parent.DigitalIo.lowpow[i].use_tele = active;
					parent.DigitalIo.highpow[i].use_tele = active;
				}
				for (int i = 0; i < 12; i++)
				{
					parent.DigitalIo.inp_pos[i].use_tele = active;
					parent.DigitalIo.inp_neg[i].use_tele = active;
				}

				populate();
			}

			void Add_Inputs()
			{

			}

			/// <summary>
			/// Disables the module, unassigns all 32 monitors and sets every existing transmit flag
			/// to false. Format.Option is left as it is.
			/// </summary>
			void Clear()
			{
				enable = false;

				for(byte x=0; x<32; x++)
				{
					monitors[x].InputBit = mcs_bit.sys;
				}


				for (byte x = 0; x < 32; x++)
				{
					if (TransmitFlags[x] != null) TransmitFlags[x].Option = false;
				}
			}

			/// <summary>
			/// Flags 0 to 19 are always listed, blue when transmitted and red when ignored. Each
			/// configurable flag from 20 to 23 is then listed and, if set, followed by its assigned
			/// monitors. For example, with TransmitFlags[22] set, any assigned monitors among 16 to
			/// 23 are printed beneath it.
			/// </summary>
			void Summary(RichTextBox rtb)
			{
				if (enable)
				{
					rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
					
					for(byte x=0; x<20; x++)
					{
						if(TransmitFlags[x].Option)
						{
							rtb_add(rtb, "\n\t" + TransmitFlags[x].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
						}
						else
						{
							rtb_add(rtb, "\n\t" + TransmitFlags[x].Node.Text, Color.Red, "Tahoma", FontStyle.Regular, 8);
						}
					}

					if(TransmitFlags[20].Option)
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[20].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					}
					else
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[20].Node.Text, Color.Red, "Tahoma", FontStyle.Regular, 8);
					}
					// Flag 20 owns monitors 0 to 7. The later blocks map flag 21 to 8–15, flag 22
					// to 16–23 and flag 23 to 24–31.
					if(TransmitFlags[20].Option)
					{
						for(byte x=0; x<8; x++)
						{
							if(monitors[x].InputBit != mcs_bit.sys)
							rtb_add(rtb, "\n\t" + monitors[x].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
						}
					}

					if(TransmitFlags[21].Option)
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[21].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					}
					else
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[21].Node.Text, Color.Red, "Tahoma", FontStyle.Regular, 8);
					}
					if(TransmitFlags[21].Option)
					{
						for(byte x=8; x<16; x++)
						{
							if(monitors[x].InputBit != mcs_bit.sys)
							rtb_add(rtb, "\n\t" + monitors[x].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
						}
					}

					if(TransmitFlags[22].Option)
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[22].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					}
					else
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[22].Node.Text, Color.Red, "Tahoma", FontStyle.Regular, 8);
					}
					if(TransmitFlags[22].Option)
					{
						for(byte x=16; x<24; x++)
						{
							if(monitors[x].InputBit != mcs_bit.sys)
							rtb_add(rtb, "\n\t" + monitors[x].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
						}
					}

					if(TransmitFlags[23].Option)
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[23].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
					}
					else
					{
						rtb_add(rtb, "\n\t" + TransmitFlags[23].Node.Text, Color.Red, "Tahoma", FontStyle.Regular, 8);
					}
					if(TransmitFlags[23].Option)
					{
						for(byte x=24; x<32; x++)
						{
							if(monitors[x].InputBit != mcs_bit.sys)
							rtb_add(rtb, "\n\t" + monitors[x].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
						}
					}


					// Prints the system flags in slots 24 and 25. The null check skips the empty
					// slots 26 to 31.
					for(byte x=24; x<32; x++)
					{
					if (TransmitFlags[x] != null)
                        {
							if(TransmitFlags[x].Option)
							{
								rtb_add(rtb, "\n\t" + TransmitFlags[x].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
							}
							else
							{
								rtb_add(rtb, "\n\t" + TransmitFlags[x].Node.Text, Color.Red, "Tahoma", FontStyle.Regular, 8);
							}
						}
					}

					rtb.AppendText("\n");
					rtb.AppendText("\n");
				}
			}

			public void populate()
			{
				if(TitleNode.TreeView != null)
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
			/// With Format 0 (Legacy), every transmit flag is shown, and each monitor is nested
			/// under its group flag or removed when that flag is off. Any other format removes all
			/// flags and monitors, leaving only the Format node. A disabled module keeps just its
			/// title.
			/// </summary>
			public void thread_pop()
			{
				Parent_Node.setAsParent(TitleNode);

				if (enable)
				{
					TitleNode.setAsParent(Format.Node);

					if(Format.Option == 0)
					{
						for(byte x=0; x<32; x++)
						{
							if (TransmitFlags[x] != null) TitleNode.setAsParent(TransmitFlags[x].Node);
						}
						// For example, monitor 3 hangs under TransmitFlags[20] when that flag is
						// set; otherwise its node is removed.
						for(byte x=0; x<8; x++)
						{
							if(TransmitFlags[20].Option)
							{
								TransmitFlags[20].Node.setAsParent(monitors[x].Node);
							}
							else
							{
								monitors[x].Node.Remove();
							}
						}
						for(byte x=8; x<16; x++)
						{
							if(TransmitFlags[21].Option)
							{
								TransmitFlags[21].Node.setAsParent(monitors[x].Node);
							}
							else
							{
								monitors[x].Node.Remove();
							}
						}
						for(byte x=16; x<24; x++)
						{
							if(TransmitFlags[22].Option)
							{
								TransmitFlags[22].Node.setAsParent(monitors[x].Node);
							}
							else
							{
								monitors[x].Node.Remove();
							}
						}
						for(byte x=24; x<32; x++)
						{
							if(TransmitFlags[23].Option)
							{
								TransmitFlags[23].Node.setAsParent(monitors[x].Node);
							}
							else
							{
								monitors[x].Node.Remove();
							}
						}
					 }
					else if
						(Format.Option > 0)
					{
						for(byte x=0; x<32; x++)
						{
							if (TransmitFlags[x] != null) TransmitFlags[x].Node.Remove();
						}
						for(int i=0; i < monitors.Length; i++)
						{
							monitors[i].Node.Remove();
						}
					}				 
				}
				else
				{
					// Removes every flag and monitor node. Format.Node.Remove is repeated on each
					// pass of the loop.
					for(byte x=0; x<32; x++)
					{
						if (TransmitFlags[x] != null) TransmitFlags[x].Node.Remove();
						monitors[x].Node.Remove();
						Format.Node.Remove();
					}
				}
			}
		}
		#endregion

		#region MDT_LISTDEC
		/// <summary>
		/// One page of sixteen buttons. All buttons are created in the constructor, so Buttons
		/// never holds null entries after construction.
		/// </summary>
		private class mdt_page
		{
			public bool enabled;
			public string name;
			public PageButton[] Buttons;

			public mdt_page()
			{
				Buttons = new PageButton[16];
				for(byte i = 0; i < Buttons.Length; i ++)
				{
					Buttons[i] = new PageButton();
				}
			}
		}

		/// <summary>
		/// A button starts disabled with an empty name. HoldState and hs_idx keep the byte default
		/// of zero until set.
		/// </summary>
		private class PageButton
		{
			public bool enabled;
			public string name;
			public byte HoldState, hs_idx;

			public PageButton()
			{
				enabled = false;
				name = string.Empty;
			}
		}
		#endregion
	}
}
