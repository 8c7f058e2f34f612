/*
 * Plays the controller end of the DALVIREX serial link and drives downloads, uploads, timeouts,
 * refusals and the firmware update through the main window. Device.Send frames a payload and hands
 * it to the link's rx_data and rx_search on the calling thread, so the link processes the frame
 * before Send returns. Each DeviceLinkTests instance clears DeviceNotes first, so Noted matches
 * only text from its own run. Hold answers the application-start and hold exchange that opens each
 * download or upload here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALVIREX;
using Xunit;

/// <summary>
/// Plays the controller in-process: its frames go into the link's own receive path.
/// </summary>
public sealed class Device
{
    private readonly PacketSerial link;
    /// <summary>
    /// Frame counter; it wraps from 255 to 0.
    /// </summary>
    private byte frame;

    public Device(PacketSerial link)
    {
        this.link = link;
    }

    public void Send(params byte[] payload)
    {
        // The length field counts the whole frame, payload plus 9. For example, the one-byte 0x2C
        // payload makes a 10-byte frame.
        List<byte> bytes = new List<byte> { 0x02, frame++, (byte)(payload.Length + 9), (byte)((payload.Length + 9) >> 8) };
        // The first call covers only the counter and the length. The second covers everything
        // after the start byte, the header CRC and the payload included.
        AddCrc(bytes);
        bytes.AddRange(payload);
        AddCrc(bytes);
        bytes.Add(0x03);
        link.rx_data.AddRange(bytes);
        link.rx_search();
    }

    private static void AddCrc(List<byte> bytes)
    {
        ushort crc = 0;
        // Skip(1) leaves the 0x02 start byte out of every CRC.
        foreach (byte b in bytes.Skip(1))
            crc = PacketSerial.crc_ccitt_update(crc, b);
        bytes.Add((byte)crc);
        bytes.Add((byte)(crc >> 8));
    }

    /// <summary>An MCS-32 with application 3.10 (or 3.appMinor), serial 12345 and the given secondary boot.</summary>
    public static byte[] AppStart(byte secondaryBoot = 5, byte flags = 0x08, byte appMinor = 10)
    {
        // 54 bytes: 22 fixed bytes, then a 32-character name at offsets 22 to 53.
        byte[] start = new byte[54];
        // Bytes 1 and 2 show as 3V10. Bytes 9 and 10 (0x39, 0x30) are the serial 12345, which is
        // 0x3039. Byte 14 is the secondary boot and byte 17 the flags. Bytes 19 to 21 show as
        // "RVN: 123456".
        new byte[] { 0x2B, 3, appMinor, 0, 0x17, 1, 2, 0, 0, 0x39, 0x30, 0, 0, 1, secondaryBoot, 0, 0xBB, flags, 0, 0x56, 0x34, 0x12 }.CopyTo(start, 0);
        System.Text.Encoding.ASCII.GetBytes("TEST CONFIG".PadRight(32)).CopyTo(start, 22);
        return start;
    }
}

public class DeviceLinkTests : WindowJobs
{
    private readonly Device device;

    public DeviceLinkTests(Window window) : base(window)
    {
        // The window is shared between tests, so earlier notes are cleared first.
        window.Form.DeviceNotes.Clear();
        device = new Device(window.Form.Comms.PacketLink);
    }

    private bool Noted(string text, int ms = 6000)
    {
        return Dialogs.Pump(() => Form.DeviceNotes.Text.Contains(text), ms);
    }

    private void Hold(byte[] appStart)
    {
        // The program must ask for the hold before the 0x2C answer is sent.
        device.Send(appStart);
        Assert.True(Noted("Tx: Requesting Configuration Hold."));
        device.Send(0x2C);
    }

    [Fact]
    public void A_download_sends_every_page_and_records_the_history()
    {
        Form.DownloadButton.PerformClick();
        Hold(Device.AppStart());

        // Each pass waits until cf.conack is false, answers with one 0x2F, then waits briefly. The
        // loop ends once the notes show Download Complete.
        while (!Form.DeviceNotes.Text.Contains("Download Complete"))
        {
            Assert.True(Dialogs.Pump(() => !Form.Comms.cf.conack, 3000));
            device.Send(0x2F);
            Dialogs.Pump(() => Form.Comms.cf.conack == false || Form.DeviceNotes.Text.Contains("Download Complete"), 1000);
        }

        Assert.Contains("MCS32 Application 3V10 Started.  Serial: 12345", Form.DeviceNotes.Text);
        Assert.Contains("Tx: Requesting Device Reset.", Form.DeviceNotes.Text);
        Assert.Contains("Application Name: TEST CONFIG (RVN: 123456)", Form.DeviceNotes.Text);
        // The serial from the start reply goes both into the in-memory history and into the CSV
        // file in the personal folder.
        Assert.Equal(12345u, window.Mcs.mcsHist.Last().Serial);
        string history = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MCS", "MCS History.csv");
        Assert.Contains(File.ReadAllLines(history), line => line.Contains("12345") && line.Contains("MCS32"));
    }

    [Fact]
    public void Firmware_joins_the_image_for_an_older_device_or_when_forced()
    {
        byte[] firmware = mcs32ehex.eHex.Read(Form.Comms.mcs32_eHexFile).Image;
        Func<bool> included = () =>
        {
            uint zone = Mcs.get_download_zones(false).Single(z => z.Ident == "Firmware").Addr;
            // The firmware bytes start three bytes into their zone.
            return Mcs.FlashMemory.flash.Skip((int)zone + 3).Take(firmware.Length).SequenceEqual(firmware);
        };
        Form.DownloadButton.PerformClick();
        Hold(Device.AppStart(appMinor: 12));
        // With application minor 12 and no forcing, the firmware is left out.
        Assert.False(included());

        Form.ForceFirmware.Checked = true;
        // Cleared so that the second Hold waits for a new hold request instead of matching the
        // first.
        Form.DeviceNotes.Clear();
        Form.DownloadButton.PerformClick();
        Hold(Device.AppStart(appMinor: 12));
        // Unchecked again because the window is shared.
        Form.ForceFirmware.Checked = false;
        Assert.True(included());
    }

    [Fact]
    public void An_upload_shows_the_device_configuration_in_the_tree()
    {
        McsDevice.mcs_out output = window.Mcs.DigitalIo.highpow[6];
        Tree.Choose(output.TitleNode, "Enable");
        window.Mcs.build_mem(false, false, false, false, false);
        byte[] stored = (byte[])window.Mcs.FlashMemory.flash.Clone();
        // New clears the model, so only the upload can enable the output again.
        Form.NewFile();

        Form.UploadButton.PerformClick();
        Hold(Device.AppStart());
        Assert.True(Noted("Tx: Requesting Configuration Upload."));
        // Bytes 0 and 1 of the stored image are read as a 16-bit length, divided by 256, plus one.
        // For example, 0x0345 gives 4, so pages 0 to 4 are sent.
        int last = ((stored[0] | stored[1] << 8) >> 8) + 1;
        for (int page = 0; page <= last; page++)
            device.Send(new byte[] { 0x2E, (byte)page, (byte)(page >> 8) }.Concat(stored.Skip(page * 256).Take(256)).ToArray());

        Assert.True(output.enable);
        Assert.Equal("High Power Outputs", output.TitleNode.Parent.Text);
        Assert.True(Noted("Upload Complete"));
    }

    [Fact]
    public void A_device_that_does_not_hold_its_configuration_times_out()
    {
        Form.DownloadButton.PerformClick();
        // No 0x2C follows, so the program times out waiting for the hold.
        device.Send(Device.AppStart());

        Assert.True(Noted("Timed out waiting for Configuration Hold.", 8000));
    }

    [Fact]
    public void A_device_with_an_old_secondary_boot_is_sent_to_the_firmware_update()
    {
        Form.DownloadButton.PerformClick();
        Hold(Device.AppStart(secondaryBoot: 3));

        Assert.Contains("Your device requires an update. Please go the Help menu and select Firmware Update", dialogs.Seen);
        // The sequence stops before the message shows, so no configuration page goes out.
        Dialogs.Pump(() => false, 500);
        string notes = Form.DeviceNotes.Text;
        // Only the notes after the last holding answer are searched.
        Assert.DoesNotContain("Starting Data Transfer...", notes.Substring(notes.LastIndexOf("Rx: Config Holding...")));
    }

    [Fact]
    public void An_edit_locked_device_is_left_alone_when_the_user_says_no()
    {
        dialogs.Answer = Tree.Press("No");
        Form.DownloadButton.PerformClick();
        // Flags 0x18 make the device report a locked configuration, and the question that follows
        // is answered No.
        Hold(Device.AppStart(flags: 0x18));

        Assert.True(Noted("Download Cancelled, Resetting Device..."));
        Assert.Contains("Configuration LOCKED", Form.DeviceNotes.Text);
    }

    [Fact]
    public void Firmware_update_starts_the_downloader_on_the_device_port()
    {
        string script = Path.Combine(Path.GetTempPath(), "downloader.sh"), args = script + ".args";
        // The script writes its arguments to a file, which the test reads as proof of the call.
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + args + "\n");
        System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
        // Removing earlier output makes the wait below see only this call's arguments.
        File.Delete(args);
        OutputControl.Properties.Settings.Default["Downloader"] = script;
        Form.Ports.Items.Add("/dev/ttyS0");
        Form.Ports.SelectedIndex = 0;
        // Opens the selected port; after the update starts, the port must be closed.
        Form.PortButton.PerformClick();
        Assert.Equal("Close", Form.PortButton.Text);

        Menu("Help/Firmware Update");

        Assert.True(Dialogs.Pump(() => File.Exists(args) && File.ReadAllText(args).Length > 0, 5000));
        // Expects the firmware path, then -P0 for the selected /dev/ttyS0 entry, then -A.
        Assert.Equal(Path.Combine(MainForm.FilesPath, "Firmware", "MCS32.ehex") + " -P0 -A", File.ReadAllText(args).Trim());
        Assert.False(Form.Comms.PacketLink.sp1_PortOpen);
    }
}
