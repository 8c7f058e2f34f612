using System.Windows.Forms;
using System.ComponentModel;
using System;
using static DALVIREX.McsDevice;
using static DALVIREX.Strings;
using static DALVIREX.frm_col;
using System.Drawing;
using System.Timers;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Layout;
using System.IO;

namespace DALVIREX
{
	/// <summary>
	/// Shows each enabled handset as a group box holding its buttons. In groups mode, clicking a
	/// button toggles its bit in groups, members of the selected group flash, and everything
	/// rescales when a resize ends. In setup mode the layout is only shown.
	/// </summary>
	public class frm_group_edit : System.Windows.Forms.Form
	{
		#region _

		#region Public Members

		/// <summary>
		/// Array that contains the buttons for each handset
		/// </summary>
		public System.Windows.Forms.Button[,] btnCol;

		/// <summary>
		/// Array that contains the containers for each handset
		/// </summary>
		public System.Windows.Forms.GroupBox[] HandsetGroups;

		/// <summary>
		/// Holds one 16-bit mask per handset; bit i set means button i belongs to the group. The
		/// constructor keeps the caller's array, so changes made here are seen by the caller.
		/// </summary>
		public ushort[] groups;
		public byte grp_idx;
		public byte state_idx;

		/// <summary>
		/// Handset boxes are stored as fractions of the initial client size and buttons as
		/// fractions of their handset box. Fonts are stored as points per pixel of box width.
		/// </summary>
		public bounds[] grp_pos = new bounds[4];
		public bounds[,] btn_pos = new bounds[4, 16];
		public float[,] f_size = new float[4, 16];

		#endregion //Public Members

		#region Private Members

		private System.Timers.Timer Timer1;
		private int frm_width = 0;
		private int frm_height = 0;
		private edit_mode Edit = edit_mode.setup;
		private System.Drawing.Bitmap unsel_bmp;
		private System.Drawing.Bitmap sel_bmp;
		private McsDevice mcs;
		/// <summary>
		/// While true, GrpEdit_ResizeEnd does nothing, because the ratios and images do not exist
		/// yet.
		/// </summary>
		private bool init = true;
		private ToolTip expand_tip = new ToolTip();

		#endregion //Private Members

		#endregion _

		// *****************************************************************
		//  Constructor
		// *****************************************************************
		// This constructor is called when the grouping screen is using GUI mode
		#region GUI

		/// <summary>
		/// GroupEdit class constructor.
		/// </summary>
		public frm_group_edit(ushort[] Groups, byte GroupIndex, byte StateIndex, McsDevice MCS)
		{
			mcs = MCS;
			groups = Groups;
			grp_idx = GroupIndex;
			state_idx = StateIndex;

			// Order matters here. Controls must exist before init_ratios measures them. init must
			// be false before GrpEdit_ResizeEnd will lay anything out, and that call builds the
			// selection images that button clicks redraw with.
			Edit = edit_mode.groups;


			InitializeComponent();
			SuspendLayout();

			// Create and initialize controls
			init_layout(true, true, mcs);
			// Create ratios from current state
			init_ratios();

			// Switch from init mode to post-init behaviour
			init = false;

			// Organise controls
			GrpEdit_ResizeEnd(null, null);

			ResumeLayout(true);

			// Setup timer for flashing buttons
			Timer1 = new System.Timers.Timer();
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler has to
			// marshal to the UI thread. Each tick flips visibility, so a member blinks once per
			// second.
			Timer1.Enabled = true;
			Timer1.Interval = 500;  // 500 milli sec delay
			Timer1.Elapsed += Timer1_Elapsed;
		}
		#endregion

		// Constructor for setup screen
		// *****************************************************************
		//  Constructor
		// *****************************************************************
		// This constructor is called when the grouping screen is using dialog mode
		#region Dialog

		public frm_group_edit(McsDevice MCS)
		{
			mcs = MCS;

			// In setup mode groups stays null and no timer starts. GrpEdit_ResizeEnd skips layout,
			// so buttons keep their initial positions and carry no selection image.
			Edit = edit_mode.setup;
			InitializeComponent();
			SuspendLayout();

			// Create and initialize controls
			init_layout(false, false, mcs);
			// Create ratios from current state
			init_ratios();

			// Switch from init mode to post-init behaviour
			init = false;

			ResumeLayout(true);
		}
		#endregion

