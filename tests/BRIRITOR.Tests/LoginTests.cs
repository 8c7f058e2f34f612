using System.Linq;
using System.Windows.Forms;
using Xunit;

public class LoginTests
{
    [Fact]
    public void Start_shows_the_login_gated_by_station_activation()
    {
        using (Dialogs d = new Dialogs())
        using (Form login = BRIRITOR.Program.CreateLogin(new[] { "app.ehex", "-P1" }))
        {
            login.Show();
            Assert.True(Dialogs.Pump(() => d.Seen.Contains("ActivateForm")));
            Assert.Equal(new[] { "This test station must be activated...", "ActivateForm" }, d.Seen);
            Assert.False(Dialogs.Find<ComboBox>(login, "cbUsers").Enabled);
            Assert.False(Dialogs.Find<TextBox>(login, "tbPwd").Enabled);
            Assert.False(Dialogs.Find<Button>(login, "btnLogin").Enabled);
        }
    }
}
