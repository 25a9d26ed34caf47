/*
 * Converts ColorS values to and from hex strings, and cross-fades between two stacked HUDImage
 * children. ColorConverter writes a colour as eight hex digits and reads back six or eight.
 * HUDImageBox keeps one child visible and one hidden. Each change of CurrentImage fades the
 * visible child out, loads the new file into the hidden one and fades that in, so the two children
 * swap roles on every change. DefaultImage is the file shown whenever CurrentImage is null.
 */
using System;
using System.ComponentModel;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Lets a ColorS be edited as a single hex string, while keeping the expandable sub-properties
    /// of the base converter.
    /// </summary>
    public class ColorConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is ColorS && destinationType == typeof(string))
            {
                ColorS col = (ColorS)value;
                // Each channel is written as two upper-case hex digits in R, G, B, A order. For
                // example, R=255, G=128, B=0, A=64 gives "FF800040".
                return col.R.ToString("X2") + col.G.ToString("X2") + col.B.ToString("X2") + col.A.ToString("X2");
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                try
                {
                    string str = (string)value;
                    System.Globalization.NumberStyles hex = System.Globalization.NumberStyles.HexNumber;
                    // The length picks the format: 8 digits are RRGGBBAA and go to the
                    // four-argument constructor, 6 digits are RRGGBB and go to the three-argument
                    // one.
                    if (str.Length == 8)
                    {
                        return new ColorS(byte.Parse(str.Substring(0, 2), hex), byte.Parse(str.Substring(2, 2), hex),
                            byte.Parse(str.Substring(4, 2), hex), byte.Parse(str.Substring(6, 2), hex));
                    }
                    else if (str.Length == 6)
                    {
                        return new ColorS(byte.Parse(str.Substring(0, 2), hex), byte.Parse(str.Substring(2, 2), hex),
                            byte.Parse(str.Substring(4, 2), hex));
                    }
                    else
                    {
                        // Any other length throws so that the catch below reports it. Bad hex
                        // digits from byte.Parse end up there as well.
                        throw new Exception();
                    }
                }
                catch
                {
                    // Every parse failure becomes an ArgumentException that quotes the input
                    // string.
                    throw new ArgumentException("Can not convert '" + (string)value + "' to type ColorS");
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class HUDImageBox : HUDContainerSimple
    {
        /// <summary>
        /// currentImage always points at image1 or image2, whichever one most recently received a
        /// file. The other child is the one fading out or already hidden.
        /// </summary>
        HUDImage image1, image2, currentImage;

        public float FadeSpeed
        {
            get
            {
                return fadeSpeed;
            }
            set
            {
                fadeSpeed = value;
            }
        }
        /// <summary>
        /// Passed as the speed argument to each Fade call, both for the fade-out and the fade-in.
        /// </summary>
        float fadeSpeed = 6;


        /// <summary>
        /// Both children start with a null file and cover the whole box. Anchor.All keeps them
        /// matching the box when it is resized.
        /// </summary>
        public HUDImageBox()
        {
            image1 = new HUDImage(null);
            image1.Alpha = 255;
            image1.Bounds = Bounds;
            image1.Anchor = Anchor.All;
            Add(image1);

            image2 = new HUDImage(null);
            image2.Alpha = 0;
            image2.Bounds = Bounds;
            image2.Anchor = Anchor.All;
            // image2 starts fully transparent, so only image1 can show until the first change of
            // CurrentImage.
            Add(image2);

            currentImage = image1;
        }

        /// <summary>
        /// Returns null both when no file is set and when the default image is showing, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public string CurrentImage
        {
            get
            {
                if (currentImage.File == defaultImage)
                {
                    return null;
                }
                if (currentImage.File == null)
                {
                    return null;
                }
                return currentImage.File;
            }
            set
            {
                // The comparison goes through the getter. Setting null while the default is
                // showing, or setting the file already shown, does nothing and starts no fade.
                if (value == CurrentImage)
                {
                    return;
                }

                currentImage.Fade(0, fadeSpeed);

                // Swaps roles. The child that just began fading out is left alone, and the other
                // child takes the new file.
                currentImage = (currentImage == image1) ? image2 : image1;

                if (value != null)
                {
                    currentImage.File = value;
                }
                else
                {
                    currentImage.File = defaultImage;
                }

                // Called directly with null arguments. It fades the newly current child up to
                // alpha 255.
                SwitchImage(null, null);
            }

        }

        string defaultImage = null;
        public string DefaultImage
        {
            get
            {
                return defaultImage;
            }
            set
            {
                // Only replaces the displayed file when nothing else (or the old default) is shown,
                // and does so without fading.
                bool showingDefault = CurrentImage == null;
                // The showing-default check is taken before the field changes. Afterwards,
                // CurrentImage would compare against the new default and give the wrong answer.
                defaultImage = value;

                if (showingDefault)
                {
                    currentImage.File = value;
                }
            }
        }

        /// <summary>
        /// Has an event-handler signature but ignores both arguments. The only call shown passes
        /// nulls.
        /// </summary>
        private void SwitchImage(object sender, EventArgs ea)
        {
            currentImage.Fade(255, fadeSpeed);
        }
    }
}
