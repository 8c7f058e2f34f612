using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RichTextBoxLinks
{
    /// <summary>
    /// A RichTextBox whose links carry their own data: a click on a link raises LinkClicked with
    /// the data given to InsertLink as the link text.
    /// </summary>
    public class RichTextBoxEx : RichTextBox
    {
        private class link
        {
            public int Start;
            public string Text;
            public string Data;
        }

        private readonly List<link> links = new List<link>();

        /// <summary>
        /// Appends the text as a link, blue and underlined.
        /// </summary>
        public void InsertLink(string text, string linkData)
        {
            int start = TextLength;
            AppendText(text);
            Select(start, TextLength - start);
            SelectionColor = Color.Blue;
            SelectionFont = new Font(SelectionFont ?? Font, FontStyle.Underline);
            links.Add(new link { Start = start, Text = Text.Substring(start), Data = linkData });
            Select(TextLength, 0);
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            // Text replaced under a link (a new list) drops it.
            string text = Text;
            links.RemoveAll(l => l.Start + l.Text.Length > text.Length || string.CompareOrdinal(text, l.Start, l.Text, 0, l.Text.Length) != 0);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int index = GetCharIndexFromPosition(e.Location);
            link hit = links.Find(l => index >= l.Start && index < l.Start + l.Text.Length);
            if (hit != null)
                OnLinkClicked(new LinkClickedEventArgs(hit.Data));
        }
    }
}
