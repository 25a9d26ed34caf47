/*
 * Float points, sizes and rectangles and a byte color carry the HUD's geometry by value, and every
 * operator returns a new instance. Equality compares each field exactly, and GetHashCode mixes the
 * same fields, so equal values hash alike. PointS and SizeS convert implicitly into each other,
 * which lets HUDControl use one stepping routine for both location and size. Two small subclasses
 * pass their calls on to a framework converter and a list base.
 */
using System;
using System.ComponentModel;

namespace Velravan.SimpleHUD
{
    [Serializable]
    public struct PointS
    {
        public float X, Y;

        /// <summary>
        /// The default value, with both coordinates zero.
        /// </summary>
        public static readonly PointS Empty = new PointS();

        public PointS(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static PointS operator +(PointS a, PointS b) { return new PointS(a.X + b.X, a.Y + b.Y); }
        public static PointS operator -(PointS a, PointS b) { return new PointS(a.X - b.X, a.Y - b.Y); }
        /// <summary>
        /// Float comparison is exact. HUDControl still reaches rest because its Approach step snaps
        /// to the target within half a unit, making location and destination exactly equal.
        /// </summary>
        public static bool operator ==(PointS a, PointS b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(PointS a, PointS b) { return !(a == b); }
        /// <summary>
        /// The fields are relabelled, X as Width and Y as Height. HUDControl.Update passes
        /// bounds.Size through this into the point-based Approach.
        /// </summary>
        public static implicit operator SizeS(PointS p) { return new SizeS(p.X, p.Y); }

        public override bool Equals(object obj) { return obj is PointS && this == (PointS)obj; }
        /// <summary>
        /// Shifting Y before the XOR keeps swapped coordinates from always colliding, as they would
        /// under a plain XOR.
        /// </summary>
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 1); }
        public override string ToString() { return "{X=" + X + ",Y=" + Y + "}"; }
    }

    [Serializable]
    public struct SizeS
    {
        public float Width, Height;

        public static readonly SizeS Empty = new SizeS();

        public SizeS(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public static SizeS operator +(SizeS a, SizeS b) { return new SizeS(a.Width + b.Width, a.Height + b.Height); }
        public static SizeS operator -(SizeS a, SizeS b) { return new SizeS(a.Width - b.Width, a.Height - b.Height); }
        public static bool operator ==(SizeS a, SizeS b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(SizeS a, SizeS b) { return !(a == b); }
        public static implicit operator PointS(SizeS s) { return new PointS(s.Width, s.Height); }

        public override bool Equals(object obj) { return obj is SizeS && this == (SizeS)obj; }
        public override int GetHashCode() { return Width.GetHashCode() ^ (Height.GetHashCode() << 1); }
        public override string ToString() { return "{Width=" + Width + ",Height=" + Height + "}"; }
    }

    [Serializable]
    public struct RectangleS
    {
        public float X, Y, Width, Height;

        public static readonly RectangleS Empty = new RectangleS();

        public RectangleS(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public RectangleS(PointS location, SizeS size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public float Left { get { return X; } }
        public float Top { get { return Y; } }
        /// <summary>
        /// Right and Bottom are computed from the size, not stored. For example, X=5 and Width=10
        /// give Right=15.
        /// </summary>
        public float Right { get { return X + Width; } }
        public float Bottom { get { return Y + Height; } }
        public PointS Location
        {
            get { return new PointS(X, Y); }
            set { X = value.X; Y = value.Y; }
        }
        public SizeS Size { get { return new SizeS(Width, Height); } }

        public bool Contains(PointS p)
        {
            // The far edges are excluded. For (0,0,10,10), the point (9.9,5) is inside and (10,5)
            // is not, so two rectangles sharing an edge never both contain a point on it.
            return p.X >= X && p.X < Right && p.Y >= Y && p.Y < Bottom;
        }

        /// <summary>
        /// The overlap of two rectangles, or Empty where they do not overlap.
        /// </summary>
        public static RectangleS Intersect(RectangleS a, RectangleS b)
        {
            // Example: a=(0,0,10,10) and b=(5,5,10,10) give x=5, y=5, right=10, bottom=10, so the
            // overlap is (5,5,5,5).
            float x = Math.Max(a.X, b.X), y = Math.Max(a.Y, b.Y);
            float right = Math.Min(a.Right, b.Right), bottom = Math.Min(a.Bottom, b.Bottom);
            // Rectangles that only touch, such as (0,0,10,10) and (10,0,5,5), give right equal to
            // x and return Empty rather than a zero-width rectangle.
            if (right <= x || bottom <= y) return Empty;
            return new RectangleS(x, y, right - x, bottom - y);
        }

        /// <summary>
        /// Shifts the position and keeps the size. HUDControl.AbsoluteBounds adds each ancestor's
        /// Location with this to turn parent-relative bounds into window coordinates.
        /// </summary>
        public static RectangleS operator +(RectangleS r, PointS p) { return new RectangleS(r.X + p.X, r.Y + p.Y, r.Width, r.Height); }
        public static bool operator ==(RectangleS a, RectangleS b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(RectangleS a, RectangleS b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is RectangleS && this == (RectangleS)obj; }
        public override int GetHashCode() { return Location.GetHashCode() ^ (Size.GetHashCode() << 2); }
        public override string ToString() { return "{X=" + X + ",Y=" + Y + ",Width=" + Width + ",Height=" + Height + "}"; }
    }

    [Serializable]
    [TypeConverter(typeof(ColorConverter))]
    public struct ColorS
    {
        public byte R, G, B, A;

        public static readonly ColorS White = new ColorS(255, 255, 255);
        public static readonly ColorS Black = new ColorS(0, 0, 0);
        public static readonly ColorS Red = new ColorS(255, 0, 0);
        public static readonly ColorS Green = new ColorS(0, 255, 0);

        public ColorS(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Colors built from three components are fully opaque, as White, Black, Red and Green are.
        /// </summary>
        public ColorS(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public static bool operator ==(ColorS a, ColorS b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(ColorS a, ColorS b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is ColorS && this == (ColorS)obj; }
        /// <summary>
        /// Each byte fills its own eight bits, so distinct colors never share a hash. Red
        /// (255,0,0,255) becomes 0xFF0000FF, which is negative as an int.
        /// </summary>
        public override int GetHashCode() { return (R << 24) | (G << 16) | (B << 8) | A; }
    }

    /// <summary>
    /// Lets a property grid edit a flags enum.
    /// </summary>
    public class FlagsEnumConverter : EnumConverter
    {
        public FlagsEnumConverter(Type type)
            : base(type)
        {
        }
    }

    /// <summary>
    /// The move list of the menus, with the selection calls that animate.
    /// </summary>
    public class HUDAlphaList : HUDMoveList
    {
        public HUDAlphaList(SizeS itemSize, bool horizontal)
            : base(itemSize, horizontal)
        {
        }

        /// <summary>
        /// Both one-argument setters forward to the HUDMoveList overloads with true as the second
        /// argument.
        /// </summary>
        public void SetStartIndex(int value)
        {
            SetStartIndex(value, true);
        }

        public void SetSelectedIndex(int value)
        {
            SetSelectedIndex(value, true);
        }
    }
}
