using System;
using System.ComponentModel;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Chooses how animated movement reaches its target.
    /// </summary>
    public enum MovementPattern
    {
        /// <summary>
        /// Comes to the desired destination in a predefined time, using a linear algorithm.
        /// </summary>
        Linear,
        /// <summary>
        /// Uses bouncing algorithm. Overshoots the destination and then corrects back.
        /// </summary>
        DeltaBased,
        /// <summary>
        /// Closes a share of the remaining distance each step, as DeltaBased does.
        /// </summary>
        Exponential = DeltaBased
    }

    /// <summary>
    /// Anchored sides keep their distance to the parent edge on resize; All stretches in both
    /// directions, as HUDImageBox uses for its images.
    /// </summary>
    [Flags]
    [TypeConverter(typeof(FlagsEnumConverter))]
    public enum Anchor
    {
        None = 0x0,
        Top = 0x1,
        Bottom = 0x2,
        Right = 0x4,
        Left = 0x8,
        All = Top | Bottom | Right | Left,
        // The names the controls use for the same combinations
        LeftRight = Left | Right,
        Horizontal = LeftRight,
        TopLeftAndRight = Top | Left | Right,
        TopHorizontal = TopLeftAndRight,
        BottomHorizontal = Bottom | Left | Right,
        LeftVertical = Left | Top | Bottom,
        CenterLeft = LeftVertical,
        RightVertical = Right | Top | Bottom,
        CenterRight = RightVertical,
        Allround = All,
        Bounded = All,
        Edges = All
    }

    public enum WindowMode
    {
        /// <summary>
        /// Windowed mode.
        /// </summary>
        Windowed,
        /// <summary>
        /// Normal fullscreen, usually some flickering when switching windows.
        /// </summary>
        Fullscreen,
        /// <summary>
        /// Excelusive fullscreen, never flickers when returning to window, but can affect graphics performance.
        /// </summary>
        ExclusiveFullscreen,
        /// <summary>
        /// A window of the window size without a border.
        /// </summary>
        BorderlessWindow,
        WindowedFullScreen = Fullscreen,
        FullScreen = ExclusiveFullscreen
    };
}
