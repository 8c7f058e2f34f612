/*
 * Two forms. frm_Sum only hosts an mcs_sum element in an ElementHost that fills the window.
 * frm_col is a colour picker for 6-bit colour indices: its static red, green and blue helpers each
 * turn two bits of the index into a channel value. Its constructor paints 64 bright and 64 dim
 * swatches into one bitmap, records their rectangles, and the panel shows that bitmap stretched. A
 * click is scaled back to bitmap coordinates and matched against the rectangles; the match is
 * stored in result_idx and result_dim, and the form closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DALVIREX
{
    /// <summary>
    /// Configuration Summary
    /// </summary>
    public class frm_Sum : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private mcs_sum mcs_sum1;

        /// <summary>
        /// Initialiser
        /// </summary>
        public frm_Sum()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The host is docked to fill the 1200x557 client area, so the hosted element resizes with
        /// the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.mcs_sum1 = new mcs_sum();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = DockStyle.Fill;
            this.elementHost1.Location = new Point(0, 0);
            this.elementHost1.Margin = new Padding(4, 5, 4, 5);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new Size(1200, 557);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.mcs_sum1;
            // 
            // frm_Sum
            // 
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1200, 557);
            this.Controls.Add(this.elementHost1);
            this.Margin = new Padding(4, 5, 4, 5);
            this.Name = "frm_Sum";
            this.Text = "Summary";
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Colour dialog
    /// </summary>
    public class frm_col : Form
    {
        /// <summary>
        /// Struct for colour buttons
        /// </summary>
        public struct btnCol
        {
            /// <summary>
            /// The rectangle
            /// </summary>
            public Rectangle rect;

            /// <summary>
            /// The colour index
            /// </summary>
            public byte idx;
        }

        /// <summary>
        /// Floor for every channel value, so an index whose channel bits are zero still gives 32
        /// instead of 0; index 0 yields (32,32,32), not black.
        /// </summary>
        private static byte min_lvl = 0x20;
        /// <summary>
        /// Each array holds 64 swatch rectangles in bitmap coordinates, indexed by colour index,
        /// filled by the constructor and hit-tested by the click handler.
        /// </summary>
        public btnCol[] bright;
        private byte offset_x = 10;
        private byte b_offset_y = 10;

        // offsets

        private byte d_offset_y = 200;
        /// <summary>
        /// Every swatch is 40x40 with a 5 pixel gap, so swatch rows and columns repeat every 45
        /// pixels.
        /// </summary>
        private byte size_x = 40;
        private byte size_y = 40;
        private byte gap_x = 5;
        private byte gap_y = 5;
        /// <summary>
        /// These start as the constructor arguments and change only when a swatch is clicked, so
        /// closing the form any other way leaves the starting colour.
        /// </summary>
        public byte result_idx;
        public bool result_dim;
        private Bitmap colBmp;
        private System.ComponentModel.IContainer components;
        private Panel panel1;

        public btnCol[] DimButtons;

        /// <summary>
        /// Takes bits 4-5 of idx and repeats the two bits four times across eight bits, i.e.
        /// refBits times 85: 0, 85, 170 or 255. Dimming scales by 3/4 with integer division, so 255
        /// becomes 191 and 85 becomes 63; 0 is then raised to min_lvl.
        /// </summary>
        public static int red(byte idx, bool dimmed)
        {
            byte refBits = (byte)((idx & 0x30) >> 4);
            int value = refBits + (refBits << 2) + (refBits << 4) + (refBits << 6);
            if (dimmed)
            {
                value *= 3;
                value /= 4;
            }
            if (value < min_lvl)
                value = min_lvl;
            return value;
        }

        public static int green(byte idx, bool dimmed)
        {
            // Same expansion as red, but from bits 2-3 (mask 12).
            byte refBits = (byte)((idx & 12) >> 2);
            int value = refBits + (refBits << 2) + (refBits << 4) + (refBits << 6);
            if (dimmed)
            {
                value *= 3;
                value /= 4;
            }
            if (value < min_lvl)
                value = min_lvl;
            return value;
        }

        public static int blue(byte idx, bool dimmed)
        {
            // Same expansion as red, from bits 0-1.
            byte refBits = (byte)(idx & 0x3);
            int value = refBits + (refBits << 2) + (refBits << 4) + (refBits << 6);
            if (dimmed)
            {
                value *= 3;
                value /= 4;
            }
            if (value < min_lvl)
                value = min_lvl;
            return value;
        }

        public static Color FromIndex(byte idx, bool dimmed)
        {
            return Color.FromArgb(red(idx, dimmed), green(idx, dimmed), blue(idx, dimmed));
        }

        /// <summary>
        /// Walks an 8x8 grid until x + 8y equals col_idx, so indices 0-63 give the same colour as
        /// FromIndex and any other value gives black.
        /// </summary>
        private Color get_idx_col(int col_idx, bool dimmed)
        {
            byte x, y, idx;
            double r, g, b;

            for (y = 0; y < 8; y++)
            {
                for (x = 0; x < 8; x++)
                {
                    idx = (byte)(x + (y * 8));
                    if (idx == col_idx)
                    {
                        r = red(idx, dimmed);
                        g = green(idx, dimmed);
                        b = blue(idx, dimmed);
                        return Color.FromArgb((byte)r, (byte)g, (byte)b);
                    }
                }
            }
            return Color.Black;
        }

        public frm_col(byte idx, bool dimmed)
        {
            this.SuspendLayout();
            result_idx = idx;
            result_dim = dimmed;
            // Must run before panel1 is used, because panel1 is only created here.
            InitializeComponent();
            bright = new btnCol[64];
            DimButtons = new btnCol[64];
            byte x, y, idx2 = 0;
            // Column order for the 16 swatch columns: the second of each pair of four-column
            // blocks is reversed, so column 4 (indices 16-19) is drawn at slot yvals[4]+1 = 8.
            byte[] yvals = { 0, 1, 2, 3, 7, 6, 5, 4, 8, 9, 10, 11, 15, 14, 13, 12 };
            Size s = new Size(size_x, size_y);
            // The bitmap has a fixed size; panel1 stretches it, which is why clicks are rescaled.
            this.colBmp = new Bitmap(780, 385);
            Graphics g = Graphics.FromImage(this.colBmp);

            g.Clear(Color.Black);
            using (Font f = new Font("Calibri", 25, FontStyle.Bold))
            {
                int top;
                float width;

                // draw brights
                top = b_offset_y - 2;
                // Each letter is drawn on its own line, 28 pixels apart, centred on x = offset_x +
                // 21 inside the label frame.
                string st = "BRIGHT";
                foreach (char c in st)
                {
                    width = g.MeasureString(c.ToString(), f).Width / 2.0f;
                    g.DrawString(c.ToString(), f, Brushes.White, offset_x + 21 - width, top);
                    top += 28;
                }

                // draw dims
                top = d_offset_y + 35;
                st = "DIM";
                foreach (char c in st)
                {
                    width = g.MeasureString(c.ToString(), f).Width / 2.0f;
                    g.DrawString(c.ToString(), f, Brushes.White, offset_x + 21 - width, top);
                    top += 28;
                }
            }

            // draw frames
            using (Pen p = new Pen(Color.White, 1.0f))
            {
                // Frame height is 4*40 + 3*5 = 175, matching four swatch rows.
                g.DrawRectangle(p, new Rectangle(offset_x - 2, b_offset_y, size_x, (size_y * 4) + (gap_y * 3)));
                g.DrawRectangle(p, new Rectangle(offset_x - 2, d_offset_y, size_x, (size_y * 4) + (gap_y * 3)));
            }

            // Any swatch whose colour equals this one gets a white then black inner outline; for
            // index 0 the bright and dim swatch both give (32,32,32), so both are outlined.
            Color col = FromIndex(idx, dimmed);
            using (SolidBrush b = new SolidBrush(Color.Black))
            {
                for (x = 0; x < 16; x++)
                {
                    for (y = 0; y < 4; y++)
                    {
                        // idx2 counts down each column first (idx2 = 4x + y). Slot 0 holds the
                        // label frame, so column x sits at X = 10 + (yvals[x]+1)*45, e.g. X = 55
                        // for x = 0. Bright rows start at Y = 10 and dim rows at Y = 200.
                        b.Color = FromIndex(idx2, false);
                        // bright rect
                        bright[idx2].rect = new Rectangle(new Point(offset_x + ((yvals[x] + 1) * (size_x + gap_x)), b_offset_y + y * (size_y + gap_y)), s);

                        g.FillRectangle(b, bright[idx2].rect);
                        if (col == b.Color)
                        {
                            using (Pen p = new Pen(Color.White, 2.0f))
                            {
                                g.DrawRectangle(p, bright[idx2].rect.X + 1, bright[idx2].rect.Y + 1, bright[idx2].rect.Width - 2, bright[idx2].rect.Height - 2);
                                p.Color = Color.Black;
                                g.DrawRectangle(p, bright[idx2].rect.X + 2, bright[idx2].rect.Y + 2, bright[idx2].rect.Width - 4, bright[idx2].rect.Height - 4);
                            }
                        }
                        // The dim swatch sits at the same X as the bright one, only lower, at
                        // d_offset_y.
                        b.Color = FromIndex(idx2, true);

                        // dim rect
                        DimButtons[idx2].rect = new Rectangle(new Point(offset_x + ((yvals[x] + 1) * (size_x + gap_x)), d_offset_y + y * (size_y + gap_y)), s);

                        g.FillRectangle(b, DimButtons[idx2].rect);
                        if (col == b.Color)
                        {
                            using (Pen p = new Pen(Color.White, 2.0f))
                            {
                                g.DrawRectangle(p, DimButtons[idx2].rect.X + 1, DimButtons[idx2].rect.Y + 1, DimButtons[idx2].rect.Width - 2, DimButtons[idx2].rect.Height - 2);
                                p.Color = Color.Black;
                                g.DrawRectangle(p, DimButtons[idx2].rect.X + 2, DimButtons[idx2].rect.Y + 2, DimButtons[idx2].rect.Width - 4, DimButtons[idx2].rect.Height - 4);
                            }
                        }
                        idx2++;
                    }
                }
            }
            // The Graphics is released here, but colBmp stays alive as the panel background.
            g.Dispose();
            panel1.BackgroundImage = this.colBmp;
            this.ResumeLayout(true);
        }

        private void panel1_MouseClick(object sender, MouseEventArgs e)
        {
            // Converts from stretched panel pixels to bitmap pixels; at the 804-wide default
            // panel, e.X = 402 maps to 402*780/804 = 390.
            float x = e.X, y = e.Y;

            x *= panel1.BackgroundImage.Width;
            x /= panel1.Width;
            y *= panel1.BackgroundImage.Height;
            y /= panel1.Height;

            bool found = false;
            // For each index the bright swatch is tested before the dim one, and the loop stops at
            // the first hit; a click in a gap or a label changes nothing and leaves the form open.
            for (int idx = 0; idx < 64 && !found; idx++)
            {
                if (x >= bright[idx].rect.X && x <= bright[idx].rect.X + bright[idx].rect.Width &&
                    y >= bright[idx].rect.Y && y <= bright[idx].rect.Y + bright[idx].rect.Height)
                {
                    found = true;
                    result_idx = (byte)idx;
                    result_dim = false;
                    Close();
                }
                // The bright rectangle's width and height are used here, which gives the same
                // result because every swatch has size s.
                if (!found && x >= DimButtons[idx].rect.X && x <= DimButtons[idx].rect.X + bright[idx].rect.Width &&
                    y >= DimButtons[idx].rect.Y && y <= DimButtons[idx].rect.Y + bright[idx].rect.Height)
                {
                    found = true;
                    result_idx = (byte)idx;
                    result_dim = true;
                    Close();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stretch layout and Dock.Fill let the swatch image scale with the window, and the
        /// MouseClick hookup here is the only path that sets a result.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(804, 461);
            this.panel1.TabIndex = 0;
            this.panel1.MouseClick += new MouseEventHandler(this.panel1_MouseClick);
            // 
            // frm_col
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(804, 461);
            this.Controls.Add(this.panel1);
            this.Name = "frm_col";
            this.Text = "Custom Color Picker";
            this.ResumeLayout(false);
        }
    }
}
