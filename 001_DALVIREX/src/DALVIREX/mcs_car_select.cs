/*
 * Lets the user pick one connection point from the CAN library through a right-click menu and
 * shows the chosen point's name on a tree node. Option holds the selected ID; changing it raises
 * OnChange and redraws the text.
 */
using System;
using System.Windows.Forms;

namespace DALVIREX
{
    partial class McsDevice
    {
        public class mcs_car_select
        {
            ushort option;
            public ushort Option
            {
                get { return option; }
                set
                {
                    if (option != value)
                    {
                        option = value;
                        OnChange?.Invoke(this, null);
                        upd_desc();
                    }
                }
            }
            public event EventHandler OnChange;

            public mcsTreeNode Node;
            string Desc;
            canlib.can_library canlib;
            public list_func ext_list;

            public mcs_car_select(string Description, canlib.can_library CanLib, int img_index, int PosIndex)
            {
                Desc = Description;
                canlib = CanLib;
                // Starting at 1 and then assigning 0 through the setter forces a change, so
                // OnChange runs with no subscribers yet and the text is rebuilt for ID 0.
                option = 1;

                Node = new mcsTreeNode(click_handler, null, PosIndex);

                Node.SelectedImageIndex = img_index;
                Node.ImageIndex = img_index;
                upd_desc();
                Option = 0;
            }

            public void right_click(TreeNodeMouseClickEventArgs e)
            {
                // A null argument lets code open the menu without a real click; the menu then
                // appears at the node's bottom-right corner.
                if (e == null)
                {
                    e = new TreeNodeMouseClickEventArgs(Node, MouseButtons.Right, 1, Node.Bounds.Right, Node.Bounds.Bottom);
                }
                ContextMenu cm = canlib.GetConPointMenuItems(ev_option);
                cm.Show(Node.TreeView, new System.Drawing.Point(e.X, e.Y));

            }
            public void click_handler(object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    right_click(e);
                }
            }

            private void ev_option(object sender, EventArgs e)
            {
                // The clicked item's Tag must hold a boxed ushort, because unboxing to ushort
                // fails for any other type.
                Option = (ushort)((MenuItem)sender).Tag;
            }

            public void upd_desc()
            {
                // An ID with no matching connection point leaves the name empty, so the text reads
                // "Desc: ".
                canlib.canlib_conpoint pt = canlib.conpoints.Find(a => a.ID == Option);
                string name = "";

                if (pt != null)
                {
                    name = pt.Name;
                }
                safe_node_text(Node, Desc + ": " + name);
            }
        }
    }
}
