using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DALVIREX
{
    /// <summary>
    /// Whether the user may change a node's text.
    /// </summary>
    public enum EditOptions { Fixed, Mutable }

    /// <summary>
    /// A tree node that carries its own click and key handlers and a sort position among its
    /// siblings. Unused nodes take PosIndex 200 so that they sort last.
    /// </summary>
    public class mcsTreeNode : TreeNode
    {
        public node_click Click;
        public node_keypress KeyPress;
        public mcs_bool_func Enabled;
        public EditOptions Options;
        public int PosIndex { get; set; }

        public mcsTreeNode(string text) : base(text) { }

        public mcsTreeNode(string text, int img, int selImg) : base(text, img, selImg) { }

        public mcsTreeNode(string text, int img, int selImg, int posIndex) : base(text, img, selImg)
        {
            PosIndex = posIndex;
        }

        public mcsTreeNode(string text, int img, int selImg, EditOptions options) : base(text, img, selImg)
        {
            Options = options;
        }

        public mcsTreeNode(node_click click, mcs_bool_func enabled, int posIndex)
        {
            Click = click;
            Enabled = enabled;
            PosIndex = posIndex;
        }

        /// <summary>
        /// Moves the child under this node, before the first sibling with a higher PosIndex. A
        /// child that is already here stays where it is.
        /// </summary>
        public void setAsParent(mcsTreeNode child)
        {
            if (child.Parent == this)
                return;
            if (child.Parent != null || child.TreeView != null)
                child.Remove();
            int i = 0;
            while (i < Nodes.Count && (Nodes[i] as mcsTreeNode)?.PosIndex <= child.PosIndex)
                i++;
            Nodes.Insert(i, child);
        }
    }

    /// <summary>
    /// A TreeView that hands clicks and key presses to the node's own handlers, with the tree as
    /// the sender, and whose updates may nest.
    /// </summary>
    public class TreeViewFast : TreeView
    {
        private int nested_updates;

        public void BeginNestedUpdate(int id)
        {
            if (nested_updates++ == 0)
                BeginUpdate();
        }

        public void EndNestedUpdate(int id)
        {
            if (--nested_updates == 0)
                EndUpdate();
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            SelectedNode = e.Node;
            (e.Node as mcsTreeNode)?.Click?.Invoke(this, e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            (SelectedNode as mcsTreeNode)?.KeyPress?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The names, notes and link reference of one item of the tree. userName holds the name the
    /// user gave, or the default name after a reset.
    /// </summary>
    public class node_info
    {
        public mcsTreeNode Node;
        public mcs_bit flag;
        public uint LinkRef;
        public bool hide_default;
        public event void_func nameChanged;
        private string _userName = "";

        public node_info(mcsTreeNode node)
        {
            Node = node;
        }

        public string defaultName { get; set; } = "";

        public string Notes { get; set; } = "";

        public string userName
        {
            get { return _userName; }
            set
            {
                if (value == _userName)
                    return;
                _userName = value ?? "";
                nameChanged?.Invoke();
            }
        }

        public bool isUserNameSet
        {
            get { return userName.Trim() != "" && userName.TrimEnd(' ') != defaultName.TrimEnd(' '); }
        }

        /// <summary>
        /// The default name followed by the user's name, or just the one that is set.
        /// </summary>
        public string fullName
        {
            get
            {
                string user = userName.TrimEnd(' ');
                if (user == "")
                    return defaultName.TrimEnd(' ');
                if (!isUserNameSet || hide_default || defaultName.Trim() == "")
                    return user;
                return defaultName.TrimEnd(' ') + ": " + user;
            }
        }

        public void resetNameToDefault()
        {
            userName = defaultName;
        }
    }

    /// <summary>
    /// One entry of the input choice menu: the flag it selects and the submenu path it sits in.
    /// A note starting with '!' shows red, one starting with '*' orange-red.
    /// </summary>
    public class input_item
    {
        public string description;
        public mcs_bit location;
        public string[] cat;
        public string note;
        public Color col = Color.Black;
        private mcs_bool_func is_enabled;

        public input_item(string desc, mcs_bit loc, params string[] category)
        {
            description = desc;
            location = loc;
            cat = category;
        }

        public input_item(string desc, mcs_bit loc, mcs_bool_func enabled, params string[] category) : this(desc, loc, category)
        {
            is_enabled = enabled;
        }

        public input_item(string desc, mcs_bit loc, string[] category, string aNote) : this(desc, loc, category)
        {
            note = aNote;
        }

        public bool enabled
        {
            get { return is_enabled == null || is_enabled(); }
        }
    }

    /// <summary>
    /// A note waiting to be written as a notes record: the record id and index it belongs to.
    /// </summary>
    public class note_item
    {
        public string Note;
        public ushort ID;
        public byte Index;

        public note_item(string note, nordatec.mcs_rec id, byte index)
        {
            Note = note;
            ID = (ushort)id;
            Index = index;
        }
    }
}
