using System.Windows.Forms;

namespace BRIRITOR
{
    /// <summary>The reset prompt that close_rst closes.</summary>
    public class frmDlg : Form
    {
    }
}
