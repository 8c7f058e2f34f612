/*
 * Drives frmBoot through its command-line checks, eHex loading, the upload sequence, its options,
 * a pin event and File Exit. A Dialogs scope records every message box, and a Bootloader answers
 * the serial link where a test needs a device. Upload clicks the button and pumps the message loop
 * until a condition holds, and reports the form's log if it never does. Tests run one at a time
 * because frmBoot keeps its sequence in a static field that every form shares.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BRIRITOR;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrmBootTests
{
    static ToolStripMenuItem Menu(Form boot, string name)
    {
        // Searches only the drop-down items of each top-level menu; Single throws unless exactly
        // one item has the name.
        return Dialogs.Find<MenuStrip>(boot, "menuStrip1").Items.OfType<ToolStripMenuItem>()
            .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).Single(m => m.Name == name);
    }

    /// <summary>Clicks Upload Application and runs the window until the sequence is idle again.</summary>
    static void Upload(frmBoot boot, Func<bool> done)
    {
        Dialogs.Find<Button>(boot, "btnUpload").PerformClick();
        // Waits up to 20000 ms; on a timeout the whole log becomes the assertion message.
        bool ok = Dialogs.Pump(done, 20000);
        Assert.True(ok, ok ? "" : Bootloader.Log(boot));
    }

    [Fact]
    public void Start_refuses_what_the_command_line_does_not_allow()
    {
        // Temporary eHex files: one with customer 1, one with product 0x55, and the default with
        // customer 0 and product 0x17.
        string wrongCust = Bootloader.Image(cust: 1), wrongProd = Bootloader.Image(prod: 0x55), good = Bootloader.Image();
        // The MCS-16 boot, a product with no host, named by its options and by its system-information block.
        string bootImage = Bootloader.Image(prod: 0x78), bootBlock = Bootloader.Image(sysver: 1, prod: 0x78);
        // The copy's name is the good path plus " copy", so the last case's two arguments, joined
        // by a space, also name a real file.
        File.Copy(good, good + " copy", true);
        var cases = new[]
        {
            new { args = new string[0], said = "Invalid Source File, no arguments passed" },
            new { args = new[] { "/no/such.ehex", "-P0" }, said = "Invalid Source File, Cannot Find: /no/such.ehex" },
            new { args = new[] { wrongCust, "-P0" }, said = "Invalid Source, did not identify as GALLATRO Device: " + wrongCust },
            new { args = new[] { wrongProd, "-P0" }, said = "Invalid Source, did not identify as MCS-8/16/32 Device: " + wrongProd },
            new { args = new[] { bootImage, "-P0" }, said = "Invalid Source, did not identify as MCS-8/16/32 Device: " + bootImage },
            new { args = new[] { bootBlock, "-P0" }, said = "Invalid Source, did not identify as MCS-8/16/32 Device: " + bootBlock },
            new { args = new[] { good }, said = "Arguments Missing. Specify File, Port" },
            new { args = new[] { good, "copy" }, said = "Arguments Missing. Specify File, Port" },
        };
        // Each case gets its own Dialogs scope, so Seen holds only that form's messages. The form
        // must close itself after showing exactly one message.
        foreach (var c in cases)
        {
            using (Dialogs d = new Dialogs())
            {
                frmBoot boot = Bootloader.Open(c.args);
                boot.Show();
                Assert.True(Dialogs.Pump(() => boot.IsDisposed), c.said);
                Assert.StartsWith(c.said, d.Seen.Single());
            }
        }
    }

    [Fact]
    public void Load_eHex_identifies_the_product_and_arms_upload()
    {
        using (Dialogs d = new Dialogs())
        using (frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0"))
        {
            boot.Show();
            TextBox description = Dialogs.Find<TextBox>(boot, "textBox1");
            Button upload = Dialogs.Find<Button>(boot, "btnUpload");
            // The description comes from the default image: the product, the version 1V2 from
            // option bytes 0x0D and 0x0E, then the image's text in two parts, second part first.
            Assert.Equal("MCS-32  (1V2)\tMar 14 2026  09:30:00", description.Text);
            Assert.True(upload.Enabled);

            // Load eHex File: the dialog opens on the chosen file and the user clicks Open.
            Action<string> load = file =>
            {
                // The file dialog opens at the last opened file and the answer clicks its Open
                // button, so each call loads exactly the given path.
                BRIRITOR.Properties.Settings.Default.last_file_opened = file;
                d.Answer = f => { Dialogs.All(f).OfType<Button>().First(b => b.Text.Contains("Open")).PerformClick(); return true; };
                Dialogs.Find<Button>(boot, "btnLoad").PerformClick();
            };
            // A SysVer 1 image is identified from its block; its version 3V4 comes from block
            // bytes 13 and 14.
            load(Bootloader.Image(sysver: 1, prod: 0xB9));
            Assert.Equal("MCS-8  (3V4)\tMar 14 2026  09:30:00", description.Text);
            Assert.True(upload.Enabled);

            // An unknown tag, an option byte that is no hex, and a line past the image all end the load.
            foreach (string extra in new[] { "[X] 00004000 : 00\n", "[O] 00000004 : 0Z\n", "[L] 00080000 : 00\n" })
            {
                // A good load first re-enables upload, so the check below shows that the bad file
                // turned it off.
                load(Bootloader.Image());
                Assert.True(upload.Enabled);
                load(Bootloader.Image(extra: extra));
                // The log must end with the error line, so nothing is logged after the failed
                // load.
                Assert.EndsWith("Load Error\n", Bootloader.Log(boot));
                Assert.False(upload.Enabled);
            }
        }
    }

    [Fact]
    public void Upload_programs_every_encrypted_block_and_logs_the_update()
    {
        using (Dialogs d = new Dialogs())
        using (frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0"))
        using (Bootloader device = new Bootloader(boot))
        {
            boot.Show();
            // A header that passes its check but is shorter than any packet is skipped.
            ushort crc = 0;
            // Builds a header with counter 3, length 2 and a correct CRC over those three bytes.
            // Length 2 is below the 9 bytes of an empty frame, and the upload after it must still
            // complete.
            foreach (byte b in new byte[] { 3, 2, 0 }) crc = boot.pkt.crc_ccitt_update(crc, b);
            boot.pkt.rx_data.AddRange(new byte[] { 0x02, 3, 2, 0, (byte)crc, (byte)(crc >> 8) });
            boot.pkt.rx_search();
            Upload(boot, () => Bootloader.Log(boot).Contains("Programming Complete"));

            // The single 0x27 packet carries 0x4000 and 0x00077FFF as little-endian 32-bit values.
            Assert.Equal(new byte[] { 0x27, 0x00, 0x40, 0, 0, 0xFF, 0x7F, 0x07, 0 }, device.Sent(0x27).Single());
            byte[][] blocks = device.Sent(0x20);
            // The 320 encrypted bytes go in blocks: 128 at 0x4000, 128 at 0x4080 and the last 64
            // at 0x4100. Distinct and GroupBy fold any packet repeated for the same address.
            Assert.Equal(new uint[] { 0x4000, 0x4080, 0x4100 }, blocks.Select(b => BitConverter.ToUInt32(b, 2)).Distinct());
            Assert.Equal(new uint[] { 128, 128, 64 }, blocks.GroupBy(b => BitConverter.ToUInt32(b, 2)).Select(g => BitConverter.ToUInt32(g.First(), 6)));
            // Each block packet ends with the image's total encrypted length, 320.
            Assert.All(blocks, b => Assert.Equal(320u, BitConverter.ToUInt32(b, b.Length - 4)));
            // Byte 10, the first data byte after bytes 0 to 9, is the low byte of 0x4100, as Image
            // wrote it.
            Assert.Equal(0x4100 & 0xFF, blocks.Last()[10]);
            string log = Bootloader.Log(boot);
            Assert.Contains("Link Established", log);
            Assert.Contains("Device Serial: 4711", log);
            Assert.Contains("Flash Erased", log);
            Assert.Empty(d.Seen);

            // Lines end with \r\n, so splitting on \r leaves a final "\n" element. Length - 2 is
            // therefore the last line and Length - 3 the one before it.
            string[] history = Bootloader.History().Split('\r');
            Assert.StartsWith("0,", history[history.Length - 3]);
            Assert.StartsWith("255,", history[history.Length - 2]);
            // The device half is customer 0, product 22 (BootProd 0x16), the reply text, the
            // twelve id bytes in hex and serial 4711. The image half is customer 0, product 23
            // (0x17), its text and version 1,2.
            Assert.Contains(",0,22,Jan 01 2026,12:00:00,0102030405060708090A0B0C,4711,0,,,,,0,23,Mar 14 2026,09:30:00,1,2,", history[history.Length - 2]);
        }
    }

    [Fact]
    public void Upload_refuses_a_device_with_another_bootloader()
    {
        using (Dialogs d = new Dialogs())
        using (frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0"))
        using (Bootloader device = new Bootloader(boot) { BootProd = 0x78 })
        {
            boot.Show();
            Upload(boot, () => Bootloader.Log(boot).Contains("Device Serial"));
            // BootProd 0x78 does not match, so the sequence stops after the serial is read and
            // sends no 0x25 or 0x27 packet.
            Assert.Contains("ERROR: This update is not applicable to the device connected.", Bootloader.Log(boot));
            Assert.Empty(device.Sent(0x25));
            Assert.Empty(device.Sent(0x27));
        }
    }

    [Fact]
    public void Upload_to_a_silent_device_retries_then_fails()
    {
        using (Dialogs d = new Dialogs())
        using (frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0"))
        using (Bootloader device = new Bootloader(boot) { Silent = true })
        {
            boot.Show();
            Upload(boot, () => boot.IsDisposed);
            // With no reply the program sends 0x22 sixteen times in all, then shows the retry
            // question and the warning in that order and closes.
            Assert.Equal(16, device.Sent(0x22).Length);
            Assert.Equal("Update Failed. Retry ?", d.Seen[0]);
            Assert.StartsWith("Warning: The device may now be unusable.", d.Seen[1]);
        }
    }

    [Fact]
    public void Options_set_the_reset_pulse_and_the_verbose_log()
    {
        foreach (string option in new[] { "", "inhibitResetPulseToolStripMenuItem", "invertResetPulseToolStripMenuItem" })
        {
            using (Dialogs d = new Dialogs())
            using (frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0"))
            using (Bootloader device = new Bootloader(boot))
            {
                boot.Show();
                // Verbose is on in the runs that also set a reset option and off in the plain run.
                Menu(boot, "tsmi_verbose").Checked = option != "";
                if (option != "") Menu(boot, option).Checked = true;
                Upload(boot, () => Bootloader.Log(boot).Contains("Programming Complete"));
                string log = Bootloader.Log(boot);
                // Only the inverted pulse logs a line reading exactly "Reset Pulse Start", and it
                // logs it once.
                Assert.Equal(option == "invertResetPulseToolStripMenuItem" ? 1 : 0, log.Split('\n').Count(l => l == "Reset Pulse Start"));
                // This block acknowledgement is logged only with verbose on.
                Assert.Equal(option != "", log.Contains("Program Encrypted Ack: 4100"));
                Assert.Contains("Requesting Target Information...", log);
                // The RTS line at the single 0x22 request is high only when the pulse is inverted.
                Assert.Equal(option == "invertResetPulseToolStripMenuItem", device.RtsAtRequest.Single());
            }
        }
    }

    [Fact]
    public void External_button_is_logged()
    {
        using (Dialogs d = new Dialogs())
        using (frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0"))
        {
            boot.Show();
            boot.pkt.open_sp1("com0");
            // SerialPinChangedEventArgs has no public constructor, so its non-public one is
            // invoked with CtsChanged. The private Sp1_PinChanged handler is then called as the
            // port's event would call it.
            var cts = (SerialPinChangedEventArgs)typeof(SerialPinChangedEventArgs).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0]
                .Invoke(new object[] { SerialPinChange.CtsChanged });
            typeof(SerialPacket).GetMethod("Sp1_PinChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(boot.pkt, new object[] { boot.pkt.Port, cts });
            Assert.Contains("External Button Pressed", Bootloader.Log(boot));
        }
    }

    [Fact]
    public void Auto_mode_runs_the_sequence_after_the_link_choice_and_closes()
    {
        using (Dialogs d = new Dialogs())
        {
            frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0", "-A");
            using (Bootloader device = new Bootloader(boot))
            {
                Assert.False(Dialogs.Find<Button>(boot, "btnUpload").Visible);
                // Reading Handle creates the form's window handle without showing the form.
                IntPtr handle = boot.Handle;
                // ModeCtrl's choice (WPF) starts the sequence at open_serial.
                Bootloader.Sequence(1);
                // In auto mode the form closes itself after programming all three blocks, with a
                // single completion message and no question.
                Assert.True(Dialogs.Pump(() => boot.IsDisposed, 20000));
                Assert.Equal(3, device.Sent(0x20).Select(b => BitConverter.ToUInt32(b, 2)).Distinct().Count());
                Assert.Equal(new[] { "Programming is now complete. Please reset the device, or cycle the device power." }, d.Seen);
            }
        }
    }

    [Fact]
    public void File_Exit_closes_the_window()
    {
        using (Dialogs d = new Dialogs())
        {
            frmBoot boot = Bootloader.Open(Bootloader.Image(), "-P0");
            boot.Show();
            boot.pkt.open_sp1("com0");
            // Exit disposes the form and also closes the port opened above.
            Menu(boot, "exitToolStripMenuItem").PerformClick();
            Assert.True(boot.IsDisposed);
            Assert.False(boot.pkt.Port_Open);
        }
    }
}
