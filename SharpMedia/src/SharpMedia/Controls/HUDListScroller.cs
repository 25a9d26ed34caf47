/*
 * A scroll bar for a HUDMoveList, made of a translucent track, a draggable indicator and
 * minus/plus buttons at the two ends. The end buttons shift the list's visible window by one item,
 * and dragging the indicator maps the cursor's offset along the track to a new start index. Update
 * runs these pieces each frame. It hides the bar when there is no list, at most one item or a
 * hidden cursor, ends a drag once the left button is up, and then lays out the buttons and sizes
 * the indicator. UpdateMousePosition stores the cursor position that the drag math reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velravan.Utilities;
using Velravan.SimpleHUD;

namespace SharpMedia.Controls
{
    public class HUDListScroller : HUDContainerSimple
    {
        HUDImage track;
        HUDImage indicator;
        HUDImage minusImage;
        HUDImage plusImage;
        /// <summary>
        /// Set by a left press on the indicator and cleared in Update, either on release or when
        /// the bar hides.
        /// </summary>
        bool dragging = false;
        public HUDMoveList List { get; set; }

        /// <summary>
        /// Press point and indicator location saved at drag start; Update adds the cursor's later
        /// movement to them.
        /// </summary>
        PointS dragStart = PointS.Empty;
        PointS oldPosition = PointS.Empty;
        PointS mousePos = PointS.Empty;

        public HUDListScroller(HUDMoveList list)
            : base()
        {
            List = list;

            track = new HUDImage("white.png") { Anchor = Anchor.All, ConstrainProportions = false, Color = ColorS.White, Alpha = 50, Size = Size };
            Add(track);

            indicator = new HUDImage(list.IsHorizontal ? "scroll_horizontal.png" : "scroll_vertical.png") { Anchor = Anchor.All, ConstrainProportions = false, Size = Size, Alpha = 200 };
            Add(indicator);
            // The indicator and both end buttons share one enter/exit pair that brightens the
            // hovered part to full opacity and dims it back to 200, its starting alpha.
            indicator.OnMouseEnter += indicator_OnMouseEnter;
            indicator.OnMouseExit += indicator_OnMouseExit;
            indicator.OnMouseDown += indicator_OnMouseDown;

            minusImage = new HUDImage(list.IsHorizontal ? "scroll_left.png" : "scroll_up.png") { Alpha = 200 };
            Add(minusImage);
            minusImage.OnMouseEnter += indicator_OnMouseEnter;
            minusImage.OnMouseExit += indicator_OnMouseExit;
            minusImage.OnMouseDown += minusImage_OnMouseDown;

            plusImage = new HUDImage(list.IsHorizontal ? "scroll_right.png" : "scroll_down.png") { Alpha = 200 };
            Add(plusImage);
            plusImage.OnMouseEnter += indicator_OnMouseEnter;
            plusImage.OnMouseExit += indicator_OnMouseExit;
            plusImage.OnMouseDown += plusImage_OnMouseDown;
        }

        void indicator_OnMouseDown(object sender, HUDControl.MouseEventArgs e)
        {
            if (e.Button == HUDControl.MouseButtons.Left)
            {
                dragging = true;
                dragStart = e.Point;
                oldPosition = indicator.Location;
            }
        }

        void plusImage_OnMouseDown(object sender, HUDControl.MouseEventArgs e)
        {
            // With Count 52 and VisibleItems 9, the window advances only while StartIndex is below
            // 42, which matches the drag limit max = 52 - 9 - 1 in Update.
            if (List.StartIndex + List.VisibleItems + 1 < List.Count)
            {
                List.SetIndices(List.StartIndex + 1, List.StartIndex + 1 + List.VisibleItems, true);
            }
        }

        void minusImage_OnMouseDown(object sender, HUDControl.MouseEventArgs e)
        {
            if (List.StartIndex > 0)
            {
               List.SetIndices(List.StartIndex - 1, List.StartIndex - 1, true);
            }
        }

        void indicator_OnMouseExit(object sender, HUDControl.MouseEventArgs e)
        {
            HUDControl control = (HUDControl)sender;
            control.Fade(200);
        }

        void indicator_OnMouseEnter(object sender, HUDControl.MouseEventArgs e)
        {
            HUDControl control = (HUDControl)sender;
            control.Fade(255);
        }

        /// <summary>
        /// Lets other code see whether the indicator is being dragged.
        /// </summary>
        public bool IsDragging { get { return dragging; } }

        public override void UpdateMousePosition(PointS position)
        {
            base.UpdateMousePosition(position);
            mousePos = position;
        }

        public override void Update(TimeSpan ts)
        {
            base.Update(ts);

            // Clearing dragging here means a drag cannot resume on its own when the bar fades back
            // in.
            if (List == null || List.Count <= 1 || SharpMedia.Engine.IsCursorHidden)
            {
                dragging = false;
                Fade(0);
            }
            else
            {
                Fade(255);
            }
            // No mouse-up handler is attached, so a release anywhere is caught by polling the
            // global pressed-button state.
            if (dragging && (SharpMedia.PressedMouseButtons & HUDControl.MouseButtons.Left) != HUDControl.MouseButtons.Left)
            {
                dragging = false;
            }
            if (dragging)
            {
                if (List.IsHorizontal)
                {
                    // Subtracting Size.Height, the minus button's width, measures relX from the
                    // start of the track rather than from the bar's edge.
                    float relX = oldPosition.X +
                    (mousePos.X - AbsoluteBounds.X - dragStart.X) - Size.Height;
                    // Example: Width 300 and Height 20 give a 260 track. With Count 52 and relX
                    // 130, start = 130 / 260 * 52 = 26.
                    int start = (int)(relX / (Size.Width - Size.Height * 2) * List.Count);
                    int max = List.Count - List.VisibleItems - 1;
                    start = Math.Min(Math.Max(start, 0), max);
                    // Keeps the selection inside the new window where possible. With start 26 and
                    // VisibleItems 9, SelectedIndex 10 gives 26, 30 stays 30, and 40 is capped at
                    // 35.
                    int end = Math.Min(Math.Max(start, List.SelectedIndex), start + List.VisibleItems);
                    List.SetIndices(start, end, true);
                }
                else
                {
                    // The vertical branch mirrors the horizontal one, with width as the button
                    // size and height as the track direction.
                    float relY = oldPosition.Y +
                    (mousePos.Y - AbsoluteBounds.Y - dragStart.Y) - Size.Width;
                    float start = relY / (Size.Height - Size.Width * 2) * List.Count;
                    int max = List.Count - List.VisibleItems - 1;
                    start = Math.Min(Math.Max(start, 0), max);
                    int end = Math.Min(Math.Max((int)start, List.SelectedIndex), (int)start + List.VisibleItems);
                    List.SetIndices((int)start, end, true);
                }
            }

            // Without a list there is nothing to lay out; the bar is fading out above.
            if (List == null)
                return;

            // End buttons are squares whose side is the bar's thickness, so the track length is
            // the long side minus two thicknesses.
            if (List.IsHorizontal)
            {
                minusImage.Location = PointS.Empty;
                minusImage.Size = new SizeS(Size.Height, Size.Height);

                plusImage.Location = new PointS(Size.Width - Size.Height, 0f);
                plusImage.Size = new SizeS(Size.Height, Size.Height);

                // Indicator length is proportional to (VisibleItems + 1) / Count. For a 260 track,
                // VisibleItems 9 and Count 52, that is 10 / 52 * 260 = 50. StartIndex 26 gives an
                // offset of 130, drawn at 150 after the 20-wide minus button.
                float size = (float)(List.VisibleItems + 1) / (float)List.Count * (Size.Width - Size.Height * 2);
                float start = (float)List.StartIndex / (float)List.Count * (Size.Width - Size.Height * 2);

                indicator.Destination = new PointS(start + minusImage.Size.Width, 0f);
                indicator.DestinationSize = new PointS(size, Size.Height);
            }
            else
            {
                minusImage.Location = PointS.Empty;
                minusImage.Size = new SizeS(Size.Width, Size.Width);

                plusImage.Location = new PointS(0, Size.Height - Size.Width);
                plusImage.Size = new SizeS(Size.Width, Size.Width);

                float size = (float)(List.VisibleItems + 1) / (float)List.Count * (Size.Height - Size.Width * 2);
                float start = (float)List.StartIndex / (float)List.Count * (Size.Height - Size.Width * 2);

                indicator.Destination = new PointS(0, start + minusImage.Size.Height);
                indicator.DestinationSize = new PointS(Size.Width, size);
            }
        }
    }
}
