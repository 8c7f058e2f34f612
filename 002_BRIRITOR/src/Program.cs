/*
 * Starts the application with a login form built from the stored settings; a valid login opens
 * frmBoot modally and disposes of it once it closes.
 */
using System;
using System.Windows.Forms;
using WelmeNex;

namespace BRIRITOR
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateLogin(args));
        }

        /// <summary>The operator login, which opens frmBoot with the program's arguments.</summary>
        public static frm_login CreateLogin(string[] args)
        {
            Properties.Settings settings = Properties.Settings.Default;
            frm_login.login_settings setup = new frm_login.login_settings();
            setup.AdditionalEntropy = Convert.FromBase64String(settings.AdditionalEntropy);
            setup.PublicKey = settings.PublicKey;
            // ValidPermissions is a comma-separated list of integers; an empty or non-numeric
            // entry makes int.Parse throw before the login appears.
            setup.ValidPermissions = Array.ConvertAll(settings.ValidPermissions.Split(','), int.Parse);
            setup.AppArgs = args;
            frm_login login = new frm_login(setup);
            login.ValidLogin += (user, arguments) =>
            {
                // Uses the arguments that the event passes, not args directly.
                using (frmBoot boot = new frmBoot(arguments)) { boot.ShowDialog(); }
            };
            return login;
        }
    }
}
