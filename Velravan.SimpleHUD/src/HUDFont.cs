/*
 * Loads bitmap-font metrics from XML into named font objects and turns strings into lists of
 * sprite draw records. GetFont is the entry point: it returns the registered font for a name, or
 * creates and registers an empty one. A later call to LoadFromFile (char/info/common/page/kerning
 * elements) or LoadFromFile2 (glyph/bitmap/font elements) fills the glyph, page and kerning
 * tables. TextBox2 first measures lines with CountCharWidth or Ellipses, then places each line by
 * the alignment and passes it to DrawString_internal, which emits one DrawInfo per visible glyph.
 * All measuring and drawing share CalcKern and the glyph table, so on an unloaded font every
 * character lacks a glyph and nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Manages a bitmap font, and it's state as well.
    /// </summary>
    public class HUDFont
    {
        /// <summary>
        /// One sprite to draw: the rectangle to copy from a page texture, the screen rectangle to
        /// copy it to, the tint, and the page id that Pages maps to a texture file name.
        /// </summary>
        [Serializable]
        public struct DrawInfo
        {
            public RectangleS Source;
            public RectangleS Destination;
            public ColorS Color;
            public int Page;

            public DrawInfo(RectangleS source,RectangleS dest, ColorS color, int page)
            {
                Source = source;
                Destination = dest;
                Color = color;
                Page = page;
            }
        }

        /// <summary>
        /// The name that is used to reference this font.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            // Renaming does not move the font in the static registry; GetFont still finds it only
            // under the name it was created with.
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// A Dictionary where the key is the page ID and the value is the file name.
        /// Page ID is defined with the id attribute of the page in the .fnt file.
        /// </summary>
        public Dictionary<int, string> Pages
        {
            // Returns the live table, not a copy. Both loaders add to it through this property,
            // and Dictionary.Add throws ArgumentException if a page id repeats, including when a
            // font is loaded twice.
            get
            {
                return pages;
            }
        }

        /// <summary>
        /// Pad data specifies how much to add edge border.
        /// This padding also affects how the glyphs are placed and how overlaped they are since part of it might be covered by the neighbour glyph.
        /// </summary>
        public int PadLeft
        {
            get
            {
                return padLeft;
            }
            set
            {
                padLeft = value;
            }
        }

        /// <summary>
        /// The four padding values come from the padding attribute read by LoadFromFile.
        /// DrawString_internal grows each glyph's source rectangle by them, and TextBox2 uses them
        /// as insets from the box edges.
        /// </summary>
        public int PadDown
        {
            get
            {
                return padDown;
            }
            set
            {
                padDown = value;
            }
        }

        public int PadRight
        {
            get
            {
                return padRight;
            }
            set
            {
                padRight = value;
            }
        }

        public int PadUp
        {
            get
            {
                return padUp;
            }
            set
            {
                this.padUp = value;
            }
        }

        /// <summary>
        /// Set from the spacing attribute, x first and then y.
        /// </summary>
        public int YSpacing
        {
            get
            {
                return ySpacing;
            }
            set
            {
                ySpacing = value;
            }
        }

        public int XSpacing
        {
            get
            {
                return xSpacing;
            }
            set
            {
                xSpacing = value;
            }
        }

        /// <summary>
        /// Vertical step between lines in TextBox2, and the height each line needs to fit in the
        /// box. It comes from common lineHeight or, in LoadFromFile2, from the font height
        /// attribute.
        /// </summary>
        public int LineHeight
        {
            get
            {
                return lineHeight;
            }
            set
            {
                lineHeight = value;
            }
        }

        /// <summary>
        /// Read-only from outside; only the two loaders set it.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return loaded;
            }
        }

        /// <summary>
        /// Registry of every font created through GetFont, keyed by the exact name passed in,
        /// compared case-sensitively by the default string comparer.
        /// </summary>
        static Dictionary<string, HUDFont> fonts = new Dictionary<string, HUDFont>();

        public static List<HUDFont> Fonts
        {
            get
            {
                // A new list is built on each call, so callers can change it without touching the
                // registry; the font objects in it are shared.
                List<HUDFont> list = new List<HUDFont>();
                list.AddRange(fonts.Values);
                return list;
            }
        }

        /// <summary>
        /// Returns the cached font for fontName, or registers a new empty one whose IsLoaded stays
        /// false until a loader runs. A null name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static HUDFont GetFont(string fontName)
        {
            if(fonts.ContainsKey(fontName))
            {
                return fonts[fontName];
            }

            HUDFont font = new HUDFont(fontName);
            fonts.Add(fontName, font);
            return font;
        }

		

		/// <summary>
		/// Format of the specification, which specifies:
		/// 
		/// char id = "numerical ID of the char" x = "x" y = "y" width = "width" height = "height" xoffset =
		/// "how much the current position should be offset when copying the image from the texture to the screen"
		/// yoffset = "how much the current position should be offset when copying the image from the texture to
		/// the screen" xadvance = "how much the current position should be advanced after drawing the character"
		/// page = "the texture page which the character image is stored in" chnl =
		/// "the texture channel where the character image is found (1 = blue, 2 = green, 4 = red, 8 = alpha,
		/// 15 = all channels)" />
		/// 
		/// 
		/// <info face="Arial" size="32"
		/// bold="0" italic="0" charset="" unicode="0" stretchH="100" smooth="1" aa="1" padding="0,0,0,0"
		/// spacing="1,1"/> <common lineHeight="35" base="26" scaleW="256" scaleH="256"
		/// pages="1" packed="0"/>
		/// 
		/// <page id="0" file="test_0.png" />
		/// 
		/// <kerning first="84" second="47" amount="-9"/>
		/// </summary>
        private HUDFont(string name)
        {
            // Private, so outside code gets instances only through GetFont, which keeps one per
            // name.
            this.name = name;
        }

        /// <summary>
        /// Reads glyph elements (code, origin as "x,y", size as "WxH", advance in aw, page in bm),
        /// bitmap elements (page id and file name) and font elements (height, base, and texture
        /// size as "WxH"). Glyph offsets, channel, padding and kerning are not read by this loader.
        /// </summary>
        public void LoadFromFile2(XmlDocument xml)
        {
            XmlNodeList nodes = xml.GetElementsByTagName("glyph");
            foreach (XmlNode charNode in nodes)
            {
                BMChar ch = new BMChar();
                foreach (XmlAttribute attrib in charNode.Attributes)
                {
                    switch (attrib.Name)
                    {
                        case "code":
                            // The code is hexadecimal text, e.g. "41" becomes 65.
                            ch.Id = int.Parse(attrib.Value, System.Globalization.NumberStyles.HexNumber);
                            break;
                        case "origin":
                            // Index 0 is x and index 1 is y; a value with no comma throws
                            // IndexOutOfRangeException, and non-numeric text throws
                            // FormatException.
                            String[] parts = attrib.Value.Split(',');
                            ch.x = ushort.Parse(parts[0]);
                            ch.y = ushort.Parse(parts[1]);
                            break;
                        case "size":
                            parts = attrib.Value.Split('x');
                            ch.Width = ushort.Parse(parts[0]);
                            ch.Height = ushort.Parse(parts[1]);
                            break;
                        case "aw":
                            ch.xAdvance = short.Parse(attrib.Value);
                            break;
						case "bm":
							ch.Page = ushort.Parse(attrib.Value);
							break;

                    }
                }
                // Dictionary.Add throws ArgumentException when a glyph code repeats, so each code
                // may appear only once across all loads of this font.
                glyphs.Add(ch.Id, ch);
            }

            // Load base attributes.
            nodes = xml.GetElementsByTagName("bitmap");
            foreach (XmlNode childNode in nodes)
            {
                int id = -1;
                string name = null;
                foreach (XmlAttribute attrib in childNode.Attributes)
                {
                    switch (attrib.Name)
                    {
                        case "id":
                            id = int.Parse(attrib.Value);
                            break;
                        case "name":
                            name = attrib.Value;
                            break;
                    }
                }

                // Bitmap elements without an id are skipped; a missing name stores a null file
                // name for that page.
                if (id > -1)
                    Pages.Add(id, name);

            }

            nodes = xml.GetElementsByTagName("font");
            foreach (XmlNode commonNode in nodes)
            {
                foreach (XmlAttribute attrib in commonNode.Attributes)
                {
                    switch (attrib.Name)
                    {

                        // This height serves as lineHeight for text layout.
                        case "height":
                            lineHeight = int.Parse(attrib.Value);
                            break;
                        case "base":
                            lineBase = int.Parse(attrib.Value);
                            break;
                        case "size":
                            String[] parts = attrib.Value.Split('x');
                            scaleWidth = int.Parse(parts[0]);
                            scaleHeight = int.Parse(parts[1]);
                            break;
                    }
                }
            }

            // Set last, so a parse that throws partway leaves IsLoaded unchanged even though the
            // tables may already hold part of the data.
            loaded = true;
        }

        /// <summary>
        /// Reads the XML layout described above. Char elements fill the glyph table, info sets
        /// style flags, padding and spacing, common sets line metrics and texture size, page
        /// elements fill Pages, and kerning elements fill the pair table. Each section is fetched
        /// by tag name, so element order in the document does not matter. When a section appears
        /// more than once, later values overwrite earlier scalar ones.
        /// </summary>
        public void LoadFromFile(XmlDocument xml)
        {
            XmlNodeList nodes = xml.GetElementsByTagName("char");
            foreach (XmlNode charNode in nodes)
            {
                BMChar ch = new BMChar();
                foreach (XmlAttribute attrib in charNode.Attributes)
                {
                    switch (attrib.Name)
                    {
                        case "id":
                            // ushort.Parse limits ids to 0..65535, the range of char, and glyphs
                            // are later looked up by char.
                            ch.Id = ushort.Parse(attrib.Value);
                            break; 
                        case "x":
                            ch.x = ushort.Parse(attrib.Value);
                                break;
                        case "y":
                            ch.y = ushort.Parse(attrib.Value);
                                break;
                        case "width":
                            ch.Width = ushort.Parse(attrib.Value);
                                break;
                        case "height":
                            ch.Height = ushort.Parse(attrib.Value);
                                break;
                        case "xoffset":
                            // Offsets and advance are signed and may be negative.
                            ch.xOffset = short.Parse(attrib.Value);
                                break;
                        case "yoffset":
                            ch.yOffset = short.Parse(attrib.Value);
                                break;
                        case "xadvance":
                            ch.xAdvance = short.Parse(attrib.Value);
                                break;
                        case "page":
                            ch.Page = ushort.Parse(attrib.Value);
                                break;
                        case "chnl":
                            ch.Channel = ushort.Parse(attrib.Value);
                                break;
                    }
                }
                glyphs.Add(ch.Id, ch);
            }

            // Load base attributes.
            nodes = xml.GetElementsByTagName("info");
            foreach (XmlNode infoNode in nodes)
            {
                foreach (XmlAttribute attrib in infoNode.Attributes)
                {
                    switch (attrib.Name)
                    {
                        case "face":
                            fontFamily = attrib.Value;
                                break;
                        case "charset":
                            charset = attrib.Value;
                                break;
                        case "size":
                            fontSize = int.Parse(attrib.Value);
                                break;
                        case "stretchH":
                            heightStretch = int.Parse(attrib.Value);
                                break;
                        case "aa":
                            antialias = int.Parse(attrib.Value);
                                break;
                        case "bold":
                            // Any nonzero number counts as true; only 0 gives false.
                            bold = (ushort.Parse(attrib.Value) == 0) ? false : true;
                                break;
                        case "italic":
                            italic = (ushort.Parse(attrib.Value) == 0) ? false : true;
                                break;
                        case "unicode":
                            unicode = (ushort.Parse(attrib.Value) == 0) ? false : true;
                                break;
                        case "smooth":
                            smoothing = (ushort.Parse(attrib.Value) == 0) ? false : true;
                                break;
                        case "padding":
                            // Padding is listed as up, right, down, left; "2,1,0,3" sets padUp 2,
                            // padRight 1, padDown 0 and padLeft 3.
                            String[] parts = attrib.Value.Split(',');
                            padUp = int.Parse(parts[0]);
                            padRight = int.Parse(parts[1]);
                            padDown = int.Parse(parts[2]);
                            padLeft = int.Parse(parts[3]);
                                break;
                        case "spacing":
                            parts = attrib.Value.Split(',');
                            xSpacing = int.Parse(parts[0]);
                            ySpacing = int.Parse(parts[1]);
                                break;
                    }
                }
            }

            nodes = xml.GetElementsByTagName("common");
            foreach (XmlNode commonNode in nodes)
            {
                foreach (XmlAttribute attrib in commonNode.Attributes)
                {
                    switch (attrib.Name)
                    {
                        
                        case "lineHeight":
                            lineHeight = int.Parse(attrib.Value);
                                break;
                        case "base":
                            lineBase = int.Parse(attrib.Value);
                                break;
                        case "scaleW":
                            scaleWidth = int.Parse(attrib.Value);
                                break;
                        case "scaleH":
                            scaleHeight =int.Parse(attrib.Value);
                                break;
                        case "packed":
                            packed = (ushort.Parse(attrib.Value) == 0) ? false : true;
                                break;
                    }
                }
            }

            nodes = xml.GetElementsByTagName("page");
            foreach (XmlNode childNode in nodes)
            {
                int id = -1;
                string name = null;
                foreach (XmlAttribute attrib in childNode.Attributes)
                {
                    switch (attrib.Name)
                    {
                        case "id":
                            id = int.Parse(attrib.Value);
                            break;
                        case "file":
                            name = attrib.Value;
                            break;
                        
                    }
                }

                // Pages without an id are skipped, and a repeated id throws from Dictionary.Add.
                if (id > -1)
                    Pages.Add(id, name);

            }

            nodes = xml.GetElementsByTagName("kerning");
            foreach (XmlNode kerningNode in nodes)
            {
                // -1 marks a missing attribute. Only first is checked, so a pair with no second is
                // stored under second -1, which no char code can match.
                int first = -1;
                int second = -1;
                int amount = 0;
                foreach (XmlAttribute attrib in kerningNode.Attributes)
                {
                    switch (attrib.Name)
                    {
                        case "first":
                            first = int.Parse(attrib.Value);
                                break;
                        case "second":
                            second = int.Parse(attrib.Value);
                                break;
                        case "amount":
                            amount = int.Parse(attrib.Value);
                                break;
                    }
                }

                // A repeated (first, second) pair throws ArgumentException from Dictionary.Add.
                if(first > -1)
                    this.kerning.Add(new KeyValuePair<int, int>(first, second), amount);
            }

            loaded = true;
        }

        /// <summary>
        /// Pairs are ordered, so (A, V) and (V, A) are separate entries.
        /// </summary>
        bool ContainsKerning(int first, int second)
        {
            return kerning.ContainsKey(new KeyValuePair<int, int>(first, second));
        }

        int GetKerning(int first, int second)
        {
            // Throws KeyNotFoundException for an absent pair; CalcKern checks ContainsKerning
            // first.
            return kerning[new KeyValuePair<int, int>(first, second)];
        }

        /// <summary>
        /// Chars widen to their int codes for the lookup. With chLeft '\0', the value used at the
        /// start of a line, the result is 0 unless a pair with first 0 was loaded.
        /// </summary>
        int CalcKern(char chLeft, char chRight)
        {
            if (ContainsKerning(chLeft, chRight))
                return GetKerning(chLeft, chRight);
            return 0;
        }

		/// <summary>
		/// Fits str on one line of pxMaxWidth by cutting it and appending endString. The width of
		/// endString is summed first. Then str is walked, and at the first glyph where the running
		/// width plus that width exceeds the limit, outStr becomes the text before that glyph plus
		/// endString, and pxWidth becomes the width of that text plus endString. If no glyph
		/// triggers the cut, outStr is str and pxWidth is its full width.
		/// </summary>
		private void Ellipses(int pxMaxWidth, string str, string endString, out string outStr, out int pxWidth)
		{
			char prevchar = '\0';
			int  pxEllipses = 0;
			int  pxOldWidth = 0;

			pxWidth = 0;
			outStr = str;

			// endString is measured only up to its first newline, and its characters without a
			// glyph add no width.
			foreach (char ch in endString)
			{
				if (ch == '\n')
				{
					break;
				}

				if (glyphs.ContainsKey(ch))
				{
					BMChar f = glyphs[ch];
					int kern = CalcKern(prevchar, ch);
					pxEllipses += kern;
					prevchar = ch;

					pxEllipses += f.xAdvance;
				}
			}

			// Example: pxMaxWidth 100, endString width 15, each char advancing 10 with no kerning.
			// At ich 8 the width reaches 90, and 90 + 15 > 100, so outStr is the first 8 chars
			// plus endString and pxWidth is 80 + 15 = 95.
			for (int ich = 0; ich < str.Length; ++ich)
			{
				if (glyphs.ContainsKey(str[ich]))
				{
					BMChar f = glyphs[str[ich]];

					int kern = CalcKern(prevchar, str[ich]);

					pxWidth  += kern;
					pxOldWidth = pxWidth;

					pxWidth += f.xAdvance;

					prevchar = str[ich];

					// Room for endString is reserved at every step, so a string that would fit
					// alone is still cut if adding endString would overflow. A newline cuts the
					// text only when the font has a glyph for it.
					if (pxWidth + pxEllipses > pxMaxWidth || (str[ich] == '\n'))
					{
						pxWidth = pxOldWidth + pxEllipses;
						outStr = str.Substring(0, ich) + endString;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Draws text inside a rectangle, inside a list of sprites.
		/// </summary>
		public List<DrawInfo> TextBox2(RectangleS r, ColorS color, Alignment alignment, bool wrap, string str)
		{
			// Works in two passes: the first splits str into lines and records their widths, and
			// the second places each line by the alignment and emits its glyphs into result.
			int nChars;
			int pxWidth;
			// In the first pass vAt.Y only counts how many lines fit. It starts at r.Top without
			// padUp and is reset before drawing.
			PointS vAt = new PointS(r.Left, r.Top);

			List<DrawInfo> result = new List<DrawInfo>();
			
			List<string> strs    = new List<string>();
			List<int> widths     = new List<int>();

			while (str.Length > 0)
			{
				// A line is kept only if it ends at or above r.Bottom, so a box shorter than
				// lineHeight yields an empty result.
				if (vAt.Y + lineHeight > r.Bottom) { break; }

				if (wrap)
				{
					// Padding is taken off the wrap width; r.Width 60 with padLeft 5 and padRight
					// 5 wraps at 50 pixels. The cut keeps any newline in the line string, where it
					// is drawn only if the font has a glyph for it.
					CountCharWidth((int)r.Width - padLeft - padRight, str, out nChars, out pxWidth);
					if (nChars <= 0) { break; }		// not one character fits
					strs.Add(str.Substring(0, nChars));
					widths.Add(pxWidth);
					str = str.Substring(nChars);

					vAt.Y += lineHeight;
				}
				else
				{
					string line;
					// Without wrapping there is exactly one line, cut with "..." to the full
					// r.Width with no padding subtracted.
					Ellipses((int)r.Width, str, "...", out line, out pxWidth);
					strs.Add(line);
					widths.Add(pxWidth);
					break;
				}
			}
			
			
			int startIndex = 0;
			int change = 1;
			// Bottom is tested before VCenter and wins if both are set. With Bottom, the last line
			// is placed first at the bottom and the loop walks upward.
			if ((alignment & Alignment.Bottom) == Alignment.Bottom)
			{
				vAt.Y = r.Bottom - lineHeight - padDown;
				startIndex = strs.Count - 1;
				change = -1;
			}
			else if ((alignment & Alignment.VCenter) == Alignment.VCenter)
			{
				// Centres the block of lines and ignores padding: r.Top 0, r.Height 100 and 3
				// lines of 20 put the first line at Y 50 - 30 = 20.
				vAt.Y = r.Top + ((float)r.Height / 2f) - ((float)strs.Count / 2f * (float)lineHeight);
			}
			else
			{
				vAt.Y = r.Top + padUp;
			}

			// The i >= 0 test ends the upward walk for Bottom; with no lines, startIndex is -1 and
			// the loop does not run.
			for (int i=startIndex; i<strs.Count && i>=0; i+=change)
			{
				if ((alignment & Alignment.Center) == Alignment.Center)
				{
					// Centring uses the measured width and ignores padding, while Right subtracts
					// padRight.
					vAt.X = r.Left + ((r.Width - widths[i]) / 2f);
				}
				else if ((alignment & Alignment.Right) == Alignment.Right)
				{
					vAt.X = r.Left + (r.Width - widths[i]) - padRight;
				}
				else
				{
					vAt.X = r.Left + padLeft;
				}
				// Fractions from centring are dropped by truncation, e.g. X 12.5 becomes 12.
				vAt = new PointS((int)vAt.X, (int)vAt.Y);
               
                DrawString_internal(vAt, color, strs[i], result);

				// Moves down one line, or up one line when change is -1.
				vAt.Y += lineHeight * (float)change;
			}

			return result;
		}

		/// <summary>
		/// Draws a line of text into the result list, while managing font kerning.
		/// </summary>
		/// <returns>The width of the drawn text.</returns>
		private int DrawString_internal(PointS vAt, ColorS cText, string str, List<DrawInfo> result)
		{
			// The returned width is the sum of kerning and advances, not the span of the sprites.
			int pxWidth = 0;		// Tracks the width of the drawn text.
			char prev = '\0';		// Used for kerning

			foreach (char met in str)
			{
				// Chars without a glyph are skipped but do not reset prev, so kerning pairs the
				// glyphs on either side of them.
				if (glyphs.ContainsKey(met) == false)
				{
					continue;
				}

				BMChar ch = glyphs[met];

				int pxKern = CalcKern(prev, met);
				vAt.X += pxKern;
				pxWidth += pxKern;
				prev = met;

				// We apply the offset to the letter, not change the insertion point.
				vAt.X += ch.xOffset;
				// Glyphs with zero width or height, such as a space usually, add no sprite but
				// still advance the pen.
				if (ch.Width != 0 && ch.Height != 0)
				{
					// The source grows by the padding on every side: x 10, y 20, 8 by 12 with all
					// pads 1 gives (9, 19, 10, 14). The destination starts at the pen plus
					// yOffset, is not shifted by the padding, and has the source size, so sprites
					// are copied 1:1.
					var source = new RectangleS(ch.x - padLeft, ch.y - padUp, ch.Width + padLeft + padRight, ch.Height + padUp + padDown);
					result.Add(new DrawInfo(source, new RectangleS(new PointS(vAt.X, vAt.Y + ch.yOffset), source.Size), cText, ch.Page));
				}
					
				pxWidth += ch.xAdvance;
				// Subtracting xOffset undoes the temporary offset, so the pen moves by exactly
				// kerning plus xAdvance per glyph.
				vAt.X += ch.xAdvance - ch.xOffset;
			}

			return pxWidth;
		}

		/// <summary>
		/// Count the number of characters that can be drawn before exceeding pxMaxWidth.
		/// </summary>
		private void CountCharWidth(int pxMaxWidth, string str, out int nChars, out int pxWidth)
		{
			// nBreakPoint and pxBreakPoint remember the count through the last whitespace and the
			// width before it, the place where a wrapped line can end.
			int nBreakPoint = 0;
			int pxBreakPoint = 0;
			int pxBeforeAdding = 0;

			char prevchar = '\0'; // Null means no kerning
			nChars = 0;
			pxWidth = 0;

			foreach (char ch in str)
			{
				// A newline is counted, so the caller's cut takes it with this line, and it ends
				// the line without adding width.
				if (ch == '\n')
				{
					nChars++;
					break;
				}

				// Characters without a glyph add no width but are counted in nChars, so the
				// Substring cut in TextBox2 keeps them on this line.
				if (!glyphs.ContainsKey(ch))
					nChars++;
				else
				{
					BMChar f = glyphs[ch];

					int kern = CalcKern(prevchar, ch);

					pxWidth += kern;
					prevchar = ch;
					pxBeforeAdding = pxWidth;

					pxWidth += f.xAdvance;

					nChars++;

					// The whitespace stays on this line, but its advance is left out of the width
					// reported for the break.
					if (char.IsWhiteSpace(ch))
					{
						nBreakPoint = nChars;
						pxBreakPoint = pxBeforeAdding;
					}

					// Example: pxMaxWidth 50, every char 10 wide, text "ab cde". The space sets
					// break point 3 at width 20, and e reaches 60 > 50, so nChars is 3 ("ab ") and
					// pxWidth is 20.
					if (pxWidth > pxMaxWidth)
					{
						pxWidth = pxBreakPoint;
						// A zero break width means no usable whitespace, so the word is split
						// mid-word. A line whose first character is too wide yields nChars 0, and
						// TextBox2 then stops.
						if (pxWidth == 0)
						{
							// The current char is taken back, but its kerning stays in the width.
							// Whitespace as the first char also gives break width 0 and lands
							// here.
							pxWidth = pxBeforeAdding;
							nChars--;
						}
						else
						{
							nChars = nBreakPoint;
						}
						break;
					}
				}
			}
		}
            
        // Array of glyphs for this font
        private Dictionary<int, BMChar> glyphs = new Dictionary<int, BMChar>();
        /// <summary>
        /// Backing store of Pages: page id to texture file name.
        /// </summary>
        private Dictionary<int, string> pages = new Dictionary<int, string>();
        /// <summary>
        /// Kerning amounts keyed by (left char code, right char code); DrawString_internal adds
        /// them to the pen, so negative amounts pull a pair together.
        /// </summary>
        private Dictionary<KeyValuePair<int, int>, int> kerning = new Dictionary<KeyValuePair<int, int>, int>();

        // The name used to access this font.
        private string name;

		// Font Attributes
		private string fontFamily;
		private float  fontSize;
		private bool   bold;
		private bool   italic;
		private bool   unicode;
		private bool   smoothing;
		private bool   loaded;
		private string charset;

		private int    heightStretch;
		private int    antialias;
		private int    padUp;
		private int    padRight;
		private int    padDown;
		private int    padLeft;
		private int    xSpacing;
		private int    ySpacing;
		private int    lineHeight;
		private int    lineBase;
		private int    scaleHeight;
		private int    scaleWidth;
		private bool   packed;

	}
}
