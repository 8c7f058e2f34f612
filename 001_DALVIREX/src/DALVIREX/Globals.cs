/*
 * Shared declarations for the DALVIREX namespace. There are two sequential-layout structs, small
 * option enums, and delegate signatures that let forms and workers pass callbacks to each other.
 * There is also the mcs_bit table, which gives each named bit a ushort number. Most group heads in
 * that table sit on multiples of 16, so a number splits into a block (value / 16) and a position
 * inside it (value % 16). For example, 1237 is block 77, position 5. Several group names share the
 * number of their first member. None of these types hold logic; they only fix shapes and numbers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DALVIREX
{
    /// <summary>
    /// Four floats kept in declared order. Sequential layout keeps that order in memory, so the
    /// struct can be copied to or from unmanaged memory field by field. Left and Top give the
    /// corner and Width and Height the size, so the right edge is Left + Width, e.g. 10 + 40 = 50.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct bounds
    {
        public float Left;
        public float Top;
        public float Width;
        public float Height;
    }

    /// <summary>
    /// Mirrors the Win32 WINDOWPLACEMENT record field by field. Sequential layout keeps the order
    /// the native layout needs, and POINT and RECT must also be laid out sequentially for the
    /// offsets to match. Reordering or adding fields breaks marshalling.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// The Win32 placement calls expect this to hold the struct's size in bytes, that is
        /// Marshal.SizeOf(typeof(WINDOWPLACEMENT)), before the call.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        /// <summary>
        /// Win32 uses this rectangle for the window's restored, non-maximised bounds.
        /// </summary>
        public RECT normalPosition;
    }


    /// <summary>
    /// Values are numbered 0 and 1 by default, so reordering them changes any stored or cast
    /// number.
    /// </summary>
    public enum edit_mode
    {
        groups,
        setup
    }

    /// <summary>
    /// Parameterless callbacks returning a bool or a string, so a check or a text source can be
    /// handed over without a dedicated interface.
    /// </summary>
    public delegate bool mcs_bool_func();
    public delegate string mcs_string_func();

    public delegate bool del_read_set(byte[] data);
    /// <summary>
    /// Read and write are paired: del_write_set receives a FlashData callback, so the writer hands
    /// its byte buffer on through that callback instead of returning it.
    /// </summary>
    public delegate void del_write_set(bool force, FlashData AddFlash);
    public delegate void void_func();
    public delegate void a_save(uint Serial, DateTime when, string desc);

    /// <summary>
    /// size and Progression are both uint. A listener that draws a percentage computes Progression
    /// * 100 / size, e.g. 250 of 1000 gives 25, and has to treat size 0 separately. Style picks
    /// which text form goes in the bar.
    /// </summary>
    public delegate void a_progress(uint size, uint Progression, string Text, ProgressBarTextStyle Style);

    /// <summary>
    /// Used to control what is shown in a progress bar
    /// </summary>
    public enum ProgressBarTextStyle { None, Percent, Text }

    public delegate void int_func(int value);

    public delegate void FlashData(byte[] data);

    /// <summary>
    /// Whether processing of a bank action will be allowed to change the source bank
    /// </summary>
    public enum ChangeOptions { AllowChange, DenyChange }


    /// <summary>
    /// Whether the preferences window should show a notes tab, which shows one notes object.
    /// </summary>
    public enum NotesOption { NoNotes, UsesNotes }

    /// <summary>
    /// Same parameter list as EventHandler, so one method can be bound to either. C# still will not
    /// cast one delegate type to the other, so each must be created from the method itself.
    /// </summary>
    public delegate void ev_func(object sender, EventArgs e);

    /// <summary>
    /// These two match the WinForms tree-node click and key-press handler shapes. A handler method
    /// fits both this delegate and the control event, though the delegate types are not
    /// interchangeable.
    /// </summary>
    public delegate void node_click(object sender, TreeNodeMouseClickEventArgs e);
    public delegate void node_keypress(Object sender, KeyPressEventArgs e);

    public delegate List<string> list_func();

    public delegate void rtb_func(RichTextBox rtb);

    /// <summary>
    /// Backed by ushort, so every value must fit 0 to 65535; the largest here is 2019. Names
    /// sharing a number, such as sys and sys_off at 0, are the same value at run time.
    /// Enum.ToString on such a value may print either name, and a switch cannot list both as
    /// separate cases.
    /// </summary>
    public enum mcs_bit : ushort
    {
        /* #### Systems #### */
        sys = 0,
        sys_off = 0,
        SystemOn = 1,
        sys_self = 2,
        /// <summary>
        /// The four echo PTT bits run 8 to 11, one per echo index, so the bit for index n is 8 + n,
        /// e.g. index 2 gives 10.
        /// </summary>
        SystemEcho0Ptt = 8,
        SystemEcho1Ptt = 9,
        SystemEcho2Ptt = 10,
        SystemEcho3Ptt = 11,
        sys_tamper_any = 12,
        /* #### IOports #### */
        DigitalIoWatchdogHigh = 16,
        DigitalIoWatchdogLow = 32,
        /// <summary>
        /// Sits 12 positions into the low watchdog block (32 + 12 = 44). The two serial IO low
        /// blocks repeat the same offset: 1632 + 12 = 1644 and 1744 + 12 = 1756.
        /// </summary>
        DigitalIoWatchdogLowPtt = 44,
        /* #### Expandas #### */
        Expander0 = 112,
        /// <summary>
        /// Expander blocks are 16 apart: ExpanderN = 112 + 16N, e.g. Expander5 = 112 + 80 = 192.
        /// The line bus controllers follow the same rule from 240, so LineBusController7 = 240 +
        /// 112 = 352.
        /// </summary>
        Expander1 = 128,
        Expander2 = 144,
        Expander3 = 160,
        Expander4 = 176,
        Expander5 = 192,
        Expander6 = 208,
        Expander7 = 224,
        /* #### Local Control Bus #### */
        LineBusController0 = 240,
        LineBusController1 = 256,
        LineBusController2 = 272,
        LineBusController3 = 288,
        LineBusController4 = 304,
        LineBusController5 = 320,
        LineBusController6 = 336,
        LineBusController7 = 352,
        /* #### E-Shout #### */
        EshOne = 368,
        esh1_flags = 384,
        /// <summary>
        /// Shares 384 with esh1_flags, so both names are one value.
        /// </summary>
        EshOnePtt = 384,
        /* #### ECH #### */
        ech_flags0 = 400,
        /// <summary>
        /// Within the first ECH flag block, prewalk index n is 400 + n and walking index n is 404 +
        /// n, both for n 0 to 3.
        /// </summary>
        echf0_prewalk0 = 400,
        echf0_prewalk1 = 401,
        echf0_prewalk2 = 402,
        echf0_prewalk3 = 403,
        echf0_walking0 = 404,
        echf0_walking1 = 405,
        echf0_walking2 = 406,
        echf0_walking3 = 407,
        ech_flags1 = 416,
        /* #### ECH #### */
        /* ECH - Volume */
        Echo0Item0 = 432,
        /// <summary>
        /// Echo items use EchoNItemK = 432 + 16N + K, e.g. Echo2Item5 = 432 + 32 + 5 = 469. The
        /// volume, level and duration tables are 64 wide each and run back to back from 432 to 623.
        /// </summary>
        Echo0Item1 = 433,
        Echo0Item2 = 434,
        Echo0Item3 = 435,
        Echo0Item4 = 436,
        Echo0Item5 = 437,
        Echo0Item6 = 438,
        Echo0Item7 = 439,
        Echo0Item8 = 440,
        Echo0Item9 = 441,
        Echo0Item10 = 442,
        Echo0Item11 = 443,
        Echo0Item12 = 444,
        Echo0Item13 = 445,
        Echo0Item14 = 446,
        Echo0Item15 = 447,
        Echo1Item0 = 448,
        Echo1Item1 = 449,
        Echo1Item2 = 450,
        Echo1Item3 = 451,
        Echo1Item4 = 452,
        Echo1Item5 = 453,
        Echo1Item6 = 454,
        Echo1Item7 = 455,
        Echo1Item8 = 456,
        Echo1Item9 = 457,
        Echo1Item10 = 458,
        Echo1Item11 = 459,
        Echo1Item12 = 460,
        Echo1Item13 = 461,
        Echo1Item14 = 462,
        Echo1Item15 = 463,
        Echo2Item0 = 464,
        Echo2Item1 = 465,
        Echo2Item2 = 466,
        Echo2Item3 = 467,
        Echo2Item4 = 468,
        Echo2Item5 = 469,
        Echo2Item6 = 470,
        Echo2Item7 = 471,
        Echo2Item8 = 472,
        Echo2Item9 = 473,
        Echo2Item10 = 474,
        Echo2Item11 = 475,
        Echo2Item12 = 476,
        Echo2Item13 = 477,
        Echo2Item14 = 478,
        Echo2Item15 = 479,
        Echo3Item0 = 480,
        Echo3Item1 = 481,
        Echo3Item2 = 482,
        Echo3Item3 = 483,
        Echo3Item4 = 484,
        Echo3Item5 = 485,
        Echo3Item6 = 486,
        Echo3Item7 = 487,
        Echo3Item8 = 488,
        Echo3Item9 = 489,
        Echo3Item10 = 490,
        Echo3Item11 = 491,
        Echo3Item12 = 492,
        Echo3Item13 = 493,
        Echo3Item14 = 494,
        Echo3Item15 = 495,
        /* ECH - Levels */
        echl_0_0 = 496,
        /// <summary>
        /// Levels follow echl_N_K = 496 + 16N + K, e.g. echl_1_3 = 496 + 16 + 3 = 515.
        /// </summary>
        echl_0_1 = 497,
        echl_0_2 = 498,
        echl_0_3 = 499,
        echl_0_4 = 500,
        echl_0_5 = 501,
        echl_0_6 = 502,
        echl_0_7 = 503,
        echl_0_8 = 504,
        echl_0_9 = 505,
        echl_0_10 = 506,
        echl_0_11 = 507,
        echl_0_12 = 508,
        echl_0_13 = 509,
        echl_0_14 = 510,
        echl_0_15 = 511,
        echl_1_0 = 512,
        echl_1_1 = 513,
        echl_1_2 = 514,
        echl_1_3 = 515,
        echl_1_4 = 516,
        echl_1_5 = 517,
        echl_1_6 = 518,
        echl_1_7 = 519,
        echl_1_8 = 520,
        echl_1_9 = 521,
        echl_1_10 = 522,
        echl_1_11 = 523,
        echl_1_12 = 524,
        echl_1_13 = 525,
        echl_1_14 = 526,
        echl_1_15 = 527,
        echl_2_0 = 528,
        echl_2_1 = 529,
        echl_2_2 = 530,
        echl_2_3 = 531,
        echl_2_4 = 532,
        echl_2_5 = 533,
        echl_2_6 = 534,
        echl_2_7 = 535,
        echl_2_8 = 536,
        echl_2_9 = 537,
        echl_2_10 = 538,
        echl_2_11 = 539,
        echl_2_12 = 540,
        echl_2_13 = 541,
        echl_2_14 = 542,
        echl_2_15 = 543,
        echl_3_0 = 544,
        echl_3_1 = 545,
        echl_3_2 = 546,
        echl_3_3 = 547,
        echl_3_4 = 548,
        echl_3_5 = 549,
        echl_3_6 = 550,
        echl_3_7 = 551,
        echl_3_8 = 552,
        echl_3_9 = 553,
        echl_3_10 = 554,
        echl_3_11 = 555,
        echl_3_12 = 556,
        echl_3_13 = 557,
        echl_3_14 = 558,
        echl_3_15 = 559,
        /* ECH - Duration */
        echd_0_0 = 560,
        /// <summary>
        /// Durations follow echd_N_K = 560 + 16N + K, e.g. echd_3_15 = 560 + 48 + 15 = 623, the
        /// last number of the three tables.
        /// </summary>
        echd_0_1 = 561,
        echd_0_2 = 562,
        echd_0_3 = 563,
        echd_0_4 = 564,
        echd_0_5 = 565,
        echd_0_6 = 566,
        echd_0_7 = 567,
        echd_0_8 = 568,
        echd_0_9 = 569,
        echd_0_10 = 570,
        echd_0_11 = 571,
        echd_0_12 = 572,
        echd_0_13 = 573,
        echd_0_14 = 574,
        echd_0_15 = 575,
        echd_1_0 = 576,
        echd_1_1 = 577,
        echd_1_2 = 578,
        echd_1_3 = 579,
        echd_1_4 = 580,
        echd_1_5 = 581,
        echd_1_6 = 582,
        echd_1_7 = 583,
        echd_1_8 = 584,
        echd_1_9 = 585,
        echd_1_10 = 586,
        echd_1_11 = 587,
        echd_1_12 = 588,
        echd_1_13 = 589,
        echd_1_14 = 590,
        echd_1_15 = 591,
        echd_2_0 = 592,
        echd_2_1 = 593,
        echd_2_2 = 594,
        echd_2_3 = 595,
        echd_2_4 = 596,
        echd_2_5 = 597,
        echd_2_6 = 598,
        echd_2_7 = 599,
        echd_2_8 = 600,
        echd_2_9 = 601,
        echd_2_10 = 602,
        echd_2_11 = 603,
        echd_2_12 = 604,
        echd_2_13 = 605,
        echd_2_14 = 606,
        echd_2_15 = 607,
        echd_3_0 = 608,
        echd_3_1 = 609,
        echd_3_2 = 610,
        echd_3_3 = 611,
        echd_3_4 = 612,
        echd_3_5 = 613,
        echd_3_6 = 614,
        echd_3_7 = 615,
        echd_3_8 = 616,
        echd_3_9 = 617,
        echd_3_10 = 618,
        echd_3_11 = 619,
        echd_3_12 = 620,
        echd_3_13 = 621,
        echd_3_14 = 622,
        echd_3_15 = 623,

        /* ############ */
        /* CONTROL PADS */
        /* ############ */
        /* #### CAB 0 #### */
        /* Button 0 */
        cgb0_Btn0_State0 = 624,
        /// <summary>
        /// Pad bits use 624 + 4B + S for button B and state S, e.g. cgb1_Btn5_State2 = 624 + 20 + 2
        /// = 646. Buttons 4 to 7 carry the cgb1 prefix because their numbers start the next
        /// 16-block at 640.
        /// </summary>
        cgb0_Btn0_State1 = 625,
        cgb0_Btn0_State2 = 626,
        cgb0_Btn0_State3 = 627,
        /* Button 1 */
        cgb0_Btn1_State0 = 628,
        cgb0_Btn1_State1 = 629,
        cgb0_Btn1_State2 = 630,
        cgb0_Btn1_State3 = 631,
        /* Button 2 */
        cgb0_Btn2_State0 = 632,
        cgb0_Btn2_State1 = 633,
        cgb0_Btn2_State2 = 634,
        cgb0_Btn2_State3 = 635,
        /* Button 3 */
        cgb0_Btn3_State0 = 636,
        cgb0_Btn3_State1 = 637,
        cgb0_Btn3_State2 = 638,
        cgb0_Btn3_State3 = 639,

        /* #### CAB 1 #### */
        /* Button 4 */
        cgb1_Btn4_State0 = 640,
        cgb1_Btn4_State1 = 641,
        cgb1_Btn4_State2 = 642,
        cgb1_Btn4_State3 = 643,
        /* Button 5 */
        cgb1_Btn5_State0 = 644,
        cgb1_Btn5_State1 = 645,
        cgb1_Btn5_State2 = 646,
        cgb1_Btn5_State3 = 647,
        /* Button 6 */
        cgb1_Btn6_State0 = 648,
        cgb1_Btn6_State1 = 649,
        cgb1_Btn6_State2 = 650,
        cgb1_Btn6_State3 = 651,
        /* Button 7 */
        cgb1_Btn7_State0 = 652,
        cgb1_Btn7_State1 = 653,
        cgb1_Btn7_State2 = 654,
        cgb1_Btn7_State3 = 655,
        /// <summary>
        /// No names exist between 656 and 943, so a number in that range has no named bit here.
        /// </summary>
        EphemeralFlags = 944,
        IslandStatus = 1040,
        /// <summary>
        /// Status groups such as this one give the group name the same value as its first bit, here
        /// 1040.
        /// </summary>
        isl_out_ok = 1040,
        isl_main_active = 1041,
        isl_airhorn_active = 1042,
        isl_ptt_active = 1043,
        isl_radio_active = 1044,
        isl_tone1_active = 1045,
        isl_tone2_active = 1046,
        isl_tone3_active = 1047,
        isl_tone4_active = 1048,
        isl_over_current = 1049,
        isl_under_voltage = 1050,
        EslStatus = 1056,
        GatewayStatus = 1072,
        gwl_gateway = 1072,
        gwl_main = 1073,
        gwl_wait = 1074,
        RelayStatus = 1088,
        rll_out = 1088,
        RelayReady = 1089,
        BatteryMonitorStatus = 1104,
        BatteryPrimaryOk = 1104,
        bml_pri_warn = 1105,
        bml_pri_fault = 1106,
        /// <summary>
        /// The secondary battery bits start 8 positions into the block (1104 + 8 = 1112), leaving
        /// 1107 to 1111 unnamed.
        /// </summary>
        bml_sec_ok = 1112,
        bml_sec_warn = 1113,
        bml_sec_fault = 1114,
        ChargerStatus = 1120,
        scl_charge2_out = 1120,
        scl_charge3_out = 1121,
        DoorLockGroup1 = 1136,
        DoorLockGroup2 = 1152,
        vcil = 1168,
        /// <summary>
        /// vcil_spN = 1167 + N for N 1 to 8, e.g. vcil_sp8 = 1175.
        /// </summary>
        vcil_sp1 = 1168,
        vcil_sp2 = 1169,
        vcil_sp3 = 1170,
        vcil_sp4 = 1171,
        vcil_sp5 = 1172,
        vcil_sp6 = 1173,
        vcil_sp7 = 1174,
        vcil_sp8 = 1175,
        WatchdogTimer = 1184,
        BrownOutReset = 1200,
        band = 1216,
        VehicleInput1 = 1232,
        /// <summary>
        /// The three vehicle input blocks sit at 1232, 1248 and 1264 and fill consecutive
        /// positions. The third uses only offsets 0 to 5.
        /// </summary>
        vci1_ignition = 1232,
        vci1_sidelight = 1233,
        vci1_tailgate = 1234,
        vci1_clutch = 1235,
        vci1_footbrake = 1236,
        vci1_driver_door = 1237,
        vci1_horn = 1238,
        vci1_handbrake = 1239,
        vci1_wipers = 1240,
        vci1_reverse = 1241,
        vci1_door_pas = 1242,
        vci1_door_os_rear = 1243,
        vci1_door_ns_rear = 1244,
        vci1_ind_left = 1245,
        vci1_ind_right = 1246,
        vci1_dips = 1247,
        VehicleInput2 = 1248,
        vci2_fog_rear = 1248,
        vci2_beams = 1249,
        vci2_crank = 1250,
        vci2_run = 1251,
        vci2_fog_front = 1252,
        vci2_bonnet = 1253,
        vci2_belt_driver = 1254,
        vci2_hazard = 1255,
        vci2_stalk_search_up = 1256,
        vci2_stalk_search_down = 1257,
        vci2_can_active = 1258,
        vci2_foblock = 1259,
        vci2_fobunlock = 1260,
        vci2_tele_btn = 1261,
        vci2_ptt_btn = 1262,
        vci2_mode_btn = 1263,
        VehicleInput3 = 1264,
        vci3_belt_pas = 1264,
        vci3_belt_rear_os = 1265,
        vci3_belt_rear_mid = 1266,
        vci3_belt_rear_ns = 1267,
        vci3_auto_park = 1268,
        vci3_auto_lights = 1269,
        FanControl0 = 1296,
        /// <summary>
        /// Each fan takes 8 positions: forward, reverse, motor, polarity and the two relay bits at
        /// offsets 0 to 5, with 6 and 7 unnamed. So fan 1 starts at 1296 + 8 = 1304, and fan 2
        /// starts the next block at 1312.
        /// </summary>
        FanControl0Fan0Forward = 1296,
        FanControl0Fan0Reverse = 1297,
        FanControl0Fan0Motor = 1298,
        FanControl0Fan0Polarity = 1299,
        fcl0_fan0_fwdrel = 1300,
        fcl0_fan0_revrel = 1301,
        FanControl0Fan1Forward = 1304,
        FanControl0Fan1Reverse = 1305,
        FanControl0Fan1Motor = 1306,
        FanControl0Fan1Polarity = 1307,
        fcl0_fan1_fwdrel = 1308,
        fcl0_fan1_revrel = 1309,
        FanControl1 = 1312,
        FanControl1Fan2Forward = 1312,
        FanControl1Fan2Reverse = 1313,
        FanControl1Fan2Motor = 1314,
        FanControl1Fan2Polarity = 1315,
        fcl1_fan2_fwdrel = 1316,
        fcl1_fan2_revrel = 1317,
        FanControl1Fan3Forward = 1320,
        FanControl1Fan3Reverse = 1321,
        FanControl1Fan3Motor = 1322,
        FanControl1Fan3Polarity = 1323,
        fcl1_fan3_fwdrel = 1324,
        fcl1_fan3_revrel = 1325,
        SalStatus = 1328,
        sal_master_ind = 1328,
        sal_btn1_ind = 1329,
        sal_btn2_ind = 1330,
        SalDimIndicator = 1331,
        sal_trauma_ind = 1332,
        SalTimerIndicator = 1333,
        sal_on1_out = 1334,
        sal_dim1_out = 1335,
        sal_on2_out = 1336,
        sal_dim2_out = 1337,
        sal_trauma_out = 1338,
        TamperGroup1 = 1344,
        dio_pdoc0 = 1360,
        DigitalIoPduv0 = 1392,
        DigitalIoPduv1 = 1408,
        DigitalIoPdls0 = 1424,
        DigitalIoPdls1 = 1440,
        GroupPort0 = 1456,
        /// <summary>
        /// Only GroupPort0 has named bits, at offsets 0 to 3. GroupPort1 to GroupPort3 name just
        /// their block start.
        /// </summary>
        gp0_stat_overcurrent = 1456,
        gp0_stat_undervoltage = 1457,
        gp0_diag_overcurrent = 1458,
        gp0_diag_undervoltage = 1459,
        GroupPort1 = 1472,
        GroupPort2 = 1488,
        GroupPort3 = 1504,
        TemperatureSensor0 = 1520,
        tmp0_sp0 = 1520,
        tmp0_sp1 = 1521,
        tmp0_sp2 = 1522,
        tmp0_sp3 = 1523,
        tmp0_sp4 = 1524,
        tmp0_sp5 = 1525,
        tmp0_active = 1526,
        TemperatureSensor1 = 1536,
        TemperatureSensor2 = 1552,
        TemperatureSensor3 = 1568,
        AudioInterface0 = 1584,
        aic0_Present = 1584,
        aic0_LeftPlay = 1585,
        aic0_RightPlay = 1586,
        aic0_LeftMic = 1587,
        aic0_RightMic = 1588,
        AudioInterface1 = 1600,
        SerialIo0WatchdogHigh = 1616,
        /// <summary>
        /// Takes the last position of its block (1616 + 15 = 1631); sio1_wih_comm_ok does the same
        /// with 1728 + 15 = 1743.
        /// </summary>
        sio0_wih_comm_ok = 1631,
        SerialIo0WatchdogLow = 1632,
        SerialIo0WatchdogLowPtt = 1644,
        sio0_pdoc0 = 1648,
        /// <summary>
        /// The SerialIo1 names repeat the SerialIo0 layout 112 higher, e.g. Pduv0 at 1664 and 1776.
        /// </summary>
        SerialIo0Pduv0 = 1664,
        SerialIo0Pduv1 = 1680,
        SerialIo0Pdls0 = 1696,
        SerialIo0Pdls1 = 1712,
        SerialIo1WatchdogHigh = 1728,
        sio1_wih_comm_ok = 1743,
        SerialIo1WatchdogLow = 1744,
        SerialIo1WatchdogLowPtt = 1756,
        sio1_pdoc0 = 1760,
        SerialIo1Pduv0 = 1776,
        SerialIo1Pduv1 = 1792,
        SerialIo1Pdls0 = 1808,
        SerialIo1Pdls1 = 1824,
        NtcSensor1 = 1856,
        /// <summary>
        /// Sixteen consecutive values whose name suffix rises by 5: AtX = 1856 + (X - 15) / 5, e.g.
        /// At40 = 1856 + 5 = 1861.
        /// </summary>
        NtcSensor1At15 = 1856,
        NtcSensor1At20 = 1857,
        NtcSensor1At25 = 1858,
        NtcSensor1At30 = 1859,
        NtcSensor1At35 = 1860,
        NtcSensor1At40 = 1861,
        NtcSensor1At45 = 1862,
        NtcSensor1At50 = 1863,
        NtcSensor1At55 = 1864,
        NtcSensor1At60 = 1865,
        NtcSensor1At65 = 1866,
        NtcSensor1At70 = 1867,
        NtcSensor1At75 = 1868,
        NtcSensor1At80 = 1869,
        NtcSensor1At85 = 1870,
        NtcSensor1At90 = 1871,

        SirenStatus = 1872,
        /// <summary>
        /// Same pattern from 05: SirenStatusX = 1872 + (X - 5) / 5, e.g. SirenStatus30 = 1877.
        /// </summary>
        SirenStatus05 = 1872,
        SirenStatus10 = 1873,
        SirenStatus15 = 1874,
        SirenStatus20 = 1875,
        SirenStatus25 = 1876,
        SirenStatus30 = 1877,
        SirenStatus35 = 1878,
        SirenStatus40 = 1879,
        SirenStatus45 = 1880,
        SirenStatus50 = 1881,
        SirenStatus55 = 1882,
        SirenStatus60 = 1883,
        SirenStatus65 = 1884,
        SirenStatus70 = 1885,
        SirenStatus75 = 1886,
        SirenStatus80 = 1887,


        NtcSensor2 = 1888,
        /// <summary>
        /// NtcSensor2AtX = 1888 + (X - 15) / 5, e.g. At90 = 1903, the last position of the block.
        /// </summary>
        NtcSensor2At15 = 1888,
        NtcSensor2At20 = 1889,
        NtcSensor2At25 = 1890,
        NtcSensor2At30 = 1891,
        NtcSensor2At35 = 1892,
        NtcSensor2At40 = 1893,
        NtcSensor2At45 = 1894,
        NtcSensor2At50 = 1895,
        NtcSensor2At55 = 1896,
        NtcSensor2At60 = 1897,
        NtcSensor2At65 = 1898,
        NtcSensor2At70 = 1899,
        NtcSensor2At75 = 1900,
        NtcSensor2At80 = 1901,
        NtcSensor2At85 = 1902,
        NtcSensor2At90 = 1903,

        DigitalIoOutputStatus0 = 1904,
        DigitalIoOutputStatus1 = 1920,
        SerialIo0OutputStatus0 = 1936,
        SerialIo0OutputStatus1 = 1952,
        SerialIo1OutputStatus0 = 1968,
        SerialIo1OutputStatus1 = 1984,
        anaSetP = 2000,
        /// <summary>
        /// AnalogSetPointN = 1999 + N and, below, ModBusTempFaultN = 2015 + N, each group sharing
        /// its first number with its lowercase head.
        /// </summary>
        AnalogSetPoint1 = 2000,
        AnalogSetPoint2 = 2001,
        AnalogSetPoint3 = 2002,
        AnalogSetPoint4 = 2003,
        AnalogSetPoint5 = 2004,
        AnalogSetPoint6 = 2005,
        AnalogSetPoint7 = 2006,
        AnalogSetPoint8 = 2007,
        modBusTempFault = 2016,
        ModBusTempFault1 = 2016,
        ModBusTempFault2 = 2017,
        ModBusTempFault3 = 2018,
        ModBusTempFault4 = 2019,
    }

    /// <summary>
    /// Explicit numbers keep each value stable if the names are reordered.
    /// </summary>
    public enum u16_edit { norm = 0, millix = 1, deci = 2 }

}
