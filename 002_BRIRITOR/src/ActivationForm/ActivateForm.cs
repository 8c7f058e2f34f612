/*
 * Dialog that drives a dbActive instance through the activation steps and shows the outcome in a
 * single status label. Handlers for the dbActive events go through ui, which posts the work to the
 * UI thread when it is raised from another thread. The label is shared, so a server address or a
 * waiting message stays until the next status refresh overwrites it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActivationForm
{
    /// <summary>
    /// The station-activation dialog over dbActive: a request made from a name and a company,
    /// copied or e-mailed, an activation code pasted back, the local activation server, and
    /// deactivation.
    /// </summary>
    public class ActivateForm : Form
    {
        private dbActive act;
        private TextBox tbName, tbCompany, tbRequest, tbEmail, tbCode;
        private CheckBox cbLocalNet;
        private Label lblStatus;

        public ActivateForm(byte[] entropy, string publicKey)
        {
            act = new dbActive(entropy, publicKey);
            act.ActivateChange += () => ui(show_status);
            act.HostIpChange += (ip) => ui(() => lblStatus.Text = "Activation Server: " + ip);
            InitializeComponent();
            show_status();
        }

        public bool IsActive()
        {
            return act.IsActive();
        }

        private void ui(MethodInvoker work)
        {
            if (InvokeRequired) { BeginInvoke(work); }
            else { work(); }
        }

        private void show_status()
        {
            lblStatus.Text = IsActive() ? "Station Active" : "Station Not Activated";
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            // The request is generated first and then read back for display, so the box shows the
            // request just made from these two fields.
            act.GenerateActivationCode(tbName.Text, tbCompany.Text, cbLocalNet.Checked);
            tbRequest.Text = act.GetLastActRequest(tbName.Text, tbCompany.Text);
        }

        private void cbLocalNet_CheckedChanged(object sender, EventArgs e)
        {
            if (cbLocalNet.Checked)
            {
                // Disabling the box makes the switch one-way: once the local server is in use it
                // cannot be unchecked, and an unchecked state does nothing here.
                cbLocalNet.Enabled = false;
                act.use_local_net();
                lblStatus.Text = "Waiting for Activation Server...";
            }
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            // Surrounding whitespace is dropped before the code is checked, and the status is
            // refreshed right after.
            act.Activate(tbCode.Text.Trim());
            show_status();
        }

        #region layout
        private T add<T>(T c, string text, int x, int y, int w) where T : Control
        {
            c.Text = text;
            c.Location = new Point(x, y);
            c.Width = w;
            Controls.Add(c);
            return c;
        }

        private Button button(string text, int x, int y, EventHandler click)
        {
            Button b = add(new Button(), text, x, y, 120);
            b.Click += click;
            return b;
        }

        private void InitializeComponent()
        {
            Text = "Activate";
            ClientSize = new Size(520, 400);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            add(new Label(), "Name", 10, 13, 80);
            tbName = add(new TextBox(), "", 100, 10, 280);
            add(new Label(), "Company", 10, 43, 80);
            tbCompany = add(new TextBox(), "", 100, 40, 280);
            cbLocalNet = add(new CheckBox(), "Use Local Network", 100, 70, 200);
            cbLocalNet.CheckedChanged += cbLocalNet_CheckedChanged;
            button("Generate Request", 390, 10, btnGenerate_Click);
            tbRequest = add(new TextBox(), "", 10, 100, 500);
            tbRequest.Multiline = true;
            tbRequest.ReadOnly = true;
            tbRequest.Height = 80;
            button("Copy", 10, 190, (s, e) => act.ActivationCopyClip());
            add(new Label(), "E-mail to", 140, 193, 60);
            tbEmail = add(new TextBox(), "", 200, 190, 180);
            button("E-mail", 390, 190, (s, e) => act.ActivationEmail(tbEmail.Text, "Activation Request"));
            add(new Label(), "Activation Code", 10, 225, 200);
            tbCode = add(new TextBox(), "", 10, 245, 500);
            tbCode.Multiline = true;
            tbCode.Height = 80;
            button("Activate", 390, 335, btnActivate_Click);
            button("Deactivate", 260, 335, (s, e) => act.deactivate());
            lblStatus = add(new Label(), "", 10, 370, 500);
        }
        #endregion
    }
}
