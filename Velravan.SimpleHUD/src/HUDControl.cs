using System;
using System.ComponentModel;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Base of every HUD element: bounds relative to the parent, alpha with fades, slides and
    /// scaling toward a destination, anchoring and mouse events.
    /// </summary>
    [Serializable]
    public class HUDControl : IDisposable
    {
        [Flags]
        public enum MouseButtons { None = 0x0, Left = 0x1, Middle = 0x2, Right = 0x4 }

        public class MouseEventArgs : EventArgs
        {
            public MouseButtons Button { get; set; }
            /// <summary>
            /// Relative to the parent of the sender, the space of its Location.
            /// </summary>
            public PointS Point { get; set; }

            public MouseEventArgs(MouseButtons button, PointS point)
            {
                Button = button;
                Point = point;
            }
        }

        protected RectangleS bounds;
        protected int alpha = 255;
        protected bool visible = true;
        Anchor anchor = Anchor.None;
        PointS destination;
        SizeS destinationSize;
        float movementSpeed = 8, scaleSpeed = 8;
        MovementPattern movementPattern = MovementPattern.DeltaBased;
        bool moving, fading, mouseOver;
        int fadeTarget;
        float fadeSpeed, fadeValue;

        [NonSerialized] object tag;
        [NonSerialized] object effectTag;
        [NonSerialized] HUDContainerSimple parent;

        public event EventHandler MovementStopped;
        public event EventHandler FadingStopped;
        public event EventHandler<MouseEventArgs> OnMouseDown;
        public event EventHandler<MouseEventArgs> OnMouseUp;
        public event EventHandler<MouseEventArgs> OnMouseEnter;
        public event EventHandler<MouseEventArgs> OnMouseExit;

        public HUDControl()
        {
        }

        /// <summary>
        /// Opacity 0..255. Setting it stops a running fade.
        /// </summary>
        public int Alpha
        {
            get { return alpha; }
            set
            {
                fading = false;
                alpha = value;
            }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public Anchor Anchor
        {
            get { return anchor; }
            set { anchor = value; }
        }

        /// <summary>
        /// Relative to the parent. A control at rest takes the new place as its destination too.
        /// </summary>
        public RectangleS Bounds
        {
            get { return bounds; }
            set
            {
                if (bounds.Location == destination) destination = value.Location;
                if (bounds.Size == destinationSize) destinationSize = value.Size;
                SetBounds(value);
            }
        }

        public SizeS Size
        {
            get { return bounds.Size; }
            set { Bounds = new RectangleS(bounds.Location, value); }
        }

        public PointS Location
        {
            get { return bounds.Location; }
            set { Bounds = new RectangleS(value, bounds.Size); }
        }

        [Browsable(false)]
        public RectangleS AbsoluteBounds
        {
            get
            {
                RectangleS r = bounds;
                for (HUDControl p = parent; p != null; p = p.parent)
                {
                    r = r + p.Location;
                }
                return r;
            }
        }

        /// <summary>
        /// Where the control slides to.
        /// </summary>
        public PointS Destination
        {
            get { return destination; }
            set { destination = value; }
        }

        /// <summary>
        /// The size the control scales to.
        /// </summary>
        public PointS DestinationSize
        {
            get { return destinationSize; }
            set { destinationSize = value; }
        }

        public float MovementSpeed
        {
            get { return movementSpeed; }
            set { movementSpeed = value; }
        }

        public float ScaleSpeed
        {
            get { return scaleSpeed; }
            set { scaleSpeed = value; }
        }

        public MovementPattern MovementPattern
        {
            get { return movementPattern; }
            set { movementPattern = value; }
        }

        [Browsable(false)]
        public bool IsMoving
        {
            get { return bounds.Location != destination || bounds.Size != destinationSize; }
        }

        [Browsable(false)]
        public bool IsFading
        {
            get { return fading; }
        }

        [Browsable(false)]
        public bool IsMouseOver
        {
            get { return mouseOver; }
        }

        [Browsable(false)]
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public T GetTag<T>()
        {
            return (T)tag;
        }

        /// <summary>
        /// A renderer effect that replaces the normal draw when set.
        /// </summary>
        [Browsable(false)]
        public object EffectTag
        {
            get { return effectTag; }
            set { effectTag = value; }
        }

        [Browsable(false)]
        public HUDContainerSimple Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        public void Fade(int alpha)
        {
            Fade(alpha, 6);
        }

        /// <summary>
        /// Fades to the given alpha; speed is the time of a full fade in 1/20 s, so lower is
        /// quicker. Repeating the running fade, or fading to the alpha the control has, does nothing.
        /// </summary>
        public void Fade(int alpha, float speed)
        {
            if ((fading && fadeTarget == alpha) || (!fading && this.alpha == alpha))
            {
                return;
            }
            fading = true;
            fadeTarget = alpha;
            fadeSpeed = speed;
            fadeValue = this.alpha;
        }

        public virtual void Update(TimeSpan ts)
        {
            float seconds = (float)ts.TotalSeconds;
            if (fading)
            {
                float step = 255f * seconds / Math.Max(fadeSpeed * 0.05f, 0.001f);
                fadeValue = fadeTarget > fadeValue ? Math.Min(fadeTarget, fadeValue + step) : Math.Max(fadeTarget, fadeValue - step);
                alpha = (int)fadeValue;
                if (alpha == fadeTarget)
                {
                    fading = false;
                    if (FadingStopped != null) FadingStopped(this, EventArgs.Empty);
                }
            }

            if (IsMoving)
            {
                moving = true;
                PointS size = bounds.Size;
                SetBounds(new RectangleS(Approach(bounds.Location, destination, movementSpeed, seconds),
                    Approach(size, destinationSize, scaleSpeed, seconds)));
            }
            else if (moving)
            {
                moving = false;
                if (MovementStopped != null) MovementStopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One step from a point toward a target; within half a unit it arrives.
        /// </summary>
        PointS Approach(PointS from, PointS to, float speed, float seconds)
        {
            float part = Math.Min(1, seconds * speed);
            PointS delta = to - from;
            if (movementPattern == MovementPattern.Linear)
            {
                float length = (float)Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);
                part = length <= 0 ? 1 : Math.Min(1, seconds * speed * 100 / length);
            }
            PointS next = new PointS(from.X + delta.X * part, from.Y + delta.Y * part);
            if (Math.Abs(to.X - next.X) < 0.5f && Math.Abs(to.Y - next.Y) < 0.5f)
            {
                return to;
            }
            return next;
        }

        void SetBounds(RectangleS value)
        {
            RectangleS old = bounds;
            bounds = value;
            ResizeMove(old, value);
        }

        /// <summary>
        /// Called after every change of Bounds, Size or Location.
        /// </summary>
        public virtual void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
        }

        /// <summary>
        /// p is in window coordinates.
        /// </summary>
        public virtual void UpdateMousePosition(PointS p)
        {
            bool over = AbsoluteBounds.Contains(p);
            if (over == mouseOver)
            {
                return;
            }
            mouseOver = over;
            EventHandler<MouseEventArgs> handler = over ? OnMouseEnter : OnMouseExit;
            if (handler != null) handler(this, new MouseEventArgs(MouseButtons.None, ToParent(p)));
        }

        /// <summary>
        /// A visible control that is not transparent raises OnMouseDown when p is inside it.
        /// </summary>
        public virtual void MouseDown(PointS p, MouseButtons b)
        {
            if (HitTest(p) && OnMouseDown != null) OnMouseDown(this, new MouseEventArgs(b, ToParent(p)));
        }

        public virtual void MouseUp(PointS p, MouseButtons b)
        {
            if (HitTest(p) && OnMouseUp != null) OnMouseUp(this, new MouseEventArgs(b, ToParent(p)));
        }

        protected bool HitTest(PointS p)
        {
            return visible && alpha > 0 && AbsoluteBounds.Contains(p);
        }

        PointS ToParent(PointS p)
        {
            return parent == null ? p : p - parent.AbsoluteBounds.Location;
        }

        public virtual void Dispose()
        {
        }
    }
}
