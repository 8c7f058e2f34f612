/*
 * Contracts for RTF generation: a processor that exposes its builder and turns one RTF string into
 * another, and a disposable holder of builder content. There are also flag enums for alignment and
 * border sides and a plain list of font choices.
 */
using System;
using RTF;
using System.Drawing;

namespace RTF
{
    public interface IRtfProcessor
    {
        RTFBuilderbase Builder { get;}
        string Process(string rtf);
    }
}

namespace RTF
{
    public interface IBuilderContent : IDisposable
    {
        RTFBuilderbase Content { get; }
    }

    /// <summary>
    /// Each row owns one hex digit (top 0x00F, middle 0x0F0, bottom 0xF00), and left, center and
    /// right are 1, 2 and 4 inside it. So MiddleRight is 0x0040, and (value &amp; 0x0F0) != 0 tests
    /// for any middle alignment.
    /// </summary>
    [Flags]
    public enum RTFAlignment
    {
        None = 0,

        TopLeft = 0x0001,
        TopCenter = 0x0002,
        TopRight = 0x0004,

        MiddleLeft = 0x0010,
        MiddleCenter = 0x0020,
        MiddleRight = 0x0040,

        BottomLeft = 0x0100,
        BottomCenter = 0x0200,
        BottomRight = 0x0400
    }

    [Flags]
    public enum RTFBorderSide
    {
        Left = 0x0001,
        Right = 0x0002,
        Top = 0x0004,
        Bottom = 0x0008,
        /// <summary>
        /// Equals 0x000F, all four sides. The double flags sit above the side bits, so Left |
        /// DoubleBorder = 0x0021.
        /// </summary>
        Default = Left | Right | Top | Bottom,
        DoubleThickness = 0x0010,
        DoubleBorder = 0x0020,
        None = 0x0000
    }

    /// <summary>
    /// Use this enum to specify the font needed for the drawing text.
    /// NOTE: Font names with spaces between words have the spaces stripped.
    /// </summary>
    public enum RTFFont
    {
        Arial,
        ArialBlack,
        BookmanOldStyle,
        Broadway,
        CenturyGothic,
        Consolas,
        CordiaNew,
        CourierNew,
        FontTimesNewRoman,
        Garamond,
        Georgia,
        Impact,
        LucidaConsole,
        Symbol,
        WingDings,
        MSSansSerif
    }
}
