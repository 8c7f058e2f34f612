/*
 * A login window lists operators from a local Users.xml table, checks the typed password against
 * the stored value, and raises ValidLogin with the chosen operator and the configured application
 * arguments. On load it builds its file paths under the local application data folder and makes
 * sure a generated GUID is stored in the settings. A positive auto-login setting skips the form
 * entirely. Once the form is shown it checks station activation. If the station is active, it
 * copies the users table from a SQL Server database into Users.xml, then fills the combo box from
 * that file, filtered by ValidPermissions. Selecting an operator builds a user_info, which
 * validate_password then checks and hands to subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Deployment.Application;
using System.IO;
using System.Windows.Forms;
using System.Deployment;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Principal;
using System.Reflection;
using System.Linq;
namespace WelmeNex
{
    public class frm_login : Form
    {
        #region window management

        /// <summary>
        /// With a zero class-name pointer, FindWindow matches a top-level window by its title text
        /// alone.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        const UInt32 WM_CLOSE = 0x0010;
        [DllImport("user32.Dll")]
        static extern int PostMessage(IntPtr hWnd, UInt32 msg, int wParam, int lParam);

        /// <summary>
        /// Shows a modal message box and starts a one-shot timer. After Timeout milliseconds, the
        /// timer finds a top-level window whose title equals caption and posts WM_CLOSE to it. The
        /// Elapsed handler runs on a thread-pool thread, so it reaches the box only through these
        /// Win32 calls and never through WinForms objects.
        /// </summary>
        public void ShowAutoClosingMessageBox(string message, string caption, int Timeout)
        {
            // Create the timer
            var timer = new System.Timers.Timer(Timeout) { AutoReset = false };
            // Setup the timer callback
            timer.Elapsed += (e, l) =>
            {
                // AutoReset is false, so this lookup runs once, about Timeout milliseconds after
                // the box opens.
                IntPtr window = FindWindowByCaption(IntPtr.Zero, caption);
                // if we found the window
                if (((System.IntPtr)window).ToInt32() != 0)
                {
                    // PostMessage only queues the close request and returns, so the timer thread
                    // never waits on the message box's own message loop.
                    PostMessage(window, WM_CLOSE, 0, 0);
                }
            };
            // Start the timer when the messagebox is opened
            timer.Enabled = true;
            // Write message to screen
            System.Windows.Forms.MessageBox.Show(message, caption);
        }

        #endregion

        #region variables

        /// <summary>
        /// Configuration supplied by the caller. ValidPermissions set to null lists every user.
        /// AdditionalEntropy goes to dbActive.Unprotect and to the activation form, and PublicKey
        /// also goes to the activation form. AppArgs is forwarded unchanged with every ValidLogin.
        /// </summary>
        public class login_settings
        {
            public int[] ValidPermissions = null;
            public byte[] AdditionalEntropy = null;
            public string PublicKey = null;
            public string AppPath = null;
            public string[] AppArgs = null;
        }

        /// <summary>
        /// Assigned once in the constructor and dereferenced throughout without checks, so the
        /// caller must pass a non-null instance.
        /// </summary>
        private login_settings LoginSettings = null;
        private ApplicationSettings.AppSettings xmlsettings = null;

        /// <summary>
        /// Full path of Users.xml, set in login_Load. sync_users writes it and load_operator_combo
        /// reads it.
        /// </summary>
        private string userFilePath;
        private DataSet dsUsers;
        /// <summary>
        /// Parallel to cbUsers.Items: combo entry i belongs to operator login_id[i].
        /// load_operator_combo rebuilds both together, so their indexes stay aligned.
        /// </summary>
        private List<UInt32> login_id;
        /// <summary>
        /// Filled by comboBox1_SelectedIndexChanged and read by validate_password.
        /// </summary>
        public user_info user = null;
        ActivationForm.ActivateForm frmAct = null;
        private SqlConnection SQLConn;

        #endregion
        /// <summary>
        /// One operator row. perms is permstr parsed by parse_perms, and valid is true only when
        /// the VALID column is exactly "1".
        /// </summary>
        public class user_info
        {
            public UInt32 OPID;
            public string QCID;
            public string pass;
            public string first_name;
            public string last_name;
            public string permstr;
            public List<int> perms;
            public bool valid;
        }

        public delegate void delValidLogin(user_info User, string[] Arguments);
        public event delValidLogin ValidLogin = null;
        #region setup
        public frm_login(login_settings LoginSetup)
        {
            LoginSettings = LoginSetup;
            InitializeComponent();
        }

        /// <summary>
        /// Raises ValidLogin synchronously, so this call returns only after every handler has
        /// returned. Without subscribers it does nothing.
        /// </summary>
        private void OnValidLogin(user_info User)
        {
            if (ValidLogin != null)
            {
                ValidLogin(User, LoginSettings.AppArgs);
            }
        }
        #endregion



        /// <summary>
        /// Reads the first 2048 bytes of the calling assembly's file. In a PE file, offset 60 holds
        /// the offset of the PE signature, and the COFF TimeDateStamp lies 8 bytes past it (4-byte
        /// signature, 2-byte machine, 2-byte section count). For example, a header offset of 128
        /// puts the timestamp at 136. The stamp counts seconds since 1970 UTC and is shifted by the
        /// local zone offset. A header beyond the buffer makes BitConverter throw.
        /// </summary>
        private DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            var b = new byte[2048];
            Stream s = null;
            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // A single Read may return fewer bytes than asked; any unread bytes stay zero.
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }
            int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.Add(TimeZone.CurrentTimeZone.GetUtcOffset(dt));
            return dt;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reloads Users.xml into dsUsers, which is kept for the later lookup by OPID, and rebuilds
        /// the combo box and login_id. When ValidPermissions is set, a row is listed only if its
        /// PERM list holds at least one of those values. For example, ValidPermissions {3,7} with
        /// PERM "1,7" is listed. On any error a message is shown, and rows added before the failure
        /// stay in the list.
        /// </summary>
        private void load_operator_combo()
        {
            try
            {
                dsUsers = new DataSet();

                dsUsers.ReadXml(userFilePath);
                cbUsers.Items.Clear();
                login_id = new List<UInt32>();

                foreach (DataRow row in dsUsers.Tables[0].Rows)
                {

                    bool add_user = false;

                    if (LoginSettings.ValidPermissions != null)
                    {
                        List<int> workperms = parse_perms(row["PERM"].ToString());
                        // The add_user check ends the scan at the first matching permission.
                        for (int i = 0; i < LoginSettings.ValidPermissions.Length && add_user == false; i++)
                        {
                            if (workperms.Contains<int>(LoginSettings.ValidPermissions[i]))
                            {
                                add_user = true;
                            }
                        }
                    }
                    else { add_user = true; }

                    if (add_user == true)
                    {
                        cbUsers.Items.Add(row["FNAME"].ToString() + " " + row["LNAME"].ToString());
                        login_id.Add(Convert.ToUInt32(row["OPID"]));
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, System.Windows.Forms.Application.ProductName + "[1]", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Splits a comma-separated permission string into integers. An empty string gives an empty
        /// list, and any piece that fails to parse becomes -1, so "2,x,5" gives [2,-1,5].
        /// int.TryParse tolerates surrounding spaces, so "2, 5" still gives [2,5].
        /// </summary>
        private List<int> parse_perms(string permstr)
        {
            List<int> op_perms = new List<int>();
            if (permstr != "")
            {
                op_perms = permstr.Split(',').Select(s =>
                {
                    int val;
                    return int.TryParse(s, out val) ? val : -1;
                }).ToList<int>();
            }
            return op_perms;
        }
        /// <summary>
        /// Maps the chosen combo index to an OPID through login_id. It then scans every table row
        /// for that OPID, compared as text, and the last matching row wins. It builds user from
        /// that row and reveals the password box and button. A selection of -1 is ignored.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbUsers.SelectedIndex > -1)
            {
                UInt32 work_id = login_id[cbUsers.SelectedIndex];

                try
                {
                    DataRow foundrow = null;
                    foreach (DataRow row in dsUsers.Tables[0].Rows)
                    {
                        if (row["OPID"].ToString() == work_id.ToString())
                        {
                            foundrow = row;
                        }
                    }
                    if (foundrow != null)
                    {
                        user = new user_info();
                        user.first_name = foundrow["FNAME"].ToString();
                        user.last_name = foundrow["LNAME"].ToString();
                        user.OPID = work_id;
                        user.pass = foundrow["PASS"].ToString();
                        user.permstr = foundrow["PERM"].ToString();
                        user.perms = parse_perms(user.permstr);
                        user.QCID = foundrow["QC"].ToString();
                        if (foundrow["VALID"].ToString() == "1")
                        {
                            user.valid = true;
                        }
                        else { user.valid = false; }
                    }
                }
                catch (Exception x)
                {
                    MessageBox.Show(x.Message, System.Windows.Forms.Application.ProductName + "[1]", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // The password controls appear only once user is set, which keeps
                // validate_password from being reached with a null user.
                if (user != null)
                {
                    tbPwd.Visible = true;
                    btnLogin.Visible = true;
                    tbPwd.Text = "";
                    tbPwd.Focus();
                }
                else
                {
                    tbPwd.Visible = false;
                    btnLogin.Visible = false;
                }
            }
        }
        /// <summary>
        /// Compares the typed text with the stored PASS value exactly and case-sensitively. On a
        /// match the form hides, resets its controls, raises ValidLogin, and shows itself again
        /// once the handlers return, so the login window stays hidden for as long as the logged-in
        /// session's handlers run. On a mismatch the box is cleared and a message is shown.
        /// </summary>
        private void validate_password()
        {
            if (tbPwd.Text == user.pass)
            {
                this.Hide();
                // This fires comboBox1_SelectedIndexChanged, which returns at once because the
                // index is -1.
                cbUsers.SelectedIndex = -1;
                tbPwd.Text = "";
                tbPwd.Visible = false;
                btnLogin.Visible = false;
                this.OnValidLogin(user);
                this.Show();
            }
            else
            {
                tbPwd.Text = "";
                MessageBox.Show("Invalid Password");
            }
        }
        private void textPwd_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 13 is carriage return, so pressing Enter in the password box acts like
            // clicking Login.
            if (e.KeyChar == (char)13)
            {
                validate_password();
            }
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            validate_password();
        }

        /// <summary>
        /// Forces the label to repaint and pumps pending messages, so the status text appears while
        /// sync_users keeps the UI thread busy.
        /// </summary>
        private void SetStatus(String Status)
        {
            lblStatus.Text = Status;
            lblStatus.Invalidate();
            lblStatus.Update();
            lblStatus.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Reads a setting, decodes it from Base64, and decrypts it with dbActive.Unprotect using
        /// AdditionalEntropy. Each resulting byte becomes one char, so byte 0x41 becomes 'A' and
        /// multi-byte text is not reassembled. An empty setting returns "" without decoding.
        /// </summary>
        private string get_cred(string SettingName)
        {
            string workstr = xmlsettings.GetString(SettingName);
            if (workstr == "") { return ""; }
            else
            {
                byte[] work_bytes = Convert.FromBase64String(workstr);
                work_bytes = dbActive.Unprotect(work_bytes,LoginSettings.AdditionalEntropy);
                workstr = "";
                for (int i = 0;(i < work_bytes.Length);i++) { workstr += ((char)work_bytes[i]).ToString(); }
            }
            return workstr;
        }
        /// <summary>
        /// Builds an encrypted connection with a 10-second connect timeout, taking credentials from
        /// the application settings, stores it in SQLConn and opens it. On failure it shows a
        /// message and leaves SQLConn closed, which sync_users checks before querying.
        /// </summary>
        private void sql_azure_connect()
        {
            try
            {
                SqlConnectionStringBuilder ceBuilder = new SqlConnectionStringBuilder();
                ceBuilder.DataSource = "sqlserver.example";
                ceBuilder.InitialCatalog = "mheproduction";
                ceBuilder.Encrypt = true;
                // With Encrypt on and TrustServerCertificate off, the server certificate must
                // validate or the open fails.
                ceBuilder.TrustServerCertificate = false;
                ceBuilder.UserID = BRIRITOR.Properties.Settings.Default.DbUser;
                ceBuilder.Password = BRIRITOR.Properties.Settings.Default.DbPassword;
                ceBuilder.ConnectTimeout = 10;
                SQLConn = new SqlConnection(ceBuilder.ToString());
                SQLConn.Open();
            }
            catch (Exception x)
            {
                if (SQLConn.State != ConnectionState.Open)
                {
                    MessageBox.Show("Error connecting to Central User DB: " + x.Message, System.Windows.Forms.Application.ProductName + "[1A]", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else { MessageBox.Show(x.Message, System.Windows.Forms.Application.ProductName + "[1A]", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }


        private void activateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            frmAct.ShowDialog();
        }

        /// <summary>
        /// frmAct is created first because frm_login_Shown uses it. AppSettings receives the
        /// AppLoader directory before userFilePath is extended with Users.xml, so Settings.xml and
        /// Users.xml share that folder.
        /// </summary>
        private void login_Load(object sender, EventArgs e)
        {
            frmAct = new ActivationForm.ActivateForm(LoginSettings.AdditionalEntropy, LoginSettings.PublicKey);

            string workstr;
            workstr = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            userFilePath = Path.Combine(workstr,"GALLATRO");
            userFilePath = Path.Combine(userFilePath,"AppLoader");
            xmlsettings = new ApplicationSettings.AppSettings(userFilePath, "Settings.xml");
            userFilePath = Path.Combine(userFilePath, "Users.xml");

            // A "D"-format GUID is 36 characters, so any stored value shorter than 15 characters
            // is treated as missing and replaced with a fresh one.
            if (xmlsettings.GetString(dbActive.str_LGuid).Length < 15)
            {
                xmlsettings.Set(dbActive.str_LGuid,System.Guid.NewGuid().ToString("D"));
            }

            string sautologin = "";
            try
            {
                sautologin = xmlsettings.GetString(dbActive.str_AutoLogin);
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "Load Error 1", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
            if (sautologin != "")
            {
                int coded_autologin = 255;
                try
                {
                    // Accepts only whole numbers in the Int16 range; anything else reports the raw
                    // value and closes the form.
                    coded_autologin = Convert.ToInt16(sautologin);
                }
                catch (Exception x)
                {
                    MessageBox.Show("Value: " + sautologin + "\n" + x.Message, "Load Error 2", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    return;
                }
                // A positive value logs in a synthetic operator (OPID 0) whose single permission
                // is that value; "5", for example, gives perms [5]. The app exits once the
                // ValidLogin handlers return. Zero or negative values fall through to the normal
                // login.
                if (coded_autologin > 0)
                {
                    user_info autologin = new user_info();
                    autologin.permstr = coded_autologin.ToString();
                    autologin.perms = new List<int>();
                    autologin.perms.Add(coded_autologin);
                    autologin.first_name = "AUTO";
                    autologin.last_name = "AUTO";
                    autologin.OPID = 0;
                    autologin.pass = "AUTO";
                    autologin.valid = true;
                    OnValidLogin(autologin);
                    Application.Exit();
                }
            }

            try
            {
                String version = String.Empty;
                // Set Date/Time of Build + Version to Form Title
                version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                String datetime = this.RetrieveLinkerTimestamp().ToString();
                // Create Title
                this.Text = this.Text + " " + version + "   ( " + datetime + " )";
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "Load Error 3", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Tries to replace Users.xml with a fresh copy of the users table. If the connection or
        /// query fails, the file from an earlier sync is used instead. If no file exists at all,
        /// the application exits. Otherwise the combo box is filled, the status panel is hidden and
        /// the login controls are enabled.
        /// </summary>
        private void sync_users()
        {
            SetStatus("Attempting To Open Cloud Database Connection...");
            sql_azure_connect();
            if (SQLConn.State == ConnectionState.Open)
            {
                SetStatus("Syncronising User Database...");
                try
                {
                    String sqlquery = " SELECT * FROM users ";
                    SqlDataAdapter da = new SqlDataAdapter(sqlquery, SQLConn);
                    da.SelectCommand.CommandType = CommandType.Text;
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    // Naming the table gives WriteXml a named element, and load_operator_combo
                    // reads it back as Tables[0].
                    dt.TableName = "Users";
                    dt.WriteXml(userFilePath);
                }
                catch (Exception x)
                {
                    MessageBox.Show(x.Message, System.Windows.Forms.Application.ProductName + "[2A]", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs whether or not the query succeeded, so the connection is closed on both
                // paths.
                SQLConn.Close();
            }

            if (!System.IO.File.Exists(userFilePath))
            {
                System.Windows.Forms.Application.Exit();
            }
            else
            {
                load_operator_combo();
                panel1.Visible = false;
                cbUsers.Enabled = true;
                tbPwd.Enabled = true;
                btnLogin.Enabled = true;
            }
        }

        /// <summary>
        /// Runs after the form is first displayed. DoEvents lets it paint before the blocking sync
        /// starts. An unactivated station gets the activation dialog instead, and this handler does
        /// not sync users afterwards, so the login controls stay disabled.
        /// </summary>
        private void frm_login_Shown(object sender, EventArgs e)
        {
            Application.DoEvents();
            if (frmAct.IsActive() == true)
            {
                sync_users();
            }
            else
            {
                MessageBox.Show("This test station must be activated...");
                frmAct.ShowDialog();
            }
        }

        /// <summary>
        /// Checks the ClickOnce deployment for a newer version. CurrentDeployment throws when the
        /// app was not network-deployed, in which case only the message is shown. If an update
        /// exists and the user accepts, the update runs synchronously and the application restarts.
        /// </summary>
        private void updateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ApplicationDeployment ad = null;
            try
            {
                ad = ApplicationDeployment.CurrentDeployment;
            }
            catch (Exception c)
            {
                MessageBox.Show(c.Message);
            }
            if (ad != null)
            {
                try
                {
                    UpdateCheckInfo info = ad.CheckForDetailedUpdate();
                    if (info.AvailableVersion != null)
                    {
                        MessageBox.Show("Available Version: " + info.AvailableVersion.ToString());
                    }
                    if (info.UpdateAvailable == true)
                    {
                        if (MessageBox.Show("New version available, would you like to update now?", "Update?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            ad.Update();
                            MessageBox.Show("The application has been upgraded, and will now restart.");
                            Application.Restart();
                        }
                    }
                }
                catch (Exception c)
                {
                    MessageBox.Show(c.Message);
                    return;
                }
            }
        }

        #region Designer generated code from here down!
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.TextBox tbPwd;
        private System.Windows.Forms.ComboBox cbUsers;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activateToolStripMenuItem;
        private Panel panel1;
        private Label lblStatus;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem updateToolStripMenuItem;
        #endregion
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnLogin = new System.Windows.Forms.Button();
            this.tbPwd = new System.Windows.Forms.TextBox();
            this.cbUsers = new System.Windows.Forms.ComboBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnLogin
            // 
            this.btnLogin.Enabled = false;
            this.btnLogin.Location = new System.Drawing.Point(520, 91);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(138, 33);
            this.btnLogin.TabIndex = 5;
            this.btnLogin.Text = "Login";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Visible = false;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // tbPwd
            // 
            this.tbPwd.Enabled = false;
            this.tbPwd.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold);
            this.tbPwd.Location = new System.Drawing.Point(29, 91);
            this.tbPwd.Name = "tbPwd";
            this.tbPwd.PasswordChar = '*';
            this.tbPwd.Size = new System.Drawing.Size(485, 33);
            this.tbPwd.TabIndex = 4;
            this.tbPwd.Visible = false;
            this.tbPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textPwd_KeyPress);
            // 
            // cbUsers
            // 
            this.cbUsers.Enabled = false;
            this.cbUsers.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbUsers.FormattingEnabled = true;
            this.cbUsers.Location = new System.Drawing.Point(29, 41);
            this.cbUsers.Name = "cbUsers";
            this.cbUsers.Size = new System.Drawing.Size(629, 33);
            this.cbUsers.TabIndex = 3;
            this.cbUsers.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(685, 24);
            this.menuStrip1.TabIndex = 6;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.activateToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // activateToolStripMenuItem
            // 
            this.activateToolStripMenuItem.Name = "activateToolStripMenuItem";
            this.activateToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.activateToolStripMenuItem.Text = "Activate...";
            this.activateToolStripMenuItem.Click += new System.EventHandler(this.activateToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblStatus);
            this.panel1.Location = new System.Drawing.Point(12, 34);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(661, 100);
            this.panel1.TabIndex = 7;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(14, 41);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(632, 23);
            this.lblStatus.TabIndex = 0;
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // updateToolStripMenuItem
            // 
            this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
            this.updateToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.updateToolStripMenuItem.Text = "Update";
            this.updateToolStripMenuItem.Click += new System.EventHandler(this.updateToolStripMenuItem_Click);
            // 
            // frm_login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(685, 146);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.tbPwd);
            this.Controls.Add(this.cbUsers);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frm_login";
            this.Text = "MCS Login";
            this.Load += new System.EventHandler(this.login_Load);
            this.Shown += new System.EventHandler(this.frm_login_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
