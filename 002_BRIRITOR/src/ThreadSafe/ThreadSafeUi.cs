/*
 * Sets text and colours on WinForms controls from any thread. Each method checks InvokeRequired
 * and, when called off the UI thread, marshals the change through Invoke, which blocks until the
 * UI thread has run it; otherwise it sets the property directly. Colour setters also choose a
 * black or white foreground for contrast unless the caller supplies one.
 */
using System.Windows.Forms;

namespace ThreadSafe
{
    class ThreadSafeUi
    {
        /// <summary>
        /// The Label, CheckBox, Button and TextBox overloads share this pattern; only the control
        /// type differs.
        /// </summary>
        public static void SetText(Label lbl, string NewText)
        {
            if (lbl.InvokeRequired)
            {
                lbl.Invoke((MethodInvoker)delegate
                {
                    lbl.Text = NewText;
                });
            }
            else
            {
                lbl.Text = NewText;
            }
        }

        public static void SetText(CheckBox chk, string NewText)
        {
            if (chk.InvokeRequired)
            {
                chk.Invoke((MethodInvoker)delegate
                {
                    chk.Text = NewText;
                });
            }
            else
            {
                chk.Text = NewText;
            }
        }

        public static void SetText(Button btn, string NewText)
        {
            if (btn.InvokeRequired)
            {
                btn.Invoke((MethodInvoker)delegate
                {
                    btn.Text = NewText;
                });
            }
            else
            {
                btn.Text = NewText;
            }
        }

        public static void SetText(TextBox tb, string NewText)
        {
            if (tb.InvokeRequired)
            {
                tb.Invoke((MethodInvoker)delegate
                {
                    tb.Text = NewText;
                });
            }
            else
            {
                tb.Text = NewText;
            }
        }

        /// <summary>
        /// A ToolStripStatusLabel is not a Control, so the thread check and Invoke go through the
        /// ToolStrip that owns it.
        /// </summary>
        public static void SetText(ToolStripStatusLabel tssl, string NewText)
        {
            if (tssl.Owner.InvokeRequired)
            {
                tssl.Owner.Invoke((MethodInvoker)delegate
                {
                    tssl.Text = NewText;
                });
            }
            else
            {
                tssl.Text = NewText;
            }
        }

        /// <summary>
        /// GetBrightness is HSL lightness from 0 to 1; above 0.5 gives black text, otherwise white.
        /// Yellow (255,255,0) has lightness exactly 0.5 and so gets white text, while LightGray
        /// (211,211,211), about 0.83, gets black.
        /// </summary>
        static System.Drawing.Color SetCol(System.Drawing.Color back_col)
        {
            if (back_col.GetBrightness() > 0.5)
                return System.Drawing.Color.Black;
            else
                return System.Drawing.Color.White;
        }
        /// <summary>
        /// Off the UI thread the back and fore colours are set in two separate Invoke calls, each
        /// waiting for the UI thread; only the direct path also calls Invalidate.
        /// </summary>
        public static void SetCol(Button btn, System.Drawing.Color NewCol)
        {
            if (btn.InvokeRequired)
            {
                btn.Invoke((MethodInvoker)delegate
                {
                    btn.BackColor = NewCol;
                });
                btn.Invoke((MethodInvoker)delegate
                {
                    btn.ForeColor = SetCol(NewCol);
                });
            }
            else
            {
                btn.BackColor = NewCol;
                btn.ForeColor = SetCol(NewCol);
                btn.Invalidate();
            }
        }

        /// <summary>
        /// Same two-step colour update as the Button overload, applied to a CheckBox.
        /// </summary>
        public static void SetCol(CheckBox chk, System.Drawing.Color NewCol)
        {
            if (chk.InvokeRequired)
            {
                chk.Invoke((MethodInvoker)delegate
                {
                    chk.BackColor = NewCol;
                });
                chk.Invoke((MethodInvoker)delegate
                {
                    chk.ForeColor = SetCol(NewCol);
                });
            }
            else
            {
                chk.BackColor = NewCol;
                chk.ForeColor = SetCol(NewCol);
                chk.Invalidate();
            }
        }

        /// <summary>
        /// Same two-step colour update for a Panel; child controls that do not set their own
        /// ForeColor inherit the chosen contrast colour.
        /// </summary>
        public static void SetCol(Panel pnl, System.Drawing.Color NewCol)
        {
            if (pnl.InvokeRequired)
            {
                pnl.Invoke((MethodInvoker)delegate
                {
                    pnl.BackColor = NewCol;
                });
                pnl.Invoke((MethodInvoker)delegate
                {
                    pnl.ForeColor = SetCol(NewCol);
                });
            }
            else
            {
                pnl.BackColor = NewCol;
                pnl.ForeColor = SetCol(NewCol);
                pnl.Invalidate();
            }
        }

        /// <summary>
        /// Does nothing when the label has no owning strip, since there is then no control to
        /// marshal through.
        /// </summary>
        public static void SetCol(ToolStripStatusLabel tssl, System.Drawing.Color NewCol)
        {
            if (tssl.Owner != null)
                if (tssl.Owner.InvokeRequired)
                {
                    tssl.Owner.Invoke((MethodInvoker)delegate
                    {
                        tssl.BackColor = NewCol;
                    });
                    tssl.Owner.Invoke((MethodInvoker)delegate
                    {
                        tssl.ForeColor = SetCol(NewCol);
                    });

                }
                else
                {
                    tssl.BackColor = NewCol;
                    tssl.ForeColor = SetCol(NewCol);
                    tssl.Invalidate();
                }
        }

        /// <summary>
        /// Same contrast rule as the other overloads, applied to a TextBox's background and text
        /// colour.
        /// </summary>
        public static void SetCol(TextBox tb, System.Drawing.Color NewCol)
        {
            if (tb.InvokeRequired)
            {
                tb.Invoke((MethodInvoker)delegate
                {
                    tb.BackColor = NewCol;
                });
                tb.Invoke((MethodInvoker)delegate
                {
                    tb.ForeColor = SetCol(NewCol);
                });

            }
            else
            {
                tb.BackColor = NewCol;
                tb.ForeColor = SetCol(NewCol);
                tb.Invalidate();
            }
        }

        /// <summary>
        /// The caller supplies both colours, so the black-or-white contrast rule is not applied.
        /// </summary>
        public static void SetCol(TextBox tb, System.Drawing.Color NewBackCol, System.Drawing.Color NewForeCol)
        {
            if (tb.InvokeRequired)
            {
                tb.Invoke((MethodInvoker)delegate
                {
                    tb.BackColor = NewBackCol;
                });
                tb.Invoke((MethodInvoker)delegate
                {
                    tb.ForeColor = NewForeCol;
                });

            }
            else
            {
                tb.BackColor = NewBackCol;
                tb.ForeColor = NewForeCol;
                tb.Invalidate();
            }
        }
    }
}
