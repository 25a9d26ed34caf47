/*
 * Builds a single-line text field from a filled background image, four one-unit black border
 * strips and a black label, and measures the label's text so the label can scroll and a red marker
 * can be placed. GetTextWidth reads the label's character layout, shifts the label left once the
 * text passes the box width, and moves the marker onto the last drawn character. The marker is
 * kept in a field and is not added as a child here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Velravan.SimpleHUD;

namespace SharpMedia.Controls
{
    public class HUDTextBox : HUDContainerSimple
    {
        /// <summary>
        /// The image path is reused for the background and all four border strips, and the font
        /// name goes to the label and is looked up again in GetTextWidth for its padding.
        /// </summary>
        string blankImageFile;
        string font;

        /// <summary>
        /// A semi-transparent red overlay that GetTextWidth places over the last character's drawn
        /// rectangle.
        /// </summary>
        HUDImage marker;
        HUDLabel label;

        public HUDLabel Label
        {
            get { return label; }
        }

        public HUDTextBox(string blankImageFile, string font)
            : base()
        {
            this.blankImageFile = blankImageFile;
            this.font = font;

            // Child sizes below are computed from the container's Bounds as they are when this
            // constructor runs.
            HUDImage control;
            control = new HUDImage(blankImageFile);
            control.Color = ColorS.White;
            // The background is inset by one unit on each side so it sits inside the border
            // strips.
            control.Bounds = new RectangleS(1, 1, Bounds.Width - 2, Bounds.Height - 2);
            control.Anchor = Anchor.Bounded;
            control.ConstrainProportions = false;
            Add(control);

            control = new HUDImage(blankImageFile);
            control.Color = ColorS.Black;
            control.Bounds = new RectangleS(0, 0, Bounds.Width, 1);
            control.Anchor = Anchor.TopHorizontal;
            control.ConstrainProportions = false;
            Add(control);

            control = new HUDImage(blankImageFile);
            control.Color = ColorS.Black;
            control.Bounds = new RectangleS(0, 1, 1, Bounds.Height - 2);
            control.Anchor = Anchor.LeftVertical;
            control.ConstrainProportions = false;
            Add(control);

            control = new HUDImage(blankImageFile);
            control.Color = ColorS.Black;
            control.Bounds = new RectangleS(Bounds.Width - 1, 1, 1, Bounds.Height - 2);
            control.Anchor = Anchor.RightVertical;
            control.ConstrainProportions = false;
            Add(control);

            control = new HUDImage(blankImageFile);
            control.Color = ColorS.Black;
            control.Bounds = new RectangleS(0, Bounds.Height - 1, Bounds.Width, 1);
            control.Anchor = Anchor.BottomHorizontal;
            control.ConstrainProportions = false;
            Add(control);


            label = new HUDLabel("", font);
            label.Color = ColorS.Black;
            label.WordBreak = false;
            label.CharacterOffset = new PointS(-2, -5);

            label.Bounds = new RectangleS(1, 1, Bounds.Width - 2, Bounds.Height - 2);
            label.Anchor = Anchor.Bounded;
            Add(label);

            // The marker gets a fixed image name, not blankImageFile, and only its bounds are set
            // later, in GetTextWidth.
            control = new HUDImage("white.png");
            control.Color = ColorS.Red;
            control.ConstrainProportions = false;
            control.Alpha = 200;
            marker = control;
        }

        /// <summary>
        /// Returns the marker's right edge after laying it over the last character. When no
        /// characters are reported, it returns 10 units per trailing space. Trailing spaces are
        /// counted by stripping them from a copy of the text, and each one adds 10 units to the
        /// label width, the scroll offset and the marker position.
        /// </summary>
        public float GetTextWidth()
        {
            // Dirty is saved before GetCharInfo and written back afterwards, so measuring leaves
            // the flag as it was on entry.
            bool dirty = label.Dirty;

            int spaceCount = 0;
            string toDraw = label.Text;
            while (toDraw.EndsWith(" "))
            {
                toDraw = toDraw.Remove(toDraw.Length - 1);
                spaceCount++;
            }
            List<HUDFont.DrawInfo> info = label.GetCharInfo();

            HUDFont font = HUDFont.GetFont(this.font);
            label.Dirty = dirty;

            if (info.Count > 0)
            {
                label.Size = new SizeS(Bounds.Width + info[info.Count - 1].Destination.Right + (spaceCount * 10), label.Bounds.Height);
                // The label stays at X 0 while the text plus the trailing-space allowance fits,
                // and otherwise moves left. Example: width 100, last character right edge 130 and
                // two spaces give 130+20-100 = 50 > 0, so X = 100-130-20-20 = -70.
                label.Destination = new PointS(info[info.Count - 1].Destination.Right + (spaceCount * 10) - Bounds.Width <= 0 ? 0 : Bounds.Width - info[info.Count - 1].Destination.Right - 20 - (spaceCount * 10), label.Location.Y);

                marker.Bounds = info[info.Count - 1].Destination;
                // The marker follows the label's scroll offset plus the font's left and top
                // padding, and is then reduced by all four pads.
                marker.Location += (label.Destination + new PointS(font.PadLeft + (spaceCount * 10), font.PadUp));
                marker.Size -= new SizeS(font.PadLeft + font.PadRight, font.PadUp + font.PadDown);
                return marker.Bounds.Right;
            }
            // With no character info, three trailing spaces yield 30.
            return spaceCount * 10;
        }
    }
}
