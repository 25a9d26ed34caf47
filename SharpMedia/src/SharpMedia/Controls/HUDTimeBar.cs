/*
 * Playback progress bar inside a 1 px white frame, with a time label that rides the bar's right
 * end. Seek requests are summed in a TimedTrigger's state and shown at once as Position +
 * SeekAmount. The trigger raises SeekBegun on its first trigger and SeekEnded on its timeout, then
 * the pending amount is cleared. Update must be called for the timer to advance.
 */
using System;
using Velravan.SimpleHUD;

namespace SharpMedia.Controls
{
    /// <summary>
    /// HUD timebar.
    /// </summary>
    public class HUDTimeBar : HUDContainerSimple
    {
        HUDLabel labelPosition;
        HUDContainerSimple seekBar;

        /// <summary>
        /// StateVar holds the seek offset not yet applied; Time is the 650 ms quiet period read and
        /// written through SeekTimeout.
        /// </summary>
        TimedTrigger<TimeSpan> timer = new TimedTrigger<TimeSpan>(TimeSpan.Zero, new TimeSpan(0, 0, 0, 0, 650));

        /// <summary>
        /// The timeout for seeking
        /// </summary>
        public TimeSpan SeekTimeout { get { return timer.Time; } set { timer.Time = value; } }

        /// <summary>
        /// Seek amount since last seek.
        /// </summary>
        public TimeSpan SeekAmount
        {
            get { return timer.StateVar; }
            set
            {
                // MinValue marks a position or duration that has not been set yet, and seeks are
                // ignored until both are known.
                if (Position == TimeSpan.MinValue || Duration == TimeSpan.MinValue)
                    return;
                // The pending offset is clamped so the target stays between zero and Duration.
                // Position 50 s, Duration 60 s and value +20 s store +10 s.
                if (Position + value > Duration)
                    timer.StateVar = Duration - Position;
                else if (Position + value < TimeSpan.Zero)
                    timer.StateVar = -Position;
                else
                    timer.StateVar = value;
                UpdateLabels();
            }
        }

        /// <summary>
        /// Whether it's seeking currently.
        /// </summary>
        public bool IsSeeking { get { return timer.Triggered; } }

        TimeSpan duration = TimeSpan.MinValue;
        /// <summary>
        /// The duration of the playing item.
        /// </summary>
        public TimeSpan Duration { get { return duration; } set { duration = value; UpdateLabels(); } }

        TimeSpan position = TimeSpan.MinValue;
        /// <summary>
        /// Position of the playing item.
        /// </summary>
        public TimeSpan Position { get { return position; } set { position = value; UpdateLabels(); } }

