using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using RichTextBoxLinks;
using System;
using RTF;

namespace DALVIREX
{
    /// <summary>
    /// Warnings and error codes for MCS
    /// </summary>
    class edit_warn
    {
        // Error codes and messages
        public static err_code[] errs =
        {
            new err_code() { Id = err_id.invalid, Header = "Invalid Error Code", msg = "Invalid Error Code." },
            new err_code() { Id = err_id.andGateAlwaysOff, Header = "A Logic AND Gate input set to ''Always Off''", msg = "Setting an AND gate input to ''Always Off'' will cause the output of the AND gate to always be off too. If you don't need to use the input, set it too ''Always On''." },
            new err_code() { Id = err_id.orGateAlwaysOn, Header = "A Logic OR Gate input set to ''Always On''", msg = "Setting an OR gate input to ''Always On'' will cause the output of the OR gate to always be on too. If you don't need to use the input, set it too ''Always Off''."},
            new err_code() { Id = err_id.isRefNeedsEnable, Header = "An item is used, but is disabled", msg = "An item (input/output/module/etc.) has been used in the configuration, but is disabled. \nConsider enabling?" },
            new err_code() { Id = err_id.notRefNeedsDisable, Header = "An item is not used, but is enabled", msg = "An item (input/output/module/etc.) has been enabled, but has not been referenced anywhere in the rest of the configuration. \nThis can consume resources, and potentially slow down the system, or consume more power. \nConsider disabling?" },
        };

        /// <summary>
        /// Error code
        /// </summary>
        public struct err_code
        {
            /// <summary>
            /// Unique Id
            /// </summary>
            public err_id Id;
            /// <summary>
            /// Title
            /// </summary>
            public string Header;
            /// <summary>
            /// Message
            /// </summary>
            public string msg;
        }

        /// <summary>
        /// Codes are shown as "#1001" and so on and are used in "ER" link data. 0 marks a lookup
        /// miss and is never written to the list.
        /// </summary>
        public enum err_id
        {
            invalid = 0,
            andGateAlwaysOff = 1001,
            orGateAlwaysOn = 1002,
            isRefNeedsEnable = 1003,
            notRefNeedsDisable = 1004,
        }
        RichTextBoxEx rtbwarn;
        /// <summary>
        /// List of error codes
        /// </summary>
        public List<err_code> errlist;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="WarningsRTB">The rich text box</param>
        public edit_warn(RichTextBoxEx WarningsRTB)
        {
            rtbwarn = WarningsRTB;
            errlist = new List<err_code>();
        }

        /// <summary>
        /// Start a new list
        /// </summary>
        /// <param name="Title">Title to display in list</param>
        public void startNew(String Title)
        {
            // Clearing errlist and replacing the whole Rtf below restarts both the visible list
            // and the advice section.
            errlist.Clear();
            RTFBuilder builder = new RTFBuilder();
            builder.Reset();
            builder.AppendPara();
            builder.FontStyle(FontStyle.Bold).Alignment(StringAlignment.Center).AppendLine(Title);
            builder.AppendPara();
            builder.AppendPara();
            builder.Reset();
            builder.ForeColor(KnownColor.Black);
            builder.BackColor(KnownColor.White);
            string newHeader = builder.ToString();
            // Assigning Rtf replaces everything previously in the box.
            rtbwarn.Rtf = newHeader;
        }

        /// <summary>
        /// Add a reference to a given MCSnode
        /// </summary>
        /// <param name="info">The node</param>
        public void new_node_ref(node_info info)
        {
            rtbwarn.AppendText("\n");
            node_ref(info);
        }

        /// <summary>
        /// Add the error details to the list
        /// </summary>
        public void addErrorList()
        {
            // The advice section is written only if a code was referenced since startNew. Each
            // code appears once, in order of first use.
            if (errlist.Count > 0)
            {
                rtb_add("\n\n\n____________________________________________________________________________________\n\n", System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Bold, 9);
                foreach (err_code code in errlist)
                {
                    rtb_add("\n#" + (int)code.Id + " " + code.Header, System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Bold, 9);
                    rtb_add("\n" + code.msg + "\n", System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Regular, 8);
                }
            }
        }

        /// <summary>
        /// Add the text to the list
        /// </summary>
        /// <param name="text">The text to add</param>
        /// <param name="col">The text colour</param>
        /// <param name="Font">The text font</param>
        /// <param name="Style">The font style</param>
        /// <param name="Size">The text size</param>
        public void rtb_add(string text, System.Drawing.Color col, string Font, System.Drawing.FontStyle Style, int Size)
        {
            int length = rtbwarn.TextLength;

            rtbwarn.AppendText(text);
            int newLength = rtbwarn.TextLength;
            //Textbox may transform chars, so (end-start) != text.Length
            rtbwarn.Select(length, newLength - length);
            rtbwarn.SelectionColor = col;
            rtbwarn.SelectionFont = new System.Drawing.Font(Font, Size, Style);
            // Collapse the selection so the new text is not left selected.
            rtbwarn.SelectionLength = 0;
        }
        /// <summary>
        /// Add a node ref to the list
        /// </summary>
        /// <param name="info">The node</param>
        public void node_ref(node_info info)
        {
            try
            {
                // Link data is "ND" plus the node's LinkRef. If the link cannot be inserted, the
                // name is still shown as plain text.
                rtbwarn.InsertLink(info.fullName, "ND" + info.LinkRef.ToString());
            }
            catch (Exception)
            {
                rtbwarn.AppendText(info.fullName);
            }
        }

