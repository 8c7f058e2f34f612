/*
 * Saves and restores window positions as XML, and provides a small edit dialog. WindowPlacement
 * reads a window's placement through the user32 calls and serializes it to an XML string, and
 * applying that string restores the placement. RECT and POINT are plain serializable coordinate
 * structs. The frm_edit dialog shows one of three editors, chosen by edt_type: Load sets which
 * editor is visible and Shown focuses it. ok_pressed records whether the dialog was closed by
 * Enter or OK (true) or by Esc or Cancel (false).
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using System.ComponentModel;
using static DALVIREX.McsDevice;
using static DALVIREX.Strings;
using static DALVIREX.frm_col;
using static DALVIREX.ch_info;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

namespace DALVIREX
{
	[Serializable]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}


	[Serializable]
	public struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}
	}


	public static class WindowPlacement
	{
		private static Encoding encoding = new UTF8Encoding();
		private static XmlSerializer serializer =
			new XmlSerializer(typeof(WINDOWPLACEMENT));

		public static void SetPlacement(IntPtr windowHandle, string placementXml)
		{
			// A null or empty string leaves the window exactly where it is.
			if (string.IsNullOrEmpty(placementXml))
			{
				return;
			}

			byte[] xmlBytes = encoding.GetBytes(placementXml);

			// XmlSerializer reports malformed XML as InvalidOperationException, so only parse
			// failures are swallowed and any other exception propagates.
			try
			{
				WINDOWPLACEMENT placement;
				using (MemoryStream memoryStream = new MemoryStream(xmlBytes))
				{
					placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
				}

				// length is set to the struct size and flags are cleared before applying the
				// placement. A saved minimized state (showCmd 2) is replaced by normal (1), so the
				// window does not reopen minimized.
				placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
				placement.flags = 0;
				placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
				SetWindowPlacement(windowHandle, ref placement);
			}
			catch (InvalidOperationException)
			{
				// Parsing placement XML failed. Fail silently.
			}
		}


		public static string GetPlacement(IntPtr windowHandle)
		{
			WINDOWPLACEMENT placement;
			GetWindowPlacement(windowHandle, out placement);

			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
				{
					serializer.Serialize(xmlTextWriter, placement);
					// ToArray copies the serialized bytes out of the stream, and those bytes are
					// then decoded back into a UTF-8 string.
					byte[] xmlBytes = memoryStream.ToArray();
					return encoding.GetString(xmlBytes);
				}
			}
		}


		[DllImport("user32.dll")]
		private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

		/// <summary>
		/// These are the ShowWindow command values that appear in showCmd.
		/// </summary>
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;
	}

	public class frm_edit : Form
{
	/// <summary>
	/// Set to true only by Enter or OK, and to false by Esc or Cancel.
	/// </summary>
	public bool ok_pressed;
	/// <summary>
	/// Use 0 for the masked box, 1 for the rich text box and 2 for the combo box. Any other value
	/// hides all three.
	/// </summary>
	public byte edt_type;
	public int_func combo1_changed = null;

		public MaskedTextBox maskedTextBox1;
		public Button btnCancel;
		public Button btnOK;
		public RichTextBox richTextBox1;
		public ComboBox ChoiceBox;

		/// <summary>
		/// The balloon tip is shown from Shown when mt_init_title is non-empty, and the first
		/// keypress deactivates it.
		/// </summary>
		public ToolTip init_tip = new ToolTip();

		public string mt_init_title = "";
		public string mt_init_tip = "";
		public string mt_err_title = "";
	  public string mt_err_tip = "";

	  public frm_edit()
		{
			InitializeComponent();

			// Moved off InitializeComponent
			ChoiceBox.KeyPress += Mcb_KeyPress;
			
		}

		private void Mcb_KeyPress(object sender, KeyPressEventArgs e)
		{
			init_tip.Active = false;
			char ch = e.KeyChar;

			// 'CR'
			if ((int)ch == 13)
			{
				// Marking the key handled keeps the Enter or Esc keystroke from reaching the
				// control.
				e.Handled = true;
				ok_pressed = true;
				Close();
			}

			// 'ESC'
			else if ((int)ch == 27)
			{
				e.Handled = true;
				ok_pressed = false;
				Close();
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			ok_pressed = false;
			Close();
		}

		private void frm_edit_Shown(object sender, EventArgs e)
		{
			// The tip is anchored to maskedTextBox1 for every edit type and stays up for 5000 ms.
			if (mt_init_title != "")
			{
				init_tip.IsBalloon = true;
				init_tip.ToolTipTitle = mt_init_title;
				init_tip.SetToolTip(this.maskedTextBox1, mt_init_tip);
				init_tip.Show(mt_init_tip, this.maskedTextBox1, 5000);
			}

			if (edt_type == 0)
			{
				maskedTextBox1.Focus();
				// The selection starts at 0 and is as long as the text with spaces trimmed. For
				// example, "12  " trims to "12", so two characters are selected.
				maskedTextBox1.Select(0, maskedTextBox1.Text.Trim(new char[] { ' ' }).Length - 0);
			}

			else if (edt_type == 1)
			{
				// The rich text box and combo box are anchored on all sides, so enlarging the form
				// to 342x241 stretches them.
				Width = 342;
				Height = 241;
				richTextBox1.Focus();
				richTextBox1.SelectAll();
			}

			else if (edt_type == 2)
			{
				Width = 342;
				Height = 241;
				ChoiceBox.Focus();
				ChoiceBox.SelectAll();
			}

			maskedTextBox1.Text.Trim(new char[] { ' ' });
		}

		private void maskedTextBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
			init_tip.Active = false;
			char ch = e.KeyChar;

			// 'CR'
			if ((int)ch == 13)
			{
				e.Handled = true;
				ok_pressed = true;
				Close();
			}

			// 'ESC'
			else if ((int)ch == 27)
			{
				e.Handled = true;
				ok_pressed = false;
				Close();
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			ok_pressed = true;
			Close();
		}

		/// <summary>
		/// Load runs before Shown, so visibility is already decided when Shown moves the focus.
		/// </summary>
		public void frm_edit_Load(object sender, EventArgs e)
		{
			if (edt_type == 0)
			{
				richTextBox1.Visible = false;
				maskedTextBox1.Visible = true;
				maskedTextBox1.SelectAll();
				ChoiceBox.Visible = false;
			}

			else if (edt_type == 1)
			{
				maskedTextBox1.Visible = false;
				richTextBox1.Visible = true;
				ChoiceBox.Visible = false;
				richTextBox1.SelectAll();
			}

			else if (edt_type == 2)
			{
				maskedTextBox1.Visible = false;
				richTextBox1.Visible = false;
				ChoiceBox.Visible = true;
				ChoiceBox.SelectAll();
			}

			else
			{
				maskedTextBox1.Visible = false;
				richTextBox1.Visible = false;
				ChoiceBox.Visible = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.maskedTextBox1 = new System.Windows.Forms.MaskedTextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.ChoiceBox = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// maskedTextBox1
			// 
			this.maskedTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.maskedTextBox1.AsciiOnly = true;
			this.maskedTextBox1.BeepOnError = true;
			this.maskedTextBox1.Location = new System.Drawing.Point(20, 20);
			this.maskedTextBox1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.maskedTextBox1.Name = "maskedTextBox1";
			this.maskedTextBox1.Size = new System.Drawing.Size(270, 26);
			this.maskedTextBox1.TabIndex = 0;
			this.maskedTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.maskedTextBox1_KeyPress);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(212, 74);
			this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 35);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnOK.Location = new System.Drawing.Point(20, 74);
			this.btnOK.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 35);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// richTextBox1
			// 
			this.richTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.richTextBox1.Location = new System.Drawing.Point(18, 18);
			this.richTextBox1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.richTextBox1.MaxLength = 250;
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.Size = new System.Drawing.Size(271, 44);
			this.richTextBox1.TabIndex = 11;
			this.richTextBox1.Text = "";
			// 
			// ChoiceBox
			// 
			this.ChoiceBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ChoiceBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.ChoiceBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.ChoiceBox.Location = new System.Drawing.Point(18, 18);
			this.ChoiceBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.ChoiceBox.MaxLength = 250;
			this.ChoiceBox.Name = "mcb";
			this.ChoiceBox.Size = new System.Drawing.Size(271, 28);
			this.ChoiceBox.TabIndex = 11;
			// 
			// frm_edit
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(320, 126);
			this.Controls.Add(this.maskedTextBox1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.richTextBox1);
			this.Controls.Add(this.ChoiceBox);
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.Name = "frm_edit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Edit...";
			this.Load += new System.EventHandler(this.frm_edit_Load);
			this.Shown += new System.EventHandler(this.frm_edit_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Extension of ComboBox which shows an editable mask for entering numbers instead of just text.
		/// </summary>
		public class MaskedComboBox : ComboBox
		{
			/// <summary>
			/// The inner masked box uses the mask "000", which requires three digits.
			/// </summary>
			private MaskedTextBox maskedTextBox = new MaskedTextBox();

			public MaskedComboBox()
			{
				this.maskedTextBox.Width = this.Width - 17;
				this.maskedTextBox.Mask = "000";
				this.Controls.Add(this.maskedTextBox);
				// After an item is picked from the list, focus returns to the masked box with its
				// text selected.
				this.SelectedIndexChanged += (sender, e) =>
				{
					this.maskedTextBox.Focus();
					this.maskedTextBox.SelectAll();
				};
			}

			/// <summary>
			/// Reads and writes go to the inner masked box, not to the combo box's own text.
			/// </summary>
			public override string Text
			{
				get
				{
					return this.maskedTextBox.Text;
				}
				set
				{
					this.maskedTextBox.Text = value;
				}
			}
		}
	}

}
