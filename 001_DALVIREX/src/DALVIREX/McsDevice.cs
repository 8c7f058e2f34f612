/*
 * Holds a device's configuration objects together with the helpers that show them in a tree view
 * and edit them. Tree-node and button helpers can be called from any thread: when the control
 * needs it they marshal the update to the UI thread through Invoke, and otherwise they apply it
 * directly. Swapping two CAN handset buttons runs in three steps. First the buttons' settings are
 * exchanged through a temporary button and both nodes are refreshed. Then input selections that
 * pointed at either button's input bits are retargeted. Finally the buttons' bits in every
 * group-button state are exchanged. WAV helpers convert sound files to one common format before
 * joining them, and a JSON file next to the executable supplies a sorted list of typical button
 * names.
 */
using System;
using OutFuncEd;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using mcs32ehex;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public const string group_name = "Combination";

        /// <summary>
        /// Byte image indexes of the kind safe_node_imageset assigns to a node's ImageIndex and
        /// SelectedImageIndex. Note that the "off" input image is 1 and the "on" input image is 0.
        /// </summary>
        public const byte img_input_off = 1;

        public const byte img_input_on = 0;

        public const byte img_output_off = 2;

        public const byte img_output_on = 3;

        public const byte img_lamp_red = 4;

        public const byte img_mcs32 = 5;

        public const byte img_can16 = 6;

        public const byte img_function = 7;

        public const byte img_blank = 8;

        public const byte img_mhe485_16 = 9;

        public const byte img_ww_7 = 10;

        public const byte img_ww_16 = 11;

        public const byte img_pencil = 12;

        public const byte img_lower_lim = 13;

        public const byte img_upper_lim = 14;

        public const byte img_checkyes = 17;

        public const byte img_checkno = 18;

        public const byte img_mode_red = 19;

        public const byte img_mode_blu = 20;

        public const byte img_mode_grn = 21;

        public const byte img_group_mono = 22;

        public const byte img_arrow_right = 23;

        public const byte img_runlock = 24;

        public const byte img_runlock_dis = 25;

        public const byte img_split = 26;

        public const byte img_split_dis = 27;

        public const byte img_gate = 28;

        public const byte img_gate_dis = 29;

        public const byte img_batt = 30;

        public const byte img_batt_dis = 31;

        public const byte img_tamper = 32;

        public const byte img_tamper_dis = 33;

        public const byte img_and = 34;

        public const byte img_and_dis = 35;

        public const byte img_or = 36;

        public const byte img_or_dis = 37;

        public const byte img_fan = 38;

        public const byte img_fan_dis = 39;

        public const byte img_tmr = 40;

        public const byte img_tmr_dis = 41;

        public const byte img_data = 42;

        public const byte img_data_dis = 43;

        public const byte img_spkr = 44;

        public const byte img_spkr_dis = 45;

        public const byte img_saloon = 46;

        public const byte img_saloon_dis = 47;

        public const byte img_cog = 48;

        public const byte img_handset = 49;

        public const byte img_handset_dis = 50;

        public const byte img_legacy_handset = 51;

        public const byte img_legacy_handset_dis = 52;

        public const byte img_handsets = 53;

        public const byte img_handsets_dis = 54;

        public const byte img_exp = 55;

        public const byte img_exp_dis = 56;

        public const byte img_lbc = 57;

        public const byte img_lbc_dis = 58;

        public const byte img_plus = 59;

        public const byte img_can = 60;

        public const byte img_logic_functions = 61;

        public const byte img_combo_groups = 62;

        public const byte img_priority = 63;


        /// <summary>
        /// These constants reuse values already defined above, so they show the same image. For
        /// example img_minutes, img_seconds, img_alow and img_delay_on are all 13, the same as
        /// img_lower_lim, and img_single_tap, img_double_tap, img_alternate and img_dual are all
        /// 22, the same as img_group_mono.
        /// </summary>
        public const byte img_adv = 23;

        public const byte img_minutes = 13;

        public const byte img_seconds = 13;

        public const byte img_single_tap = 22;

        public const byte img_double_tap = 22;

        public const byte img_alternate = 22;

        public const byte img_dual = 22;

        public const byte img_alow = 13;

        public const byte img_ahigh = 14;

        public const byte img_delay_on = 13;

        public const byte img_delay_off = 14;

        public const string name_32 = "MCS-32";

        public const string name_16 = "MCS-16";

        public const string name_8 = "MCS-8";

        public const string name_H16 = "MCS-H16";

        /// <summary>
        /// The controller types, numbered as the slave type records store them.
        /// </summary>
        public enum mcs_device { MCS32, MCS16, MCS8, MCSH16, INVALID }

        public mcsTreeNode Node;

        public string[] btn_names;

        /// <summary>
        /// Static, so one flag array is shared by every McsDevice instance.
        /// </summary>
        public static mcsflag[] mcsflags;

        public mcs_lbc[] LbcModules;

        public mcs_io DigitalIo;

        public mcs_io[] SerialIo;

        public mcs_handset_btn[] HandsetButtons;

        public mcsTreeNode opt485;

        public mcs_input_select rs485_Illum;

        public mcs_input_select rs485_RunStat;

        public mcs_input_select rs485_Combo_Change;

        public mcs_boolean rs485_Type;

        public mcs_can_handset[] can_hs;

        public mcs_sfunc[] sfuncs;

        public ElbcChannel ExtendedLbc;

        public mcs_name progname;

        public mcs_warn[] warn;

        public mcs_audio[] AudioTriggers;

        public mcs_audio[] ExternalAudio;

        public mcs_stream tx_stream;

        public SoftRemoteControl DataTerminal;

        public FanChannel[] Fans;

        public mcs_and[] AndLogic;

        public OrGate[] OrLogic;

        public mcs_car_can car_can;

        public mcs_modbus modbus;

        public mcs_grp_btn[] GroupButtons;

        public mcs_siren siren;

        public mcs_split split;

        public mcs_system system;

        public mcs_runlock runlock;

        public mcs_arrow arrow;

        public mcs_gateway gateway;

        public mcs_battmon battmon;

        public mcs_tamper tamper;

        public mcs_saloon saloon;

        public mcs_opti opti;

        public nordatec.mcs_flash FlashMemory;

        private FileStream mcs_file;

        public List<eHex.firmHistItem> mcsHist;

        public byte[] mcs32_update_flash;

        public byte[] mcs16_update_flash;

        public byte[] mcs8_update_flash;

        public byte[] mcsh16_update_flash;

        public void_func rvn_update;

        public mcs_data mcsd;
        public canlib.can_library canlib;
        public func_const OutputFuncs;
        public byte[] rvn_data;
        
        /// <summary>
        /// These static delegate lists are shared by all instances, while lstSum, lstClr, lstInp
        /// and the other lists below belong to each device.
        /// </summary>
        public static List<void_func> lst_Refresh;

        public static List<rtb_func> lst_Summary;

        public static List<void_func> lst_Clear;

        public static List<void_func> lst_Inputs;
        public List<rtb_func> lstSum;
        public List<void_func> lstClr;
        public List<void_func> lstInp;
        public List<void_func> lstPop;
        public List<del_write_set> lstWriteSet;
        public List<del_read_set> lstReadSet;
        private mcsTreeNode mcs_node;

        private mcsTreeNode handset_node;

        private mcsTreeNode hs_legacy_node;

        private mcsTreeNode tn_hs_can;

        private mcsTreeNode tn_hs_can_dis;

        private mcsTreeNode group_node;

        private mcsTreeNode group_node_dis;

        private mcsTreeNode modules_node;

        private mcsTreeNode ext_can;

        private mcsTreeNode exp_node_dis;

        private mcsTreeNode lbc_node;

        private mcsTreeNode lbc_node_dis;

        private mcsTreeNode sfunc_node;

        private mcsTreeNode sfunc_node_dis;

        private mcsTreeNode aud_node;

        private mcsTreeNode aud_int_node;

        private mcsTreeNode aud_int_node_dis;

        private mcsTreeNode aud_ext_node;

        private mcsTreeNode aud_ext_node_dis;

        private mcsTreeNode fan_node;

        private mcsTreeNode fan_node_dis;

        private mcsTreeNode or_node;

        private mcsTreeNode or_node_dis;

        private mcsTreeNode and_node;

        private mcsTreeNode and_node_dis;

        private TreeViewFast externalTree;

        private long startTicks;

        private long elapsedTicks;

        /// <summary>
        /// Low byte of the record value. For 0x1234 this returns 0x34.
        /// </summary>
        private static byte byte0(nordatec.mcs_rec value)
        {
            return (byte) value;
        }

        /// <summary>
        /// High byte, taken by casting to ushort and shifting right 8. For 0x1234 this returns
        /// 0x12.
        /// </summary>
        private static byte byte1(nordatec.mcs_rec value)
        {
            return (byte) ((ushort) value >> 8);
        }

        private static byte byte0(ushort value)
        {
            return (byte) value;
        }

        private static byte byte1(ushort value)
        {
            return (byte) (value >> 8);
        }

        public static void ts_text(Button btn, string Text)
        {
            // Invoke blocks until the UI thread has set the text, so the caller sees the change as
            // done when this returns.
            if (btn.InvokeRequired)
            {
                btn.Invoke(
                    (MethodInvoker) (() => { btn.Text = Text; }));
                return;
            }

            btn.Text = Text;
        }

        public static void node_ins(mcsTreeNode Parent, mcsTreeNode Child, int index)
        {
            // A node with no parent is inserted at index, marshalled to the UI thread if needed.
            // Insert throws if index is greater than Parent's node count.
            if (Child.Parent == null)
            {
                if (Parent.TreeView.InvokeRequired)
                {
                    Parent.TreeView.Invoke(
                        (MethodInvoker) (() => { Parent.Nodes.Insert(index, Child); }));
                    return;
                }

                Parent.Nodes.Insert(index, Child);
                return;
            }

            // An attached node is moved only when its position differs: it is removed and
            // reinserted at index under Parent. This move runs directly on the calling thread,
            // with no Invoke.
            if (Child.Index != index)
            {
                Child.Remove();
                Parent.Nodes.Insert(index, Child);
            }
        }

        public static void node_add(mcsTreeNode Parent, mcsTreeNode Child)
        {
            // Adds nothing when Child is already attached, when Parent is null, or when Parent is
            // not yet in a tree view. In those cases the call silently has no effect.
            if (Child.Parent == null && Parent != null && !(Parent.TreeView == null))
            {
                if (Parent.TreeView.InvokeRequired)
                {
                    Parent.TreeView.Invoke(
                        (MethodInvoker) (() => { Parent.Nodes.Add(Child); }));
                    return;
                }

                Parent.Nodes.Add(Child);
            }
        }

        private static void SetNodeText(mcsTreeNode aNode, string safe_text)
        {
            // Reading Handle forces the tree view's window handle to be created before the node is
            // changed.
            _ = aNode.TreeView.Handle;
            aNode.Text = safe_text.Replace('\u0015', ' ');
            if (safe_text.Contains('\u0015'))
            {
                aNode.ForeColor = Color.Red;
                return;
            }

            aNode.ForeColor = Color.Black;
        }

        private static void safe_node_text(mcsTreeNode aNode, string safe_text)
        {
            if (aNode.TreeView != null)
            {
                if (aNode.TreeView.InvokeRequired)
                {
                    aNode.TreeView.Invoke((MethodInvoker) delegate { SetNodeText(aNode, safe_text); });
                    return;
                }

                SetNodeText(aNode, safe_text);
                return;
            }

            // A node not yet in a tree view has no control to marshal to, so the same text and
            // colour rule is applied directly.
            aNode.Text = safe_text.Replace('\u0015', ' ');
            if (safe_text.Contains('\u0015'))
            {
                aNode.ForeColor = Color.Red;
                return;
            }

            aNode.ForeColor = Color.Black;
        }

        private static void safe_node_imageset(mcsTreeNode aNode, byte img_index)
        {
            if (aNode.TreeView != null)
            {
                if (aNode.TreeView.InvokeRequired)
                {
                    // The two indexes are set in two separate blocking Invoke calls.
                    aNode.TreeView.Invoke(
                        (MethodInvoker) (() => { aNode.ImageIndex = img_index; }));
                    aNode.TreeView.Invoke((MethodInvoker) (() => { aNode.SelectedImageIndex = img_index; }));
                    return;
                }

                // For a node with no tree view nothing is changed, unlike safe_node_text.
                aNode.ImageIndex = img_index;
                aNode.SelectedImageIndex = img_index;
            }
        }

        /// <summary>
        /// Converts the file to 16 kHz, 16-bit mono PCM and writes the result to a new temporary
        /// file, returning its path. It returns null when the file does not exist. The caller owns
        /// the temporary file and must delete it.
        /// </summary>
        private static string tmpSameSnd(string filename)
        {
            if (File.Exists(filename))
            {
                using (var reader = new WaveFileReader(filename))
                {
                    using (var stream = new WaveFormatConversionStream(
                        new WaveFormat(16000, 16, 1), reader))
                    {
                        string tempFileName = Path.GetTempFileName();
                        WaveFileWriter.CreateWaveFile(tempFileName, stream);
                        return tempFileName;
                    }
                }
            }

            return null;
        }

        public static void Concatenate(string outputFile, IEnumerable<string> sourceFiles)
        {
            byte[] buffer = new byte[1024];
            WaveFileWriter waveFileWriter = null;
            try
            {
                // Each source is first converted by tmpSameSnd, so all inputs share one format.
                // The output file takes the format of the first converted file, and each later
                // file's format is compared against it.
                foreach (string filename in sourceFiles)
                {
                    string converted = tmpSameSnd(filename);
                    using (var wr = new WaveFileReader(converted))
                    {
                        if (waveFileWriter == null)
                            waveFileWriter = new WaveFileWriter(outputFile, wr.WaveFormat);
                        else if (!wr.WaveFormat.Equals(waveFileWriter.WaveFormat))
                            throw new InvalidOperationException(
                                "Can't concatenate WAV Files that don't share the same format");

                        int read;
                        // Audio is copied in 1024-byte chunks until Read returns 0 at the end of
                        // the file.
                        while ((read = wr.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            waveFileWriter.Write(buffer, 0, read);
                        }
                    }
                    // The temporary converted copy is deleted once its data has been appended.
                    File.Delete(converted);
                }
            }
            finally
            {
                // Disposing the writer finalises the WAV header sizes. This runs even if an
                // exception stops the loop, and is skipped when no source was opened.
                waveFileWriter?.Dispose();
            }
        }


        /// <summary>
        /// Copies the user name, the mode, the colour and dim of the off, on, alt1 and alt2 states,
        /// and the indicator input bits. btn_pos, long_pos and dbl_pos are not copied, so each slot
        /// keeps its own input positions. That is why inpSelSwap must retarget references
        /// afterwards.
        /// </summary>
        private void canBtnCopy(mcs_can_btn in_btn, mcs_can_btn out_btn)
        {
            out_btn.info.userName = in_btn.info.userName;
            out_btn.mode8 = in_btn.mode8;
            out_btn.off_state.Colour = in_btn.off_state.Colour;
            out_btn.off_state.Dim = in_btn.off_state.Dim;
            out_btn.on_state.Colour = in_btn.on_state.Colour;
            out_btn.on_state.Dim = in_btn.on_state.Dim;
            out_btn.indOn.InputBit = in_btn.indOn.InputBit;
            out_btn.alt1.Colour = in_btn.alt1.Colour;
            out_btn.alt1.Dim = in_btn.alt1.Dim;
            out_btn.ind1.InputBit = in_btn.ind1.InputBit;

            out_btn.alt2.Colour = in_btn.alt2.Colour;
            out_btn.alt2.Dim = in_btn.alt2.Dim;
            out_btn.ind2.InputBit = in_btn.ind2.InputBit;
        }

        public string comboSwap(byte hs_a, byte btn_a, byte hs_b, byte btn_b)
        {
            for (int i = 0; i < GroupButtons.Length; i++)
            {
                for (int j = 0; j < GroupButtons[i].states.Length; j++)
                {
                    // Both bits are read before either is cleared, so the exchange also works when
                    // hs_a equals hs_b. Example: with hs_a=0, btn_a=2, hs_b=1, btn_b=5,
                    // hs_group[0]=0x04 and hs_group[1]=0, the result is hs_group[0]=0 and
                    // hs_group[1]=0x20.
                    bool a_set = (GroupButtons[i].states[j].hs_group[hs_a] & 1 << (btn_a & 31)) > 0;
                    bool b_set = (GroupButtons[i].states[j].hs_group[hs_b] & 1 << (btn_b & 31)) > 0;
                    GroupButtons[i].states[j].hs_group[hs_a] &= (ushort) ~(1 << (btn_a & 31));
                    GroupButtons[i].states[j].hs_group[hs_b] &= (ushort) ~(1 << (btn_b & 31));
                    if (a_set)
                    {
                        GroupButtons[i].states[j].hs_group[hs_b] |= (ushort) (1 << (btn_b & 31));
                    }

                    if (b_set)
                    {
                        GroupButtons[i].states[j].hs_group[hs_a] |= (ushort) (1 << (btn_a & 31));
                    }
                }
            }

            // Always returns an empty string.
            return "";
        }

        public string inpSelSwap(byte hs_a, byte btn_a, byte hs_b, byte btn_b)
        {
            string text = "";
            var list = new List<mcs_input_select>();
            var list2 = new List<mcs_input_select>();
            var list3 = new List<mcs_input_select>();
            var list4 = new List<mcs_input_select>();
            var list5 = new List<mcs_input_select>();
            var list6 = new List<mcs_input_select>();
            // Button A's three input positions and button B's three positions are captured before
            // any selection is changed, so the new targets come from the original values.
            mcs_bit btn_pos = can_hs[hs_a].btns[btn_a].btn_pos;
            mcs_bit long_pos = can_hs[hs_a].btns[btn_a].long_pos;
            mcs_bit dbl_pos = can_hs[hs_a].btns[btn_a].dbl_pos;
            mcs_bit btn_pos2 = can_hs[hs_b].btns[btn_b].btn_pos;
            mcs_bit long_pos2 = can_hs[hs_b].btns[btn_b].long_pos;
            mcs_bit dbl_pos2 = can_hs[hs_b].btns[btn_b].dbl_pos;
            // Matches are collected into six lists before anything is reassigned. Otherwise a
            // selection moved from A to B could match B's position in a later test and be moved
            // back. A selection whose bit equals several positions is added to several lists.
            foreach (mcs_input_select item in mcsd.inp_selects)
            {
                if (item.InputBit == can_hs[hs_a].btns[btn_a].btn_pos)
                {
                    list.Add(item);
                }

                if (item.InputBit == can_hs[hs_a].btns[btn_a].long_pos)
                {
                    list2.Add(item);
                }

                if (item.InputBit == can_hs[hs_a].btns[btn_a].dbl_pos)
                {
                    list3.Add(item);
                }

                if (item.InputBit == can_hs[hs_b].btns[btn_b].btn_pos)
                {
                    list4.Add(item);
                }

                if (item.InputBit == can_hs[hs_b].btns[btn_b].long_pos)
                {
                    list5.Add(item);
                }

                if (item.InputBit == can_hs[hs_b].btns[btn_b].dbl_pos)
                {
                    list6.Add(item);
                }
            }

            // Each retarget appends a "\n <Desc> changed from <old> to <new>" line to the returned
            // text.
            foreach (mcs_input_select item2 in list)
            {
                text = text + "\n " + item2.Desc + " changed from " + item2.InputBit;
                item2.InputBit = btn_pos2;
                text = text + " to " + item2.InputBit;
            }

            foreach (mcs_input_select item3 in list2)
            {
                text = text + "\n " + item3.Desc + " changed from " + item3.InputBit;
                item3.InputBit = long_pos2;
                text = text + " to " + item3.InputBit;
            }

            foreach (mcs_input_select item4 in list3)
            {
                text = text + "\n " + item4.Desc + " changed from " + item4.InputBit;
                item4.InputBit = dbl_pos2;
                text = text + " to " + item4.InputBit;
            }

            foreach (mcs_input_select item5 in list4)
            {
                text = text + "\n " + item5.Desc + " changed from " + item5.InputBit;
                item5.InputBit = btn_pos;
                text = text + " to " + item5.InputBit;
            }

            foreach (mcs_input_select item6 in list5)
            {
                text = text + "\n " + item6.Desc + " changed from " + item6.InputBit;
                item6.InputBit = long_pos;
                text = text + " to " + item6.InputBit;
            }

            foreach (mcs_input_select item7 in list6)
            {
                text = text + "\n " + item7.Desc + " changed from " + item7.InputBit;
                item7.InputBit = dbl_pos;
                text = text + " to " + item7.InputBit;
            }

            return text;
        }

        public void swap_button(byte hs_a, byte btn_a, byte hs_b, byte btn_b)
        {
            // Temporary button that holds A's settings during the three-way copy: A to temporary,
            // B to A, then temporary to B.
            var src_btn = new mcs_can_btn(null, 0, 0, 0, 0, 0, "", ChangeOptions.AllowChange, 0, 0, null, null, null, null);
            canBtnCopy(can_hs[hs_a].btns[btn_a], src_btn);
            canBtnCopy(can_hs[hs_b].btns[btn_b], can_hs[hs_a].btns[btn_a]);
            canBtnCopy(src_btn, can_hs[hs_b].btns[btn_b]);

            // Both buttons' nodes and views are refreshed after the copy and before their input
            // references and combo bits are swapped.
            can_hs[hs_a].btns[btn_a].update_node();
            can_hs[hs_a].btns[btn_a].populate();
            can_hs[hs_b].btns[btn_b].update_node();
            can_hs[hs_b].btns[btn_b].populate();

            // The change text returned by inpSelSwap is not used here.
            inpSelSwap(hs_a, btn_a, hs_b, btn_b);
            comboSwap(hs_a, btn_a, hs_b, btn_b);
        }

        public static void rtb_add(RichTextBox rtb, string text, Color col, string Font, FontStyle Style, int Size)
        {
            // The text is appended first, and then just that new text is selected so that the
            // colour and font apply only to it. Size becomes the font's size in points, and Font
            // is the family name.
            rtb.AppendText(text);
            rtb.SelectionStart = rtb.TextLength - text.Length;
            rtb.SelectionLength = text.Length;
            rtb.SelectionColor = col;
            rtb.SelectionFont = new Font(Font, Size, Style);
        }

        public static bool renameNode(mcsTreeNode aNode, node_info nodeInfo)
        {
            var rectangle = aNode.Bounds;
            // The dialog is placed 10 pixels to the right of the node's bounds, offset by the
            // active form's position. With no active form it is placed at (10, 10).
            rectangle.X += rectangle.Width + 10;
            var frm_edit = new frm_edit();
            // A mask of 32 'a' characters accepts up to 32 optional alphanumeric characters, and
            // the space prompt makes empty positions look blank.
            frm_edit.maskedTextBox1.Mask = new string('a', 32);
            string text = nodeInfo.userName.TrimEnd(' ');
            frm_edit.maskedTextBox1.Text = text;
            frm_edit.maskedTextBox1.PromptChar = ' ';
            if (Form.ActiveForm != null)
            {
                frm_edit.Left = rectangle.X + Form.ActiveForm.Left;
                frm_edit.Top = rectangle.Y + Form.ActiveForm.Top;
            }
            else
            {
                frm_edit.Left = 10;
                frm_edit.Top = 10;
            }

            frm_edit.Text = "Edit Description for " + nodeInfo.defaultName.TrimEnd(' ');
            frm_edit.ShowDialog();
            // userName is overwritten only when OK was pressed, and the method returns true only
            // in that case. The form is disposed on both paths.
            if (frm_edit.ok_pressed)
            {
                nodeInfo.userName = frm_edit.maskedTextBox1.Text;
                frm_edit.Dispose();
                return true;
            }

            frm_edit.Dispose();
            return false;
        }

        private bool DefaultEnabled()
        {
            return false;
        }

        private string dflt_str()
        {
            return string.Empty;
        }

        private string[] read_common_btn_names()
        {
            try
            {
                // The file is looked for at Files/etc/typical_btns.json under the executable's
                // directory.
                string text = Path.Combine(
                    Path.GetDirectoryName(Application.ExecutablePath), "Files", "etc", "typical_btns.json");
                if (File.Exists(text))
                {
                    string value = File.ReadAllText(text);
                    JsonConvert.DeserializeObject(value);
                    // The "buttons" array is read as strings and sorted with the default string
                    // comparer. A missing file returns null. Invalid JSON or a missing "buttons"
                    // token throws, and the catch below turns that into null as well.
                    string[] array = JObject.Parse(value).SelectToken("buttons").ToObject<string[]>();
                    Array.Sort(array);
                    return array;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
