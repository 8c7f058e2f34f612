/*
 * A RichTextBox that creates its native window from the RICHEDIT50W class when msftedit.dll loads,
 * and otherwise keeps the class chosen by the base CreateParams.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DALVIREX
{
    class ExtendedRichTextBox : RichTextBox
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string dllName);

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;

                if (LoadLibrary("msftedit.dll") != IntPtr.Zero)
                    p.ClassName = "RICHEDIT50W";

                return p;
            }
        }

    }
}
