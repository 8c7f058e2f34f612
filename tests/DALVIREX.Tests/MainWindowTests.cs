/*
 * Drives the main window's menu and panes and checks what they show. The tests cover the summary
 * text, the About box with its mail button, the warnings pane and its links, and reopening a saved
 * file for a smaller device. Menu entries are clicked by path through Menu. Dialogs are answered
 * by setting dialogs.Answer before the click that opens them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DALVIREX;
using Xunit;

/// <summary>
/// The jobs of the main window's menu and panes.
/// </summary>
public class MainWindowTests : WindowJobs
{
    public MainWindowTests(Window window) : base(window)
    {
    }

    [Fact]
    public void The_summary_lists_the_enabled_modules()
    {
        Menu("Summary");
        // A fresh file has no gateway enabled, so the summary must not list it yet.
        Assert.DoesNotContain("Gateway", window.Form.SummaryBox.Text);

        Tree.Choose(Mcs.gateway.TitleNode, "Enable");
        Menu("Summary");

        Assert.Contains("System Settings", window.Form.SummaryBox.Text);
        Assert.Contains("Gateway", window.Form.SummaryBox.Text);
    }

    [Fact]
    public void About_shows_the_program_and_mails_its_text()
    {
        string outbox = Path.Combine(Path.GetTempPath(), "DALVIREX-outbox");
        // Counts the files already in the outbox, so the check looks for exactly one new mail even
        // if earlier runs left some.
        int mailed = Directory.Exists(outbox) ? Directory.GetFiles(outbox).Length : 0;
        string title = null, shown = null;
        dialogs.Answer = form =>
        {
            title = form.Text;
            // Controls are found by their designer names, richTextBox1 and btnMail; a renamed
            // control on the form would break this lookup.
            shown = Dialogs.Find<RichTextBox>(form, "richTextBox1").Text;
            Dialogs.Find<Button>(form, "btnMail").PerformClick();
            return true;
        };

        Menu("Help/About");

        // The answer reads the form's title and text, then clicks Mail, before the dialog is
        // recorded as seen.
        Assert.Contains("AboutBox", dialogs.Seen);
        Assert.Equal("About DALVIREX Configuration Editor", title);
        Assert.StartsWith("DALVIREX", shown);
        Assert.Equal(mailed + 1, Directory.GetFiles(outbox).Length);
    }

    [Fact]
    public void The_warnings_pane_shows_where_an_item_is_used_and_its_link_selects_the_user()
    {
        McsDevice.InputChannel input = Mcs.DigitalIo.inp_pos[4];
        McsDevice.mcs_out output = Mcs.DigitalIo.highpow[4];
        Tree.Choose(input.TitleNode, "Enable");
        Tree.Choose(output.TitleNode, "Enable");
        window.Form.Tree.SelectedNode = input.TitleNode;
        // With the input enabled but used nowhere, the pane for it shows #1004.
        Assert.Contains("#1004", window.Form.WarnBox.Text);

        McsDevice.mcs_input_select activation = output.mode[0].enables[0];
        Tree.Choose(activation.Node, "Local/Positive Inputs/" + input.info.fullName);
        // Selecting the output and then the input again makes the pane rebuild for the input, now
        // with its references.
        window.Form.Tree.SelectedNode = output.TitleNode;
        window.Form.Tree.SelectedNode = input.TitleNode;
        Assert.Contains("References", window.Form.WarnBox.Text);
        Assert.DoesNotContain("#1004", window.Form.WarnBox.Text);

        // Finds where the activation's parent text sits in the pane. The click lands one character
        // into it, one pixel right and two down, so it falls inside the link.
        int at = window.Form.WarnBox.Text.IndexOf(activation.Node.Parent.Text, StringComparison.Ordinal);
        System.Drawing.Point point = window.Form.WarnBox.GetPositionFromCharIndex(at + 1);
        Tree.MouseClick(window.Form.WarnBox, point.X + 1, point.Y + 2);

        // The link selects the activation node itself, not just its parent.
        Assert.Same(activation.Node, window.Form.Tree.SelectedNode);
    }

    [Fact]
    public void Opening_a_smaller_device_hides_its_announcements()
    {
        string path = Path.Combine(Path.GetTempPath(), "MCS16.mcs");
        // Switches to the 16 type before saving, so the reload reads a smaller device.
        Tree.Choose(Mcs.DigitalIo.typeList.Node, McsDevice.name_16);
        window.Form.SaveFile(path);
        window.Form.NewFile();

        window.Form.OpenFile(path);

        Assert.Equal(McsDevice.mcs_device.MCS16, Mcs.DigitalIo.DeviceType);
        // After loading, both the gateway and the battery monitor mark their audio as hidden.
        Assert.True(Mcs.gateway.hide_audio && Mcs.battmon.hide_audio);
        File.Delete(path);
    }
}
