using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// A text control whose character layout is computed on demand and cached until a layout input
    /// changes.
    /// </summary>
    [Serializable()]
    public class HUDLabel : HUDControl
    {
        public RectangleS SourceRectangle { get; set; }

        /// <summary>
        /// String defining which font to use. Use precomputed fonts if you're looking to save resources.
        /// </summary>
        public string Font
        {
            get
            {
                return font;
            }
            // Always marks dirty, even if the same font name is assigned again.
            set
            {
                font = value;
                dirty = true;
            }
        }
        private string text = "";

        /// <summary>
        /// Returns True if the renderer must recompute the position of each character, if False the renderer can carry on.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return dirty;
            }
            set
            {
                dirty = value;
            }
        }

        /// <summary>
        /// Color of the text.
        /// </summary>
        public ColorS Color
        {
            get
            {
                return color;
            }
            // Only marks the layout dirty when the colour actually differs, so repeated
            // assignments of the same colour keep the cache.
            set
            {
                if (color != value)
                {
                    dirty = true;
                }
                color = value;
            }
        }
        private ColorS color = ColorS.White;
        private string font = "";

        /// <summary>
        /// Get the size the label should be, given a maximum size as parameter.
        /// </summary>
        /// <param name="maxSize">SizeS defining the maximum size available.</param>
        /// <returns>Size the label should be.</returns>
        public SizeS GetFittedSize(SizeS maxSize)
        {
            List<HUDFont.DrawInfo> dInfos = HUDFont.GetFont(font).TextBox2(new RectangleS(CharacterOffset, maxSize), Color, Alignment, WordBreak, text);
            float x = 0, y = 0;
            foreach (HUDFont.DrawInfo char1 in dInfos)
            {
                x = Math.Max(char1.Destination.Right, x);
                y = Math.Max(char1.Destination.Bottom, y);
            }
            return new SizeS(x, y);
        }

        [Browsable(false)]
        private bool dirty = true;
        List<HUDFont.DrawInfo> drawInfos = new List<HUDFont.DrawInfo>();

        /// <summary>
        /// Used by the renderer. Get the character position array.
        /// </summary>
        public List<HUDFont.DrawInfo> GetCharInfo()
        {
            if (dirty)
            {
                drawInfos.Clear();
                // Lays text out inside the control's own Size, unlike GetFittedSize which uses the
                // caller's maximum.
                drawInfos = HUDFont.GetFont(font).TextBox2(new RectangleS(CharacterOffset, Size), Color, Alignment, WordBreak, text);
                dirty = false;
            }
            return drawInfos;
        }

        private Alignment alignment = Alignment.Left | Alignment.Top;

        private PointS characterOffset = PointS.Empty;
        /// <summary>
        /// Offset from where the container is. In most cases leave empty.
        /// </summary>
        public PointS CharacterOffset
        {
            get
            {
                return characterOffset;
            }
            set
            {
                characterOffset = value;
                dirty = true;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                if(text != value)
                {
                    text = value;
                    dirty = true;
                }
            }
        }

        private bool wordBreak = true;
        public bool WordBreak
        {
            get
            {
                return wordBreak;
            }
            set
            {
                wordBreak = value;
                dirty = true;
            }
        }

        public Alignment Alignment
        {
            get
            {
                return alignment;
            }
            set
            {
                alignment = value;
                dirty = true;
            }
        }

        public HUDLabel()
        {
        }

        public HUDLabel(string text, string font)
            : base()
        {
            Font = font;
            Text = text;
        }

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
 	        // A pure move keeps the cached character positions, which are relative to the label;
 	        // only a size change forces a new layout.
 	        if(oldRect.Size != newRect.Size)
            {
                dirty = true;
            }
            base.ResizeMove(oldRect, newRect);
        }
    }
}
