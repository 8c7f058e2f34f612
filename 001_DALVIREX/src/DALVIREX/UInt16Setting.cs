/*
 * Holds one unsigned 16-bit setting as a tree node whose text shows the description, the value and
 * its units, and lets a right-click open an edit dialog that checks and stores a new value. The
 * constructor picks one of three handlers for the node's Click, and update_desc later compares
 * Click against those same handlers to choose the display: five raw digits, the value divided by
 * 1000, or the value divided by 10. Each write to Limit, units or Desc rebuilds the node text. The
 * handlers store through Limit, so an accepted edit refreshes the display. Node must exist before
 * any of those setters run.
 */
using System;
using System.Windows.Forms;

namespace DALVIREX
{
    partial class McsDevice
    {
        /// <summary>
        /// This represents a class of object that when clicked on brings up a dialog box to edit
        /// and apply a value for a parameter.
        /// </summary>
        public class UInt16Setting
        {
            /// <summary>
            /// The stored raw value. The scaled edit types show and edit it divided by 10 or 1000,
            /// but it is always kept as a whole ushort.
            /// </summary>
            private ushort _limit;
            private string _units;
            private string _desc;
            /// <summary>
            /// Inclusive bounds that the edit dialogs check a new value against; the constructor
            /// does not check the default against them.
            /// </summary>
            private ushort min_range;
            private ushort max_range;
            private ushort default_val;


            /// <summary>
            /// Public node owned by this setting. Its Click delegate also records which edit type
            /// was chosen, and update_desc reads it back.
            /// </summary>
            public mcsTreeNode Node;

            public ushort Limit
            {
                get { return this._limit; }
                set
                {
                    this._limit = value;
                    // Setting Limit directly does not check min_range or max_range; only the edit
                    // handlers and MaxRange apply bounds.
                    update_desc();
                }
            }

            /// <summary>A text string for the measurement type/units of the measurement</summary>
            public string units
            {
                get { return this._units; }
                set
                {
                    this._units = value;
                    update_desc();
                }
            }
            /// <summary>The description text associated with node </summary>
            public string Desc
            {
                get { return this._desc; }
                set
                {
                    this._desc = value;
                    this.update_desc();
                }
            }

            /// <summary>
            /// Picks the text format by delegate equality. A delegate equals a method group only
            /// for the same method on the same target, so only this object's own handlers match. If
            /// Click is none of the three, the node text is left unchanged. For _limit 42 the plain
            /// form gives "Desc: 00042 units".
            /// </summary>
            private void update_desc()
            {
                if (Node.Click == edit_norm_handler)
                {
                    safe_node_text(Node, _desc + ": " + _limit.ToString("00000") + " " + units);
                    return;
                }
                if (Node.Click == edit_millix_handler)
                {
                    // Millix example: _limit 1500 is shown as 01.5, and 65535 as 65.5.
                    float limit = _limit;
                    limit = limit / 1000;

                    safe_node_text(Node, _desc + ": " + limit.ToString("00.0") + " " + units);
                    return;
                }
                if (Node.Click == edit_deci_handler)
                {
                    // Deci example: _limit 125 is shown as 12.5.
                    float limit = _limit;
                    limit = limit / 10;

                    safe_node_text(Node, _desc + ": " + limit.ToString("00.0") + " " + units);
                    return;
                }

            }
            public ushort MaxRange
            {
                // Write-only. Lowering the maximum below the current value pulls Limit down to it,
                // which also refreshes the text. Raising it leaves Limit alone, and min_range is
                // not consulted.
                set { max_range = value; if (Limit > max_range) { Limit = max_range; } }
            }


