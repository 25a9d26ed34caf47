/*
 * Holds the settings of an image control: its file path, tint colour, whether proportions are
 * kept, and the bounds the image occupies. ImageSizeChanged is raised whenever those bounds are
 * set to a different value, and changing the path clears them. ResizeConstrained is a static
 * helper that fits a size into a canvas, centring it along the leftover axis when proportions are
 * kept.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Velravan.SimpleHUD
{
    [Serializable]
    public class HUDImage : HUDControl
    {
        protected string file;
        /// <summary>
        /// Excluded from serialization, so a deserialized control starts with this flag false.
        /// </summary>
        [NonSerialized]
        protected bool reload;
        protected bool constrain = true;
        protected ColorS imageColor = ColorS.White;
        protected RectangleS imageBounds;

        bool fadeOnLoad = false;

        public bool FadeOnLoad
        {
            get { return fadeOnLoad; }
            set { fadeOnLoad = value; }
        }

        /// <summary>
        /// The field attribute keeps event subscribers out of the serialized state.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ImageSizeChanged;

        public string File
        {
            get { return file; }
            set
            {
                // A new path resets the bounds to empty, which raises ImageSizeChanged if they
                // were set.
                if (file != value)
                    ImageSize = RectangleS.Empty;  
                
                file = value;
            }
        }

        public bool ConstrainProportions
        {
            get { return constrain; }
            set { constrain = value; }
        }

        public ColorS Color
        {
            get { return imageColor; }
            set { imageColor = value; }
        }

        [Browsable(false)]
        public bool ReloadImage
        {
            get { return reload; }
            set { reload = value; }
        }

        [Browsable(false)]
        public RectangleS ImageSize
        {
            get { return imageBounds; }
            set
            {
                RectangleS oldImageSize = imageBounds;
                imageBounds = value;

                if (oldImageSize != value && ImageSizeChanged != null)
                    ImageSizeChanged(this, EventArgs.Empty);
            }
        }

        public HUDImage() { }

        public HUDImage(string file)
        {
            this.file = file;
        }

        public static RectangleS ResizeConstrained(bool constrain, SizeS size, SizeS canvas)
        {
            RectangleS result = new RectangleS();

            float canvasProportion = canvas.Width / canvas.Height;
            double sizeProportion = size.Width / size.Height;

            // Image relatively narrower than the canvas: a 400x200 canvas and a 100x100 image give
            // a 200x200 result at X 100.
            if (canvasProportion > sizeProportion && constrain == true)
            {
                result.Height = canvas.Height;
                result.Width = (canvas.Height / size.Height) * size.Width;
                result.X = (canvas.Width - result.Width) / 2;
            }
            else
                if (canvasProportion < sizeProportion && constrain == true)
                {
                    // Image relatively wider: a 200x200 canvas and a 400x100 image give a 200x50
                    // result at Y 75.
                    result.Width = canvas.Width;
                    result.Height = (canvas.Width / size.Width) * size.Height;
                    result.Y = (canvas.Height - result.Height) / 2;
                }
                else
                {
                    // Equal proportions, or constrain set to false, stretch the result over the
                    // whole canvas; all results are relative to the canvas origin.
                    result.Width = canvas.Width;
                    result.Height = canvas.Height;
                }

            return result;
        }
    }
}
