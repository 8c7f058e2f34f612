/*
 * Exercises the DALVIREX editor's configuration files and memory images through the shared Window
 * fixture. It covers saving and reopening a file, reading record images built by Image, defaults
 * after New, a preferences file, the download layout and a damaged record. Image fills a fresh
 * mcs_flash with records and stores the low byte of the used length at offset 0, and read_mem_buff
 * loads that image into the device model. Dump flattens the tree into indented text so that two
 * whole trees compare as single strings. An unknown record ends the program, so that test builds
 * its own Window and Dialogs.
 */
using System;
using System.IO;
using System.Linq;
using DALVIREX;
using Xunit;

public class ConfigurationFileTests : WindowJobs
{
    /// <summary>
    /// The file name becomes the program name, which is checked as "Ambulance 7" after reopening.
    /// </summary>
    private readonly string path = Path.Combine(Path.GetTempPath(), "Ambulance 7.mcs");

    public ConfigurationFileTests(Window window) : base(window)
    {
    }

    public override void Dispose()
    {
        // The base is disposed first, and then the saved file is deleted.
        base.Dispose();
        File.Delete(path);
    }

    /// <summary>A configuration image holding the records, as a file or the device carries it.</summary>
    internal static byte[] Image(params byte[][] records)
    {
        nordatec.mcs_flash image = new nordatec.mcs_flash();
        image.new_mem();
        foreach (byte[] record in records)
            image.add_to_flash(record);
        image.flash[0] = (byte)image.Used;
        return image.flash;
    }

