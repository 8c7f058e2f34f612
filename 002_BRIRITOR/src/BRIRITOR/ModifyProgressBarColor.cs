/*
 * Recolours a Windows progress bar by sending it the native set-state message; reading Handle
 * creates the control's window if it has none yet.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BRIRITOR
{
    public static class ModifyProgressBarColor
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// WM_USER plus 16.
        /// </summary>
        private const uint PBM_SETSTATE = 0x410;

        /// <summary>1 normal (green), 2 error (red), 3 paused (yellow).</summary>
        public static void SetState(ProgressBar pBar, int state)
        {
            SendMessage(pBar.Handle, PBM_SETSTATE, (IntPtr)state, IntPtr.Zero);
        }
    }
}
