/*
 * Exercises the settings tree through each node's own right-click menu or click dialog, then
 * checks the model fields that each job sets. Every test starts from File → New in the shared
 * window. Tests that switch to the 8 or 16 device type set the 32 type back before they end.
 * Dialogs are answered by setting dialogs.Answer before the click. Tree.Type fills the edit
 * dialog's box by its edt_type and presses OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DALVIREX;
using Xunit;

/// <summary>
/// The jobs of the settings tree, each through the node's own menu or dialog.
/// </summary>
public class TreeJobTests : WindowJobs
{
    public TreeJobTests(Window window) : base(window)
    {
    }

    [Fact]
    public void An_item_is_enabled_and_disabled_from_its_menu()
    {
        McsDevice.mcs_out output = Mcs.DigitalIo.highpow[2];

        Assert.True(Tree.Choose(output.TitleNode, "Enable"));
        Assert.True(output.enable);
        // Enabling moves the node under High Power Outputs, and disabling moves it under Unused
        // High Power Outputs.
        Assert.Equal("High Power Outputs", output.TitleNode.Parent.Text);

        Assert.True(Tree.Choose(output.TitleNode, "Disable"));
        Assert.False(output.enable);
        Assert.Equal("Unused High Power Outputs", output.TitleNode.Parent.Text);
    }

    [Fact]
    public void Enabling_an_item_asks_its_name_and_rename_changes_it()
    {
        McsDevice.mcs_out output = Mcs.DigitalIo.highpow[3];
        dialogs.Answer = Tree.Type("Beacons");

        Tree.Choose(output.TitleNode, "Enable");
        // TrimEnd drops any trailing padding that the stored name carries.
        Assert.Equal("Beacons", output.info.userName.TrimEnd());

        dialogs.Answer = Tree.Type("Rear Reds");
        Assert.True(Tree.Choose(output.TitleNode, "Rename..."));
        Assert.Equal("Rear Reds", output.info.userName.TrimEnd());
        Assert.Contains("Rear Reds", output.TitleNode.Text);
    }

    [Fact]
    public void Notes_are_edited_from_the_notes_node()
    {
        McsDevice.InputChannel input = Mcs.DigitalIo.inp_pos[1];
        Tree.Choose(input.TitleNode, "Enable");
        dialogs.Answer = Tree.Type("Door switch");

        // A plain click on the notes node opens the edit dialog directly. The test then pumps
        // messages for up to 3 seconds until Notes is no longer empty.
        Tree.Click(input.NotesNode);
        Dialogs.Pump(() => input.info.Notes != "", 3000);

        Assert.Equal("Door switch", input.info.Notes);
    }

    [Fact]
    public void An_input_is_chosen_from_the_menu_and_inverted()
    {
        McsDevice.InputChannel input = Mcs.DigitalIo.inp_pos[0];
        dialogs.Answer = Tree.Type("Ignition");
        Tree.Choose(input.TitleNode, "Enable");
        McsDevice.mcs_out output = Mcs.DigitalIo.highpow[0];
        Tree.Choose(output.TitleNode, "Enable");
        McsDevice.mcs_input_select activation = output.mode[0].enables[0];

        // The menu path goes Local, then Positive Inputs, then the input's full name; the chosen
        // bit is the input's flag_pos.
        Assert.True(Tree.Choose(activation.Node, "Local/Positive Inputs/" + input.info.fullName));
        Assert.Equal(input.flag_pos, activation.InputBit);

        Assert.True(Tree.Choose(activation.Node, "Invert (NOT)"));
        // Invert sets the top bit of the input bit. For example, a flag_pos of 0x0012 would become
        // 0x8012.
        Assert.Equal((ushort)input.flag_pos | 0x8000, (ushort)activation.InputBit);
    }

    [Fact]
    public void The_device_type_limits_the_channels()
    {
        Assert.True(Tree.Choose(Mcs.DigitalIo.typeList.Node, McsDevice.name_16));

        Assert.Equal(McsDevice.mcs_device.MCS16, Mcs.DigitalIo.DeviceType);
        // Index 8 is the ninth output; the check expects it disabled under the 16 type.
        Assert.False(Mcs.DigitalIo.highpow[8].enable);
        // Sets the 32 type back for the later tests in the shared window.
        Tree.Choose(Mcs.DigitalIo.typeList.Node, McsDevice.name_32);

        // An expansion module shows its seventh input only as an MCS-5E.
        McsDevice.mcs_lbc module = Mcs.LbcModules[0];
        Tree.Choose(module.TitleNode, "Enable");
        // Each pass first picks MCS-5E, which shows ins[6], then switches to the other type and
        // expects ins[6] gone.
        foreach (string type in new[] { "MCS-LBC", "MCS-6E" })
        {
            Tree.Choose(module.deviceType.Node, "MCS-5E");
            Assert.NotNull(module.ins[6].TitleNode.TreeView);
            Assert.True(Tree.Choose(module.deviceType.Node, type));
            Assert.Null(module.ins[6].TitleNode.TreeView);
        }
    }

    [Fact]
    public void A_choice_is_made_from_a_list()
    {
        McsDevice.mcs_sfunc delay = Mcs.sfuncs[0];
        Tree.Choose(delay.TitleNode, "Enable");

        Assert.True(Tree.Choose(delay.Type.Node, "Toggle Latch"));

        // Toggle Latch is option 4. Choosing it puts the first set trigger under the first Set
        // node.
        Assert.Equal(4, delay.Type.Option);
        Assert.Same(delay.Set[0].Node, delay.setTriggers[0].Node.Parent);
    }

    [Fact]
    public void An_option_is_switched_on_from_its_menu()
    {
        McsDevice.mcs_sfunc delay = Mcs.sfuncs[1];
        Tree.Choose(delay.TitleNode, "Enable");
        Tree.Choose(delay.Type.Node, "Toggle Latch");

        // Trigger is offered only once Toggle Latch has added the set triggers, which the test
        // chose just above.
        Assert.True(Tree.Choose(delay.setTriggers[0].Node, "Trigger"));

        Assert.True(delay.setTriggers[0].Option);
    }

    [Fact]
    public void A_number_is_edited_and_one_out_of_range_is_refused()
    {
        McsDevice.mcs_sfunc delay = Mcs.sfuncs[2];
        Tree.Choose(delay.TitleNode, "Enable");
        // Zero-padded to five characters; 00800 reads as 800.
        dialogs.Answer = Tree.Type("00800");

        Tree.Click(delay.OnTime.Node);
        Assert.Equal(800, delay.OnTime.Limit);

        dialogs.Answer = Tree.Type("07000");
        Tree.Click(delay.OnTime.Node);
        // 7000 is above the 6000 limit, so the value stays 800 and the range message is recorded.
        Assert.Equal(800, delay.OnTime.Limit);
        Assert.Contains("Invalid Value: Range is 1 to 6000", dialogs.Seen);

        // Volts past what a 16-bit millivolt value holds are refused too.
        Tree.Choose(Mcs.split.TitleNode, "Enable");
        // 95.0 V is 95000 mV, above the 65535 that 16 bits hold, so the limit keeps its earlier
        // 13200 and Invalid Range is the last dialog.
        dialogs.Answer = Tree.Type("95.0");
        Tree.Click(Mcs.split.SecondaryLowVoltage.Node);
        Assert.Equal(13200, Mcs.split.SecondaryLowVoltage.Limit);
        Assert.Equal("Invalid Range", dialogs.Seen.Last());
    }

    [Fact]
    public void A_tone_preview_without_its_folder_plays_nothing()
    {
        string tones = Path.Combine(MainForm.FilesPath, "Tones");
        McsDevice.mcs_list_select tone = Mcs.siren.tones[0].tone;
        // With the Tones folder moved away, the test passes if the preview call throws nothing.
        // The finally moves the folder back.
        Directory.Move(tones, tones + " away");
        try
        {
            // Calls the private handler as a right-click on a menu item whose Tag is the first
            // tone.
            typeof(McsDevice.mcs_list_select).GetMethod("Mi_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tone, new object[] { new ToolStripMenuItem { Tag = tone.items[0] }, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0) });
        }
        finally
        {
            Directory.Move(tones + " away", tones);
        }
    }

    [Fact]
    public void An_input_is_made_active_low_and_its_pull_up_enabled()
    {
        // Sets the 8 type first; the 32 type is set back at the end.
        Tree.Choose(Mcs.DigitalIo.typeList.Node, McsDevice.name_8);
        McsDevice.InputChannel input = Mcs.DigitalIo.inp_pos[2];
        Tree.Choose(input.TitleNode, "Enable");

        Assert.True(Tree.Choose(input.alow_node, "Active Low (Input<1V)"));
        Assert.True(Tree.Choose(input.pull_node, "Enable Pullup"));

        Assert.True(input.activeLow);
        Assert.True(input.enPullup);
        Tree.Choose(Mcs.DigitalIo.typeList.Node, McsDevice.name_32);
    }

    [Fact]
    public void System_settings_are_kept_from_their_dialog()
    {
        dialogs.Answer = form =>
        {
            frm_system settings = form as frm_system;
            if (settings == null) return false;
            settings.IdleTime.Value = 300;
            // Checking item 12 sets bit 12 of AwakeOpt: 1 << 12 = 4096.
            settings.WakeSources.SetItemChecked(12, true);
            settings.UploadInhibit.Checked = true;
            // Clicking the form's accept button keeps the values, where closing the form otherwise
            // would not.
            settings.AcceptButton.PerformClick();
            return true;
        };

        // A plain click on the system node opens the dialog without a menu.
        Tree.Click(Mcs.system.TitleNode);

        Assert.Equal(300, Mcs.system.IdleTime);
        Assert.Equal(4096, Mcs.system.AwakeOpt);
        Assert.True(Mcs.system.UploadInhibit);
    }
}
