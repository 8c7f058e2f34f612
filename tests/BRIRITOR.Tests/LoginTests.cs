/*
 * Checks the login window that BRIRITOR.Program.CreateLogin builds from command-line arguments. It
 * covers the station-activation gate shown first, the operator list read from a cached Users.xml
 * when the central user database cannot be reached, password checks, and an auto-login setting
 * that holds no number. Each test pumps the message loop until the expected dialog appears.
 * Release passes the activation form kept in the login's private frmAct field to
 * ActivationTests.Release before the login is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class LoginTests
{
    static void Release(Form login)
    {
        // The activation form is private to the login, so it is read by reflection.
        ActivationTests.Release(ActivationTests.Field<ActivationForm.ActivateForm>(login, "frmAct"));
    }

    [Fact]
    public void Start_shows_the_login_gated_by_station_activation()
    {
        using (Dialogs d = new Dialogs())
        using (Form login = BRIRITOR.Program.CreateLogin(new[] { "app.ehex", "-P1" }))
        {
            login.Show();
            Assert.True(Dialogs.Pump(() => d.Seen.Contains("ActivateForm")));
            // Seen must hold the gate's message, then the activation form, and nothing else.
            Assert.Equal(new[] { "This test station must be activated...", "ActivateForm" }, d.Seen);
            Assert.False(Dialogs.Find<ComboBox>(login, "cbUsers").Enabled);
            Assert.False(Dialogs.Find<TextBox>(login, "tbPwd").Enabled);
            Assert.False(Dialogs.Find<Button>(login, "btnLogin").Enabled);
            // The title carries the date of this build, read from the executable's header.
            Assert.Contains("( " + File.GetLastWriteTime(typeof(WelmeNex.frm_login).Assembly.Location).ToShortDateString() + " ", login.Text);
            Release(login);
        }
    }

    [Fact]
    public void Behind_the_gate_the_cached_operators_log_in_with_their_password()
    {
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "AppLoader");
        Directory.CreateDirectory(dir);
        // One Users record per operator; PASS is "pw" followed by the id.
        Func<int, string, string, string> user = (id, name, perm) => "<Users><OPID>" + id + "</OPID><FNAME>" + name + "</FNAME><LNAME>Op</LNAME>"
            + "<PASS>pw" + id + "</PASS><PERM>" + perm + "</PERM><QC>Q" + id + "</QC><VALID>1</VALID></Users>";
        // Bob's PERM is only "2", Ann's is "1,3" and Cy's is "1"; only Ann and Cy appear in the
        // list below.
        File.WriteAllText(Path.Combine(dir, "Users.xml"), "<DocumentElement>" + user(1, "Ann", "1,3") + user(2, "Bob", "2") + user(3, "Cy", "1") + "</DocumentElement>");

        using (Dialogs d = new Dialogs())
        using (Form login = BRIRITOR.Program.CreateLogin(new[] { "/no/app.ehex", "-P0" }))
        {
            login.Show();
            Assert.True(Dialogs.Pump(() => d.Seen.Contains("ActivateForm")));
            // The station is not active, so the real sync is called behind the gate; the SQL
            // server cannot be reached and the cached list is used.
            typeof(WelmeNex.frm_login).GetMethod("sync_users", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login, null);
            // Seen[0] and Seen[1] are the gate's two entries, so the connection error is the
            // third.
            Assert.StartsWith("Error connecting to Central User DB: ", d.Seen[2]);
            // The users database account is read from the program's .config, not built into it.
            byte[] exe = File.ReadAllBytes(typeof(WelmeNex.frm_login).Assembly.Location);
            // .NET stores string literals as UTF-16, so decoding the whole assembly that way would
            // reveal the text if it were compiled in.
            Assert.DoesNotContain("<db-password>", System.Text.Encoding.Unicode.GetString(exe));
            ComboBox users = Dialogs.Find<ComboBox>(login, "cbUsers");
            Assert.Equal(new[] { "Ann Op", "Cy Op" }, users.Items.Cast<string>());
            Assert.True(users.Enabled);

            // Index 1 is Cy, so Ann's password is refused.
            users.SelectedIndex = 1;
            TextBox password = Dialogs.Find<TextBox>(login, "tbPwd");
            password.Text = "pw1";
            Dialogs.Find<Button>(login, "btnLogin").PerformClick();
            Assert.Equal("Invalid Password", d.Seen[3]);

            users.SelectedIndex = 1;
            password.Text = "pw3";
            Dialogs.Find<Button>(login, "btnLogin").PerformClick();
            // Cy's own password passes. The login then goes on to the source file, which does not
            // exist, and the login stays open.
            Assert.Equal("Invalid Source File, Cannot Find: /no/app.ehex", d.Seen[4]);
            Assert.True(login.Visible);
            Release(login);
        }
    }

    [Fact]
    public void An_auto_login_setting_that_is_no_number_logs_no_one_in()
    {
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "AppLoader");
        ApplicationSettings.AppSettings settings = new ApplicationSettings.AppSettings(dir, "Settings.xml");
        settings.Set("AutoLoginPerm", "abc");
        // The setting is cleared in finally so later tests start with no auto-login value.
        try
        {
            using (Dialogs d = new Dialogs())
            using (Form login = BRIRITOR.Program.CreateLogin(new[] { "/no/app.ehex", "-P0" }))
            {
                login.Show();
                // With a value that is no number, the login shows the value and closes itself
                // without opening the source file.
                Assert.True(Dialogs.Pump(() => login.IsDisposed));
                Assert.StartsWith("Value: abc\n", d.Seen[0]);
                Assert.DoesNotContain("Invalid Source File, Cannot Find: /no/app.ehex", d.Seen);
                Release(login);
            }
        }
        finally { settings.Set("AutoLoginPerm", ""); }
    }
}
