/*
 * Draws a vertical progress bar: four white one-unit strips frame the control, and an inner image
 * grows upward from the bottom in proportion to Value between MinValue and MaxValue. The
 * properties only store numbers. Each time Update runs, it recomputes the bar's bounds from them
 * before the base update.
 */
using System;
using System.Drawing;
using Velravan.SimpleHUD;

namespace SharpMedia.Controls
{
    public class HUDVertBar : HUDContainerSimple
    {
        HUDImage progressBar;

        /// <summary>
        /// The range defaults to 0 to 100, and the setters do no validation or clamping.
        /// </summary>
        float minValue = 0;
        float maxValue = 100;
        float value;

        public float MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        public float MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }

        public float Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public HUDVertBar()
            : base()
        {
            // The initial size is 27 by 4. The inner bar is 23 wide and starts at x 2, which
            // leaves a two-unit margin on each side.
            Size = new SizeS(27, 4);

            HUDImage control;
            control = new HUDImage("white.png");
            control.Bounds = new RectangleS(0, 0, Size.Width, 1);
            control.Anchor = Anchor.TopHorizontal;
            control.ConstrainProportions = false;
            Add(control);

            control = new HUDImage("white.png");
            control.Bounds = new RectangleS(0, Size.Height - 1, Size.Width, 1);
            control.ConstrainProportions = false;
            control.Anchor = Anchor.BottomHorizontal;
            Add(control);

            control = new HUDImage("white.png");
            control.ConstrainProportions = false;
            control.Bounds = new RectangleS(0, 1, 1, Size.Height - 2);
            control.Anchor = Anchor.LeftVertical;
            Add(control);

            control = new HUDImage("white.png");
            control.Bounds = new RectangleS(Size.Width - 1, 1, 1, Size.Height - 2);
            control.ConstrainProportions = false;
            control.Anchor = Anchor.RightVertical;
            Add(control);

            progressBar = new HUDImage("progress_vg.png");
            progressBar.Bounds = new RectangleS(2, (Size.Height - 2) - 1, 23, 1);
            progressBar.ConstrainProportions = false;
            Add(progressBar);
        }

        public override void Update(TimeSpan ts)
        {
            // The fill height is scaled into Size.Height - 4. Example: range 0 to 100, value 25
            // and height 104 give pct = 0.25*100 = 25, so the bar spans y 77 to 102. A Value
            // outside the range is not clamped. Equal MinValue and MaxValue make the float
            // division give infinity or NaN.
            float pct = (value - minValue) / (maxValue - minValue) * (Size.Height - 4);
            progressBar.Bounds = new RectangleS(2, (Size.Height - 2) - pct, 23, pct);
            
            base.Update(ts);
        }
    }
}
