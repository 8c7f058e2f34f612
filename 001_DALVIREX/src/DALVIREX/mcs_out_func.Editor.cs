/*
 * Opens the output-function dialog on a right click and writes the edited function, option,
 * channel and polarity back through the property setters, which redraw the node's text.
 */
using OutFuncEd;
using System;

namespace DALVIREX
{
    public partial class McsDevice
    {
        public partial class mcs_out_func
        {
            void click_handler(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    funcEdParams inparams = new funcEdParams();
                    inparams.Func = (byte)Function;
                    inparams.Opt = (byte)FuncParam;
                    inparams.Channel = (byte)Channel;
                    inparams.Polarity = ((Channel & 0x8000) > 0) ? true:false;

                    OutFuncEd f = new OutFuncEd(_funcList, inparams, _allowPolarityEdit, _allowPwmEdit);
                    if (f.ShowDialog() == true)
                    {
                        Function = inparams.Func;
                        FuncParam = inparams.Opt;
                        // Channel keeps the polarity in bit 15 and the channel in the low bits.
                        // For example, 0x8003 goes to the dialog as channel 3 with Polarity true,
                        // and comes back as 0x0003 if Polarity is cleared.
                        UInt16 temp = inparams.Channel;
                        if(inparams.Polarity)
                        {
                            temp |= 0x8000;
                        }
                        else
                        {
                            temp &= 0x7FFF;
                        }
                        Channel = temp;
                    }
                }
            }
        }
    }
}