            /// <summary>
            /// Create a basic U16 control.
            /// </summary>
            /// <param name="Description">The description text that is displayed next to the value.</param>
            /// <param name="Range_Min">Minimum UINT16 value.</param>
            /// <param name="Range_Max">Maximum UINT16 value.</param>
            /// <param name="Units">Units that the value relates to.  Arbitrary text.</param>
            /// <param name="Default_Value">Startup default.</param>
            /// <param name="EditType">Which of the edit dialog types will be seleceted when the item is clicked on/</param>
            /// <param name="PosIndex">Editable node prioritisation (0=default) - allows VIPs to float up to top</param>
            public UInt16Setting(string Description, ushort Range_Min, ushort Range_Max, string Units, ushort Default_Value, u16_edit EditType, int PosIndex)
            {
                // The default is written through the field, so no text update runs before Node
                // exists.
                default_val = Default_Value;
                this._limit = default_val;
                min_range = Range_Min;
                max_range = Range_Max;
                this._units = Units;
                // Created without a click handler; the switch below supplies one, and Click must
                // be set before update_desc runs or no value is shown.
                Node = new mcsTreeNode(null, null, PosIndex);

                // An EditType outside these three cases leaves Click as created. The node then
                // keeps only the bare description set below.
                switch (EditType)
                {
                    case u16_edit.millix:
                        Node.Click = edit_millix_handler;
                        break;
                    case u16_edit.deci:
                        Node.Click = edit_deci_handler;
                        break;
                    case u16_edit.norm:
                        Node.Click = edit_norm_handler;
                        break;
                }

                // The Desc setter already calls update_desc, which relies on Click having been set
                // above to choose the format.
                Desc = Description;
                Node.ImageIndex = 13;
                Node.SelectedImageIndex = 13;
                // This replaces the text the Desc setter just wrote with the bare description, so
                // the update_desc call that follows restores the value and units. The bare text
                // stays only when no edit type matched.
                Node.Text = Desc;
                update_desc();
            }


            #region edit_handlers
            private void edit_norm_handler(Object sender, TreeNodeMouseClickEventArgs e)
            {
                // Only a right-click opens the dialog; other buttons do nothing.
                if (e.Button == MouseButtons.Right)
                {
                    frm_edit edt = new frm_edit();
                    // Five-digit mask with the current value zero-padded, e.g. 42 shows as 00042,
                    // so the entry is plain digits.
                    edt.maskedTextBox1.Mask = "00000";
                    edt.maskedTextBox1.PromptChar = '_';
                    edt.maskedTextBox1.Text = Limit.ToString("00000");
                    edt.edt_type = 0;

                    System.Drawing.Rectangle bounds = Node.Bounds;
                    bounds.X += bounds.Width + 10;
                    // The dialog opens 10 px to the right of the node, offset by the active form's
                    // position when a form is active.
                    edt.Left = bounds.X + (Form.ActiveForm?.Left ?? 0);
                    edt.Top = bounds.Y + (Form.ActiveForm?.Top ?? 0);

                    edt.ShowDialog();
                    if (edt.ok_pressed)
                    {
                        ushort val = 0;
                        try
                        {
                            // Any conversion failure, including a number above 65535 such as
                            // 70000, lands in the catch. The catch disposes the dialog and leaves
                            // Limit unchanged.
                            val = Convert.ToUInt16(edt.maskedTextBox1.Text);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Input data is not a sequence of digits, or range invalid (0-65535)");
                            edt.Dispose();
                            return;
                        }
                        // Both bounds are inclusive. An out-of-range value is reported, and Limit
                        // keeps its old value.
                        if ((val >= min_range) && (val <= max_range))
                        {
                            Limit = val;
                        }
                        else
                        {
                            MessageBox.Show("Invalid Value: Range is " + min_range.ToString() + " to " + max_range.ToString());
                        }
                    }
                    // The dialog is disposed on every path out of this branch, including the early
                    // return above.
                    edt.Dispose();
                }
            }

