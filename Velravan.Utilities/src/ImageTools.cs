/*
 * Draws an image into a new bitmap that fits a box. The image is either stretched to the box or
 * scaled evenly by the tighter of the two ratios.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Velravan.Utilities {
    public static class ImageTools {
        /// <summary>
        /// Returns a new image of at most max's size.
        /// </summary>
        public static Image Resize(Image img, Size max, bool constrainProportions, InterpolationMode mode) {
            Size size = max;
            if (constrainProportions) {
                // Example: 800x600 into 200x200 gives scale = min(0.25, 0.333) = 0.25, so the
                // result is 200x150. Math.Max keeps each side at least one pixel.
                float scale = Math.Min((float)max.Width / img.Width, (float)max.Height / img.Height);
                size = new Size(Math.Max(1, (int)(img.Width * scale)), Math.Max(1, (int)(img.Height * scale)));
            }

            Bitmap result = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(result)) {
                g.InterpolationMode = mode;
                g.DrawImage(img, new Rectangle(Point.Empty, size));
            }
            return result;
        }
    }
}