        void UpdateLabels()
        {
            // With no positive position or duration, the bar collapses to zero width, and the
            // label keeps its last text.
            if (Position.Ticks <= 0 || Duration.Ticks <= 0)
            {

                seekBar.Size = new SizeS(0, 23);
                return;
            }
            // Bar width is the share of duration reached, including any pending seek, times the
            // width minus the 2 px borders. For example, 30 of 60 s at width 200 gives 98.
            seekBar.Size = new SizeS((int)(((float)(Position + timer.StateVar).Ticks / Duration.Ticks) * (Bounds.Width - 4)), 23);
            labelPosition.Text = FormatTime(Position + timer.StateVar);
            // Text longer than five characters has an hours part, as in "1:02:05", and needs the
            // wider label.
            labelPosition.Size = labelPosition.Text.Length > 5 ? new SizeS(93, labelPosition.Size.Height) : new SizeS(65, labelPosition.Size.Height);
            // The label sits just inside the bar's right end, or at the left edge while the bar is
            // too narrow to hold it.
            labelPosition.Location = seekBar.Bounds.Width < labelPosition.Bounds.Width + 2 ? new PointS(3, 1) : new PointS(seekBar.Bounds.Right - labelPosition.Bounds.Width - 2, 1);
        }
        private static string FormatTime(TimeSpan ts)
        {
            // Only the Hours, Minutes and Seconds components are used. 3725 s formats as
            // "1:02:05", and 65 s as "01:05".
            string res = string.Format("{0}:{1}", ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'));
            if (ts.Hours > 0)
                res = ts.Hours.ToString() + ":" + res;
            return res;
        }

        /// <summary>
        /// Creates a new instance of <see cref="HUDTimeBar"/>.
        /// </summary>
        public HUDTimeBar()
        {
            Size = new SizeS(200, 27);


            timer.FirstTrigger += new EventHandler(timer_FirstTrigger);
            timer.TimeOut += new EventHandler(timer_TimeOut);

            seekBar = new HUDContainerSimple();
            seekBar.Anchor = Anchor.Top | Anchor.Left;
            // The bar starts 2 px inside the frame, leaving room for the 1 px border drawn below.
            seekBar.Bounds = new RectangleS(2, 2, 2, 23);
            Add(seekBar);

            var img = new HUDImage("pb_seekbar.png") { ConstrainProportions = false, Anchor = Anchor.Top | Anchor.Left | Anchor.Right, Size = seekBar.Size };
            seekBar.Add(img);
            // A half-transparent 1 px line anchored to the bar's right edge, marking the current
            // point.
            var mark = new HUDImage("white.png") { Anchor = Anchor.CenterRight, Alpha = 153, ConstrainProportions = false, Bounds = new RectangleS(seekBar.Size.Width - 1, 0, 1, img.Bounds.Height) };
            seekBar.Add(mark);

            // The four 1 px white lines added next form the frame's top, bottom, left and right
            // edges.
            mark = new HUDImage("white.png") { Anchor = Anchor.Top | Anchor.Left | Anchor.Right, ConstrainProportions = false, Bounds = new RectangleS(0, 0, Bounds.Width, 1) };
            Add(mark);
            mark = new HUDImage("white.png") { Anchor = Anchor.Top | Anchor.Left | Anchor.Right, ConstrainProportions = false, Bounds = new RectangleS(0, Bounds.Height - 1, Bounds.Width, 1) };
            Add(mark);
            mark = new HUDImage("white.png") { Anchor = Anchor.CenterLeft, ConstrainProportions = false, Bounds = new RectangleS(0, 1, 1, Bounds.Height - 2) };
            Add(mark);
            mark = new HUDImage("white.png") { Anchor = Anchor.CenterRight, ConstrainProportions = false, Bounds = new RectangleS(Bounds.Width - 1, 1, 1, Bounds.Height - 2) };
            Add(mark);

            labelPosition = new HUDLabel("Loading...", "verdana22b2") { Color = ColorS.White, Alignment = Alignment.BottomRight, Anchor = Anchor.Top | Anchor.Left, Bounds = new RectangleS(3, 1, 100, 24), CharacterOffset = new PointS(0, -2) };
            Add(labelPosition);

            // Both times are still MinValue here, so this only collapses the bar.
            UpdateLabels();
        }

        void timer_TimeOut(object sender, EventArgs e)
        {
            if (SeekEnded != null)
                SeekEnded(this, EventArgs.Empty);
            // The reset comes after SeekEnded, so handlers can still read SeekAmount.
            timer.Reset(TimeSpan.Zero);
        }

        void timer_FirstTrigger(object sender, EventArgs e)
        {
            if (SeekBegun != null)
                SeekBegun(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when seeking hasn't been made in a while (timeout) and seeking is actually happening.
        /// </summary>
        public event EventHandler SeekBegun;
        /// <summary>
        /// Raised when seeking has completed.
        /// </summary>
        public event EventHandler SeekEnded;
        /// <summary>
        /// Updates timer.
        /// </summary>
        /// <param name="ts"></param>
        public override void Update(TimeSpan ts)
        {
            // This is the only place the timer is advanced, so seek events depend on this page's
            // update loop.
            timer.Update();
            base.Update(ts);
        }
    }
}