		// *****************************************************************
		//  grpbtn_MouseHover()
		// *****************************************************************
		/// <summary>
		/// Event used to display the group status each button when the user 
		/// hovers the mouse pointer over the specified button.
		/// </summary>
		private void grpbtn_MouseHover(object sender, EventArgs e)
		{
			// Setup mode has no groups to describe.
			if (Edit != edit_mode.groups)
				return;
			Button btn = (Button)sender;
			String sBtnName = btn.Name;

			// -----------------------------------------------
			// Get Current handset and button

			Int16 iHand, iDBtn;

			// Names have the form handset digit, "BTN", then a two-digit index; e.g. "2BTN07"
			// gives handset 2, button 7. init_layout builds this format.
			iHand = System.Convert.ToInt16(sBtnName.Substring(0, 1));
			iDBtn = System.Convert.ToInt16(sBtnName.Substring(4, 2));

			// -----------------------------------------------

			string grpname = mcs.GroupButtons[grp_idx].info.fullName;

			// Bit 3 of mode8 marks a group button, and its low three bits then give the group
			// index.
			bool bGrp = (mcs.can_hs[iHand].btns[iDBtn].mode8 & 8) > 0 ? true : false;

			expand_tip.ToolTipTitle = btn.Text;

			if (bGrp)
			{
				if ((groups[iHand] & (1 << iDBtn)) > 0)
				{
					expand_tip.Show("\nGroup " + btn.Text + " is part of group " + grpname + "." + "\nClick to remove this button from the group." + "\nNOTE:  Group " + btn.Text + " will be cancelled when group " + grpname + "is selected.", (Button)sender, 7500);
				}
				else
					expand_tip.Show("\nGroup " + btn.Text + " is not part of group " + grpname + ".\nClick to add to the group." + "\nNOTE:  Group " + btn.Text + " will be cancelled when group " + grpname + "is selected.", (Button)sender, 7500);
			}
			else
			{
				if ((groups[iHand] & (1 << iDBtn)) > 0)
				{
					expand_tip.Show("\n" + btn.Text + " is part of group " + grpname + ".  \nClick to remove this button from the group", (Button)sender, 7500);
				}
				else
					expand_tip.Show("\n" + btn.Text + " is not part of group " + grpname + ".  \nClick to add this button from the group", (Button)sender, 7500);
			}
		}
		// *****************************************************************
		//  PerceivedBrightness()
		// *****************************************************************
		/// <summary>
		/// Returns the perceived brightness of a colour, used to choose a
		/// black or white text colour for a given background.
		/// </summary>
		private int PerceivedBrightness(Color c)
		{
			// Note: This Equation only returns a value from 0 to 255 and the should be
			// the max value returned by the expression.
			return (int)Math.Sqrt(
			c.R * c.R * .299 +
			c.G * c.G * .587 +
			c.B * c.B * .114);
		}
		// *****************************************************************
		//  init_layout()
		// *****************************************************************
		/// <summary>
		/// Initializes the layout of the screen.
		/// </summary>
		private void init_layout(bool mask_non_latch, bool disable_group_self, McsDevice mcs)
		{

			// Initialize variables
			// *************************************************************
			ClientSize = new System.Drawing.Size(435, 347);
			// Disabled handsets and unshown button slots stay null, so later code checks enable or
			// null first.
			btnCol = new Button[4, 16];
			HandsetGroups = new GroupBox[4];
			// *************************************************************

			// Initialize controls
			// *************************************************************
			int iOffset = 20;
			// Enabled handsets are placed left to right with 20 px gaps, and disabled ones take no
			// space. E.g. two 150 px wide boxes sit at x 20 and 190, so frm_width becomes 360,
			// then 380 after the final margin.
			for (byte iHand = 0; iHand < 4; iHand++)
			{
				// Only visible if this handset is enabled
				if (mcs.can_hs[iHand].enable)
				{
					int iStyle = mcs.can_hs[iHand].Style.Option;

					// -------------------------------------------------------

					// Initialize handset container
					HandsetGroups[iHand] = new GroupBox();
					// -------------------------------------------------------

					// Position handset container

					HandsetGroups[iHand].Location = new System.Drawing.Point(iOffset, 20); // Margin = Frame = FormOuterEdge - 20
					HandsetGroups[iHand].Margin = new System.Windows.Forms.Padding(5);
					// A minimum size equal to the style's size keeps a box from shrinking below
					// its designed layout.
					HandsetGroups[iHand].MinimumSize = new System.Drawing.Size(ch_info.hand_size[iStyle, 0], ch_info.hand_size[iStyle, 1]);
					HandsetGroups[iHand].Size = new System.Drawing.Size(ch_info.hand_size[iStyle, 0], ch_info.hand_size[iStyle, 1]);

					frm_width = HandsetGroups[iHand].Left + HandsetGroups[iHand].Width + 20;
					int iHeight = HandsetGroups[iHand].Top + HandsetGroups[iHand].Height + 20;
					if (iHeight > frm_height) { frm_height = iHeight; }
					iOffset += ch_info.hand_size[iStyle, 0];
					iOffset += 20;
					// -------------------------------------------------------

					// Add handset to form container
					Controls.Add(HandsetGroups[iHand]);

					for (byte iDBtn = 0; iDBtn < 16; iDBtn++)
					{
						// ---------------------------------------------------

						// Boolean flag returns true if a button uses the non-latch mode
						bool bNonLatch = false;
						// ---------------------------------------------------
						// Boolean flag returns true if a button uses concurrent mode
						bool bGroup = (mcs.can_hs[iHand].btns[iDBtn].mode8 & 8) > 0 ? true : false;

						// ---------------------
						// Only trigger for non-group buttons
						if (!bGroup)
						{
							// Bit 2 of mode8 marks a non-latching button. It is read only for
							// ordinary buttons, because in group buttons it is part of the
							// three-bit group index.
							bNonLatch = (((mcs.can_hs[iHand].btns[iDBtn].mode8 & 4) > 0) ? true : false);
						}
						// ---------------------


						// ---------------------------------------------------
						// Boolean flag returns true if a button uses the concurrent mode
						// and the specified cluster index is that of the selected group.
						bool bThisGroup = false;
						byte iClus = 0x00;

						// Only trigger for group buttons
						if (bGroup)
						{
							byte nClus = (byte)(mcs.can_hs[iHand].btns[iDBtn].mode8 & 0x07);

							iClus = nClus;
							bThisGroup = (nClus == grp_idx ? true : false);
						}
						// ---------------------------------------------------

						// Populate button in handset container
						if (((ch_info.en_mask[iStyle] & (1 << iDBtn)) > 0) && mcs.can_hs[iHand].btns[iDBtn].enable)
						{
							// -----------------------------------------------
							// Create Buttons
							// -----------------------------------------------
							// Create Button Instance
							btnCol[iHand, iDBtn] = new Button();

							// Set Location
							btnCol[iHand, iDBtn].Location = new System.Drawing.Point(ch_info.btn_pos[iStyle, iDBtn, 0], ch_info.btn_pos[iStyle, iDBtn, 1]);

							// Set Handler to respond to mouse hover
							btnCol[iHand, iDBtn].MouseHover += new System.EventHandler(this.grpbtn_MouseHover);

							// Default font setting
							btnCol[iHand, iDBtn].Font = new System.Drawing.Font("Tahoma", 4, System.Drawing.FontStyle.Bold);

							// Get Button Background colour
							byte iCol = 0;
							// Text is black when the perceived brightness of the background
							// exceeds 130, otherwise white. Pure red gives sqrt(255² × 0.299) ≈
							// 139, so it gets black text.
							bool bDim = false;

							if (bGroup)
							{
								// Default font setting for group buttons
								btnCol[iHand, iDBtn].Font = new System.Drawing.Font("Tahoma", 3, System.Drawing.FontStyle.Bold);

								if (bThisGroup)
								{
									// Members of the group being edited show the state chosen by
									// state_idx, while other groups show their state 0.
									iCol = mcs.GroupButtons[grp_idx].states[state_idx].Colour;
									bDim = mcs.GroupButtons[grp_idx].states[state_idx].Dim;

									// Set button text to the cluster name instead
									btnCol[iHand, iDBtn].Text = mcs.GroupButtons[grp_idx].info.fullName;
								}
								else
								{
									iCol = mcs.GroupButtons[iClus].states[0].Colour;
									bDim = mcs.GroupButtons[iClus].states[0].Dim;

									// Set button text to the cluster name instead
									btnCol[iHand, iDBtn].Text = mcs.GroupButtons[iClus].info.fullName;
								}
							}
							else
							{
								iCol = mcs.can_hs[iHand].btns[iDBtn].on_state.Colour;
								bDim = mcs.can_hs[iHand].btns[iDBtn].on_state.Dim;
								// Set button text to the source name
								btnCol[iHand, iDBtn].Text = (mcs.can_hs[iHand].btns[iDBtn].info.userName).TrimEnd();
							}

							// Set Background colour
							btnCol[iHand, iDBtn].BackColor = System.Drawing.Color.FromArgb(red(iCol, bDim), green(iCol, bDim), blue(iCol, bDim));


							// -------------------------------------------------------
							btnCol[iHand, iDBtn].ForeColor = (PerceivedBrightness(btnCol[iHand, iDBtn].BackColor) > 130 ? Color.Black : Color.White);
							// -------------------------------------------------------

							// Set Button Name: Handset + 'BTN' + Zero Padded Index
							// Example: 0BTN00
							string sIndex = iDBtn.ToString();
							// Zero padding keeps the index two characters wide, which the
							// Substring(4, 2) parsing expects.
							if (sIndex.Length < 2) { sIndex = "0" + sIndex; }
							btnCol[iHand, iDBtn].Name = iHand.ToString() + "BTN" + sIndex;

							// Set Size
							btnCol[iHand, iDBtn].Size = new System.Drawing.Size(ch_info.btn_pos[iStyle, iDBtn, 2], ch_info.btn_pos[iStyle, iDBtn, 3]);

							// Fixed Z-Order:Index  BTN00 = 00, etc
							btnCol[iHand, iDBtn].TabIndex = iDBtn;


							// Set handler to respond to mouse click
							btnCol[iHand, iDBtn].MouseClick += new MouseEventHandler(panel_MouseClick);
							// -----------------------------------------------

							// Mask out non-latch buttons as non-group buttons
							// Default: True
							//          Masked out for group screen
							//					Shown for concurrent mode screen
							if (mask_non_latch)
							{
								// With mask_non_latch set, only non-latching and group buttons can
								// be picked. A hidden button's bit is cleared, which also changes
								// the caller's array.
								btnCol[iHand, iDBtn].Visible = (bNonLatch | bGroup);

								// Make sure that non-visible buttons aren't part of the group
								if (btnCol[iHand, iDBtn].Visible == false)
								{
									groups[iHand] &= (ushort)(~(1 << iDBtn));
								}
							}

							// Disabled this current group in the concurrent screen
							// Default: False
							if (bGroup && disable_group_self == true)
							{
								// With disable_group_self set, the selected group's own buttons
								// are disabled so that a group cannot be added to itself.
								if (bThisGroup)
								{
									btnCol[iHand, iDBtn].Enabled = false;
								}
							}

							// Add button to handset container
							HandsetGroups[iHand].Controls.Add(btnCol[iHand, iDBtn]);
						}
					}
				}
			}

			frm_width += 20;
			frm_height += 20;
			ClientSize = new System.Drawing.Size(frm_width, frm_height);
			// The form cannot be made smaller than the size computed here.
			MinimumSize = new System.Drawing.Size(frm_width, frm_height);
		}
		// *****************************************************************
		//  init_ratios()
		// *****************************************************************
		/// <summary>
		/// Computes and stores the ratios for each form.
		/// </summary>
		private void init_ratios()
		{
			for (byte h = 0; h < 4; h++)
			{
				if (mcs.can_hs[h].enable)
				{
					grp_pos[h].Left = HandsetGroups[h].Left;
					grp_pos[h].Left /= frm_width;

					grp_pos[h].Width = HandsetGroups[h].Width;
					grp_pos[h].Width /= frm_width;

					grp_pos[h].Top = HandsetGroups[h].Top;
					grp_pos[h].Top /= frm_height;

					grp_pos[h].Height = HandsetGroups[h].Height;
					grp_pos[h].Height /= frm_height;

					for (byte i = 0; i < 16; i++)
					{
						if (mcs.can_hs[h].btns[i].enable)
						{
							if (btnCol[h, i] != null)
							{
								btn_pos[h, i].Left = btnCol[h, i].Left;
								btn_pos[h, i].Left /= HandsetGroups[h].Width;

								btn_pos[h, i].Width = btnCol[h, i].Width;
								btn_pos[h, i].Width /= HandsetGroups[h].Width;

								f_size[h, i] = btnCol[h, i].Font.SizeInPoints;
								// This stores font size per pixel of box width. A 4 pt font in a
								// 150 px box gives about 0.0267, so a box resized to 300 px gets
								// an 8 pt font.
								f_size[h, i] /= HandsetGroups[h].Width;

								btn_pos[h, i].Top = btnCol[h, i].Top;
								btn_pos[h, i].Top /= HandsetGroups[h].Height;

								btn_pos[h, i].Height = btnCol[h, i].Height;
								btn_pos[h, i].Height /= HandsetGroups[h].Height;
							}
						}
					}
				}
			}
		}
		// *****************************************************************
		//  panel_MouseClick()
		// *****************************************************************
		/// <summary>
		/// Event used to respond to a mouse click over a button in the group
		/// edit screen.
		/// </summary>
		private void panel_MouseClick(object sender, MouseEventArgs e)
		{
			String sBtnName = ((Button)sender).Name;

			Int16 iHand, iDBtn;

			iHand = System.Convert.ToInt16(sBtnName.Substring(0, 1));
			iDBtn = System.Convert.ToInt16(sBtnName.Substring(4, 2));

			if (Edit == edit_mode.groups && e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// A left click toggles this button's bit; e.g. mask 0x0005 with button 2 clicked
				// becomes 0x0001. The button is then redrawn with the matching image.
				if ((groups[iHand] & (1 << iDBtn)) > 0)
					groups[iHand] &= (ushort)(~(1 << iDBtn));
				else
					groups[iHand] |= (ushort)(1 << iDBtn);

				update_btn_lay(iHand, iDBtn);
			}
		}

