/*
 * Draws a tree of HUD controls through a HUDRenderer. PaintContainer recurses through every
 * control that is an ICollection. For each child it turns Bounds into screen coordinates by adding
 * the parent's origin, clips against the parent's visible area, and multiplies alpha down the
 * tree. Leaf labels, videos and images are loaded into the renderer when needed and passed to the
 * Paint helpers, which work out the clipped destination and the matching source rectangle. A
 * container's children are painted in collection order, between EnterContainer and LeaveContainer
 * calls on the renderer.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// The renderer set here is the one every paint, load and clip call below goes to. It can be
    /// replaced later through Renderer.
    /// </summary>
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
        /// parentRect is the parent's screen rectangle and canvas is the area the parent still has
        /// visible. cAlpha is the alpha built up from the ancestors, where 255 means fully opaque.
        /// </summary>
        public void PaintContainer(int cAlpha, RectangleS parentRect, RectangleS canvas, HUDControl cont)
        {
            // Only collections are painted here. A leaf control passed in directly draws nothing.
            if (!(cont is ICollection))
            {
                return;
            }
            RectangleS thisRect;
            // Bounds are relative to the parent. For example, a parent at (100, 50) and a child at
            // (10, 20) gives a child origin of (110, 70).
            thisRect = new RectangleS(parentRect.X + cont.Bounds.X, parentRect.Y + cont.Bounds.Y, cont.Bounds.Width, cont.Bounds.Height);

            // Clipping builds up: each level intersects with its ancestors' visible area. A
            // container that is entirely off the canvas is skipped together with all of its
            // children.
            RectangleS visibleRect = RectangleS.Intersect(canvas, thisRect);
            if (visibleRect == RectangleS.Empty)
                return;
            // Alpha multiplies down the tree. For example, 200 from the parents times 128/255
            // gives 100.39, which truncates to 100. A result of 0 skips the whole subtree.
            int alpha = (int)(cAlpha * (cont.Alpha / 255f));
            if(alpha <= 0)
            {
                return;
            }
            // Every return that exits early comes before this call, so each EnterContainer is
            // paired with the LeaveContainer at the end.
            renderer.EnterContainer(visibleRect);

            // Children are drawn in collection order, so later items are painted over earlier
            // ones.
            foreach (HUDControl control in (ICollection)cont)
            {
                if(control.Visible == false)
                {
                    continue;
                }
                // The collection check comes first. A control that is a collection is painted as a
                // container even if it also matches a type below, and HUDVideo2 is checked before
                // HUDImage.
                if (control is ICollection)
                {
                    PaintContainer(alpha, thisRect, visibleRect, control);
                }
                else if (control is HUDLabel)
                {
                    HUDLabel label = (HUDLabel)control;
                    // A label with an empty font name is skipped. Otherwise its font is loaded
                    // into the renderer the first time it is needed.
                    if (!string.IsNullOrEmpty(label.Font))
                    {
                        if (!renderer.HasFont(HUDFont.GetFont(label.Font)))
                        {
                            renderer.LoadFont(HUDFont.GetFont(label.Font));
                        }
                        PaintText2(alpha, thisRect, visibleRect, label);
                    }
                }
                else if (control is HUDVideo2)
                {
                    HUDVideo2 video = (HUDVideo2)control;
                    // A video without a source URL is not loaded or painted.
                    if (!string.IsNullOrEmpty(video.SourceUrl))
                    {
                        if (!renderer.VideoLoaded(video))
                        {
                            renderer.LoadVideo(video);
                        }
                        PaintVideo(alpha, thisRect, visibleRect, video);
                    }
                }
                else if (control is HUDImage)
                {
                    HUDImage image = (HUDImage)control;
                    if (image.File != null)
                    {
                        // A requested reload unloads the image and loads it again. The flag is
                        // then cleared so the reload happens only once.
                        if (image.ReloadImage == true)
                        {
                            renderer.UnloadImage(image);
                            renderer.LoadImage(image);
                        }
                        image.ReloadImage = false;

                        // Loads an image on first sight. PaintImage checks ImageLoaded again and
                        // skips the image if loading did not succeed.
                        if (!renderer.ImageLoaded(image))
                        {
                            renderer.LoadImage(image);
                        }
                        PaintImage(alpha, thisRect, visibleRect, image);
                    }
                }
            }
            // Passes the same rectangle that was given to EnterContainer, so the renderer can undo
            // its clip.
            renderer.LeaveContainer(visibleRect);
        }

        /// <summary>
        /// Works like PaintImage, but takes the source dimensions from SourceSize, which the
        /// renderer reports through the video's updater.
        /// </summary>
        private void PaintVideo(int cAlpha, RectangleS parentRect, RectangleS canvas, HUDVideo2 video)
        {
            RectangleS thisRect;
            thisRect = new RectangleS(parentRect.X + video.Bounds.X, parentRect.Y + video.Bounds.Y, video.Bounds.Width, video.Bounds.Height);

            RectangleS visibleRect = RectangleS.Intersect(canvas, thisRect);
            // The alpha test comes before the empty-clip test. Either one stops the draw.
            int alpha = (int)(cAlpha * (video.Alpha / 255f));
            if (alpha <= 0)
            {
                return;
            }
            if (visibleRect == RectangleS.Empty)
                return;

            RectangleS newBounds = new RectangleS();

            // Fits the source into the control's size, keeping proportions when
            // ConstrainProportions is set. The result is offset by the control's position within
            // its parent.
            RectangleS dimBound = HUDImage.ResizeConstrained(video.ConstrainProportions, video.SourceSize, video.Size);
            dimBound.X += video.Bounds.X;
            dimBound.Y += video.Bounds.Y;

            thisRect = new RectangleS(parentRect.X + dimBound.X, parentRect.Y + dimBound.Y, dimBound.Width, dimBound.Height);
            // The fitted rectangle replaces the control's bounds here, so clipping is done against
            // the area actually drawn.
            visibleRect = RectangleS.Intersect(canvas, thisRect);

            // Maps the clipped part back into source pixels. For a 400-wide source drawn 200 wide
            // at X=50, clipped to start at X=100: (50-100)/200*400 = -100, and the visible width
            // 150/200*400 = 300 source pixels.
            RectangleS shiftBounds = new RectangleS((thisRect.X - visibleRect.X) / dimBound.Width * video.SourceSize.Width, (thisRect.Y - visibleRect.Y) / dimBound.Height * video.SourceSize.Height,
                visibleRect.Width / dimBound.Width * video.SourceSize.Width, visibleRect.Height / dimBound.Height * video.SourceSize.Height);

            // The offset comes out zero or negative when the left or top edge is clipped. Negating
            // it gives the source start point, for example 100 in the case above.
            newBounds = new RectangleS(shiftBounds.X * -1, shiftBounds.Y * -1, shiftBounds.Width, shiftBounds.Height);

            renderer.PaintVideo(visibleRect, newBounds, (byte)alpha, video);
        }

        /// <summary>
        /// Skips an image that the renderer still reports as not loaded, for example after a load
        /// that failed.
        /// </summary>
        private void PaintImage(int cAlpha, RectangleS parentRect, RectangleS canvas, HUDImage image)
        {
            if (!renderer.ImageLoaded(image))
            {
                return;
            }

            RectangleS thisRect;
            thisRect = new RectangleS(parentRect.X + image.Bounds.X, parentRect.Y + image.Bounds.Y, image.Bounds.Width, image.Bounds.Height);

            RectangleS visibleRect = RectangleS.Intersect(canvas, thisRect);
            int alpha = (int)(cAlpha * (image.Alpha / 255f));
            if (alpha <= 0)
            {
                return;
            }
            if (visibleRect == RectangleS.Empty)
                return;

            RectangleS newBounds = new RectangleS();

            // Uses the loaded image's pixel size as the source size, then adds the control's
            // position, as PaintVideo does.
            RectangleS dimBound = HUDImage.ResizeConstrained(image.ConstrainProportions, image.ImageSize.Size, image.Size);
            dimBound.X += image.Bounds.X;
            dimBound.Y += image.Bounds.Y;

            thisRect = new RectangleS(parentRect.X + dimBound.X, parentRect.Y + dimBound.Y, dimBound.Width, dimBound.Height);
            visibleRect = RectangleS.Intersect(canvas, thisRect);

            // Same mapping from screen to source as in PaintVideo, scaled by the image's own width
            // and height.
            RectangleS shiftBounds = new RectangleS((thisRect.X - visibleRect.X) / dimBound.Width * image.ImageSize.Width, (thisRect.Y - visibleRect.Y) / dimBound.Height * image.ImageSize.Height,
                visibleRect.Width / dimBound.Width * image.ImageSize.Width, visibleRect.Height / dimBound.Height * image.ImageSize.Height);

            newBounds = new RectangleS(shiftBounds.X * -1, shiftBounds.Y * -1, shiftBounds.Width, shiftBounds.Height);

            renderer.PaintImage(visibleRect, newBounds, (byte)alpha, image);
        }

        /// <summary>
        /// Text is not scaled. The source rectangle is the visible area expressed relative to the
        /// label's own origin.
        /// </summary>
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

            // For example, a label at X=80 clipped to start at X=100 gets a source X of 20 with
            // the visible width. Page 0 is always passed.
            renderer.PaintText(visibleRect, new RectangleS(new PointS(visibleRect.X - thisRect.X,
                visibleRect.Y - thisRect.Y), new SizeS(visibleRect.Width, visibleRect.Height)),
                (byte)alpha, label, 0);
        }
    }
}
