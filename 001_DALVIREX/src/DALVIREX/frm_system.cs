/*
 * A modal dialog that copies McsDevice.system into its controls when built and copies them back in
 * save, which runs only on OK's click.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DALVIREX
{
    /// <summary>
    /// System Settings: the idle time before sleep, what wakes the system (positive inputs 1 to
    /// 12 and vehicle CAN, bits 0 to 12 of AwakeOpt), and the edit and upload locks. OK writes
    /// them back; Cancel leaves them as they were.
    /// </summary>
    public class frm_system : Form
    {
        private readonly McsDevice mcs;
        public NumericUpDown IdleTime = new NumericUpDown { Maximum = ushort.MaxValue, Location = new Point(160, 10) };
        public CheckedListBox WakeSources = new CheckedListBox { Location = new Point(10, 45), Size = new Size(300, 220), CheckOnClick = true };
        public CheckBox EditInhibit = new CheckBox { Text = "Inhibit Editing", Location = new Point(10, 275), AutoSize = true };
        public CheckBox UploadInhibit = new CheckBox { Text = "Inhibit Upload", Location = new Point(160, 275), AutoSize = true };

        public frm_system(McsDevice Parent)
        {
            mcs = Parent;
            Text = "System Settings";
            ClientSize = new Size(320, 345);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 310) };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 310) };
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { new Label { Text = "Idle Time (Seconds)", Location = new Point(10, 12), AutoSize = true },
                IdleTime, WakeSources, EditInhibit, UploadInhibit, btnOK, btnCancel });

            // Fits, since the control's Maximum is set to ushort.MaxValue.
            IdleTime.Value = mcs.system.IdleTime;
            for (int i = 0; i < 12; i++)
            {
                // Item i is checked when bit i of AwakeOpt is set; for example, AwakeOpt 5 checks
                // the first and third positive inputs.
                WakeSources.Items.Add(mcs.DigitalIo.inp_pos[i].info.fullName, (mcs.system.AwakeOpt & (1 << i)) > 0);
            }
            // 4096 is bit 12, which is this item's index 12, so save writes it back to the same
            // bit.
            WakeSources.Items.Add("Vehicle CAN", (mcs.system.AwakeOpt & 4096) > 0);
            EditInhibit.Checked = mcs.system.EditInhibit;
            UploadInhibit.Checked = mcs.system.UploadInhibit;
            btnOK.Click += (s, e) => save();
        }

        private void save()
        {
            mcs.system.IdleTime = (ushort)IdleTime.Value;
            // The mask is rebuilt from zero, so unchecked sources come back cleared.
            ushort wake = 0;
            foreach (int i in WakeSources.CheckedIndices)
            {
                // Checking items 1 and 12 gives 2 | 4096 = 4098.
                wake |= (ushort)(1 << i);
            }
            mcs.system.AwakeOpt = wake;
            mcs.system.EditInhibit = EditInhibit.Checked;
            mcs.system.UploadInhibit = UploadInhibit.Checked;
        }
    }
}
