/*
 * Defines configuration channels nested in McsDevice, each derived from mcs_root: a lightbar
 * control channel that maps a chosen model and mode onto up to 40 input selectors, a name node, a
 * warning tone, a recorded audio phrase, and a fan controller with two sets of direction inputs.
 * Each constructor builds its setting objects, adds its Summary, Clear and Add_Inputs delegates to
 * McsDevice's shared static lists, and routes enable changes to populate. populate moves the work
 * onto the tree view's UI thread when that is needed, then calls thread_pop. thread_pop either
 * attaches the title node and its settings under the enabled parent, or detaches the settings and
 * moves the title under the disabled parent. Summary writes formatted lines into a RichTextBox
 * only while the channel is enabled, and Clear restores each channel's reset values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Web.Script.Serialization;

using System.Xml.XPath;
using System.Xml.Xsl;

using System.Security.Cryptography;

namespace DALVIREX
{
    public partial class McsDevice
	{
        public partial class ElbcChannel : mcs_root
        {
            /// <summary>
            /// The base receives -1 as its channel number and the flag position cast to mcs_bit.
            /// The same cast is also stored in flag_pos further down.
            /// </summary>
            public ElbcChannel(McsDevice Parent, ushort flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent)
                : base(Parent, (mcs_bit)flag_position, -1, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
            {
                // The order of this array is significant: Model.Option is an index into it, and
                // thread_pop tests Model.Option == 1 with Mode.Option == 1 to pick out the Federal
                // Signal "Generic" mode.
                models = new elbc_model[9];
                // Each mode's string array gives the labels for input selectors 0 upward. Its
                // length decides how many of the 40 selectors get a label, and any selector beyond
                // it is blanked and hidden.
                models[0] = new elbc_model("Generic", new elbc_mode[3] {
                    new elbc_mode("Standard 50k", new string[9]
                    {
                        "Enable", "Left Alley", "Right Alley", "Front Spots Steady", "Rear Reds Flashing", "360 Blues", "Director Left", "Director Right", "Low Power",
                    }),
                    new elbc_mode("Test 125k", new string[32]
                    {
                        "Enable", "Input 1", "Input 2", "Input 3", "Input 4", "Input 5", "Input 6", "Input 7", "Input 8", "Input 9", "Input 10",
                        "Input 11", "Input 12", "Input 13", "Input 14", "Input 15", "Input 16", "Input 17", "Input 18", "Input 19", "Input 20",
                        "Input 21", "Input 22", "Input 23", "Input 24", "Input 25", "Input 26", "Input 27", "Input 28", "Input 29", "Input 30",
                        "Input 31"
                    }),
                    new elbc_mode("Test 250k", new string[32]
                    {
                        "Enable", "Input 1", "Input 2", "Input 3", "Input 4", "Input 5", "Input 6", "Input 7", "Input 8", "Input 9", "Input 10",
                        "Input 11", "Input 12", "Input 13", "Input 14", "Input 15", "Input 16", "Input 17", "Input 18", "Input 19", "Input 20",
                        "Input 21", "Input 22", "Input 23", "Input 24", "Input 25", "Input 26", "Input 27", "Input 28", "Input 29", "Input 30",
                        "Input 31"
                    }) });
                // The Federal Signal "Generic" mode has exactly 40 entries, the same as the ctrl
                // array. Its empty strings blank those positions, so thread_pop leaves those
                // selectors out of the tree.
                models[1] = new elbc_model("Federal Signal", new elbc_mode[3] {
                    new elbc_mode("#2059639", new string[12]
                    {
                        "Enable", "Left Alley", "Right Alley", "Front Spots Steady", "Front Spots Flashing", "Front Blues Flashing", "Rear Blues Flashing",
                        "Rear Corner Blues Flashing", "Rear Reds Steady", "Rear Reds Flashing", "Center Rear Blues Steady", "Front Spots Alternating",
                    }),
                    new elbc_mode("Generic", new string[40]
                    {
                         "Priority 0", "Priority 1", "Priority 2", "Priority 3", "Priority Flash 0", "Priority Flash 1", "Priority Flash 2", "Priority Flash 3",
                         "Front White - Right", "Front White - Center", "Front White - Left", "Side - Right", "Side - Left", "Stop - Right", "Stop - Left", "",
                         "Amber - Right", "Amber - Left", "Rear White", "", "", "", "", "", "", "", "", "", "", "", "", "",  "Priority Dim", 
                         "Director Dim", "", "", "Ext", "", "", ""
                    }),
                    new elbc_mode("#2059682", new string[12]
                    {
                        "Enable", "Left Alley", "Right Alley", "Front Spots Steady", "Front Spots Flashing", "Front Corner Blues", "Front Center Blues", 
                        "Rear Corner Blues", "Rear Center Blues", "Rear Reds", "Rear Center Blues Steady", "Low Power"
                    })
                });
                // Whelen has nine modes, which is the most of any model. Choosing it and then a
                // model with fewer modes relies on the clamp in update_mode_model.
                models[2] = new elbc_model("Whelen", new elbc_mode[9]
                {
                    new elbc_mode("KEP4312", new string[9] { 
                        "Enable", "Front Blues", "Left Alley", "Right Alley", "Rear Blues", "Rear Reds", "Steady Takedowns", "Flashing Takedowns", 
                        "Low Power"}),
                    new elbc_mode("MYP2718F", new string[11] { 
                        "Enable", "Front Blues Comet Flash", "Front Gatso Flash", "Left Alley", "Right Alley", "Cruise Lights", 
                        "Rear Blues Comet Flash", "Rear Gatso Flash", "Rear Reds Double Flash", "Steady Override", "Low Power"
                    }),
                    new elbc_mode("LFA2-JGPBETD-WC", new string[11]
                    {
                        "Enable", "Front Blue LEDs", "Passenger Alley Light", "Driver Alley Light", "Cruise Lights", "Rear Blue LEDs",
                        "Near Inboard Red LEDs", "360 LEDs", "Steady Takedowns", "Flashing Takedowns", "Low Power"
                    }),
                    new elbc_mode("LFA2-JGPBE-WC", new string[9] { 
                        "Enable", "All Front Blues", "Rear Gatso Flash", "Right Alley", "Left Alley", "All Rear Blues",
                        "Rear Reds", "All Blues", "Low Power"
                    }),
                    new elbc_mode("WMP2116A", new string[14]
                    {
                        "Enable", "All Blues CF90", "Front Blues CF90", "Rear Blues CF90", "Left Alley", "Right Alley", "Rear Reds CF90", "All Blues CF75", 
                        "Front Blues CF75", "Rears Blues CF75", "Steady Front Spots", "Flashing Front Spots", "Rear Reds CF75", "Low Power"
                    }),
                    new elbc_mode("VX3563672", new string[9] { 
                        "Enable", "Front Blues", "Rear Reds", "Left Alley", "Right Alley", "Cruise", "Rears Blues", "Rears Steady Blues", "Low Power"
                    }),
                    new elbc_mode("WCK2420", new string[14]
                    {
                        "Enable", "Front Blues Comet Flash", "Front Blues CA Ultra", "Rear Reds Double Flash", "Left Alley", "Right Alley", "Cruise", 
                        "Rear Blues Comet Flash", "Rear Blues CA Ultra", "Rear Reds Single Flash", "Steady Takedowns", "Flashing Takedowns", "Steady Override", "Low Power"}),
                    new elbc_mode("SOR034247", new string[11]
                    {
                        "Enable", "Front Blues ECE Double Flash", "Left Alley", "Right Alley", "Cruise", "Rear Blues ECE Double Flash", "Rear Reds ECE Double Flash",
                        "360 Blues ECE Double Flash", "Steady Takedowns", "Flashing Takedowns", "Low Power"
                    }),
                    new elbc_mode("SOR026865", new string[14]
                    {
                        "Enable", "Front Blues Comet Flash", "Front Blues ECE Double Flash", "Rear Reds Comet Flash", "Left Alley", "Right Alley", "Cruise Lights",
                        "Rear Blues Comet Flash", "Rear Blues ECE Double Flash", "Rear Gatso Flash Override", "Rear Reds ECE Double Flash", "Steady Takedowns", "Flashing Takedowns",
                        "Low Power"
                    })
                });
                // This model is created with no modes at all. It must be given Whelen's array
                // before update_mode_model runs, because that method reads Modes.Length of the
                // selected model.
                models[3] = new elbc_model("Whelen (Fast Init)", null);
                // Standby has a single mode with 35 labels, so selectors 35 to 39 stay blank when
                // it is chosen.
                models[4] = new elbc_model("Standby", new elbc_mode[1] {
                    new elbc_mode("World Bar 3", new string[35]{
                        "Enable", "X1 Day/Night", "X2 360 Corner Blue Front", "X3 360 Corner Blue Rear", "X4 Blue Front", "X5 Blue Rear",
                        "X6 360 Corner Amber", "X7 Amber Front", "X8 Amber Rear", "X9 Turn Signal Left", "X10 Turn Signal Right", "X11 Running Light Left", 
                        "X12 Brake Light", "X13 Running Light Right", "X14 Position Light", "X15 Green Front/Rear", "X16 Take Down", "X17 Alley Left",
                        "X18 Alley Right", "X19 Working Light", "X20 Enable Cfg", "X21 ICAO", "X22 Red Front/Rear", "X23 Spec. Vehicle Cfg",
                        "X24 Running Light Center", "X25 Enable Running Light", "X26 Running Light Warning", "X27 Flash Configuration", "X28 Cruise Light", "X29 Flash Pattern Select",
                        "X30 Police Stop", "X31 Police Stop White", "X32 Univ. Grp", "X33 Rotation Light", "X34 Running Light Split"
                    }) });
                models[5] = new elbc_model("Mellor", new elbc_mode[1] {
                    new elbc_mode("HVAC 1", new string[3]{
                        "Enable", "Heater", "AC Compressor"
                    })});
                // Brooking's Tempest list has no "Enable" entry, so selector 0 carries "Arrow
                // Left" rather than an enable input.
                models[6] = new elbc_model("Brooking", new elbc_mode[1] {
                    new elbc_mode("Tempest", new string[17]{
                        "Arrow Left","Arrow Right", "Arrow Centre", "Take Downs", "Rear Right Cut", "Right Alley", "Leftt Alley", "Full Front Flood", 
                        "Intersection Buster", "Brake", "BB Cruise", "BB Pulsewave", "RB Pulsewave", "BB Warn", "RB Warn", "RB Cruise", "Driver Cut" }) });
                // SoundOFF has a single mode with 23 labels, one per named wire.
                models[7] = new elbc_model("SoundOFF", new elbc_mode[1] {
                    new elbc_mode("BOB", new string[23]{
                        "Enable", "W1 Blue/White", "W2 Green/White", "W3 Gray", "W4 Black", "W5 Light Green", "W6 Brown/White", "W7 Purple", "W8 White", "W9 Black/White", 
                        "W10 Gray/White", "W11 Purple/White", "W13 Blue", "W14 Green", "W15 Yellow", "W16 Orange", "W17 Red", "W18 Pink", "W19 Red/White", "W20 Brown",
                        "W21 Yellow/White", "W22 Orange/White", "W23 Red/Black"
                    }) });
                models[8] = new elbc_model("ECCO", new elbc_mode[1] {
                    new elbc_mode("12+ 143-31347-12", new string[13]{
                        "Enable", "Left Alley", "Right Alley", "Tail Lights", "Corner Cruise", "Left Indicator", "Right Indicator", "Brake Lights", "360 Quad LR", "Flashing Rear Reds",
                        "Left Director", "Low Power 360 Quad LR", "Right Director"
                    }) });
                // The same array reference is assigned here, not a copy. Both models therefore
                // list identical modes, and any change to one array is seen through the other.
                models[3].Modes = models[2].Modes;
                // On this first call both Model and Mode are still null, so the method creates
                // them at option 0 and allocates and labels all 40 selectors from Generic /
                // Standard 50k.
                update_mode_model();
                // Flash Order and Director Order each allow 0 to 15 with a default of 0.
                // thread_pop only shows them for the Federal Signal Generic mode.
                FlashOrder = new UInt16Setting("Flash Order", 0, 15, "", 0, u16_edit.norm, 2);
                DirectorOrder = new UInt16Setting("Director Order", 0, 15, "", 0, u16_edit.norm, 3);
                flag_pos = (mcs_bit)flag_position;

                // Each instance adds its own delegates to the shared static lists. The lists
                // therefore keep references to every channel constructed.
                McsDevice.lst_Summary.Add(new rtb_func(this.Summary));
                McsDevice.lst_Clear.Add(new void_func(this.Clear));
                McsDevice.lst_Inputs.Add(new void_func(this.Add_Inputs));
                this.enable_changed = new void_func(this.populate);

                // These subscriptions can only come after update_mode_model, because Model and
                // Mode are created there. Any later change to either one triggers a full rebuild
                // through populate.
                Model.OnChange += Model_OnChange;
                Mode.OnChange += Mode_OnChange;

                // Model and Mode take tree positions 0 and 1, and the input selectors take
                // positions i + 2 so they follow them.
                Model.Node.PosIndex = 0;
                Mode.Node.PosIndex = 1;
            }
            /// <summary>
            /// A mode change can alter the input labels, so the whole subtree is rebuilt.
            /// </summary>
            private void Mode_OnChange(object sender, EventArgs e)
            {
                populate();
            }

            /// <summary>
            /// A model change replaces the mode list as well, which may reset Mode.Option to 0, so
            /// this handler rebuilds everything too.
            /// </summary>
            private void Model_OnChange(object sender, EventArgs e)
            {
                populate();
            }

            /// <summary>
            /// Brings the option lists and input labels in line with the current Model and Mode
            /// selections, creating Model, Mode and ctrl on the first call and only updating them
            /// on later calls.
            /// </summary>
            private void update_mode_model()
            {
                if (Model != null)
                {
                    // This guards against a stored option outside the models array by falling back
                    // to the first model.
                    if (Model.Option >= models.Length)
                    {
                        Model.Option = 0;
                    }
                }
                if (Mode != null)
                {
                    // The clamp checks against the selected model's mode count. For example,
                    // moving from Whelen at Mode.Option 5 to Mellor, which has 1 mode, makes 5 >=
                    // 1, so the mode resets to 0.
                    if (Mode.Option >= models[Model.Option].Modes.Length)
                    {
                        Mode.Option = 0;
                    }
                }

                // The model list is rebuilt from the models array on every call, using each array
                // index as the item value.
                List<McsDevice.selectItems> lst = new List<McsDevice.selectItems>();
                for (int i = 0; i < models.Length; i++)
                {
                    lst.Add(new McsDevice.selectItems(i, models[i].ModelName));
                }
                if (Model == null)
                {
                    // Model is created once. After that only its items are replaced, so existing
                    // subscribers stay attached.
                    Model = new mcs_list_select("Lightbar Model", lst, 13, 0);
                }
                else
                {
                    Model.items = lst;
                }
                lst = new List<McsDevice.selectItems>();
                // The mode items come from the model selected now, which the clamp above has
                // already checked.
                for (int i = 0; i < models[Model.Option].Modes.Length; i++)
                {
                    lst.Add(new McsDevice.selectItems(i, models[Model.Option].Modes[i].ModeName));
                }
                if (Mode == null)
                {
                    Mode = new mcs_list_select("Operating Mode \\ Pattern", lst, 13, 1);
                }
                else
                {
                    Mode.items = lst;
                    Mode.upd_desc();
                }
                // The selector array has a fixed length of 40, the size of the longest input list,
                // and is allocated only once.
                if (ctrl == null)
                {
                    ctrl = new mcs_input_select[40];

                }
                // On the first call the default Generic / Standard 50k list has 9 non-empty
                // labels. Slots 0 to 8 get those labels and slots 9 to 39 are created with empty
                // labels, so every slot exists before any later call relabels it.
                for (int i = 0; i < ctrl.Length; i++)
                {
                    if (ctrl[i] == null)
                    {
                        if (models[Model.Option].Modes[Mode.Option].Inputs.Length > i)
                        {
                            // A slot that falls inside the list but has an empty label is not
                            // created on this pass.
                            if (models[Model.Option].Modes[Mode.Option].Inputs[i] != "")
                            {
                                // The selector index i is passed to the constructor, and its tree
                                // position i + 2 places it after Model and Mode.
                                ctrl[i] = new mcs_input_select(parent, models[Model.Option].Modes[Mode.Option].Inputs[i], 21, isEnabled, i);
                                ctrl[i].Node.PosIndex = i+2;

                            }
                        }
                        else
                        {
                            ctrl[i] = new mcs_input_select(parent, "", 21, isEnabled, i);
                            ctrl[i].Node.PosIndex = i + 2;
                        }
                    }
                    else if (models[Model.Option].Modes[Mode.Option].Inputs.Length > i)
                    {
                        // Existing selectors are relabelled in place, so their InputBit
                        // assignments carry over when the model or mode changes.
                        ctrl[i].Desc = models[Model.Option].Modes[Mode.Option].Inputs[i].ToString();

                    }
                    else
                    {
                        // Slots beyond the current mode's list are blanked. thread_pop removes any
                        // selector whose Desc is empty from the tree.
                        ctrl[i].Desc = "";
                    }
                    // Refresh is called after every Desc update so each node's text follows the
                    // new label.
                    ctrl[i].Refresh();
                }
            }
            private void Add_Inputs()
            {
            }

            /// <summary>
            /// Disables the channel, selects the first model and mode, and sets every selector's
            /// InputBit back to mcs_bit.sys.
            /// </summary>
            private void Clear()
            {
                enable = false;
                Model.Option = 0;
                Mode.Option = 0;
                for (int i = 0; i < ctrl.Length; i++)
                {
                    ctrl[i].InputBit = mcs_bit.sys;
                }
            }
            /// <summary>
            /// Lists the model, the mode, and only those selectors whose InputBit is nonzero, each
            /// tab-indented under the bold full name.
            /// </summary>
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + Model.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Mode.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    for (int i = 0; i < ctrl.Length; i++)
                    {
                        if (ctrl[i].InputBit != 0)
                        {
                            rtb_add(rtb, "\n\t" + ctrl[i].Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                        }
                    }
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            /// <summary>
            /// A node already attached to a TreeView must be changed on that control's thread, so
            /// Invoke is used when it is required. A node with no TreeView is updated directly.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                        {
                            this.thread_pop();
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
            /// update_mode_model runs first so the labels are current before the method decides
            /// which selector nodes to show.
            /// </summary>
            public void thread_pop()
            {
                update_mode_model();
                if (enable)
                {
                    // The title is attached before its children, which are then attached in order:
                    // Model, Mode, the labelled inputs, then the order settings.
                    Parent_Node.setAsParent(TitleNode);
                    TitleNode.setAsParent(Model.Node);
                    TitleNode.setAsParent(Mode.Node);
                    for (int i = 0; i < ctrl.Length; i++)
                    {
                        // Only selectors labelled by the current mode appear in the tree. Blank
                        // ones are detached.
                        if (ctrl[i].Desc != "")
                        {
                            TitleNode.setAsParent(ctrl[i].Node);
                        }
                        else
                        {
                            ctrl[i].Node.Remove();
                        }
                    }
                    // Model 1 is Federal Signal and its mode 1 is the 40-entry "Generic" mode.
                    // Only that pair shows Flash Order and Director Order.
                    if (Model.Option == 1 && Mode.Option == 1)//Generic model
                    {
                        TitleNode.setAsParent(FlashOrder.Node);
                        TitleNode.setAsParent(DirectorOrder.Node);
                    }
                    else
                    {
                        FlashOrder.Node.Remove();
                        DirectorOrder.Node.Remove();
                    }
                }
                else
                {
                    // When disabled, every child node is detached and the title moves under the
                    // disabled parent.
                    Model.Node.Remove();
                    Mode.Node.Remove();
                    for (int i = 0; i < ctrl.Length; i++)
                    {
                        ctrl[i].Node.Remove();
                    }
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
        /// <summary>
        /// Holds the application name as a tree node. The base gets flag 0, channel -1, one image
        /// index and one parent for both enabled and disabled states, and the name cannot be edited
        /// through ChangeOptions.DenyChange.
        /// </summary>
        public class mcs_name : mcs_root
        {
            public mcs_name(McsDevice Parent, string Desc, int img_idx, mcsTreeNode NewParent)
                : base(Parent, 0, -1, Desc, ChangeOptions.DenyChange, img_idx, img_idx, NewParent, NewParent, NotesOption.NoNotes, true)
            {
                // Only Clear and Add_Inputs are registered here, so this node adds nothing to the
                // summary.
                McsDevice.lst_Clear.Add(new void_func(this.Clear));
                McsDevice.lst_Inputs.Add(new void_func(this.Add_Inputs));
                this.enable_changed = new void_func(this.populate);
                inh_disable = true;
                inh_enable = true;
            }
            private void Add_Inputs()
            {
            }

            /// <summary>
            /// Unlike the other channels, this Clear leaves the node enabled and resets the user
            /// name to "New Application".
            /// </summary>
            private void Clear()
            {
                enable = true;
                info.userName = "New Application";
            }
            /// <summary>
            /// Like the other channels, this marshals to the tree view's thread when needed before
            /// calling thread_pop.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                            this.thread_pop();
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
            /// Uses the device's tree, which is there before this node is. Begin and End at nesting
            /// level 1 must stay paired, or updates on the tree stay suspended.
            /// </summary>
            public void thread_pop()
            {
                // The device tree is fetched before Parent_Node is checked, so the Begin/End pair
                // runs even when no reparenting happens.
                TreeViewFast TV = parent.externalTree;
                TV.BeginNestedUpdate(1);
                // With no Parent_Node, the title node is left where it is.
                if (Parent_Node != null)
                {
                    if (enable)
                    {
                        Parent_Node.setAsParent(TitleNode);

                    }
                    else
                    {
                        Dis_Parent_Node.setAsParent(TitleNode);
                    }
                }
                TV.EndNestedUpdate(1);
            }
        }
        /// <summary>
        /// A warning-tone channel with a trigger input and three numeric settings for repeat
        /// interval, tone frequency and repeat count.
        /// </summary>
        public class mcs_warn : mcs_root
        {
            public mcs_input_select Trigger;
            public UInt16Setting Interval;
            public UInt16Setting Frequency;
            public UInt16Setting Repeat;

            public mcs_warn(McsDevice Parent, byte ch_num, ushort flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent)
                : base(Parent, (mcs_bit)flag_position, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
            {

                // The trigger uses selector index 0, and the numeric settings take tree positions
                // 1 to 3 after it.
                Trigger = new mcs_input_select(parent, "Trigger", 21, isEnabled, 0);

                // Repeat Interval allows 1 to 60 with a default of 5, Tone Frequency allows 500 to
                // 3000 with a default of 1500, and Repeat Count allows 1 to 2 with a default of 1.
                Interval = new UInt16Setting("Repeat Interval", 1, 60, "", 5, u16_edit.norm, 1);
                Frequency = new UInt16Setting("Tone Frequency", 500, 3000, "", 1500, u16_edit.norm, 2);
                Repeat = new UInt16Setting("Repeat Count", 1, 2, "", 1, u16_edit.norm, 3);

                McsDevice.lst_Summary.Add(new rtb_func(this.Summary));
                McsDevice.lst_Clear.Add(new void_func(this.Clear));
                McsDevice.lst_Inputs.Add(new void_func(this.Add_Inputs));
                this.enable_changed = new void_func(this.populate);
            }
            private void Add_Inputs()
            {
            }

            /// <summary>
            /// Disables the channel and puts the trigger and all three settings back to the
            /// constructor's defaults.
            /// </summary>
            private void Clear()
            {
                enable = false;
                Trigger.InputBit = mcs_bit.sys;
                Interval.Limit = 5;
                Frequency.Limit = 1500;
                Repeat.Limit = 1;
            }
            /// <summary>
            /// The summary lists the count before the frequency, which is a different order from
            /// the tree positions.
            /// </summary>
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + Trigger.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\tRepeat Interval " + Interval.Limit.ToString(), Color.Black, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\tRepeat Count " + Repeat.Limit.ToString(), Color.Black, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\tTone Frequency " + Frequency.Limit.ToString(), Color.Black, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            /// <summary>
            /// Same thread handling as the other channels: Invoke onto the tree view's thread when
            /// required, otherwise call thread_pop directly.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                            this.thread_pop();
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
            /// When enabled, the title and its four settings are attached. When disabled, the
            /// settings are detached and the title moves to the disabled parent.
            /// </summary>
            public void thread_pop()
            {
                if (enable)
                {
                    Parent_Node.setAsParent(TitleNode);
                    TitleNode.setAsParent(Trigger.Node);
                    TitleNode.setAsParent(Interval.Node);
                    TitleNode.setAsParent(Frequency.Node);
                    TitleNode.setAsParent(Repeat.Node);
                }
                else
                {
                    Trigger.Node.Remove();
                    Interval.Node.Remove();
                    Frequency.Node.Remove();
                    Repeat.Node.Remove();
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
        /// <summary>
        /// A channel that plays a stored phrase when triggered. It has an optional left/right
        /// channel choice and an optional "Play" menu item for listening to the phrase locally.
        /// </summary>
        public class mcs_audio : mcs_root
        {
            public mcs_input_select Trigger;
            public UInt16Setting Interval;
            public UInt16Setting Repeat;
            public mcs_boolean PlayLeft;
            public mcs_boolean PlayRight;

            /// <summary>
            /// PlayLeft and PlayRight are only created when this is true. They stay null otherwise,
            /// which is why every use of them is guarded by the flag.
            /// </summary>
            bool multi_channel;

            /// <summary>
            /// One player per instance is reused for each preview.
            /// </summary>
            NAudio.Wave.WaveOutEvent player = new NAudio.Wave.WaveOutEvent();

            public mcsaudio.phrase_id phrase;
            public bool allow_review;

            /// <summary>
            /// The base gets flag 0 and channel -1. The ch_num and flag_position arguments are not
            /// forwarded to it.
            /// </summary>
            public mcs_audio(McsDevice Parent, byte ch_num, ushort flag_position, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent, bool MultiChannel, mcsaudio.phrase_id Phrase, bool AllowReview)
                : base(Parent, 0, -1, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
            {
                allow_review = AllowReview;
                multi_channel = MultiChannel;
                phrase = Phrase;
                Trigger = new mcs_input_select(parent, "Trigger", 21, isEnabled, 0);
                // Repeat Interval allows 0 to 60 and starts at 0.
                Interval = new UInt16Setting("Repeat Interval", 0, 60, "", 0, u16_edit.norm, 1);
                if (multi_channel)
                {
                    PlayLeft = new mcs_boolean("Play on Left Channel", "Enabled", "Disabled", img_checkyes, img_checkno, 2, false);
                    PlayRight = new mcs_boolean("Play on Right Channel", "Enabled", "Disabled", img_checkyes, img_checkno, 3, false);
                }

                McsDevice.lst_Summary.Add(new rtb_func(this.Summary));
                McsDevice.lst_Clear.Add(new void_func(this.Clear));
                McsDevice.lst_Inputs.Add(new void_func(this.Add_Inputs));
                this.enable_changed = new void_func(this.populate);
                // Only reviewable phrases get a right-click menu, with a single "Play" item bound
                // to play.
                if (allow_review)
                {
                    rightclick = new List<MenuItem>();
                    rightclick.Add(new System.Windows.Forms.MenuItem("Play", play));
                }
            }

            /// <summary>
            /// Looks up the phrase by id, gathers a wave file for each of its parts, joins them
            /// into one temporary file and plays it.
            /// </summary>
            private void play(Object sender, System.EventArgs e)
            {
                bool tf = false;
                int indx = 0;
                // The for loop increments indx once more after a match before it tests !tf, so
                // indx-- offsets that. For example, a match at 3 becomes 2, is incremented back to
                // 3, and the loop exits with indx at 3.
                for (indx = 0; indx < mcsaudio.phrases.Length && !tf; indx++)
                {
                    if (mcsaudio.phrases[indx].id == phrase)
                    {
                        tf = true;
                        indx--;
                    }
                }

                if (tf)
                {
                    List<string> files = new List<string>();
                    // For each part, its value as a byte is formatted to three digits. Part 7
                    // gives "SND007", and the first file in Files\Audio beside the executable
                    // whose name starts with that is used, whatever its extension. Parts with no
                    // file are skipped without notice.
                    for (int i = 0; i < mcsaudio.phrases[indx].aud.Length; i++)
                    {
                        string path = Path.Combine(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "Files"), "Audio");
                        string wav_name = "SND" + ((byte)mcsaudio.phrases[indx].aud[i]).ToString("000");
                        string wav_path = "";
                        string f = Directory.GetFiles(path, wav_name + "*.*", SearchOption.TopDirectoryOnly).FirstOrDefault();
                        if (f != null)
                        {
                            wav_path = f;
                            files.Add(wav_path);
                        }
                    }
                    // Path.GetTempFileName creates an empty file on disk and returns its path.
                    // That file is then handed to Concatenate along with the collected files.
                    string temp_wav = Path.GetTempFileName();
                    Concatenate(temp_wav, files);
                    if (File.Exists(temp_wav))
                    {
                        // WaveChannel32 converts the reader's output to 32-bit float samples for
                        // the player.
                        NAudio.Wave.WaveStream pcm = new NAudio.Wave.WaveFileReader(temp_wav);
                        NAudio.Wave.WaveChannel32 chon = new NAudio.Wave.WaveChannel32(pcm);
                        // The player is stopped before Init so a new preview replaces any one
                        // still playing.
                        player.Stop();
                        player.Init(chon);
                        player.Play();
                    }
                }

            }
            private void Add_Inputs()
            {
            }

            /// <summary>
            /// Disables the channel, resets the trigger and sets the interval to 5. When both
            /// channel choices exist, they are set to true.
            /// </summary>
            private void Clear()
            {
                enable = false;
                Trigger.InputBit = mcs_bit.sys;
                Interval.Limit = 5;
                if (multi_channel)
                {
                    PlayLeft.Option = true;
                    PlayRight.Option = true;
                }
            }
            /// <summary>
            /// The channel choices are printed only when they exist, as the bool's text, True or
            /// False.
            /// </summary>
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + Trigger.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\tRepeat Interval " + Interval.Limit.ToString(), Color.Black, "Tahoma", FontStyle.Regular, 8);
                    if (multi_channel)
                    {
                        rtb_add(rtb, "\n\tPlay Left " + (PlayLeft.Option).ToString(), Color.Black, "Tahoma", FontStyle.Regular, 8);
                        rtb_add(rtb, "\n\tPlay Right " + PlayRight.Option.ToString(), Color.Black, "Tahoma", FontStyle.Regular, 8);
                    }
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            /// <summary>
            /// Same thread handling as the other channels before calling thread_pop.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                            this.thread_pop();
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
            /// The left and right nodes are attached or removed only when multi_channel is set,
            /// matching whether they were created.
            /// </summary>
            public void thread_pop()
            {
                if (enable)
                {
                    Parent_Node.setAsParent(TitleNode);
                    TitleNode.setAsParent(Trigger.Node);
                    TitleNode.setAsParent(Interval.Node);
                    if (multi_channel)
                    {
                        TitleNode.setAsParent(PlayLeft.Node);
                        TitleNode.setAsParent(PlayRight.Node);
                    }
                }
                else
                {
                    Trigger.Node.Remove();
                    Interval.Node.Remove();
                    if (multi_channel)
                    {
                        PlayLeft.Node.Remove();
                        PlayRight.Node.Remove();
                    }
                    Dis_Parent_Node.setAsParent(TitleNode);
                }
            }
        }
        public partial class FanChannel : mcs_root
        {
            /// <summary>
            /// The first set of four input selectors uses indices 0 to 3, the second set uses 4 to
            /// 7, and the stop time uses position 8.
            /// </summary>
            public mcs_input_select ForwardInput1;
            public mcs_input_select ReverseInput1;
            public mcs_input_select Stop1;
            public mcs_input_select TapInput1;

            public mcs_input_select ForwardInput2;
            public mcs_input_select ReverseInput2;
            public mcs_input_select Stop2;
            public mcs_input_select TapInput2;

            public UInt16Setting Time;

            /// <summary>
            /// flag_base stores the flag position for this channel, while the base itself receives
            /// flag 0.
            /// </summary>
            public mcs_bit flag_base;
            /// <summary>
            /// mode is a public value that Clear resets to 0.
            /// </summary>
            public ushort mode;
            public FanChannel(McsDevice Parent, byte ch_num, ushort flag_base_pos, string Desc, ChangeOptions allow_desc_change, int enabled_idx, int disabled_idx, mcsTreeNode NewParent, mcsTreeNode DisParent)
                : base(Parent, 0, ch_num, Desc, allow_desc_change, enabled_idx, disabled_idx, NewParent, DisParent, NotesOption.NoNotes)
            {
                ForwardInput1 = new mcs_input_select(parent, "Forward (1)", 21, isEnabled, 0);
                ReverseInput1 = new mcs_input_select(parent, "Reverse (1)", 21, isEnabled, 1);
                Stop1 = new mcs_input_select(parent, "Stop (1)", 21, isEnabled, 2);
                TapInput1 = new mcs_input_select(parent, "Single Button Control (1)", 21, isEnabled, 3);

                ForwardInput2 = new mcs_input_select(parent, "Forward (2)", 21, isEnabled, 4);
                ReverseInput2 = new mcs_input_select(parent, "Reverse (2)", 21, isEnabled, 5);
                Stop2 = new mcs_input_select(parent, "Stop (2)", 21, isEnabled, 6);
                TapInput2 = new mcs_input_select(parent, "Single Button Control (2)", 21, isEnabled, 7);


                // The stop time allows 1 to 20 with a default of 3. Clear sets it back to 3, and
                // the summary reports it in red as the direction change timer.
                Time = new UInt16Setting("Stop Time", 1, 20, "", 3, u16_edit.norm, 8);
                flag_base = (mcs_bit)flag_base_pos;

                McsDevice.lst_Summary.Add(new rtb_func(this.Summary));
                McsDevice.lst_Clear.Add(new void_func(this.Clear));
                McsDevice.lst_Inputs.Add(new void_func(this.Add_Inputs));
                this.enable_changed = new void_func(this.populate);
            }
            private void Add_Inputs()
            {
            }

            /// <summary>
            /// Disables the channel, sets all eight inputs back to mcs_bit.sys, and restores the
            /// stop time and mode to their reset values.
            /// </summary>
            private void Clear()
            {
                enable = false;
                ForwardInput1.InputBit = mcs_bit.sys;
                ReverseInput1.InputBit = mcs_bit.sys;
                Stop1.InputBit = mcs_bit.sys;
                TapInput1.InputBit = mcs_bit.sys;

                ForwardInput2.InputBit = mcs_bit.sys;
                ReverseInput2.InputBit = mcs_bit.sys;
                Stop2.InputBit = mcs_bit.sys;
                TapInput2.InputBit = mcs_bit.sys;

                Time.Limit = 3;
                mode = 0;
            }
            /// <summary>
            /// All eight inputs are listed whatever their assignment, followed by the timer line.
            /// </summary>
            private void Summary(RichTextBox rtb)
            {
                if (enable)
                {
                    rtb_add(rtb, info.fullName, Color.Black, "Tahoma", FontStyle.Bold, 9);
                    rtb_add(rtb, "\n\t" + ForwardInput1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + ReverseInput1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Stop1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + TapInput1.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);

                    rtb_add(rtb, "\n\t" + ForwardInput2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + ReverseInput2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + Stop2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);
                    rtb_add(rtb, "\n\t" + TapInput2.Node.Text, Color.DarkBlue, "Tahoma", FontStyle.Regular, 8);


                    rtb_add(rtb, "\n\tDirection Change Timer: " + Time.Limit.ToString() + "Seconds.", Color.Red, "Tahoma", FontStyle.Regular, 8);
                    rtb.AppendText("\n");
                    rtb.AppendText("\n");
                }
            }

            /// <summary>
            /// Invokes thread_pop on the tree view's thread when required, otherwise calls it
            /// directly.
            /// </summary>
            public void populate()
            {
                if (TitleNode.TreeView != null)
                {
                    if (TitleNode.TreeView.InvokeRequired)
                    {
                        TitleNode.TreeView.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                            this.thread_pop();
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
        }
    }
}
