using OutFuncEd;
using System;
using System.Linq;
using System.Windows.Forms;

namespace DALVIREX
{
    partial class McsDevice
    {
        public partial class mcs_out_func
        {
            private func_const _funcList;

            // The text description of this node, shown by upd_desc().
            private string desc;

           
            private ushort _function;
            private ushort _func_param;
            private ushort _channel;

            private bool _allowPolarityEdit;
            /// <summary>
            /// Stored but not read anywhere in this class.
            /// </summary>
            private bool _allowPwmEdit;

            public mcsTreeNode Node;

            public string setting_text;

            public ushort Function
            {
                get { return this._function; }
                set
                {
                    if (this._function != value)
                    {
                        this._function = value;
                        this.upd_desc();
                    }
                }
            }

  
            private ushort FuncParam
            {
                get { return this._func_param; }
                set
                {
                    if (this._func_param != value)
                    {
                        this._func_param = value;
                        this.upd_desc();
                    }
                }
            }
            public ushort Channel
            {
                get { return this._channel; }
                set
                {
                    if (this._channel != value)
                    {
                        this._channel = value;
                        this.upd_desc();
                    }
                }
            }

            public bool AllowPolarityEdit
            {
                get { return _allowPolarityEdit; }
                set { _allowPolarityEdit = value; }
            }

            /// <summary>Create an OutFunc config item to associate with a given object.</summary>
            /// <param name="ParentNode">Parent node to attach this node to.</param>
            /// <param name="Description">The description (left field) to be placed in the user view window</param>
            /// <param name="AllowPolarityEdit">Follow the Postitive/Negative polarity choice of I/O.</param>
            /// <param name="AllowPwmEdit">Not used.</param>
            /// <param name="FuncList">Which set of options are available to select from this function.</param>
            public mcs_out_func(mcsTreeNode ParentNode, string Description, bool AllowPolarityEdit, bool AllowPwmEdit, func_const FuncList)
            {
                Node = new mcsTreeNode(click_handler, null, 0);
                Node.ImageIndex = img_function;
                Node.SelectedImageIndex = img_function;
                _allowPolarityEdit = AllowPolarityEdit;
                _allowPwmEdit = AllowPwmEdit;
                _funcList = FuncList;
                desc = Description;
                _func_param = 0;
                _channel = 0;
                // The fields start at 0 and Function is then set to 1 through the property, so the
                // change check passes and the text is drawn.
                _function = 0;
                this.Function = 1;

                ParentNode.Nodes.Add(Node);

            }

            /// <summary>
            /// Internal setter, called on various events to update the displayed field in the user view.
            /// </summary>
            private void upd_desc()
            {
                string function_desc = string.Empty;
                string param_desc = string.Empty;
                string channel_desc = string.Empty;

                try
                {
                    // Function and FuncParam are used as indexes into the function list. An index
                    // out of range is caught below and reported with a message box, and the node
                    // then keeps the previous setting_text.
                    function_desc = this._funcList.func_list[this.Function].name;
                    if (this._funcList.func_list[this.Function].opt_count > 0)
                    {
                        param_desc = " - " + this._funcList.func_list[this.Function].options[this.FuncParam];
                    }
                    // Only the low 4 bits of Channel choose the letter, e.g. 0x8002 gives 'C'. The
                    // letter is shown only when the function has more than one channel.
                    ushort ch = (ushort)(Channel & 0x0F);
                    if (this._funcList.func_list[this.Function].ch_count > 1)
                    {

                        channel_desc = " - " + ((char)('A' + ch));
                    }
                    setting_text = function_desc + param_desc + channel_desc;
                    // Bit 15 of Channel is the negative-switching flag. It is not shown for any
                    // setting whose text contains "Off".
                    if ((!setting_text.Contains("Off")) && ((Channel & 0x8000) > 0))
                        setting_text = setting_text + " (Negative Switching)";
                }
                catch (Exception e)
                {
                    MessageBox.Show("Err: " + e.Message);
                }

                safe_node_text(Node, desc + "         " + setting_text + " ");
            }


            /// <summary>Clear back to an idle condition.</summary>
            public void Clear(bool inv)
            {

                // The inv argument is not used. Channel, including its polarity bit, is left
                // unchanged.
                this.Function = 1;
                this.FuncParam = 0;
            }
            /// <summary>Convert this object to a C array.</summary>
            /// <param name="to_data">The array to convert to.</param>
            /// <param name="index">Starting index of the array segment.</param>
            public void to_array_v1(byte[] to_data, int index)
            {
                // Six bytes, little-endian: Function, FuncParam, then Channel, each 16 bits,
                // starting at index. The caller must leave index+5 within the array.
                to_data[index] = (byte)((this.Function & 0x00FF) >> 0);
                to_data[index + 1] = (byte)((this.Function & 0xFF00) >> 8);
                to_data[index + 2] = (byte)((this.FuncParam & 0x00FF) >> 0);
                to_data[index + 3] = (byte)((this.FuncParam & 0xFF00) >> 8);
                ushort temp = Channel;

                to_data[index + 4] = (byte)((temp & 0x00FF) >> 0);
                to_data[index + 5] = (byte)((temp & 0xFF00) >> 8);

            }

            /// <summary>Convert and internalise data from an existing C array.</summary>
            /// <param name="from_data">The array to convert from.</param>
            /// <param name="index">Starting index of the array </param>
            public void from_array_v1(byte[] from_data, int index)
            {
                // This mirrors to_array_v1. The fields are set together and the text redrawn
                // once, so a new Function is never looked up with the old FuncParam.
                this._function = (ushort)(from_data[index] + (from_data[index + 1] << 8));
                this._func_param = (ushort)(from_data[index + 2] + (from_data[index + 3] << 8));
                ushort temp = (ushort)(from_data[index + 4] + (from_data[index + 5] << 8));
                _channel = temp;
                this.upd_desc();

            }

        }

    }
}
