/*
 * Declares a per-character metrics record and the Alignment flags that labels use to place text.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;

namespace Velravan.SimpleHUD
{
    public struct BMChar
    {
        public int Id;
        public ushort x, y, Width, Height;
        public short yOffset;
        public short xOffset;
        public short xAdvance;
        public ushort Page, Channel;
    }

    [TypeConverter(typeof(FlagsEnumConverter))]
    [Flags]
    public enum Alignment
    {
        None = 0x0,
        /// <summary>
        /// Left, Center and Right are horizontal bits, and VCenter, Top and Bottom are vertical
        /// bits. Each combined name ORs one of each, so MiddleRight is 0x8 | 0x4 = 0xC.
        /// </summary>
        Left = 0x1,
        Center = 0x2,
        Right = 0x4,
        VCenter = 0x8,
        Top = 0x10,
        Bottom = 0x20,
        // The names the pages use for the same combinations
        TopLeft = Top | Left,
        TopCenter = Top | Center,
        TopRight = Top | Right,
        MiddleLeft = VCenter | Left,
        MiddleCenter = VCenter | Center,
        MiddleRight = VCenter | Right,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right
    }
}
