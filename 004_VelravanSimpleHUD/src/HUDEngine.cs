using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Velravan.SimpleHUD
{
    public class HUDEngine : HUDContainerSimple
    {
        HUDRenderer renderer;

        [Browsable(false)]
        public HUDRenderer Renderer
        {
            get
            {
                return renderer;
            }
            set
            {
                this.renderer = value;
            }
        }

        public HUDEngine(HUDRenderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>
        /// Non-collection controls are ignored. Bounds are relative to the parent, so the absolute
        /// rectangle is parentRect plus Bounds. Returns before entering the container when nothing
        /// is visible or alpha reaches 0, so Enter and Leave always pair up.
        /// </summary>
        public void PaintContainer(int cAlpha, RectangleS parentRect, RectangleS canvas, HUDControl cont)
        {
            if (!(cont is ICollection))
            {
                return;
            }
            RectangleS thisRect;
            thisRect = new RectangleS(parentRect.X + cont.Bounds.X, parentRect.Y + cont.Bounds.Y, cont.Bounds.Width, cont.Bounds.Height);

            RectangleS visibleRect = RectangleS.Intersect(canvas, thisRect);
            if (visibleRect == RectangleS.Empty)
                return;
            // Alpha compounds down the tree. Example: parent alpha 200 and control alpha 128 give
            // (int)(200 * 0.502) = 100.
            int alpha = (int)(cAlpha * (cont.Alpha / 255f));
            if(alpha <= 0)
            {
                return;
            }
            renderer.EnterContainer(visibleRect);

            // Children are painted in collection order, so later items are drawn over earlier
            // ones.
            foreach (HUDControl bme in (ICollection)cont)
            {
                if(bme.Visible == false)
                {
                    continue;
                }
                // The child is clipped against this container's visible area, not the whole
                // canvas.
                if (bme is ICollection)
                {
                    PaintContainer(alpha, thisRect, visibleRect, bme);
                }
                else if (bme is HUDLabel)
                {
                    HUDLabel label = (HUDLabel)bme;
                    // Labels without a font name are skipped; the font is loaded lazily the first
                    // time it is needed.
                    if (!string.IsNullOrEmpty(label.Font))
                    {
                        if (!renderer.HasFont(HUDFont.GetFont(label.Font)))
                        {
                            renderer.LoadFont(HUDFont.GetFont(label.Font));
                        }
                        PaintText2(alpha, thisRect, visibleRect, label);
                    }
                }
                else if (bme is HUDVideo2)
                {
                    HUDVideo2 video = (HUDVideo2)bme;
                    if (!string.IsNullOrEmpty(video.SourceUrl))
                    {
                        if (!renderer.VideoLoaded(video))
                        {
                            renderer.LoadVideo(video);
                        }
                        PaintVideo(alpha, thisRect, visibleRect, video);
                    }
                }
                else if (bme is HUDImage)
                {
                    HUDImage image = (HUDImage)bme;
                    if (image.File != null)
                    {
                        // A reload request unloads and loads again; the flag is cleared afterwards
                        // so the reload happens once.
                        if (image.ReloadImage == true)
                        {
                            renderer.UnloadImage(image);
                            renderer.LoadImage(image);
                        }
                        image.ReloadImage = false;

                        if (!renderer.ImageLoaded(image))
                        {
                            renderer.LoadImage(image);
                        }
                        PaintImage(alpha, thisRect, visibleRect, image);
                    }
                }
            }
            renderer.LeaveContainer(visibleRect);
        }

        private void PaintVideo(int cAlpha, RectangleS parentRect, RectangleS canvas, HUDVideo2 gi)
        {
            RectangleS thisRect;
            thisRect = new RectangleS(parentRect.X + gi.Bounds.X, parentRect.Y + gi.Bounds.Y, gi.Bounds.Width, gi.Bounds.Height);

            RectangleS visibleRect = RectangleS.Intersect(canvas, thisRect);
            int alpha = (int)(cAlpha * (gi.Alpha / 255f));
            if (alpha <= 0)
            {
                return;
            }
            if (visibleRect == RectangleS.Empty)
                return;

            // Image and video are first fitted into the control via ResizeConstrained, then
            // clipped. The part cut off is converted to source pixels. Example: a 200 wide box
            // showing a 400 wide source, clipped 50 on the left, gives a source offset of 100 and
            // a width of 300.
            RectangleS newBounds = new RectangleS();

            RectangleS dimBound = HUDImage.ResizeConstrained(gi.ConstrainProportions, gi.SourceSize, gi.Size);
            dimBound.X += gi.Bounds.X;
            dimBound.Y += gi.Bounds.Y;

            thisRect = new RectangleS(parentRect.X + dimBound.X, parentRect.Y + dimBound.Y, dimBound.Width, dimBound.Height);
            visibleRect = RectangleS.Intersect(canvas, thisRect);

            RectangleS shiftBounds = new RectangleS((thisRect.X - visibleRect.X) / dimBound.Width * gi.SourceSize.Width, (thisRect.Y - visibleRect.Y) / dimBound.Height * gi.SourceSize.Height,
                visibleRect.Width / dimBound.Width * gi.SourceSize.Width, visibleRect.Height / dimBound.Height * gi.SourceSize.Height);

            // The offsets are negated because thisRect.X - visibleRect.X is zero or negative after
            // clipping.
            newBounds = new RectangleS(shiftBounds.X * -1, shiftBounds.Y * -1, shiftBounds.Width, shiftBounds.Height);

            renderer.PaintVideo(visibleRect, newBounds, (byte)alpha, gi);
        }

        private void PaintImage(int cAlpha, RectangleS parentRect, RectangleS canvas, HUDImage gi)
        {
            if (!renderer.ImageLoaded(gi))
            {
                return;
            }

            RectangleS thisRect;
            thisRect = new RectangleS(parentRect.X + gi.Bounds.X, parentRect.Y + gi.Bounds.Y, gi.Bounds.Width, gi.Bounds.Height);

            RectangleS visibleRect = RectangleS.Intersect(canvas, thisRect);
            int alpha = (int)(cAlpha * (gi.Alpha / 255f));
            if (alpha <= 0)
            {
                return;
            }
            if (visibleRect == RectangleS.Empty)
                return;

            RectangleS newBounds = new RectangleS();

            RectangleS dimBound = HUDImage.ResizeConstrained(gi.ConstrainProportions, gi.ImageSize.Size, gi.Size);
            dimBound.X += gi.Bounds.X;
            dimBound.Y += gi.Bounds.Y;

            thisRect = new RectangleS(parentRect.X + dimBound.X, parentRect.Y + dimBound.Y, dimBound.Width, dimBound.Height);
            visibleRect = RectangleS.Intersect(canvas, thisRect);

            RectangleS shiftBounds = new RectangleS((thisRect.X - visibleRect.X) / dimBound.Width * gi.ImageSize.Width, (thisRect.Y - visibleRect.Y) / dimBound.Height * gi.ImageSize.Height,
                visibleRect.Width / dimBound.Width * gi.ImageSize.Width, visibleRect.Height / dimBound.Height * gi.ImageSize.Height);

            newBounds = new RectangleS(shiftBounds.X * -1, shiftBounds.Y * -1, shiftBounds.Width, shiftBounds.Height);

            renderer.PaintImage(visibleRect, newBounds, (byte)alpha, gi);
        }

        private void PaintText2(int cAlpha, RectangleS parentRect, RectangleS canvas, HUDLabel label)
        {
            RectangleS thisRect;
            thisRect = new RectangleS(parentRect.X + label.Bounds.X, parentRect.Y + label.Bounds.Y, label.Bounds.Width, label.Bounds.Height);

            RectangleS visibleRect = RectangleS.Intersect(canvas, thisRect);
            int alpha = (int)(cAlpha * (label.Alpha / 255f));
            if (alpha <= 0)
            {
                return;
            }
            if (visibleRect == RectangleS.Empty)
                return;

            // The second rectangle is the visible part relative to the label's own top-left
            // corner.
            renderer.PaintText(visibleRect, new RectangleS(new PointS(visibleRect.X - thisRect.X,
                visibleRect.Y - thisRect.Y), new SizeS(visibleRect.Width, visibleRect.Height)),
                (byte)alpha, label, 0);
        }
    }
}