            private void edit_deci_handler(Object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    frm_edit edt = new frm_edit();
                    // Two digits, a point and one digit, so the largest entry is 99.9, a raw value
                    // of 999.
                    edt.maskedTextBox1.Mask = "00.0";
                    edt.maskedTextBox1.PromptChar = '_';
                    float val = Limit;
                    val = val / 10.0f;
                    string mtext = val.ToString("00.0");
                    edt.maskedTextBox1.Text = mtext;
                    edt.edt_type = 0;
                    System.Drawing.Rectangle bounds = Node.Bounds;
                    bounds.X += bounds.Width + 10;
                    edt.Left = bounds.X + (Form.ActiveForm?.Left ?? 0);
                    edt.Top = bounds.Y + (Form.ActiveForm?.Top ?? 0);


                    edt.ShowDialog();
                    if (edt.ok_pressed)
                    {
                        float fval = 0;
                        try
                        {
                            fval = Convert.ToSingle(edt.maskedTextBox1.Text);
                        }
                        catch (FormatException)
                        {
                            MessageBox.Show("Input data is not a sequence of digits.");
                            edt.Dispose();
                            return;
                        }
                        // The entry is scaled back and truncated, so 12.5 gives 125. Math.Abs
                        // makes any negative product positive before the cast.
                        ushort newVal = (ushort)Math.Abs(fval * 10);
                        if ((newVal >= min_range) && (newVal <= max_range))
                        {
                            Limit = newVal;
                        }
                        else
                        {
                            MessageBox.Show("Invalid Range");
                        }
                    }
                    edt.Dispose();
                }
            }


            private void edit_millix_handler(Object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    frm_edit edt = new frm_edit();
                    // Same two-digit, one-decimal mask as the deci editor, so only tenths of a
                    // thousand can be entered. A raw value of 1234 is shown as 01.2, and
                    // confirming it unchanged stores 1200.
                    edt.maskedTextBox1.Mask = "00.0";
                    edt.maskedTextBox1.PromptChar = '_';
                    float val = Limit;
                    val = val / 1000.0f;
                    string mtext = val.ToString("00.0");
                    edt.maskedTextBox1.Text = mtext;
                    edt.edt_type = 0;
                    System.Drawing.Rectangle bounds = Node.Bounds;
                    bounds.X += bounds.Width + 10;
                    edt.Left = bounds.X + (Form.ActiveForm?.Left ?? 0);
                    edt.Top = bounds.Y + (Form.ActiveForm?.Top ?? 0);

                    edt.ShowDialog();
                    if (edt.ok_pressed)
                    {
                        float fval = 0;
                        try
                        {
                            fval = Convert.ToSingle(edt.maskedTextBox1.Text);
                        }
                        catch (FormatException)
                        {
                            MessageBox.Show("Input data is not a sequence of digits.");
                            edt.Dispose();
                            return;
                        }
                        // The entry is scaled by 1000 and truncated, e.g. 12.5 becomes 12500.
                        uint newVal = (uint)Math.Abs(fval * 1000);
                        // Kept as uint so an entry such as 99.9 gives 99900 and fails the range
                        // check instead of wrapping. It is narrowed to ushort only once it is
                        // within max_range.
                        if ((newVal >= min_range) && (newVal <= max_range))
                        {
                            Limit = (ushort)newVal;
                        }
                        else
                        {
                            MessageBox.Show("Invalid Range");
                        }
                    }
                    edt.Dispose();
                }
            }
            #endregion

            /// <summary>
            /// Adds yourself to a parent node
            /// </summary>
            /// <param name="ParentNode">Node to add this value to as a child.</param>
            public void add_to_parent(mcsTreeNode ParentNode)
            {
                // Attaches this setting's node as a child of ParentNode.
                ParentNode.Nodes.Add(Node);
            }
            /// <summary>
            /// Adds the empty node to yourself as a child
            /// </summary>
            /// <param name="ChildNode">Child node to add to this node.</param>
            public void add_child(mcsTreeNode ChildNode)
            {
                Node.Nodes.Add(ChildNode);
            }



        }
    }
}
