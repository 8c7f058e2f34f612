/*
 * Starts the application on an STA thread with visual styles and runs MainForm until it closes.
 */
using System;
using System.Windows.Forms;

namespace DALVIREX
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
