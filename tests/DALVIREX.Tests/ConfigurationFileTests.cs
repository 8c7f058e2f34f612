using System;
using System.IO;
using DALVIREX;
using Xunit;

public class ConfigurationFileTests : IClassFixture<Window>, IDisposable
{
    private readonly Window window;
    private readonly Dialogs dialogs = new Dialogs();
    private readonly string path = Path.Combine(Path.GetTempPath(), "Ambulance 7.mcs");

    public ConfigurationFileTests(Window window)
    {
        this.window = window;
        window.Form.NewFile();
    }

    public void Dispose()
    {
        dialogs.Dispose();
        File.Delete(path);
    }

    [Fact]
    public void A_saved_configuration_is_read_back_record_by_record()
    {
        McsDevice mcs = window.Mcs;
        mcs.DigitalIo.highpow[0].enable = true;
        mcs.DigitalIo.highpow[0].info.userName = "Beacons";
        mcs.DigitalIo.highpow[0].info.Notes = "Front grille";
        mcs.OrLogic[9].enable = true;
        mcs.AndLogic[12].enable = true;
        mcs.siren.enable = true;
        window.Form.SaveFile(path);
        window.Form.NewFile();
        Assert.False(mcs.DigitalIo.highpow[0].enable);

        window.Form.OpenFile(path);

        Assert.True(mcs.DigitalIo.highpow[0].enable);
        Assert.Equal("Beacons", mcs.DigitalIo.highpow[0].info.userName.TrimEnd());
        Assert.Equal("Front grille", mcs.DigitalIo.highpow[0].info.Notes);
        Assert.True(mcs.OrLogic[9].enable && mcs.AndLogic[12].enable && mcs.siren.enable);
        Assert.Equal(Path.GetFileNameWithoutExtension(path), mcs.progname.info.userName.TrimEnd());
        Assert.Empty(dialogs.Seen);
    }

    [Fact]
    public void Reading_stops_at_a_damaged_record()
    {
        McsDevice mcs = window.Mcs;
        mcs.DigitalIo.highpow[0].enable = true;
        mcs.DigitalIo.highpow[1].enable = true;
        mcs.build_mem(false, false, false, false, false);
        byte[] image = (byte[])mcs.FlashMemory.flash.Clone();
        uint i = 0, at, length, toggle = 0;
        mcs.FlashMemory.srch_mem(ref image, (uint)image.Length, ref i, out at, out length, ref toggle);
        mcs.FlashMemory.srch_mem(ref image, (uint)image.Length, ref i, out at, out length, ref toggle);
        image[i + 10]++;

        mcs.read_mem_buff(image);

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
            nordatec.mcs_flash image = new nordatec.mcs_flash();
            image.new_mem();
            image.add_to_flash(new byte[] { 0xFE, 0x00, 0x00 });
            image.flash[0] = (byte)image.Used;

            Record.Exception(() => window.Mcs.read_mem_buff(image.flash));

            Assert.Contains(dialogs.Seen, text => text.Contains("newer version of this software"));
            Assert.True(window.Form.IsDisposed);
        }
    }
}
