using System.Windows.Controls;

namespace DALVIREX
{
    /// <summary>
    /// The WPF view of the configuration summary that frm_Sum hosts.
    /// </summary>
    public class mcs_sum : UserControl
    {
        public mcs_sum()
        {
            Content = new RichTextBox { IsReadOnly = true };
        }
    }
}
