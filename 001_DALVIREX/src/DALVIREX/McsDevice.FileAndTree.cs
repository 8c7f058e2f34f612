/*
 * Loads and saves a device configuration file and builds the tree view that shows that
 * configuration. OpenFile reads the file bytes and read_mem_buff splits them into packets. Each
 * packet is processed in turn, then the device type is checked and populateTree fills every
 * component's nodes. Save and get_download_data both regenerate the flash image with build_mem and
 * copy bytes out of FlashMemory.flash. tv_add_images appends the node icons to the image list and
 * records their start indexes in static fields. mcs_root and mcs_input_select read those fields
 * later, so tv_add_images must run before any node is drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.IO.Ports;

namespace DALVIREX
{
    public partial class McsDevice
    {
        /// <summary>
        /// First image-list index of the 128 colour swatches. It stays -1 until tv_add_images runs,
        /// and it is static, so every device instance shares it.
        /// </summary>
        private static int btn_col_idx = -1;
        private static int btn_basic = -1;
        private static int btn_x = -1;
        private static int btn_mode = -1;
        private static int btn_act_none = -1;
        private static int btn_act_off = -1;
        private static int btn_act_on = -1;
        /// <summary>
        /// One image index per "State 0" to "State 7" icon, filled in order by the last loop of
        /// tv_add_images.
        /// </summary>
        private static int[] btn_act = new int[8] { -1, -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// Appends the icons after any images already in the list and records each group's start
        /// index. It reads Images[0] for the pixel format, so the list must already hold at least
        /// one image. The colour blocks come first: 64 swatches from frm_col.FromIndex(c, false),
        /// then 64 from FromIndex(c, true). mcs_root.upd_t_node adds 64 to select the second block
        /// when a button is dimmed.
        /// </summary>
        private void tv_add_images(ImageList img_lst)
        {
            btn_col_idx = img_lst.Images.Count;
            // A single scratch bitmap is redrawn for every icon and disposed once, after the last
            // Add.
            Bitmap map = new Bitmap(img_lst.ImageSize.Width, img_lst.ImageSize.Height, img_lst.Images[0].PixelFormat);

            for (byte col = 0; col < 8; col++)
            {
                for (byte hue = 0; hue < 8; hue++)
                {
                    byte w = 32;
                    byte h = 32;
                    // The colour index runs 0 to 63 in the order the swatches are added. For
                    // example, col 2 and hue 3 give 3 + 16 = 19, so that swatch sits at
                    // btn_col_idx + 19.
                    byte c = (byte)(hue + col * 8);

                    Button tmpbtn = new Button();
                    tmpbtn.BackColor = frm_col.FromIndex(c, false);
                    tmpbtn.ForeColor = Color.White;
                    tmpbtn.Size = new Size(w, h);
                    tmpbtn.DrawToBitmap(map, new Rectangle(0, 0, tmpbtn.Width, tmpbtn.Height));
                    img_lst.Images.Add(map);
                }
            }
            for (byte col = 0; col < 8; col++)
            {
                for (byte hue = 0; hue < 8; hue++)
                {
                    byte w = 32;
                    byte h = 32;
                    byte c = (byte)(hue + col * 8);

                    Button tmpbtn = new Button();
                    tmpbtn.BackColor = frm_col.FromIndex(c, true);
                    tmpbtn.ForeColor = Color.White;
                    tmpbtn.Size = new Size(w, h);
                    tmpbtn.DrawToBitmap(map, new Rectangle(0, 0, tmpbtn.Width, tmpbtn.Height));
                    img_lst.Images.Add(map);
                }
            }

            

            // Each single icon records the current Count just before its own Add, so the stored
            // index points at that icon.
            btn_basic = img_lst.Images.Count;
            Button btnBasic = new Button();
            btnBasic.BackColor = Color.LightGray;
            btnBasic.Size = new Size(32, 32);
            btnBasic.DrawToBitmap(map, new Rectangle(0, 0, btnBasic.Width, btnBasic.Height));
            img_lst.Images.Add(map);

            btn_mode = img_lst.Images.Count;
            Button btnMode = new Button();
            btnMode.BackColor = Color.White;
            btnMode.Size = new Size(32, 32);
            btnMode.Font = new Font(FontFamily.GenericSerif, 6);
            btnMode.Text = "Mode";
            btnMode.DrawToBitmap(map, new Rectangle(0, 0, btnMode.Width, btnMode.Height));
            img_lst.Images.Add(map);

            btn_act_none = img_lst.Images.Count;
            Button btnActNone = new Button();
            btnActNone.BackColor = Color.White;
            btnActNone.Size = new Size(32, 32);
            btnActNone.Font = new Font(FontFamily.GenericSerif, 7);
            btnActNone.Text = "No Act";
            btnActNone.DrawToBitmap(map, new Rectangle(0, 0, btnActNone.Width, btnActNone.Height));
            img_lst.Images.Add(map);

            btn_act_on = img_lst.Images.Count;
            Button btnActOn = new Button();
            btnActOn.BackColor = Color.White;
            btnActOn.Size = new Size(32, 32);
            btnActOn.Font = new Font(FontFamily.GenericSerif, 7);
            btnActOn.Text = "Act On";
            btnActOn.DrawToBitmap(map, new Rectangle(0, 0, btnActOn.Width, btnActOn.Height));
            img_lst.Images.Add(map);

            btn_act_off = img_lst.Images.Count;
            Button btnActOff = new Button();
            btnActOff.BackColor = Color.White;
            btnActOff.Size = new Size(32, 32);
            btnActOff.Font = new Font(FontFamily.GenericSerif, 7);
            btnActOff.Text = "Act Off";
            btnActOff.DrawToBitmap(map, new Rectangle(0, 0, btnActOff.Width, btnActOff.Height));
            img_lst.Images.Add(map);

            btn_x = img_lst.Images.Count;
            Button btnx = new Button();
            btnx.BackColor = Color.White;
            btnx.Size = new Size(32, 32);
            btnx.DrawToBitmap(map, new Rectangle(0, 0, btnx.Width, btnx.Height));
            img_lst.Images.Add(map);

            // Adds eight labelled state icons. btn_act[row] holds the index of the icon labelled
            // "State row".
            for (byte row = 0; row < 8; row++)
            {
                btn_act[row] = img_lst.Images.Count;
                Button btnActTimer = new Button();
                btnActTimer.BackColor = Color.White;
                btnActTimer.Size = new Size(32, 32);
                btnActTimer.Font = new Font(FontFamily.GenericSerif, 6);
                btnActTimer.Text = "State " + row.ToString();
                btnActTimer.DrawToBitmap(map, new Rectangle(0, 0, btnActTimer.Width, btnActTimer.Height));
                img_lst.Images.Add(map);
            }

            map.Dispose();
        }

        /// <summary>
        /// Returns a new bitmap holding the given rectangle of the source, with the source's pixel
        /// format. The rectangle must lie inside the source bitmap.
        /// </summary>
        public Bitmap CropBitmap(Bitmap bitmap, int cropX, int cropY, int cropWidth, int cropHeight)
        {
            Rectangle rect = new Rectangle(cropX, cropY, cropWidth, cropHeight);
            Bitmap cropped = bitmap.Clone(rect, bitmap.PixelFormat);
            return cropped;
        }

        /// <summary>
        /// Differs from CropBitmap by drawing the section onto a new bitmap with the default pixel
        /// format, instead of cloning it.
        /// </summary>
        public static Bitmap Copy(Bitmap srcBitmap, Rectangle section)
        {
            // Create the new bitmap and associated graphics object
            Bitmap bmp = new Bitmap(section.Width, section.Height);
            Graphics g = Graphics.FromImage(bmp);

            // Draw the specified section of the source bitmap to the new one
            g.DrawImage(srcBitmap, 0, 0, section, GraphicsUnit.Pixel);

            // Clean up
            g.Dispose();

            // Return the bitmap
            return bmp;
        }

        /// <summary>
        /// Rebuilds the input list first so that each registered Refresh delegate reads current
        /// descriptions. Every mcs_input_select adds its Refresh to lst_Refresh when it is
        /// constructed.
        /// </summary>
        public void refresh_input_selects()
        {
            build_input_list();

            foreach (var lp in lst_Refresh)
            {
                lp();
            }

        }


        /// <summary>
        /// The flag is ignored; the zone list comes straight from FlashMemory.
        /// </summary>
        public List<nordatec.flash_zone> get_download_zones(bool Dummy)
        {
            return FlashMemory.Zones;
        }

        /// <summary>
        /// Regenerates the flash image and returns a buffer one sector larger than the sectors in
        /// use. Bytes past used_size stay zero. For example, a used_size of 600 gives 3 sectors and
        /// a 1024-byte buffer, in which bytes 600 to 1023 are zero.
        /// </summary>
        public byte[] get_download_data(bool NewRVN, bool getMCS32Firmware, bool getMCS16Firmware, bool getMCS8Firmware, bool getMCSH16Firmware)
        {
            byte[] rtn_val = null;

            var used_size = this.build_mem(NewRVN, getMCS32Firmware, getMCS16Firmware, getMCS8Firmware, getMCSH16Firmware);

            // Sectors are counted as used_size / 256, plus one for a partly used sector.
            var used_sectors = used_size / 256;
            if ((used_size % 256) != 0)
                used_sectors++;

            rtn_val = new byte[(used_sectors + 1) * 256];

            for (uint cntr = 0; cntr < used_size; cntr++)
            {
                rtn_val[cntr] = this.FlashMemory.flash[cntr];
            }

            return rtn_val;
        }



        /// <summary>
        /// Sets the user name from the file name without its extension, so "Bus.mcs" becomes "Bus".
        /// That name is set before build_mem, so it goes into the saved data. FileMode.Create
        /// replaces any existing file. Only FlashMemory.configOnlyUsed bytes are written.
        /// </summary>
        public void Save(string filename)
        {
            this.OpenedFileName = filename;
            this.progname.info.userName = Path.GetFileNameWithoutExtension(filename);
            this.mcs_file = new System.IO.FileStream(this.OpenedFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

            this.build_mem(true,false,false,false,false);

            this.FlashMemory.copy_last_flash();

            this.mcs_file.Position = 0;

            for (uint index = 0; index < this.FlashMemory.configOnlyUsed; index++)
                this.mcs_file.WriteByte(this.FlashMemory.flash[index]);

            this.mcs_file.Flush();
            this.mcs_file.Close();
        }

        /// <summary>
        /// A missing file does nothing: no error is raised and no state changes. After parsing,
        /// build_mem and copy_last_flash regenerate the flash image from the loaded objects.
        /// </summary>
        public void OpenFile(string filename)
        {
            if (System.IO.File.Exists(filename) == true)
            {
                this.OpenedFileName = filename;
                this.mcs_file = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);
                var file_flash = this.ReadFully(this.mcs_file);
                // Closed before parsing, so a file that fails to parse is not left locked.
                this.mcs_file.Close();

                this.read_mem_buff(file_flash);

                this.build_mem(false, false, false, false, false);
                this.FlashMemory.copy_last_flash();
            }
        }
        /// <summary>
        /// Clears every component, then scans the whole buffer for packets with srch_mem. srch_mem
        /// advances i by reference and carries opt_toggle between calls. The loop ends on the first
        /// call that returns false. Each packet is copied into its own array, and packets are
        /// processed in the order they were found. Device checks and tree population run only after
        /// all packets are processed.
        /// </summary>
        public void read_mem_buff(byte[] file_flash)
        {
            uint i = 0;
            this.clear_all();

            //find packets
            uint pkt_loc, pkt_len;
            List<byte[]> pkt_lst = new List<byte[]>();

            uint opt_toggle = 0;

            bool result = true;
            while (result == true)
            {
                result = FlashMemory.srch_mem(ref file_flash, (uint)file_flash.Length, ref i, out pkt_loc, out pkt_len, ref opt_toggle);
                if (result == true)
                {
                    byte[] buff = new byte[pkt_len];
                    for (uint i3 = 0; i3 < pkt_len; i3++)
                    {
                        buff[i3] = file_flash[pkt_loc + i3];
                    }
                    pkt_lst.Add(buff);
                }
            }
            for (int j = 0; j < pkt_lst.Count; j++)
            {
                startTicks = DateTime.Now.Ticks;
                this.process_pkt(pkt_lst[j]);
                // DateTime ticks are 100 ns each, so dividing by 1000 stores the time of the last
                // packet in units of 0.1 ms.
                elapsedTicks = (DateTime.Now.Ticks - startTicks) / 1000;
            }
            this.DeviceChecks();
            this.populateTree();
        }

        public string OpenedFileName;

        /// <summary>
        /// Runs every registered clear delegate, then clears the notes of the digital I/O, each
        /// serial I/O and each LBC module.
        /// </summary>
        public void clear_all()
        {
            if (lst_Clear.Count > 0)
            {
                foreach (var lp in lst_Clear)
                {
                    lp();
                }
            }

            this.DigitalIo.ClearNotes();

            for (byte i = 0; i < this.SerialIo.Length; i++)
            {
                this.SerialIo[i].ClearNotes();
            }
            for (byte i = 0; i < this.LbcModules.Length; i++)
            {
                this.LbcModules[i].clearNotes();
            }
        }

        /// <summary>
        /// Populates the first four can_hs entries, so the array must hold at least four.
        /// </summary>
        public void pop_can_hs()
        {
            for (byte i3 = 0; i3 < 4; i3++)
            {
                this.can_hs[i3].populate();
            }
        }

        /// <summary>
        /// ioChecks runs before DeviceType is read. Audio is shown for battmon and gateway only on
        /// MCS32 and hidden for MCS16, MCS8 and MCSH16. Any other type leaves both flags as they
        /// were.
        /// </summary>
        public void DeviceChecks()
        {
            this.DigitalIo.ioChecks();
            if (this.DigitalIo.DeviceType == mcs_device.MCS32)
            {
                this.battmon.hide_audio = false;
                this.gateway.hide_audio = false;
            }
            else if (this.DigitalIo.DeviceType == mcs_device.MCS16)
            {
                this.battmon.hide_audio = true;
                this.gateway.hide_audio = true;
            }
            else if (this.DigitalIo.DeviceType == mcs_device.MCS8)
            {
                this.battmon.hide_audio = true;
                this.gateway.hide_audio = true;
            }
            else if (this.DigitalIo.DeviceType == mcs_device.MCSH16)
            {
                this.battmon.hide_audio = true;
                this.gateway.hide_audio = true;
            }

        }

        /// <summary>
        /// The user name follows the new default only while it still equals the old default, so
        /// names the user changed are kept. Index is zero-based: "Fan" with Index 0 gives "Fan 1".
        /// </summary>
        private static void set_new_name(string newName, mcs_root[] root, byte Index)
        {
            if (root[Index].info.userName == root[Index].info.defaultName)
            {
                root[Index].info.userName = (newName + " " + (Index + 1));
            }
            root[Index].info.defaultName = (newName + " " + (Index + 1));
        }

        /// <summary>
        /// Removes the node only when its parent is attached to a tree view. Invoke runs the
        /// removal synchronously on the tree's UI thread when the caller is on another thread.
        /// </summary>
        private static void ts_remove_node(mcs_root root)
        {
            if (root.TitleNode.Parent != null && root.TitleNode.Parent.TreeView != null)
            {
                if (root.TitleNode.Parent.TreeView.InvokeRequired)
                {
                    root.TitleNode.Parent.TreeView.Invoke( (MethodInvoker) delegate () {
                        root.TitleNode.Remove();
                    });
                }
                else
                    root.TitleNode.Remove();
            }
        }

        public void populateTree()
        {
            progname.populate();
            system.populate();
            siren.populate();
            car_can.populate();
            modbus.populate();
            runlock.populate();
            arrow.populate();
            battmon.populate();
            split.populate();
            gateway.populate();
            tamper.populate();
            saloon.populate();
            opti.populate();
            pop_can_hs();

            for (byte i1 = 0; i1 < 8; i1++)
                GroupButtons[i1].populate();

            DigitalIo.populate();
            SerialIo[0].populate();
            SerialIo[1].populate();
            for (byte i1 = 0; i1 < 16; i1++)
            {
                HandsetButtons[i1].populate();
            }
            for (byte i1 = 0; i1 < sfuncs.Length; i1++)
            {
                sfuncs[i1].populate();
            }
            foreach (var lp in warn)
                lp.populate();
            // Audio triggers are populated only on MCS32. On other types, any trigger node still
            // attached is taken out of the tree.
            if (DigitalIo.DeviceType == mcs_device.MCS32)
            {
                foreach (var lp in AudioTriggers)
                    lp.populate();
            }
            else
            {
                foreach (var lp in AudioTriggers)
                {
                    if (lp.TitleNode.Parent != null)
                        ts_remove_node(lp);
                }
            }
            foreach (var lp in ExternalAudio)
                lp.populate();

            for (byte i1 = 0; i1 < OrLogic.Length; i1++)
                OrLogic[i1].populate();
            for (byte i1 = 0; i1 < AndLogic.Length; i1++)
                AndLogic[i1].populate();

            for (byte i1 = 0; i1 < 8; i1++)
                LbcModules[i1].populate();

            ExtendedLbc.populate();

            for (byte i1 = 0; i1 < 4; i1++)
                Fans[i1].populate();

            tx_stream.populate();
            // Runs after every component is populated, so input selects show the names just
            // loaded.
            refresh_input_selects();
            if (externalTree.InvokeRequired)
            {
                externalTree.Invoke((MethodInvoker)delegate () {
                    // Nodes[1] is the handset node when the tree was built by setup_tree, which
                    // adds it second.
                    this.externalTree.Nodes[1].Expand();
                });
            }
            else
                this.externalTree.Nodes[1].Expand();

        }

        /// <summary>
        /// Builds the fixed node hierarchy under externalTree, or does nothing when there is no
        /// tree. The root order is program title, handset, mcs node, then ext_can, which is the
        /// order populateTree relies on for Nodes[1].
        /// </summary>
        private void setup_tree()
        {
            if (this.externalTree != null)
            {
                this.externalTree.Nodes.Add(progname.TitleNode);
                this.externalTree.Nodes.Add(this.handset_node);

                this.handset_node.Nodes.Add(this.tn_hs_can);
                this.tn_hs_can.Nodes.Add(this.group_node);
                this.group_node.Nodes.Add(this.group_node_dis);
                this.tn_hs_can.Nodes.Add(this.tn_hs_can_dis);

                this.handset_node.Nodes.Add(this.hs_legacy_node);
                this.hs_legacy_node.Nodes.Add(this.rs485_Type.Node);
                this.hs_legacy_node.Nodes.Add(this.rs485_Illum.Node);
                this.hs_legacy_node.Nodes.Add(this.rs485_RunStat.Node);
                this.hs_legacy_node.Nodes.Add(this.rs485_Combo_Change.Node);


                this.externalTree.Nodes.Add(this.mcs_node);
                this.mcs_node.setAsParent(this.modules_node);

                this.modules_node.Nodes.Add(this.and_node);
                this.and_node.Nodes.Add(this.and_node_dis);
                this.modules_node.Nodes.Add(this.or_node);
                this.or_node.Nodes.Add(this.or_node_dis);
                this.modules_node.Nodes.Add(this.sfunc_node);
                this.sfunc_node.Nodes.Add(this.sfunc_node_dis);
                this.modules_node.Nodes.Add(this.aud_node);
                this.aud_node.Nodes.Add(this.aud_int_node);
                this.aud_int_node.Nodes.Add(this.aud_int_node_dis);
                this.aud_node.Nodes.Add(this.aud_ext_node);
                this.aud_ext_node.Nodes.Add(this.aud_ext_node_dis);
                this.modules_node.Nodes.Add(this.fan_node);
                this.fan_node.Nodes.Add(this.fan_node_dis);

                this.externalTree.Nodes.Add(this.ext_can);
                this.ext_can.setAsParent(this.lbc_node);
                this.lbc_node.Nodes.Add(this.lbc_node_dis);
            }
        }

    }
}
