namespace DALVIREX
{
    /// <summary>
    /// The CAN handset styles: their names, the buttons each has (bit i is button i) and where
    /// the group editor draws them, in two columns. Only the first handset may take the last
    /// style, the one with push-to-talk.
    /// </summary>
    public static class ch_info
    {
        public static readonly string[] type_desc =
        {
            "2 Button", "4 Button", "6 Button", "8 Button", "10 Button", "12 Button", "16 Button",
            "4 Button Compact", "8 Button Compact", "12 Button Compact", "16 Button with PTT"
        };

        private static readonly int[] buttons = { 2, 4, 6, 8, 10, 12, 16, 4, 8, 12, 16 };

        public static readonly ushort[] en_mask = new ushort[buttons.Length];
        public static readonly int[,] hand_size = new int[buttons.Length, 2];
        public static readonly int[,,] btn_pos = new int[buttons.Length, 16, 4];

        static ch_info()
        {
            for (int style = 0; style < buttons.Length; style++)
            {
                en_mask[style] = (ushort)((1 << buttons[style]) - 1);
                hand_size[style, 0] = 150;
                hand_size[style, 1] = 30 + 35 * (buttons[style] / 2);
                for (int btn = 0; btn < 16; btn++)
                {
                    btn_pos[style, btn, 0] = 10 + 65 * (btn % 2);
                    btn_pos[style, btn, 1] = 20 + 35 * (btn / 2);
                    btn_pos[style, btn, 2] = 60;
                    btn_pos[style, btn, 3] = 30;
                }
            }
        }
    }

    /// <summary>
    /// The forms' shared strings; they use none yet.
    /// </summary>
    public static class Strings
    {
    }
}