        /// <summary>
        /// Check if a flag is being used
        /// </summary>
        /// <param name="flag">The flag</param>
        /// <param name="inp_sel">A list of inputs to check</param>
        /// <returns>True if the flag is used by any of the inputs</returns>
        public bool isFlagUsed(mcs_bit flag, List<McsDevice.mcs_input_select> inp_sel)
        {
            // The top bit is masked off on both sides, so 0x8005 and 0x0005 count as the same
            // flag.
            mcs_bit freeFlag = (mcs_bit)((ushort)flag & 0x7FFF);
            bool found = false;

            for (int idx = 0; idx < inp_sel.Count && !found; idx++)
            {
                // Inputs whose tree node is no longer in a TreeView are skipped.
                if (inp_sel[idx].Node.TreeView != null && ((ushort)inp_sel[idx].InputBit & 0x7FFF) == (ushort)freeFlag)
                {
                    found = true;
                }
            }

            return found;
        }
        /// <summary>
        /// Add a reference header
        /// </summary>
        public void ref_header()
        {
            rtb_add("\tReferences: \n", System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Regular, 9);
        }
        /// <summary>
        /// Add the references to the list
        /// </summary>
        /// <param name="flag">The flag</param>
        /// <param name="inp_sel">A list of inputs to check</param>
        public void show_refs(mcs_bit flag, List<McsDevice.mcs_input_select> inp_sel)
        {
            // Writes the header by default.
            show_refs(flag, inp_sel, true);
        }

        /// <summary>
        /// Add the references to the list
        /// </summary>
        /// <param name="flag">The flag</param>
        /// <param name="inp_sel">A list of inputs to check</param>
        /// <param name="useHeader">Add a reference header</param>
        public void show_refs(mcs_bit flag, List<McsDevice.mcs_input_select> inp_sel, bool useHeader)
        {
            if (useHeader)
            {
                rtb_add("\n\tReferences:", System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Regular, 9);
            }
            // Same match rule as isFlagUsed. Each hit links the parent node's text with "IS" plus
            // the input's linkref, one per indented line.
            mcs_bit freeFlag = (mcs_bit)((ushort)flag & 0x7FFF);
            foreach (McsDevice.mcs_input_select sel in inp_sel)
            {
                if (sel.Node.TreeView != null && ((ushort)sel.InputBit & 0x7FFF) == (ushort)freeFlag)
                {
                    rtbwarn.AppendText("\n\t\t");
                    rtbwarn.InsertLink(sel.Node.Parent.Text, "IS" + sel.linkref.ToString());
                }
            }
        }

        /// <summary>
        /// Add a reference to an error code, and a given node
        /// </summary>
        /// <param name="code">The error code</param>
        /// <param name="info">The node</param>
        public void add_code_ref(err_id code, node_info info)
        {
            bool found = false;
            // Stays invalid (0) if code is not in errs, and the check below then writes nothing.
            err_code error = new err_code() { Id = err_id.invalid };

            for (int idx = 0; !found && idx < errs.Length; idx++)
            {
                if (errs[idx].Id == code)
                {
                    found = true;
                    error = errs[idx];
                }
            }
            if ((int)error.Id > 0)
            {
                found = false;
                // Record each code once, so addErrorList prints its advice once however many items
                // refer to it.
                for (int idx = 0; !found && idx < errlist.Count; idx++)
                {
                    if (errlist[idx].Id == code)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    errlist.Add(error);
                }
                rtbwarn.AppendText("\n\n");
                // If the code link cannot be inserted, the header and node reference are still
                // written.
                try
                {
                    rtbwarn.InsertLink("#" + (int)error.Id, "ER" + (int)error.Id);
                }
                catch
                {
                }
                rtb_add(" " + error.Header + ": ", System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Regular, 9);
                rtbwarn.AppendText(" ");
                node_ref(info);
            }
        }

        /// <summary>
        /// Add a reference to a given item
        /// </summary>
        /// <param name="code">The error code</param>
        /// <param name="text">The text</param>
        /// <param name="linkref">The link to the item</param>
        public void add_code_ref(err_id code, string text, uint linkref)
        {
            // Same lookup and de-duplication as the node overload, but the item is linked as "IS"
            // plus linkref. Here an exception from InsertLink is not caught.
            bool found = false;
            err_code error = new err_code() { Id = err_id.invalid };

            for (int idx = 0; !found && idx < errs.Length; idx++)
            {
                if (errs[idx].Id == code)
                {
                    found = true;
                    error = errs[idx];
                }
            }
            if ((int)error.Id > 0)
            {
                found = false;
                for (int idx = 0; !found && idx < errlist.Count; idx++)
                {
                    if (errlist[idx].Id == code)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    errlist.Add(error);
                }
                rtbwarn.AppendText("\n\n");
                rtbwarn.InsertLink("#" + (int)error.Id, "ER" + (int)error.Id);
                rtb_add(" " + error.Header + ": ", System.Drawing.Color.Black, "Tahoma", System.Drawing.FontStyle.Regular, 9);
                rtbwarn.AppendText(" ");
                rtbwarn.InsertLink(text, "IS" + linkref.ToString());
            }
        }
    }
}