		#region Update

		// *****************************************************************
		//  get_bmp_from_file()
		// *****************************************************************
		/// <summary>
		/// Loads and returns a image from file using its name.
		/// </summary>
		private System.Drawing.Bitmap get_bmp_from_file(String name)
		{
			// A missing file yields a blank 15 by 15 bitmap, so callers always get an image.
			// Image.FromFile keeps the file open until the image is disposed.
			System.Drawing.Bitmap img = new System.Drawing.Bitmap(15, 15);

			string path_str;
			path_str = Path.GetDirectoryName(Application.ExecutablePath);
			path_str = Path.Combine(path_str, "Files");

			path_str = Path.Combine(path_str, "Images");

			path_str = Path.Combine(path_str, name + ".bmp");

			if (File.Exists(path_str) == true)
			{
				img = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(path_str);
			}

			return img;
		}
		// *****************************************************************
		//  update_grp_bmp()
		// *****************************************************************
		/// <summary>
		/// Updates the group images representing that selected/unselected 
		/// state of the each button in the group edit screen.
		/// </summary>
		private void update_grp_bmp()
		{
			// Update size of buttons per resize
			int iSize = ClientSize.Width / 25;
			// The indicator is 1/25 of the client width and at least 15 px wide, and its height
			// keeps the source ratio. E.g. a 500 px wide client with a 15 by 15 source gives 20 by
			// 20.
			if (iSize < 15) { iSize = 15; }

			int old_w, old_h, new_w, new_h;

			// -------------------------------------------
			// Create Selected Bitmap
			// -------------------------------------------
			Bitmap SelectBmp = get_bmp_from_file("Select");
			// White pixels become transparent so that the button colour shows around the
			// indicator.
			SelectBmp.MakeTransparent(Color.White);

			System.Drawing.Image img = SelectBmp;
			old_w = img.Width;
			old_h = img.Height;

			// Enforce Ratio
			new_w = iSize;
			new_h = old_h * new_w / old_w;

			// Resize
			sel_bmp = new System.Drawing.Bitmap(new_w, new_h);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(sel_bmp))
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
				System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, new_w, new_h);
				g.DrawImage(img, destRect, 0, 0, old_w, old_h, System.Drawing.GraphicsUnit.Pixel);
			}
			// -------------------------------------------
			// -------------------------------------------
			// Create Unselected Bitmap
			// -------------------------------------------
			Bitmap UnSelectBmp = get_bmp_from_file("Unselect");
			UnSelectBmp.MakeTransparent(Color.White);

			img = UnSelectBmp;
			old_w = img.Width;
			old_h = img.Height;

			// Enforce Ratio
			new_w = iSize;
			new_h = old_h * new_w / old_w;

			// Resize
			unsel_bmp = new System.Drawing.Bitmap(new_w, new_h);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(unsel_bmp))
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
				System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, new_w, new_h);
				g.DrawImage(img, destRect, 0, 0, old_w, old_h, System.Drawing.GraphicsUnit.Pixel);
			}
			// -------------------------------------------

			UnSelectBmp.Dispose();
			img.Dispose();
			SelectBmp.Dispose();
		}
		// *****************************************************************
		//  update_btn_lay()
		// *****************************************************************
		/// <summary>
		/// Updates the button layout.
		/// </summary>
		private void update_btn_lay(int h, int i)
		{
			// Update Buttons for current handset
			// -------------------------------------------------------------
			if (btnCol[h, i] != null)
			{
				// Convert.ToInt16 rounds to the nearest value with ties to even, and throws
				// OverflowException above 32767.
				btnCol[h, i].Left = System.Convert.ToInt16(HandsetGroups[h].Width * btn_pos[h, i].Left);
				btnCol[h, i].Width = System.Convert.ToInt16(HandsetGroups[h].Width * btn_pos[h, i].Width);

				btnCol[h, i].Top = System.Convert.ToInt16(HandsetGroups[h].Height * btn_pos[h, i].Top);
				btnCol[h, i].Height = System.Convert.ToInt16(HandsetGroups[h].Height * btn_pos[h, i].Height);

				// Resize relative to group size
				btnCol[h, i].Font = new System.Drawing.Font(btnCol[h, i].Font.FontFamily, HandsetGroups[h].Width * f_size[h, i]);

				// Resize the bitmap
				System.Drawing.Rectangle rect = System.Drawing.Rectangle.FromLTRB(0, 0, btnCol[h, i].Width, btnCol[h, i].Height);
				// sel_bmp and unsel_bmp must already exist. In groups mode, the constructor's
				// GrpEdit_ResizeEnd call builds them before any click.
				System.Drawing.Bitmap btn_img;

				// Determine if this button is selected or not
				if ((groups[h] & (1 << i)) > 0)
				{ btn_img = sel_bmp; }
				else
				{ btn_img = unsel_bmp; }

				btn_img.MakeTransparent(Color.White);

				// Update button background with bitmap
				System.Drawing.Bitmap bg_layer = new System.Drawing.Bitmap(rect.Width, rect.Height);
				using (Graphics g = Graphics.FromImage(bg_layer))
				{
					// The indicator is drawn in the top-right corner of a layer the size of the
					// button, and the rest of the layer stays transparent.
					g.DrawImage(btn_img, rect.Width - btn_img.Width, 0, btn_img.Width, btn_img.Height);
				}
				btnCol[h, i].Image = new System.Drawing.Bitmap(bg_layer);
			}
			// -------------------------------------------------------------
		}
		// *****************************************************************
		//  update_handset()
		// *****************************************************************
		/// <summary>
		/// Updates the handset layout.
		/// </summary>
		private void update_handset_lay(int h)
		{
			// Update handset per resize
			// -------------------------------------------------------------
			HandsetGroups[h].Left = System.Convert.ToInt16(ClientSize.Width * grp_pos[h].Left);
			// Handset boxes scale with the client area, as the ratios were taken from it.
			HandsetGroups[h].Width = System.Convert.ToInt16(ClientSize.Width * grp_pos[h].Width);

			HandsetGroups[h].Top = System.Convert.ToInt16(ClientSize.Height * grp_pos[h].Top);
			HandsetGroups[h].Height = System.Convert.ToInt16(ClientSize.Height * grp_pos[h].Height);
			// -------------------------------------------------------------
		}

		#endregion //Update

		// *****************************************************************
		//  GrpEdit_ResizeEnd()
		// *****************************************************************
		/// <summary>
		/// Responds to the form resize end event and updates the button 
		/// backgrounds accordingly.        
		/// </summary>
		private void GrpEdit_ResizeEnd(System.Object sender, System.EventArgs e)
		{
			// Organise Controls if form is in 'groups' mode
			if ((!init) && (Edit == edit_mode.groups))
			{
				// Suspend layout
				this.SuspendLayout();

				// Update selected images per resize
				update_grp_bmp();

				// Images are rebuilt first because update_btn_lay draws them. Each handset box is
				// resized before its buttons, which scale from the box's new size.
				for (byte h = 0; h < 4; h++)
				{
					if (mcs.can_hs[h].enable)
					{
						update_handset_lay(h);

						for (byte i = 0; i < 16; i++)
						{
							if (mcs.can_hs[h].btns[i].enable)
							{
								update_btn_lay(h, i);
							}
						}
					}
				}
			}
			// Resume layout
			this.ResumeLayout(true);
		}

			/// <summary>
			/// Flips visibility. This must run on the UI thread, which Timer1_Elapsed ensures
			/// through Invoke.
			/// </summary>
			private void toggle_vis(Button aBtn)
			{
				IntPtr btn_handle = aBtn.Handle;

				if (aBtn.Visible == true) { aBtn.Visible = false; }
				else { aBtn.Visible = true; }
			}

			// *****************************************************************
			//  Timer1_Elapsed()
			// *****************************************************************
			/// <summary>
			/// Responds to the timer event on a timer interval specified when
			/// the group edit screen is loaded. Used to flash fetchable buttons
			/// in the group edit screen that are part of the selected group.
			/// </summary>
			private void Timer1_Elapsed(System.Object sender, System.Timers.ElapsedEventArgs e)
			{
				// Toggle visibility state
				// -----------------------------------
				if (Timer1.Enabled == true)
				{
					// Only members of the selected group flash. Ordinary buttons and other groups'
					// buttons keep their visibility.
					for (int h = 0; h < 4; h++)
					{
						// Toggle visibility
						for (int i = 0; i < 16; i++)
						{
							// ---------------------------------------------------

							// Boolean flag returns true if a button uses the concurrent mode
							bool bGroup = (mcs.can_hs[h].btns[i].mode8 & 8) > 0 ? true : false;

							// ---------------------------------------------------
							// Boolean flag returns true if a button uses the concurrent mode
							// and the specified cluster index is that of the selected group.
							bool bThisGroup = false;

							// Only trigger for group buttons
							if (bGroup)
							{
								byte nClus = (byte)(mcs.can_hs[h].btns[i].mode8 & 0x07);

								bThisGroup = (nClus == grp_idx ? true : false);
							}
							// ---------------------------------------------------

							// Only fetchable buttons and in part of the selected group can be toggled to flash
							// ----------------------------------------------------
							if (bThisGroup)
							{
								if (btnCol != null)
								{
									// Disabled handsets and buttons have no control here.
									if (btnCol[h, i] != null)
									{
										if (btnCol[h, i].InvokeRequired)
										{
											// Invoke waits until the delegate has run on the UI
											// thread, so h and i still hold this iteration's
											// values when it reads them.
											btnCol[h, i].Invoke((MethodInvoker)delegate
											{
												toggle_vis(btnCol[h, i]);
											});
										}
									}
								}
							}
							// ----------------------------------------------------
						}
					}
				}
				// -----------------------------------
			}

			// *****************************************************************
			//  GrpEdit_FormClosing()
			// *****************************************************************
			/// <summary>
			/// Disables the timer responsible for flashing fetchable buttons in 
			/// the selected group when the group edit screen is closed.
			/// </summary>
			private void GrpEdit_FormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
			{
				// Timer1 exists only in groups mode. Stopping it ends the toggling once the screen
				// closes.
				if (Timer1 != null)
				{
					Timer1.Enabled = false;
				}
			}

		private void frm_group_edit_Load(object sender, System.EventArgs e)
		{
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
			this.SuspendLayout();
			// 
			// frm_group_edit
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(264, 148);
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.Name = "frm_group_edit";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GrpEdit_FormClosing);
			this.Load += new System.EventHandler(this.frm_group_edit_Load);
			this.ResizeEnd += new System.EventHandler(this.GrpEdit_ResizeEnd);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