    private static string Dump(System.Windows.Forms.TreeNodeCollection nodes, string indent = "")
    {
        // Each level adds one space before a node's text, and its children follow it.
        return string.Concat(nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => indent + n.Text + "\n" + Dump(n.Nodes, indent + " ")));
    }

    [Fact]
    public void A_saved_configuration_opens_again_with_the_same_tree()
    {
        McsDevice mcs = window.Mcs;
        McsDevice.mcs_out output = mcs.DigitalIo.highpow[0];
        // The answer set before each step handles the dialog that step opens; false dismisses
        // those of the last three enables.
        dialogs.Answer = Tree.Type("Beacons");
        Tree.Choose(output.TitleNode, "Enable");
        dialogs.Answer = Tree.Type("Front grille");
        Tree.Click(output.NotesNode);
        dialogs.Answer = form => false;
        Tree.Choose(mcs.OrLogic[9].TitleNode, "Enable");
        Tree.Choose(mcs.AndLogic[12].TitleNode, "Enable");
        Tree.Choose(mcs.sfuncs[3].TitleNode, "Enable");
        window.Form.SaveFile(path);
        string saved = Dump(window.Form.Tree.Nodes);
        // New must change the tree, or the equality after reopening would prove nothing.
        window.Form.NewFile();
        Assert.NotEqual(saved, Dump(window.Form.Tree.Nodes));

        window.Form.OpenFile(path);

        Assert.Equal(saved, Dump(window.Form.Tree.Nodes));
        Assert.Equal("Front grille", output.info.Notes);
        // The name is padded inside the record, hence TrimEnd.
        Assert.Equal("Ambulance 7", mcs.progname.info.userName.TrimEnd());
    }

    [Fact]
    public void A_negative_input_keeps_its_own_pull_up()
    {
        McsDevice mcs = window.Mcs;
        mcs.DigitalIo.inp_neg[0].enable = true;
        mcs.DigitalIo.inp_neg[0].enPullup = true;
        window.Form.SaveFile(path);
        window.Form.NewFile();

        window.Form.OpenFile(path);

        Assert.True(mcs.DigitalIo.inp_neg[0].enPullup);
    }

    [Fact]
    public void Records_for_an_s_function_or_a_combination_state_the_device_lacks_are_skipped()
    {
        // Record sizes are 42, 48 and 138 bytes; byte 0 of each is its record id.
        byte[] delay = new byte[42], state = new byte[48], output = new byte[138];
        delay[0] = (byte)nordatec.mcs_rec.sfunc_v2;
        delay[2] = 8;
        state[0] = (byte)nordatec.mcs_rec.grp_state_v1;
        state[2] = 0x04;
        output[0] = (byte)nordatec.mcs_rec.dio_out_pri_v2;
        // Byte 35 = 0x01 in the last record is read as highpow[0] enabled. That shows the two
        // records before it did not stop the read.
        output[35] = 0x01;

        window.Mcs.read_mem_buff(Image(delay, state, output));

        Assert.True(window.Mcs.DigitalIo.highpow[0].enable);
        // Skipped records raise no message.
        Assert.Empty(dialogs.Seen);
    }

    [Fact]
    public void Output_records_keep_their_telemetry_flags_and_function()
    {
        byte[] older = new byte[136], first = new byte[138], second = new byte[138];
        older[0] = (byte)nordatec.mcs_rec.dio_out_pri_v1;
        // Byte 2 is the output index: this version 1 record lands in highpow[1], and both version
        // 2 records land in highpow[0]. 0xC1 at byte 35 sets both telemetry flags.
        older[2] = 1;
        older[35] = 0xC1;
        first[0] = second[0] = (byte)nordatec.mcs_rec.dio_out_pri_v2;
        first[35] = second[35] = 0x01;
        // The first mode's function: Double Flash with its fourth option, then Alternating.
        first[66] = 8;
        first[68] = 3;
        // The second record for the same output is read later, so its function replaces the first
        // one's.
        second[66] = 2;

        window.Mcs.read_mem_buff(Image(older, first, second));

        Assert.True(window.Mcs.DigitalIo.highpow[1].tele_name.Option);
        Assert.True(window.Mcs.DigitalIo.highpow[1].tele_data.Option);
        Assert.Equal("Alternating - 60 BPM - A", window.Mcs.DigitalIo.highpow[0].mode[0].func.setting_text);
        Assert.Empty(dialogs.Seen);
    }

    [Fact]
    public void New_puts_back_the_defaults()
    {
        // Sets two non-default values that New must clear.
        window.Mcs.split.enable = true;
        window.Mcs.siren.hrt_scrollonly.Option = true;

        window.Form.NewFile();

        Assert.False(window.Mcs.split.enable);
        Assert.False(window.Mcs.siren.hrt_scrollonly.Option);
    }

    [Fact]
    public void A_preferences_file_named_without_a_folder_keeps_a_switch()
    {
        string saved = Environment.CurrentDirectory;
        // The preferences name has no folder, so it resolves against the current directory, which
        // is switched to temp here.
        Environment.CurrentDirectory = Path.GetTempPath();
        try
        {
            xmlset prefs = new xmlset("DALVIREX prefs.xml");
            prefs.Set("Sound", true);

            Assert.True(new xmlset("DALVIREX prefs.xml").GetBool("Sound"));
        }
        finally
        {
            // The file is deleted before the directory is restored, while the bare name still
            // points into temp.
            File.Delete("DALVIREX prefs.xml");
            Environment.CurrentDirectory = saved;
        }
    }

    [Fact]
    public void The_download_image_ends_its_layout_chunk_with_a_crc_and_points_past_it()
    {
        byte[] image = window.Mcs.get_download_data(false, false, false, false, false);
        uint start = window.Mcs.get_download_zones(false).Single(z => z.Ident == "MDT").Addr;
        ushort crc = 0;
        // The CRC is taken over three 0xFF bytes, not over the pointer bytes that end up in those
        // places.
        for (uint i = start; i < start + 3; i++)
            crc = nordatec.mcs_flash.crc_ccitt_update(crc, 0xFF);

        // Bytes start to start+2 form a 24-bit little-endian pointer equal to start+5, the first
        // byte after the two CRC bytes.
        Assert.Equal(start + 5, (uint)(image[start] | image[start + 1] << 8 | image[start + 2] << 16));
        Assert.Equal(crc, image[start + 3] | image[start + 4] << 8);
    }

    [Fact]
    public void Reading_stops_at_a_damaged_record()
    {
        McsDevice mcs = window.Mcs;
        mcs.DigitalIo.highpow[0].enable = true;
        mcs.DigitalIo.highpow[1].enable = true;
        mcs.build_mem(false, false, false, false, false);
        // The copy is damaged below, and the device's own flash stays untouched.
        byte[] image = (byte[])mcs.FlashMemory.flash.Clone();
        uint i = 0, at, length, toggle = 0;
        // Each srch_mem call advances i; the byte ten past the position where the second call
        // leaves i is changed.
        mcs.FlashMemory.srch_mem(ref image, (uint)image.Length, ref i, out at, out length, ref toggle);
        mcs.FlashMemory.srch_mem(ref image, (uint)image.Length, ref i, out at, out length, ref toggle);
        image[i + 10]++;

        mcs.read_mem_buff(image);

        // Reading keeps highpow[0] and stops before highpow[1].
        Assert.True(mcs.DigitalIo.highpow[0].enable);
        Assert.False(mcs.DigitalIo.highpow[1].enable);
    }
}

public class UnknownRecordTests
{
    [Fact]
    public void A_record_of_an_unknown_id_is_refused_as_from_a_newer_version_and_the_program_ends()
    {
        using (Dialogs dialogs = new Dialogs())
        using (Window window = new Window())
        {
            // A single record with id 0xFE, followed by two zero bytes.
            byte[] image = ConfigurationFileTests.Image(new byte[] { 0xFE, 0x00, 0x00 });

            // Record.Exception captures whatever the read throws while the program ends, so the
            // checks below still run.
            Record.Exception(() => window.Mcs.read_mem_buff(image));

            Assert.Contains(dialogs.Seen, text => text.Contains("newer version of this software"));
            Assert.True(window.Form.IsDisposed);
        }
    }
}
