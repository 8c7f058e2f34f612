/*
 * Builds the main window and ties it to the configuration model (McsDevice) and the serial device
 * link (mcs_config_comms). The constructor lays out the controls, loads the CAN library settings,
 * builds the model and then wires the link. Menu items and buttons call the file, firmware and
 * library methods below. Selecting a tree node fills WarnBox through ShowWarnings, and clicking a
 * link in WarnBox goes back through SelectLink to select another node. Link callbacks arrive off
 * the window's thread and are passed back to it with BeginInvoke or Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OutFuncEd;
using RichTextBoxLinks;

namespace DALVIREX
{
    /// <summary>
    /// The main window: the settings tree, the summary, and the references and errors of the
    /// selected item, whose links select the item they name.
    /// </summary>
    public class MainForm : Form
    {
        public readonly TreeViewFast Tree = new TreeViewFast { Dock = DockStyle.Fill, ImageList = new ImageList(), HideSelection = false };
        public readonly RichTextBox SummaryBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
        public readonly RichTextBoxEx WarnBox = new RichTextBoxEx { Dock = DockStyle.Fill, ReadOnly = true };
        public readonly McsDevice Mcs;
        public readonly canlib.can_library CanLib = new canlib.can_library();
        public readonly mcs_config_comms Comms = new mcs_config_comms();
        public readonly ListBox Ports = new ListBox { Dock = DockStyle.Left, Width = 120 };
        public readonly Button PortButton = new Button { Text = "Open", Dock = DockStyle.Top };
        public readonly Button DownloadButton = new Button { Text = "Download", Dock = DockStyle.Top };
        public readonly Button UploadButton = new Button { Text = "Upload", Dock = DockStyle.Top };
        public readonly CheckBox ForceFirmware = new CheckBox { Text = "Force Firmware Update", Dock = DockStyle.Top };
        public readonly ProgressBar Progress = new ProgressBar { Dock = DockStyle.Bottom };
        public readonly RichTextBox DeviceNotes = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly edit_warn warnings;
        /// <summary>
        /// Static and resolved from the executable's folder, not the working directory;
        /// JoinDeviceLink reads its Firmware subfolder and ReadTones its Tones subfolder.
        /// </summary>
        public static string FilesPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Files");

        public MainForm()
        {
            Text = "DALVIREX";
            Size = new Size(1000, 700);
            // Fills the image list with 64 blank 16x16 images, so any image index from 0 to 63 is
            // valid on a node before real images are set.
            for (int i = 0; i < 64; i++)
                Tree.ImageList.Images.Add(new Bitmap(16, 16));

            SplitContainer main = new SplitContainer { Dock = DockStyle.Fill };
            SplitContainer right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            main.Panel1.Controls.Add(Tree);
            main.Panel2.Controls.Add(right);
            right.Panel1.Controls.Add(SummaryBox);
            right.Panel2.Controls.Add(WarnBox);
            MenuStrip menu = new MenuStrip();
            // Save reuses Mcs.OpenedFileName when a file is open or already saved, and only asks
            // for a path when it is null, as it is after NewFile.
            menu.Items.Add(new ToolStripMenuItem("File", null,
                new ToolStripMenuItem("New", null, (s, e) => NewFile()),
                new ToolStripMenuItem("Open...", null, (s, e) => Ask(new OpenFileDialog(), OpenFile)),
                new ToolStripMenuItem("Save", null, (s, e) => { if (Mcs.OpenedFileName == null) Ask(new SaveFileDialog(), SaveFile); else SaveFile(Mcs.OpenedFileName); }),
                new ToolStripMenuItem("Save As...", null, (s, e) => Ask(new SaveFileDialog(), SaveFile)),
                new ToolStripMenuItem("Exit", null, (s, e) => Close())));
            menu.Items.Add(new ToolStripMenuItem("Summary", null, (s, e) => ShowSummary()));
            menu.Items.Add(new ToolStripMenuItem("Help", null,
                new ToolStripMenuItem("Firmware Update", null, (s, e) => FirmwareUpdate()),
                new ToolStripMenuItem("CAN Library Update", null, (s, e) => UpdateCanLib()),
                new ToolStripMenuItem("About", null, (s, e) => { using (AboutBox about = new AboutBox(AboutBox.AssemblyProduct + " " + AboutBox.AssemblyVersion)) about.ShowDialog(this); })));
            Panel buttons = new Panel { Dock = DockStyle.Left, Width = 170 };
            // Controls docked to the top stack from the last one added, so listing them in reverse
            // puts Open at the top and the checkbox at the bottom.
            buttons.Controls.AddRange(new Control[] { ForceFirmware, UploadButton, DownloadButton, PortButton });
            Panel link = new Panel { Dock = DockStyle.Bottom, Height = 150 };
            link.Controls.AddRange(new Control[] { DeviceNotes, Progress, buttons, Ports });
            // main fills the window and is added first, so the bottom panel and the menu, docked
            // after it, take their space before it fills what is left.
            Controls.Add(main);
            Controls.Add(link);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // The splitter distances are set on Load, once the form has its final size, rather
            // than in the constructor.
            Load += (s, e) => { main.SplitterDistance = 450; right.SplitterDistance = 400; };

            // The URLs and read_xml run before McsDevice is built, because the model receives
            // CanLib and uses it from its own constructor.
            CanLib.canlib_url = OutputControl.Properties.Settings.Default.CanLibUrl;
            CanLib.canlib_ts_url = OutputControl.Properties.Settings.Default.CanLibTimestampUrl;
            CanLib.read_xml();
            Mcs = new McsDevice(Tree, CanLib, ReadTones(), new func_const());
            warnings = new edit_warn(WarnBox);
            // Comes after Mcs is built, because the link is given Mcs's download data and zone
            // methods.
            JoinDeviceLink();
            Tree.AfterSelect += (s, e) => ShowWarnings(e.Node);
            WarnBox.LinkClicked += (s, e) => SelectLink(e.LinkText);
        }

        /// <summary>
        /// The device link: its callbacks come from the serial and timer threads, so each hands
        /// on to the window's thread. The firmware of Files/Firmware goes into the download image
        /// when the device needs it.
        /// </summary>
        private void JoinDeviceLink()
        {
            // BeginInvoke queues the note and returns at once, so the serial or timer thread never
            // waits on the window.
            Comms.note = (text, colour) => BeginInvoke((Action)(() => { DeviceNotes.SelectionColor = colour; DeviceNotes.AppendText(text + "\n"); }));
            // The value is capped at size because a ProgressBar rejects a Value above its Maximum;
            // for example, position 1100 of size 1024 shows as 1024.
            Comms.upd_progress = (size, position, text, style) => BeginInvoke((Action)(() => { Progress.Maximum = (int)size; Progress.Value = (int)Math.Min(position, size); }));
            Comms.dl_data_src = Mcs.get_download_data;
            Comms.dl_zone_src = Mcs.get_download_zones;
            // Invoke, unlike the other callbacks, blocks the link's thread until the uploaded
            // flash has been read into the model.
            Comms.ul_completed = () => Invoke((Action)(() => Mcs.read_mem_buff(Comms.ul_flash)));
            Comms.SaveHist = (serial, when, desc) => Mcs.mcsHist.Add(new mcs32ehex.eHex.firmHistItem { Serial = serial, When = when, Desc = desc });
            Comms.discon = () => BeginInvoke((Action)ClosePort);
            Comms.GetForce = () => ForceFirmware.Checked;
            // The history list is created before any link activity, since SaveHist adds to it.
            Mcs.mcsHist = new List<mcs32ehex.eHex.firmHistItem>();
            // A missing Firmware folder makes Directory.GetFiles throw here, inside the form's
            // constructor. When several files share a product code, the last one read sets the
            // values.
            foreach (string file in Directory.GetFiles(Path.Combine(FilesPath, "Firmware"), "*.ehex"))
            {
                mcs32ehex.eHex firmware = mcs32ehex.eHex.Read(file);
                switch (firmware.Product)
                {
                    case 0x17: Comms.mcs32_eHexFile = file; Comms.mcs32_app_upg_ver = firmware.Version; Mcs.mcs32_update_flash = firmware.Image; break;
                    case 0x79: Comms.mcs16_eHexFile = file; Comms.mcs16_app_upg_ver = firmware.Version; Mcs.mcs16_update_flash = firmware.Image; break;
                    case 0xB9: Comms.mcs8_eHexFile = file; Comms.mcs8_app_upg_ver = firmware.Version; Mcs.mcs8_update_flash = firmware.Image; break;
                    // This product code sets one secure boot version for both the 32 and 16
                    // variants and loads no image.
                    case 0xBB: Comms.mcs32_secboot_upg_ver = Comms.mcs16_secboot_upg_ver = firmware.Version; break;
                }
            }
            Ports.MouseMove += Comms.PacketLink.comm_list_MouseMove;
            PortButton.Click += (s, e) => OpenPort();
            DownloadButton.Click += (s, e) => Comms.download_start(Mcs.progname.info.userName.TrimEnd());
            UploadButton.Click += (s, e) => Comms.upload_start();
            // Ports are listed on Load, when the form's handle exists, so that the Comms.note call
            // in the catch block can use BeginInvoke.
            Load += (s, e) =>
            {
                try
                {
                    Comms.PacketLink.comm_list(Ports);
                }
                catch (Exception ex)
                {
                    Comms.note("Serial ports cannot be listed: " + ex.Message, Color.Red);
                }
            };
        }

        public void OpenPort()
        {
            if (Comms.PacketLink.sp1_PortOpen)
                Comms.PacketLink.close_sp1();
            else if (Ports.SelectedItem != null)
                Comms.PacketLink.open_sp1(Ports.SelectedItem.ToString());
            // The text is read back from the port state after the attempt, so a failed open leaves
            // the button reading "Open".
            PortButton.Text = Comms.PacketLink.sp1_PortOpen ? "Close" : "Open";
        }

        /// <summary>
        /// Used both for the link's disconnect callback and before handing the port to the
        /// downloader.
        /// </summary>
        private void ClosePort()
        {
            Comms.PacketLink.close_sp1();
            PortButton.Text = "Open";
        }

        /// <summary>
        /// Hands the device's port to the firmware downloader, started with the eHex file of
        /// the configured device type, its port number and -A.
        /// </summary>
        public void FirmwareUpdate()
        {
            string[] files = { Comms.mcs32_eHexFile, Comms.mcs16_eHexFile, Comms.mcs8_eHexFile, Comms.mcsh16_eHexFile };
            // Keeps only the digits of the last used port name; for example, "COM7" gives "7" and
            // the downloader is passed -P7.
            string port = new string(Comms.PacketLink.LastUsedPort.Where(char.IsDigit).ToArray());
            // The port is closed first so the external downloader can open it.
            ClosePort();
            string downloader = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), OutputControl.Properties.Settings.Default.Downloader);
            // The files array is indexed by the numeric value of DeviceType, so its order must
            // follow that enum. The path is quoted because it may contain spaces.
            System.Diagnostics.Process.Start(downloader, "\"" + files[(int)Mcs.DigitalIo.DeviceType] + "\" -P" + port + " -A");
        }

        /// <summary>
        /// The siren tones are the files Files/Tones/TONE###_name: the number is the tone's index.
        /// </summary>
        public static List<McsDevice.selectItems> ReadTones()
        {
            // A file named TONE012_Wail.bin gives the name TONE012_Wail, then index 12 from
            // characters 4 to 6 and the text "Wail" from character 8 on. A shorter name or
            // non-digits in those places makes Substring or int.Parse throw.
            return Directory.GetFiles(Path.Combine(FilesPath, "Tones"), "TONE*")
                .Select(f => Path.GetFileNameWithoutExtension(f))
                .Select(n => new McsDevice.selectItems(int.Parse(n.Substring(4, 3)), n.Substring(8)))
                .OrderBy(t => t.index).ToList();
        }

        /// <summary>
        /// The callback runs only on OK and before the dialog is disposed, so it receives a valid
        /// FileName.
        /// </summary>
        private void Ask(FileDialog dialog, Action<string> then)
        {
            dialog.Filter = "Configuration files (*.mcs)|*.mcs|All files (*.*)|*.*";
            if (dialog.ShowDialog(this) == DialogResult.OK)
                then(dialog.FileName);
            dialog.Dispose();
        }

        public void NewFile()
        {
            // Same pair of calls the McsDevice constructor ends with: reset every item, then
            // rebuild the tree. Clearing the file name makes the next Save ask for a path.
            Mcs.clear_all();
            Mcs.populateTree();
            Mcs.OpenedFileName = null;
            Text = "DALVIREX";
        }

        public void OpenFile(string path)
        {
            Mcs.OpenFile(path);
            Text = "DALVIREX - " + Path.GetFileName(path);
        }

        public void SaveFile(string path)
        {
            Mcs.Save(path);
            Text = "DALVIREX - " + Path.GetFileName(path);
        }

        /// <summary>
        /// Downloads a newer CAN library when there is one; it is kept only if its signature holds,
        /// and loads at the next start. The report lists what changed.
        /// </summary>
        public void UpdateCanLib()
        {
            string log = Path.Combine(Path.GetTempPath(), "canlib_update.log");
            // The stamp is taken before any download so the report can compare against the library
            // that was loaded.
            string from = CanLib.stamp;
            // The downloads complete on the thread pool while the library waits for them here.
            SynchronizationContext ui = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            bool newer = CanLib.isUpdateAvailable(log);
            bool updated = newer && CanLib.GetUpdate(log, null);
            // The context is restored before any message box is shown, so the window's thread has
            // it back whichever branch runs.
            SynchronizationContext.SetSynchronizationContext(ui);
            if (!newer)
                MessageBox.Show("The CAN library is up to date.", "CAN Library Update");
            else if (updated)
                MessageBox.Show("The CAN library was updated and loads at the next start.\n" + CanLib.UpdateReport(Convert.ToInt64(from)), "CAN Library Update");
            else
                MessageBox.Show("The CAN library update was refused. See " + log, "CAN Library Update");
        }

        public void ShowSummary()
        {
            // Each summary function registered in lst_Summary writes its own part, in the order it
            // was registered.
            SummaryBox.Clear();
            foreach (rtb_func summary in McsDevice.lst_Summary)
                summary(SummaryBox);
        }

        /// <summary>
        /// Lists where the selected item is used, and flags an item that is used but disabled or
        /// enabled but used nowhere, and gate inputs that pin the gate's output.
        /// </summary>
        public void ShowWarnings(TreeNode node)
        {
            // Nodes without a registered node_info, such as group headings, show no warnings.
            node_info info = Mcs.mcsd.node_inf.Find(i => i.Node == node);
            if (info == null)
                return;
            warnings.startNew(info.fullName);
            // A node with no Enabled function counts as disabled.
            bool enabled = info.Node.Enabled != null && info.Node.Enabled();
            // Items whose flag is mcs_bit.sys have no flag of their own, so they skip the usage
            // and reference checks. The gate checks below still apply.
            if (info.flag != mcs_bit.sys)
            {
                bool used = warnings.isFlagUsed(info.flag, Mcs.mcsd.inp_selects);
                warnings.show_refs(info.flag, Mcs.mcsd.inp_selects);
                if (used && !enabled)
                    warnings.add_code_ref(edit_warn.err_id.isRefNeedsEnable, info);
                if (!used && enabled)
                    warnings.add_code_ref(edit_warn.err_id.notRefNeedsDisable, info);
            }
            // An enabled AND gate with a sys_off input can never turn on, and an enabled OR gate
            // with a SystemOn input can never turn off.
            if (enabled && Mcs.AndLogic.Any(g => g.info == info && g.src.Any(i => i.InputBit == mcs_bit.sys_off)))
                warnings.add_code_ref(edit_warn.err_id.andGateAlwaysOff, info);
            if (enabled && Mcs.OrLogic.Any(g => g.info == info && g.src.Any(i => i.InputBit == mcs_bit.SystemOn)))
                warnings.add_code_ref(edit_warn.err_id.orGateAlwaysOn, info);
            // Runs after every check so the error list collected above is shown once at the end.
            warnings.addErrorList();
        }

        /// <summary>
        /// Link data is "ND" and a node's link reference, or "IS" and an input selector's.
        /// </summary>
        public void SelectLink(string link)
        {
            // "ND42" gives link reference 42 and selects the node registered with that reference.
            // Text without a number after the two-letter prefix makes uint.Parse throw. No match
            // sets the selection to null.
            uint linkref = uint.Parse(link.Substring(2));
            if (link.StartsWith("ND"))
                Tree.SelectedNode = Mcs.mcsd.node_inf.Find(i => i.LinkRef == linkref)?.Node;
            else if (link.StartsWith("IS"))
                Tree.SelectedNode = Mcs.mcsd.inp_selects.Find(i => i.linkref == linkref)?.Node;
        }
    }
}
