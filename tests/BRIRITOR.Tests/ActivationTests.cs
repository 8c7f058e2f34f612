/*
 * Drives ActivateForm through its buttons and checks the results in the activation settings file,
 * in the dialogs that Dialogs catches and, in one test, in the output of a local activation server
 * run as a separate process. Private controls and fields are reached by reflection through Field.
 * Each form opened is recorded so that Dispose, which xUnit runs after each test, can free its
 * shout port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ActivationForm;
using Xunit;

public class ActivationTests : IDisposable
{
    static readonly System.Collections.Generic.List<ActivateForm> opened = new System.Collections.Generic.List<ActivateForm>();

    /// <summary>
    /// Each dbActive binds the shout port for the life of the process, as the program makes one.
    /// The tests make many: each test lets its own go, so the next test's gets the shout.
    /// </summary>
    internal static void Release(ActivateForm form)
    {
        // Closing the private UdpClient of the form's dbActive frees the port; a wrong field name
        // ends in a NullReferenceException.
        Field<System.Net.Sockets.UdpClient>(Field<dbActive>(form, "act"), "udp_shout_listen").Close();
    }

    public void Dispose()
    {
        opened.ForEach(Release);
        opened.Clear();
    }

    static readonly BRIRITOR.Properties.Settings settings = BRIRITOR.Properties.Settings.Default;
    static readonly byte[] entropy = Convert.FromBase64String(settings.AdditionalEntropy);

    internal static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    static Button Button(Form f, string text)
    {
        // Single fails the test unless exactly one control with that text is a button.
        return Dialogs.All(f).OfType<Button>().Single(b => b.Text == text);
    }

    static string Setting(string name)
    {
        XmlDocument xml = new XmlDocument();
        xml.Load(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "AppLoader", "Settings.xml"));
        XmlNode node = xml.SelectSingleNode("/APPLICATION_DATA/" + name);
        // A missing element reads as empty, so an empty result does not tell a removed setting
        // from an emptied one.
        return node == null ? "" : node.InnerText;
    }

    static ActivateForm Open()
    {
        ActivateForm form = new ActivateForm(entropy, settings.PublicKey);
        opened.Add(form);
        form.Show();
        Field<TextBox>(form, "tbName").Text = "Ann Operator";
        Field<TextBox>(form, "tbCompany").Text = "Fleet Ltd";
        return form;
    }

    [Fact]
    public void Generate_request_keeps_the_key_and_copies_the_request()
    {
        using (Dialogs d = new Dialogs())
        using (ActivateForm form = Open())
        {
            Button(form, "Generate Request").PerformClick();
            string request = Field<TextBox>(form, "tbRequest").Text;
            // The request is base64 for exactly 256 bytes, and the same text is saved as the
            // ActivationRequest setting.
            Assert.Equal(256, Convert.FromBase64String(request).Length);
            Assert.Equal(request, Setting("ActivationRequest"));
            byte[] raw = dbActive.Unprotect(Convert.FromBase64String(Setting("ActivationKey")), entropy);
            // The stored key, once unprotected with the same entropy, ends after its first 32
            // bytes with the name and the company, each preceded by three asterisks.
            Assert.EndsWith("***Ann Operator***Fleet Ltd", Encoding.ASCII.GetString(raw, 32, raw.Length - 32));

            // Mono's X11 clipboard does not read back reliably here, so only the refusal is checked.
            Button(form, "Copy").PerformClick();
            Assert.Empty(d.Seen);
        }
    }

    [Fact]
    public void An_invalid_activation_code_is_refused()
    {
        using (Dialogs d = new Dialogs())
        using (ActivateForm form = Open())
        {
            Button(form, "Generate Request").PerformClick();
            foreach (string code in new[] { "not base64!", Convert.ToBase64String(new byte[64]) })
            {
                Field<TextBox>(form, "tbCode").Text = code;
                Button(form, "Activate").PerformClick();
            }
            // Messages are checked by position: the first, undecodable code gives a numbered
            // error, and the second, which decodes, gives the plain refusal.
            Assert.StartsWith("Error 3: ", d.Seen[0]);
            Assert.Equal("Invalid Activation Code", d.Seen[1]);
            Assert.False(form.IsActive());
            Assert.Equal("Station Not Activated", Field<Label>(form, "lblStatus").Text);
        }
    }

    [Fact]
    public void Local_network_activation_sends_the_request_to_the_server_that_shouts()
    {
        ProcessStartInfo start = new ProcessStartInfo("python3", "../stubs/activation_server.py")
        { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(typeof(Dialogs).Assembly.Location) + "/../../../.." };
        using (Process server = Process.Start(start))
        using (Dialogs d = new Dialogs())
        using (ActivateForm form = Open())
        {
            try
            {
                // Waits for the server's first output line before the box is checked.
                Assert.Equal("listening", server.StandardOutput.ReadLine());
                Field<CheckBox>(form, "cbLocalNet").Checked = true;
                Label status = Field<Label>(form, "lblStatus");
                Assert.True(Dialogs.Pump(() => status.Text == "Activation Server: 127.0.0.1"), status.Text);
                System.Threading.Thread.Sleep(200);
                Button(form, "Generate Request").PerformClick();
                Assert.Equal("refused request 50 of 810 bytes", server.StandardOutput.ReadLine());
                // Pumps messages for 500 ms with a condition that never holds, only to let any
                // late reply arrive.
                Dialogs.Pump(() => false, 500);
                Assert.False(form.IsActive());
                Assert.Empty(d.Seen);
                // Letting the port go ends the pending listen with the code's own message; it is
                // awaited here so that it does not fall into a later test.
                Release(form);
                // Removed from the list so that Dispose does not close the same client a second
                // time.
                opened.Remove(form);
                Assert.True(Dialogs.Pump(() => d.Seen.Any(m => m.StartsWith("UPD Error 2: "))));
            }
            finally { server.Kill(); }
        }
    }

    [Fact]
    public void Deactivate_clears_the_activation()
    {
        using (Dialogs d = new Dialogs())
        using (ActivateForm form = Open())
        {
            // Cleared first, so the last check passes only if deactivation writes the status
            // again; the Deactivate button calls only act.deactivate, so that write has to come
            // through a dbActive event handler.
            Field<Label>(form, "lblStatus").Text = "";
            Button(form, "Deactivate").PerformClick();
            Assert.Equal("", Setting("ActiveStatus"));
            Assert.Equal("", Setting("ActiveUser"));
            Assert.Equal("Station Not Activated", Field<Label>(form, "lblStatus").Text);
        }
    }
}
