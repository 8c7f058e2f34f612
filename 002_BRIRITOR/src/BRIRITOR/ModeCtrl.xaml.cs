/*
 * WPF control offering the link choice; a click records the chosen Selection and closes the
 * hosting Windows Forms window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BRIRITOR
{
    /// <summary>The link choice of auto mode, hosted by frmBoot in an ElementHost.</summary>
    public partial class ModeCtrl : UserControl
    {
        public enum Selection { None, USB, RS485 }

        public Selection res = Selection.None;
        public System.Windows.Forms.Form FormsWindow;

        public ModeCtrl()
        {
            InitializeComponent();
        }

        private void Choice_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must name a Selection member; closing the window without a click
            // leaves res at None.
            res = (Selection)Enum.Parse(typeof(Selection), (string)((Button)sender).Tag);
            FormsWindow.Close();
        }
    }
}
