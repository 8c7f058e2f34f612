/*
 * Builds an RTF document in two parts: the body is written as lines are appended, and a colour
 * table is gathered along the way so that ToString can emit a header listing every colour the body
 * refers to. FontStyle, Alignment, ForeColor and BackColor only set state, and AppendLine writes
 * that state in front of each line it appends, so a format call affects later lines only.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace RTF
{
    /// <summary>
    /// Builds RTF text: each format call applies to the lines appended after it, until Reset.
    /// </summary>
    public class RTFBuilderbase
    {
        private readonly StringBuilder body = new StringBuilder();
        private readonly List<Color> colours = new List<Color>();
        private FontStyle style;
        private StringAlignment alignment;
        private int fore, back;

        /// <summary>
        /// Restores regular, left-aligned, default-coloured text and appends a paragraph reset; the
        /// body written so far and the colour table are left as they are.
        /// </summary>
        public RTFBuilderbase Reset()
        {
            style = System.Drawing.FontStyle.Regular;
            alignment = StringAlignment.Near;
            fore = back = 0;
            body.Append(@"\pard\plain ");
            return this;
        }

        public RTFBuilderbase FontStyle(FontStyle fontStyle)
        {
            style = fontStyle;
            return this;
        }

        public RTFBuilderbase Alignment(StringAlignment align)
        {
            alignment = align;
            return this;
        }

        public RTFBuilderbase ForeColor(KnownColor colour)
        {
            fore = colour_index(colour);
            return this;
        }

        public RTFBuilderbase BackColor(KnownColor colour)
        {
            back = colour_index(colour);
            return this;
        }

        public RTFBuilderbase AppendPara()
        {
            body.Append(@"\par ");
            return this;
        }

        public RTFBuilderbase AppendLine(string text)
        {
            // Every line restates its alignment, colours and styles, so a line never depends on
            // what an earlier one left set.
            body.Append(alignment == StringAlignment.Center ? @"\qc" : alignment == StringAlignment.Far ? @"\qr" : @"\ql");
            body.Append(@"\cf" + fore + @"\highlight" + back);
            body.Append((style & System.Drawing.FontStyle.Bold) != 0 ? @"\b" : @"\b0");
            body.Append((style & System.Drawing.FontStyle.Italic) != 0 ? @"\i" : @"\i0");
            // The trailing space ends the control word, so text starting with a letter or digit is
            // not read as part of it.
            body.Append((style & System.Drawing.FontStyle.Underline) != 0 ? @"\ul " : @"\ulnone ");
            foreach (char c in text)
                body.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? @"\u" + (int)c + "?" : c.ToString());
            body.Append(@"\par ");
            return this;
        }

        /// <summary>
        /// Colour numbers start at 1 because entry 0 of the table is the empty default that
        /// ToString writes first; a colour already listed with the same ARGB value is reused, so
        /// ForeColor(Red) then BackColor(Red) both give 1, and a later BackColor(Yellow) gives 2.
        /// </summary>
        private int colour_index(KnownColor colour)
        {
            Color c = Color.FromKnownColor(colour);
            int idx = colours.FindIndex(x => x.ToArgb() == c.ToArgb());
            if (idx < 0)
            {
                colours.Add(c);
                idx = colours.Count - 1;
            }
            return idx + 1;
        }

        public override string ToString()
        {
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Tahoma;}}{\colortbl ;");
            foreach (Color c in colours)
                rtf.Append(@"\red" + c.R + @"\green" + c.G + @"\blue" + c.B + ";");
            return rtf.Append("}").Append(body).Append("}").ToString();
        }
    }

    public class RTFBuilder : RTFBuilderbase
    {
    }
}
