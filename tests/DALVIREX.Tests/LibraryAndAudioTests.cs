/*
 * Checks the vehicle CAN library, the audio tables in the download image and the soft remote
 * layout. The tests drive the tree and menus, then read the model, a saved file or the image
 * bytes. Each test starts from File → New. Tests that save all write to one temp file, which
 * Dispose deletes after the base class has disposed the dialogs. Tests that move library folders
 * aside put them back in finally blocks, so later tests find them in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DALVIREX;
using Xunit;

/// <summary>
/// The CAN vehicle library, the announcements of the download image and the soft remote.
/// </summary>
public class LibraryAndAudioTests : WindowJobs
{
    /// <summary>
    /// One fixed temp path for the class; each save overwrites the previous one.
    /// </summary>
    private readonly string path = Path.Combine(Path.GetTempPath(), "Vehicle.mcs");

    public LibraryAndAudioTests(Window window) : base(window)
    {
    }

    public override void Dispose()
    {
        base.Dispose();
        // Runs after every test, whether or not it saved; File.Delete does nothing when the file
        // does not exist.
        File.Delete(path);
    }

    [Fact]
    public void A_vehicle_is_picked_from_the_library_and_kept_in_the_file()
    {
        McsDevice.mcs_car_can car = Mcs.car_can;

        // Enable opens a second menu, and the second entry is the make/model path picked there.
        Assert.True(Tree.Choose(car.TitleNode, "Enable", "Mercedes-Benz/Sprinter 2019"));
        Assert.Equal(202, car.vehicle.Option);
        Assert.Contains(car.SetPoints[0].source.items, i => i.name == "Engine Speed" && i.details == "rpm");
        Mcs.build_input_list();
        // The handbrake input is expected at 1232 + 3; the ignition input below is expected at
        // 1232 + 1.
        Assert.Contains(Mcs.mcsd.inp_items, i => i.description == "CAN: Handbrake" && i.location == (mcs_bit)(1232 + 3));

        // Saving, clearing and reopening carries the vehicle choice through the file and back.
        window.Form.SaveFile(path);
        window.Form.NewFile();
        window.Form.OpenFile(path);

        Assert.True(car.enable);
        Assert.Equal(202, car.vehicle.Option);

        // A function with an empty note is offered as an input like the others.
        canlib.canlib_conpoint sprinter = Mcs.canlib.conpoints.Single(c => c.ID == 202);
        sprinter.Functions[0].Notes = "";
        McsDevice.mcs_out output = Mcs.DigitalIo.highpow[0];
        Tree.Choose(output.TitleNode, "Enable");
        Assert.True(Tree.Choose(output.mode[0].enables[0].Node, "Vehicle CAN/CAN: Ignition"));
        Assert.Equal((mcs_bit)(1232 + 1), output.mode[0].enables[0].InputBit);

        // Disabling takes the vehicle selector out of the tree, so its node no longer has a
        // TreeView.
        Assert.True(Tree.Choose(car.TitleNode, "Disable"));
        Assert.Null(car.vehicle.Node.TreeView);
    }

    [Fact]
    public void A_vehicle_missing_from_the_library_is_still_saved()
    {
        Tree.Choose(Mcs.car_can.TitleNode, "Enable", "Ford/Transit 2020");
        // Set directly rather than from the menu, so no library entry has this ID; the save must
        // still complete.
        Mcs.car_can.vehicle.Option = 999;

        window.Form.SaveFile(path);

        // A file longer than 100 bytes is taken as a save that got past the vehicle record.
        Assert.True(new FileInfo(path).Length > 100);
    }

    [Fact]
    public void An_update_that_fails_the_signature_check_is_refused()
    {
        // Goes five levels up from the test binaries to the stubs folder that holds the update
        // server script.
        string served = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        using (Process server = Process.Start(new ProcessStartInfo("python3", "canlib_update_server.py") { WorkingDirectory = served, UseShellExecute = false, RedirectStandardOutput = true }))
        {
            // Blocks until the server writes its first line, before the menu sends its request.
            server.StandardOutput.ReadLine();
            string profile = Path.Combine(MainForm.FilesPath, "CANLib", "canlib_profile_MCS_FDCAN.xml");
            string before = File.ReadAllText(profile);
            try
            {
                Menu("Help/CAN Library Update");
            }
            finally
            {
                // Killed in finally, so the server does not outlive a menu click that throws.
                server.Kill();
            }
            Assert.Contains(dialogs.Seen, text => text.StartsWith("The CAN library update was refused"));
            // A refused update leaves the profile text exactly as it was.
            Assert.Equal(before, File.ReadAllText(profile));
        }
    }

    [Fact]
    public void Without_a_profile_the_library_stays_empty()
    {
        string folder = Path.Combine(MainForm.FilesPath, "CANLib");
        // With the CANLib folder moved away, read_xml finds no profile; the finally moves the
        // folder back for later tests.
        Directory.Move(folder, folder + ".away");
        canlib.can_library library = new canlib.can_library();
        try
        {
            library.read_xml();
        }
        finally
        {
            Directory.Move(folder + ".away", folder);
        }

        Assert.Empty(library.conpoints);
        Assert.Empty(library.make_idx);
    }

    [Fact]
    public void The_report_of_library_changes_is_a_pdf()
    {
        // UpdateReport returns the path of the file it wrote. The check reads its first four
        // characters, which start every PDF.
        string report = window.Form.CanLib.UpdateReport(637820000000000000);

        Assert.True(File.Exists(report));
        Assert.Equal("%PDF", new string(File.ReadAllText(report).Take(4).ToArray()));
    }

    [Fact]
    public void An_enabled_announcement_puts_its_phrase_and_empty_clips_in_the_image()
    {
        Tree.Choose(Mcs.gateway.TitleNode, "Enable");
        Assert.True(Tree.Choose(Mcs.gateway.ann_enable.Node, "Enable"));

        byte[] image = Mcs.get_download_data(false, false, false, false, false);
        // The phrase table starts 3 bytes into the Audio zone. After 2 leading bytes, each phrase
        // takes a 16-byte row.
        uint phrases = Mcs.get_download_zones(false).Single(z => z.Ident == "Audio").Addr + 3;
        // clips = phrases + 115, that is 2 + 7 rows of 16 + 1. Likewise words = clips + 33, that
        // is 2 + 10 entries of 3 + 1.
        uint clips = phrases + 2 + 7 * 16 + 1;
        uint words = clips + 2 + 10 * 3 + 1;
        // Reads a clip entry as a 3-byte little-endian offset at clips + 2 + 3·id. For example, id
        // 1 reads the bytes at clips + 5, 6 and 7, low byte first.
        int Offset(mcsaudio.aud_id id) => image[clips + 2 + 3 * (int)id] | image[clips + 3 + 3 * (int)id] << 8 | image[clips + 4 + 3 * (int)id] << 16;

        // The GatewayEnabled row holds 2, then the Gateway and Enabled clip ids, then 0.
        Assert.Equal(new byte[] { 2, (byte)mcsaudio.aud_id.Gateway, (byte)mcsaudio.aud_id.Enabled, 0 },
            image.Skip((int)phrases + 2 + 16 * (int)mcsaudio.phrase_id.GatewayEnabled).Take(4));
        // Phrase row 0 stays all zero.
        Assert.All(image.Skip((int)phrases + 2).Take(16), b => Assert.Equal(0, b));
        // The Apply clip is not used by the enabled phrase, and its entry reads 0xFFFFFF, with all
        // three bytes set.
        Assert.Equal(0xFFFFFF, Offset(mcsaudio.aud_id.Apply));
        // The Enabled clip's offset points into the word data, where its first three bytes are
        // zero.
        Assert.Equal(new byte[] { 0, 0, 0 }, image.Skip((int)words + Offset(mcsaudio.aud_id.Enabled)).Take(3));
    }

    [Fact]
    public void A_soft_remote_layout_builds_its_buttons_and_goes_into_the_image()
    {
        McsDevice.SoftRemoteControl remote = Mcs.DataTerminal;
        Tree.Choose(remote.TitleNode, "Enable");

        Assert.True(Tree.Choose(remote.type.Node, "Standard"));

        // Exactly one child named Buttons is expected; Single throws if there is none or more than
        // one.
        TreeNode buttons = remote.TitleNode.Nodes.Cast<TreeNode>().Single(n => n.Text == "Buttons");
        Assert.Equal(new[] { "Lights", "Siren" }, buttons.Nodes.Cast<TreeNode>().Select(n => n.Text));
        byte[] image = Mcs.get_download_data(false, false, false, false, false);
        uint start = Mcs.get_download_zones(false).Single(z => z.Ident == "MDT").Addr;
        byte[] layout = File.ReadAllBytes(Path.Combine(MainForm.FilesPath, "SoftRemote", "MDT0001_Standard.xaml"));
        // The layout file appears byte for byte starting 3 bytes past the MDT zone's address.
        Assert.Equal(layout, image.Skip((int)start + 3).Take(layout.Length));
    }
}
