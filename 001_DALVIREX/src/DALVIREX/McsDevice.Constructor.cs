/*
 * Builds the device model for the main window: it creates the registration lists, the fixed-size
 * item arrays and the group nodes, then constructs every item into them. Each item is passed this
 * model, a flag block and its enabled and unused parent nodes, and registers itself with the lists
 * on creation. The constructor ends by setting up the tree, resetting every item and filling the
 * tree, as NewFile does later.
 */
using System.Collections.Generic;
using OutFuncEd;

namespace DALVIREX
{
    public partial class McsDevice
    {
        /// <summary>
        /// Builds the whole device model into the tree. The lists, the images and the arrays must
        /// exist before the first item, because every item's constructor registers itself and
        /// rebuilds the input list; the soft remote names the handset buttons, so it comes after
        /// them. Items whose flag block the device map does not name take
        /// their own free blocks: delays from 656, OR gates from 672, AND gates from 688, the
        /// warning at 704, the lightbar controller at 720 and the audio triggers from 736 and 800.
        /// </summary>
        public McsDevice(TreeViewFast tree, canlib.can_library lib, List<selectItems> tones, func_const funcs)
        {
            externalTree = tree;
            canlib = lib;
            OutputFuncs = funcs;
            // Three bytes of rvn_data, allocated before any item may use them.
            rvn_data = new byte[3];
            lst_Refresh = new List<void_func>();
            lst_Summary = new List<rtb_func>();
            lst_Clear = new List<void_func>();
            lst_Inputs = new List<void_func>();
            lstSum = new List<rtb_func>();
            lstClr = new List<void_func>();
            lstInp = new List<void_func>();
            lstPop = new List<void_func>();
            lstWriteSet = new List<del_write_set>();
            lstReadSet = new List<del_read_set>();
            mcsd = new mcs_data();
            FlashMemory = new nordatec.mcs_flash();
            tv_add_images(tree.ImageList);
            btn_names = read_common_btn_names();

            // The array lengths fix how many of each item the device has, and the loops below fill
            // every slot.
            LbcModules = new mcs_lbc[8];
            SerialIo = new mcs_io[2];
            HandsetButtons = new mcs_handset_btn[16];
            can_hs = new mcs_can_handset[4];
            sfuncs = new mcs_sfunc[8];
            warn = new mcs_warn[1];
            AudioTriggers = new mcs_audio[64];
            ExternalAudio = new mcs_audio[80];
            Fans = new FanChannel[4];
            OrLogic = new OrGate[16];
            AndLogic = new mcs_and[16];
            GroupButtons = new mcs_grp_btn[8];

            // The last argument is the node's PosIndex, which sets its order among its siblings,
            // lowest first; each "Unused" node takes 200.
            mcs_node = new mcsTreeNode(name_32, img_mcs32, img_mcs32, 2);
            handset_node = new mcsTreeNode("Handsets", img_handsets, img_handsets, 1);
            hs_legacy_node = new mcsTreeNode("RS485 Handset", img_legacy_handset, img_legacy_handset, 1);
            tn_hs_can = new mcsTreeNode("CAN Handsets", img_handset, img_handset, 0);
            tn_hs_can_dis = new mcsTreeNode("Unused", img_handset_dis, img_handset_dis, 200);
            group_node = new mcsTreeNode("Combination Buttons", img_combo_groups, img_combo_groups, 100);
            group_node_dis = new mcsTreeNode("Unused", img_combo_groups, img_combo_groups, 200);
            modules_node = new mcsTreeNode("Modules", img_logic_functions, img_logic_functions, 10);
            ext_can = new mcsTreeNode("External CAN", img_can, img_can, 3);
            exp_node_dis = new mcsTreeNode("Unused", img_exp_dis, img_exp_dis, 200);
            lbc_node = new mcsTreeNode("LBC Modules", img_lbc, img_lbc, 10);
            lbc_node_dis = new mcsTreeNode("Unused", img_lbc_dis, img_lbc_dis, 200);
            sfunc_node = new mcsTreeNode("Delays", img_tmr, img_tmr, 10);
            sfunc_node_dis = new mcsTreeNode("Unused", img_tmr_dis, img_tmr_dis, 200);
            aud_node = new mcsTreeNode("Audio", img_spkr, img_spkr, 10);
            aud_int_node = new mcsTreeNode("Internal Audio", img_spkr, img_spkr, 0);
            aud_int_node_dis = new mcsTreeNode("Unused", img_spkr_dis, img_spkr_dis, 200);
            aud_ext_node = new mcsTreeNode("External Audio", img_spkr, img_spkr, 1);
            aud_ext_node_dis = new mcsTreeNode("Unused", img_spkr_dis, img_spkr_dis, 200);
            fan_node = new mcsTreeNode("Fans", img_fan, img_fan, 10);
            fan_node_dis = new mcsTreeNode("Unused", img_fan_dis, img_fan_dis, 200);
            or_node = new mcsTreeNode("OR Logic", img_or, img_or, 10);
            or_node_dis = new mcsTreeNode("Unused", img_or_dis, img_or_dis, 200);
            and_node = new mcsTreeNode("AND Logic", img_and, img_and, 10);
            and_node_dis = new mcsTreeNode("Unused", img_and_dis, img_and_dis, 200);

            progname = new mcs_name(this, "New Application", img_pencil, null);
            // The three RS485 selectors share 21 and are told apart by their last argument, 0 to
            // 2.
            rs485_Illum = new mcs_input_select(this, "Illumination", 21, null, 0);
            rs485_RunStat = new mcs_input_select(this, "Run Status", 21, null, 1);
            rs485_Combo_Change = new mcs_input_select(this, "Combination Change", 21, null, 2);
            rs485_Type = new mcs_boolean("Handset Type", "16 Button", "7 Button", img_ww_16, img_ww_7, 3);

            // The master takes index 0 and the slaves 1 and 2. Slave i's watchdog flags sit 112
            // apart: slave 1 (i = 0) uses 1616 and 1632, and slave 2 uses 1728 and 1744.
            DigitalIo = new mcs_io(this, "Master", mcs_bit.DigitalIoWatchdogHigh, mcs_bit.DigitalIoWatchdogLow, mcs_node, 0, mcs_device.MCS32);
            for (int i = 0; i < SerialIo.Length; i++)
                SerialIo[i] = new mcs_io(this, "Slave " + (i + 1), (mcs_bit)(1616 + 112 * i), (mcs_bit)(1632 + 112 * i), mcs_node, i + 1, mcs_device.MCS32);

            system = new mcs_system(this, mcs_node);
            siren = new mcs_siren(this, "Siren", img_spkr, img_spkr_dis, modules_node, tones);
            runlock = new mcs_runlock(this, "Run Lock", img_runlock, img_runlock_dis, modules_node);
            arrow = new mcs_arrow(this, "Arrow / Director", img_arrow_right, img_arrow_right, modules_node);
            gateway = new mcs_gateway(this, "Gateway", img_gate, img_gate_dis, modules_node);
            split = new mcs_split(this, "Split Charge", img_split, img_split_dis, modules_node);
            // Battery monitor and tamper are built with ChangeOptions.DenyChange, while the
            // repeated items below use AllowChange.
            battmon = new mcs_battmon(this, -1, "Battery Monitor", ChangeOptions.DenyChange, img_batt, img_batt_dis, modules_node);
            tamper = new mcs_tamper(this, 1344, ChangeOptions.DenyChange, img_tamper, img_tamper_dis, modules_node);
            saloon = new mcs_saloon(this, img_saloon, img_saloon_dis, modules_node);
            opti = new mcs_opti(this, img_data, img_data_dis, ext_can);
            tx_stream = new mcs_stream(this, "Data Stream", img_data, img_data_dis, modules_node);
            car_can = new mcs_car_can(this, "Vehicle CAN", ext_can, canlib);
            modbus = new mcs_modbus(this, ext_can);
            ExtendedLbc = new ElbcChannel(this, 720, "Lightbar Controller", ChangeOptions.AllowChange, img_exp, img_exp_dis, ext_can, exp_node_dis);

            // Sixteen flags per module: module 0 starts at 240 and module 7 at 352, ending at 367,
            // just before the handset buttons at 368.
            for (int i = 0; i < LbcModules.Length; i++)
                LbcModules[i] = new mcs_lbc(this, (byte)i, (ushort)(240 + 16 * i), "LBC Module", ChangeOptions.AllowChange, img_lbc, img_lbc_dis, lbc_node, lbc_node_dis);
            // One flag per button, 368 to 383.
            for (int i = 0; i < HandsetButtons.Length; i++)
                HandsetButtons[i] = new mcs_handset_btn(this, i, (ushort)(368 + i), "Button", ChangeOptions.AllowChange, img_legacy_handset, img_legacy_handset_dis, hs_legacy_node, btn_names);
            // Each CAN handset takes three blocks of 16: handset 0 starts at 432, 496 and 560, and
            // handset 3 at 480, 544 and 608, so the last block ends at 623.
            for (int i = 0; i < can_hs.Length; i++)
                can_hs[i] = new mcs_can_handset(this, i, (ushort)(432 + 16 * i), (ushort)(496 + 16 * i), (ushort)(560 + 16 * i), "CAN Handset", ChangeOptions.AllowChange, img_handset, img_handset_dis, tn_hs_can, tn_hs_can_dis, pop_can_hs, btn_names);
            // Four flags per combination button, from 624. Button 7 starts at 652 and ends at 655,
            // just before the delays at 656.
            for (int i = 0; i < GroupButtons.Length; i++)
                GroupButtons[i] = new mcs_grp_btn(this, i, (ushort)(624 + 4 * i), "Combination Button", ChangeOptions.AllowChange, img_group_mono, img_group_mono, group_node, group_node_dis, this);
            for (int i = 0; i < sfuncs.Length; i++)
                sfuncs[i] = new mcs_sfunc(this, (byte)i, (ushort)(656 + i), "Delay", ChangeOptions.AllowChange, img_tmr, img_tmr_dis, sfunc_node, sfunc_node_dis);
            for (int i = 0; i < OrLogic.Length; i++)
                OrLogic[i] = new OrGate(this, (byte)i, (ushort)(672 + i), "OR Gate", ChangeOptions.AllowChange, img_or, img_or_dis, or_node, or_node_dis);
            for (int i = 0; i < AndLogic.Length; i++)
                AndLogic[i] = new mcs_and(this, (byte)i, (ushort)(688 + i), "AND Gate", ChangeOptions.AllowChange, img_and, img_and_dis, and_node, and_node_dis);
            warn[0] = new mcs_warn(this, 0, 704, "Warning Tone", ChangeOptions.AllowChange, img_spkr, img_spkr_dis, modules_node, modules_node);
            // Eight flags per fan: fan 0 at 1296 to fan 3 at 1320, ending at 1327.
            for (int i = 0; i < Fans.Length; i++)
                Fans[i] = new FanChannel(this, (byte)i, (ushort)(1296 + 8 * i), "Fan", ChangeOptions.AllowChange, img_fan, img_fan_dis, fan_node, fan_node_dis);
            // Internal announcements use 736 to 799 and external ones 800 to 879, one flag each.
            // Both start with the ApplyHandbrake phrase; the two boolean arguments differ between
            // the two kinds.
            for (int i = 0; i < AudioTriggers.Length; i++)
                AudioTriggers[i] = new mcs_audio(this, (byte)i, (ushort)(736 + i), "Announcement", ChangeOptions.AllowChange, img_spkr, img_spkr_dis, aud_int_node, aud_int_node_dis, false, mcsaudio.phrase_id.ApplyHandbrake, true);
            for (int i = 0; i < ExternalAudio.Length; i++)
                ExternalAudio[i] = new mcs_audio(this, (byte)i, (ushort)(800 + i), "External Announcement", ChangeOptions.AllowChange, img_spkr, img_spkr_dis, aud_ext_node, aud_ext_node_dis, true, mcsaudio.phrase_id.ApplyHandbrake, false);
            DataTerminal = new SoftRemoteControl(this, "Soft Remote", img_data, img_data_dis, ext_can);

            // Runs only once every item exists and has registered itself.
            setup_tree();
            clear_all();
            populateTree();
        }
    }
}
