using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DALVIREX;

/// <summary>
/// Plays the user at the tree: a click on a node goes through the tree's own dispatch, and
/// Choose picks an entry of the popup menu that the click opens ("Parent/Child" for a submenu).
/// Mono's menu loop runs no timers, so a watcher thread finds the open menu and hands the
/// choice to it through BeginInvoke.
/// </summary>
public static class Tree
{
    private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>Types the text into the edit dialog and presses OK; other dialogs close.</summary>
    public static Func<Form, bool> Type(string text)
    {
        return form =>
        {
            frm_edit edit = form as frm_edit;
            if (edit == null) return false;
            if (edit.edt_type == 1) edit.richTextBox1.Text = text;
            else if (edit.edt_type == 2) edit.ChoiceBox.Text = text;
            else edit.maskedTextBox1.Text = text;
            edit.btnOK.PerformClick();
            return true;
        };
    }

    /// <summary>Presses the dialog's button of that text; other dialogs close.</summary>
    public static Func<Form, bool> Press(string button)
    {
        return form =>
        {
            Button found = Dialogs.All(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
            found?.PerformClick();
            return found != null;
        };
    }

    /// <summary>Clicks the control at the point with the left button, as the mouse would.</summary>
    public static void MouseClick(Control control, int x, int y)
    {
        typeof(Control).GetMethod("OnMouseClick", Any).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    /// <summary>Clicks the node as TreeViewFast hands a mouse click on.</summary>
    public static void Click(TreeNode node, MouseButtons button = MouseButtons.Right)
    {
        typeof(TreeView).GetMethod("OnNodeMouseClick", Any).Invoke(node.TreeView, new object[] { new TreeNodeMouseClickEventArgs(node, button, 1, 0, 0) });
    }

    /// <summary>
    /// Right-clicks the node and chooses the menu entry, then an entry of each menu that opens
    /// after it; false if a menu did not offer its entry.
    /// </summary>
    public static bool Choose(TreeNode node, params string[] entries)
    {
        if (node.TreeView == null) return false;
        bool chosen = true, gaveUp = false;
        int handed = 0, done = 0;
        Thread watcher = new Thread(() =>
        {
            Control last = null;
            for (int tries = 0; handed < entries.Length; tries++)
            {
                if (tries == 300) { gaveUp = true; return; }
                Thread.Sleep(50);
                Control popup = OpenPopup();
                if (popup == null || popup == last) continue;
                last = popup;
                string[] path = entries[handed++].Split('/');
                popup.BeginInvoke((Action)(() => chosen &= Pick(popup, path, node.TreeView, () => done++)));
                tries = 0;
            }
        }) { IsBackground = true };
        watcher.Start();
        Click(node);
        Dialogs.Pump(() => done == entries.Length || gaveUp, 20000);
        handed = entries.Length;
        return chosen && !gaveUp;
    }

    private static Control OpenPopup()
    {
        Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
        Hashtable windows = (Hashtable)hwnd.GetField("windows", Any).GetValue(null);
        lock (windows)
        {
            return windows.Values.Cast<object>()
                .Select(w => Control.FromHandle((IntPtr)hwnd.GetField("handle", Any).GetValue(w)))
                .FirstOrDefault(c => c != null && c.Visible && (c is ToolStripDropDown || c.GetType().Name == "PopUpWindow"));
        }
    }

    /// <summary>Closes the menu and, when it holds the entry, clicks it; then calls finished.</summary>
    private static bool Pick(Control popup, string[] path, Control owner, Action finished)
    {
        if (popup is ToolStripDropDown strip)
        {
            ToolStripItem item = null;
            ToolStripItemCollection items = strip.Items;
            foreach (string name in path)
            {
                item = items?.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == name);
                items = (item as ToolStripMenuItem)?.DropDownItems;
            }
            strip.Close();
            if (item != null)
            {
                typeof(ToolStripItem).GetMethod("OnMouseDown", Any).Invoke(item, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
                item.PerformClick();
            }
            finished();
            return item != null;
        }
        Menu menu = (Menu)popup.GetType().GetField("menu", Any).GetValue(popup);
        MenuItem entry = null;
        Menu.MenuItemCollection entries = menu.MenuItems;
        foreach (string name in path)
        {
            entry = entries?.Cast<MenuItem>().FirstOrDefault(i => i.Text == name);
            entries = entry?.MenuItems;
        }
        object tracker = typeof(Menu).GetField("tracker", Any).GetValue(menu);
        tracker.GetType().GetMethod("Deactivate", Any).Invoke(tracker, null);
        owner.BeginInvoke((Action)(() => { entry?.PerformClick(); finished(); }));
        return entry != null;
    }
}
