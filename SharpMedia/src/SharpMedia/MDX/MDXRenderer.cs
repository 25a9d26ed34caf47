/*
 * Draws a heads-up display with Managed Direct3D, keeping lazily loaded textures for images, font
 * pages, videos and pre-rendered label text in dictionaries. Images and font pages are wrapped in
 * containers whose getters stamp a last-used time, and GarbageCollect evicts entries by that time.
 * Labels are drawn once, glyph by glyph, into their own render-target texture, and PaintText then
 * blits a clipped part of it each frame. The owning form's events drive the device lifecycle:
 * BeforeReset releases sprites and label textures, AfterReset recreates them, and program end
 * stops and unloads videos. LoadGraphics must run before any paint call, because the sprites used
 * for drawing are created there.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Xml;
using Velravan.SimpleHUD;
using System.Drawing;


namespace SharpMedia.MDX
{
    public class MDXRenderer : HUDRenderer, IDisposable
    {
        /// <summary>
        /// Supplies the graphics device, the canvas size and the reset and message events this
        /// renderer subscribes to.
        /// </summary>
        private MDXForm form;

        /// <summary>
        /// Directory where LoadFont looks for "&lt;font name&gt;.fnt"; page textures are then
        /// resolved next to that file.
        /// </summary>
        public string FontRootDir { get; set; }
        /// <summary>
        /// Fallback directory that ImagePath combines with a name that does not exist as given.
        /// </summary>
        public string ImageRoot { get; set; }


        public bool Unloading { get; set; }
        /// <summary>
        /// Idle time after which GarbageCollect evicts a cached texture, measured from the
        /// container's last-used stamp.
        /// </summary>
        public TimeSpan GarbageCollectionInterval { get; set; }

        /// <summary>
        /// mainDrawSprite draws to the screen and stringCacheSprite draws glyphs into label
        /// textures; both are null until LoadGraphics and are released again on reset and on
        /// Dispose.
        /// </summary>
        private Sprite mainDrawSprite;
        private Sprite stringCacheSprite;

        /// <summary>
        /// Loaded from "white.png" through ImagePath in LoadGraphics and released with the sprites.
        /// </summary>
        private MDXImage whiteTex;

        /// <summary>
        /// Taken by UnloadUnmanagedResources, VideoLoaded, LoadVideo and the disposed-entry removal
        /// in PaintVideo around changes to the videos dictionary.
        /// </summary>
        private object videoListLock = new object();
        

        /// <summary>
        /// Holds one ImageContainer per font page, in the order of font.Pages. DrawInfo.Page
        /// indexes this list.
        /// </summary>
        Dictionary
            <string, List<ImageContainer>> fonts = 
            new Dictionary<string, List<ImageContainer>>();
        /// <summary>
        /// Keyed by the lower-cased full path from ImagePath, so "Logo.PNG" and "logo.png" in the
        /// same folder share one texture.
        /// </summary>
        Dictionary<string, ImageContainer> images =
            new Dictionary<string, ImageContainer>();
        /// <summary>
        /// Keyed by VideoKey, which uses the same lower-cased full-path rule as images except for
        /// tv sources.
        /// </summary>
        Dictionary<string, MDXVideo> videos =
            new Dictionary<string, MDXVideo>();

        /// <summary>
        /// Keyed by the label object; each value records the font, alignment, text and size its
        /// texture was rendered with.
        /// </summary>
        Dictionary<HUDLabel,StringCache> stringCache = 
            new Dictionary<HUDLabel,StringCache>();



        /// <summary>
        /// Reset handling pairs up: label textures are Pool.Default render targets and the sprites
        /// are device objects, so they are released before the device resets and recreated
        /// afterwards.
        /// </summary>
        public MDXRenderer(MDXForm form)
        {
            this.form = form;
            form.EndingProgram += delegate
            {
                UnloadUnmanagedResources(false);          
            };

            form.AfterReset += delegate
            {
                LoadGraphics();
            };
            form.BeforeReset += delegate(object o, System.ComponentModel.CancelEventArgs args)
            {
                UnloadGraphics();
            };

            form.WindowsMessages +=
                new MDXForm.WndProcHandler(form_WindowsMessages);
        }

        /// <summary>
        /// Passes every window message to each loaded video's player; callBase is left untouched,
        /// so the form's own handling still runs.
        /// </summary>
        void form_WindowsMessages(ref System.Windows.Forms.Message m, ref bool callBase)
        {
            foreach (KeyValuePair<string, MDXVideo> v in videos)
            {

                if (v.Value.Player != null)
                {
                    v.Value.Player.PreFilterMessage(ref m);
                }
            }
        }

        /// <summary>
        /// Releases the same textures and sprites as Dispose when the object is collected.
        /// </summary>
        ~MDXRenderer()
        {
            Dispose();
        }

        /// <summary>
        /// Keys are gathered first and removed in later loops, because removing from a Dictionary
        /// while enumerating it throws. With an interval of 5 minutes, an image last read 6 minutes
        /// ago is evicted. A font is kept while any one of its pages was read within the interval
        /// and is removed only when all are idle. Reading LastUsed does not refresh the stamp, but
        /// reading Image or Texture does, so the dispose calls below happen only after the choice
        /// is made.
        /// </summary>
        public void GarbageCollect()
        {
            List<string> killImages = new List<string>();
            List<string> killFonts = new List<string>();
  
            List<HUDLabel> killStringCache = new List<HUDLabel>();

            DateTime time = DateTime.Now;

            foreach (KeyValuePair<string, ImageContainer> image in images)
            {
                if (time.Subtract(image.Value.LastUsed) > GarbageCollectionInterval)
                {
                    killImages.Add(image.Key);
                }
            }

            foreach (KeyValuePair<string, List<ImageContainer>> font in fonts)
            {
                bool fontInUse = false;

                foreach (ImageContainer container in font.Value)
                {
                    if (time.Subtract(container.LastUsed) < GarbageCollectionInterval)
                    {
                        fontInUse = true;
                    }
                }

                if (!fontInUse)
                {
                    killFonts.Add(font.Key);
                }

            }

            foreach (KeyValuePair<HUDLabel, StringCache> stringCacheItem in stringCache)
            {
                // A label entry with no container is dropped as well as an idle one.
                if (stringCacheItem.Value.image == null || time.Subtract(stringCacheItem.Value.image.LastUsed) > GarbageCollectionInterval)
                {
                    killStringCache.Add(stringCacheItem.Key);
                }
            }

            foreach (HUDLabel cacheItem in killStringCache)
            {
                if (stringCache[cacheItem].image != null)
                {
                    stringCache[cacheItem].image.Texture.Dispose();
                    stringCache[cacheItem].image.Texture = null;
                }
                stringCache.Remove(cacheItem);
            }

            foreach (string cacheItem in killFonts)
            {
                foreach (ImageContainer container in fonts[cacheItem])
                {
                    container.Image.Dispose();
                }
                fonts.Remove(cacheItem);
            }

            foreach (string cacheItem in killImages)
            {
                images[cacheItem].Image.Dispose();
                images.Remove(cacheItem);
            }
        }

        /// <summary>
        /// restart is true on a device reset and false at program end; only at program end are
        /// videos stopped before they are unloaded. The video values are copied into a list so
        /// entries can be removed during the loop. Every label texture is then disposed and the
        /// cache cleared, so the next PaintText renders each label again.
        /// </summary>
        public void UnloadUnmanagedResources(bool restart)
        {   
            lock (videoListLock)
            {   
                List<MDXVideo> unloadList = new List<MDXVideo>(videos.Values);
                foreach (MDXVideo vid in unloadList)
                {
                    if (!restart)
                    {
                        vid.video.Stop();
                    }

                    vid.Unload();

                    // Only videos that report Disposed after Unload are removed; others stay
                    // registered for the next reset cycle.
                    if (vid.Disposed && videos.ContainsKey(VideoKey(vid.video)))
                    {
                        videos.Remove(VideoKey(vid.video));
                    }
                }
            }

            foreach (StringCache cacheItem in stringCache.Values)
            {
                if (cacheItem.image.Texture != null)
                {
                    cacheItem.image.Texture.Dispose();
                }
                cacheItem.image.Texture = null;
            }

            stringCache.Clear();
        }

        /// <summary>
        /// True whenever any video is registered, whether or not it is currently playing.
        /// </summary>
        public bool VideoPlaying
        {
            get { return videos.Count > 0; }
        }

        /// <summary>
        /// A name that exists as given, absolute or relative to the working directory, wins.
        /// Otherwise the same name under ImageRoot is tried. If neither exists, the input is
        /// returned unchanged, so callers still get a path to check.
        /// </summary>
        public string ImagePath(string image)
        {
            if (!File.Exists(image))
            {
                string path = Path.Combine(ImageRoot, image);

                if (File.Exists(path))
                {
                    return path;
                }

            }

            return image;
        }

        #region HUDRenderer Members

        /// <summary>
        /// Besides reporting presence, the first call after the texture finishes loading copies its
        /// TextureSize rectangle into an empty ImageSize. Because ImageSize is then no longer
        /// empty, the optional fade-in from alpha 1 back to the image's previous alpha starts only
        /// once per image.
        /// </summary>
        public bool ImageLoaded(HUDImage image)
        {
            if (string.IsNullOrEmpty(image.File))
                return false;

            string imagePath = Path.GetFullPath(ImagePath(image.File)).ToLower();

            if (images.ContainsKey(imagePath))
            {
                if (image.ImageSize == RectangleS.Empty
                    && images[imagePath].Image.IsLoaded)
                {
                    image.ImageSize =
                        new RectangleS(
                            images[imagePath].Image.TextureSize.X,
                            images[imagePath].Image.TextureSize.Y,
                            images[imagePath].Image.TextureSize.Width,
                            images[imagePath].Image.TextureSize.Height
                        );

                    if (!image.IsFading && image.FadeOnLoad)
                    {
                        byte oldAlpha;
                        oldAlpha = (byte)image.Alpha;
                        image.Alpha = 1;
                        image.Fade(oldAlpha, 6.0f);
                    }
                }

                return true;
            }

            return false;

        }
        /// <summary>
        /// Missing files are skipped silently. Dictionary.Add throws if the path is already cached,
        /// so callers check ImageLoaded first.
        /// </summary>
        public void LoadImage(HUDImage image)
        {
            if (string.IsNullOrEmpty(image.File))
                return;

            if (!File.Exists(ImagePath(image.File)))
                return;

            MDXImage mdxim = MDXImage.MDXImageLoader.FromFile(form.GraphicsDevice, Path.GetFullPath(ImagePath(image.File)), null, Size.Empty);

            images.Add(Path.GetFullPath(ImagePath(image.File)).ToLower(), new ImageContainer(mdxim));
        
        }
        /// <summary>
        /// Disposes the texture and drops the entry; a name that was never loaded is ignored.
        /// </summary>
        public void UnloadImage(HUDImage image)
        {
            if (string.IsNullOrEmpty(image.File) || string.IsNullOrEmpty(ImagePath(image.File)))
                return;

            if (images.ContainsKey(Path.GetFullPath(ImagePath(image.File)).ToLower()))
            {
                if (images[Path.GetFullPath(ImagePath(image.File)).ToLower()] != null)
                {
                    images[Path.GetFullPath(ImagePath(image.File)).ToLower()].Image.Dispose();
                }
                
                images.Remove(Path.GetFullPath(ImagePath(image.File)).ToLower());
            }   
        }
        /// <summary>
        /// Only draws once the texture has loaded and while no EffectTag is set. Each call wraps a
        /// single draw in its own sprite Begin and End.
        /// </summary>
        public void PaintImage(RectangleS bounds, RectangleS source, byte alpha, HUDImage image)
        {
            string imagePath = Path.GetFullPath(ImagePath(image.File)).ToLower();

            if (images.ContainsKey(imagePath)
                && images[imagePath].Image.IsLoaded
                && image.EffectTag == null)
            {
                MDXImage texture = images[imagePath].Image;
                //Generate source rectangle

                Rectangle textureSourceRect
                    = new Rectangle(
                        (int)source.X + texture.TextureSize.X,
                        (int)source.Y + texture.TextureSize.Y,
                        (int)Math.Ceiling(source.Width),
                        (int)Math.Ceiling(source.Height)
                        );

                if (textureSourceRect == Rectangle.Empty)
                    return;

                mainDrawSprite.Begin(SpriteFlags.AlphaBlend | SpriteFlags.DoNotSaveState);

                // Color.FromArgb(alpha, color) replaces the alpha channel, so the alpha argument
                // replaces image.Color.A while the image's RGB tints the texture.
                mainDrawSprite.Draw2D(texture.Texture, textureSourceRect,
                    new SizeF(bounds.Width, bounds.Height), PointF.Empty, 0,
                    new PointF(bounds.Location.X, bounds.Location.Y),
                    Color.FromArgb(alpha, Color.FromArgb(image.Color.A, image.Color.R, image.Color.G, image.Color.B)));



                mainDrawSprite.End();
            }

        }
        /// <summary>
        /// Reports the form's current size as the HUD canvas.
        /// </summary>
        public SizeS GetCanvasSize()
        {
            SizeS size = form.CurrentSize;
            return new SizeS(size.Width, form.CurrentSize.Height);
        }

        /// <summary>
        /// Runs from AfterReset; the constructor does not call it, so it has to be called once
        /// before the first frame.
        /// </summary>
        public void LoadGraphics()
        {
            mainDrawSprite = new Sprite(form.GraphicsDevice);
            stringCacheSprite = new Sprite(form.GraphicsDevice);

            whiteTex = MDXImage.MDXImageLoader.FromFile(form.GraphicsDevice,
                Path.GetFullPath(ImagePath("white.png")),
                    null,
                        Size.Empty);
        }

        /// <summary>
        /// Runs from BeforeReset; passing true unloads videos without stopping them, and label
        /// textures are dropped so they are rebuilt after the reset.
        /// </summary>
        public void UnloadGraphics()
        {
            UnloadUnmanagedResources(true);

            if (mainDrawSprite != null)
            {
                mainDrawSprite.Dispose();
                mainDrawSprite = null;
            }

            if (stringCacheSprite != null)
            {
                stringCacheSprite.Dispose();
                stringCacheSprite = null;
            }

            if (whiteTex != null)
            {
                whiteTex.Dispose();
                whiteTex = null;
            }
        }

        /// <summary>
        /// Clears the back buffer to black, then lets each video copy its latest frame into its
        /// texture before anything is painted.
        /// </summary>
        public void BeginDraw()
        {
            form.GraphicsDevice.Clear(ClearFlags.Target, System.Drawing.Color.Black, 1.0f, 0);
            
            foreach (MDXVideo vid in videos.Values)
            {
                vid.UpdateTexture();
            }
            
        }

        /// <summary>
        /// Does nothing while the device is unavailable. The values are copied so disposed entries
        /// can be removed during the loop; each video, including one just removed, still gets its
        /// Update call.
        /// </summary>
        public void HandleVideoCommandQueue()
        {
            if (!form.DeviceAvailable())
                return;

            foreach (MDXVideo vid in new List<MDXVideo>(videos.Values))
            {
                if (vid.Disposed
                    && videos.ContainsKey(VideoKey(vid.video)))
                {
                    videos.Remove(VideoKey(vid.video));
                }
                vid.Update();
            }
        }

        public void EndDraw()
        {

        }

        /// <summary>
        /// Walks nested controls recursively; anything that is not an ICollection is ignored.
        /// Images are unloaded and each label's texture is disposed and its entry removed. Fonts
        /// and videos stay loaded, and removing a label with no entry does nothing.
        /// </summary>
        public void UnloadContainer(HUDControl cont)
        {

            if (!(cont is ICollection))
                return;
            foreach (HUDControl control in (ICollection)cont)
            {
                if (control is ICollection)
                {
                    UnloadContainer(control);
                }
                else if (control is HUDImage)
                {
                    UnloadImage((HUDImage)control);
                }
                else if (control is HUDLabel)
                {

                    HUDLabel label = (HUDLabel)control;
                    if (stringCache.ContainsKey(label)
                        && stringCache[label].image.Texture != null)
                    {
                        stringCache[label].image.Texture.Dispose();
                    }

                    stringCache.Remove(label);
                }
            }
        }

        /// <summary>
        /// Releases the sprites, the white texture, every cached image, every label texture and
        /// every font page, then clears those dictionaries; registered videos are not touched.
        /// </summary>
        public void Dispose()
        {
            if (mainDrawSprite != null)
            {
                mainDrawSprite.Dispose();
                mainDrawSprite = null;
            }

            if (stringCacheSprite != null)
            {
                stringCacheSprite.Dispose();
                stringCacheSprite = null;
            }

            if (whiteTex != null)
            {
                whiteTex.Dispose();
                whiteTex = null;
            }

            foreach (ImageContainer cacheItem in images.Values)
            {
                cacheItem.Image.Dispose();
            }

            images.Clear();

            foreach (StringCache cacheItem in stringCache.Values)
            {
                if (cacheItem.image.Texture != null)
                {
                    cacheItem.image.Texture.Dispose();
                }
            }

            stringCache.Clear();

            foreach (KeyValuePair<string, List<ImageContainer>> fnt in fonts)
            {
                foreach (ImageContainer cacheItem in fnt.Value)
                {
                    cacheItem.Image.Dispose();
                }
            }

            fonts.Clear();
        }


        /// <summary>
        /// page is only used to check that this font page has loaded. The label texture is rebuilt
        /// when it is missing or when the label's font, alignment, text or size no longer match the
        /// snapshot; CacheLabel runs between form.Wait and form.Resume.
        /// </summary>
        public void PaintText(RectangleS bounds, RectangleS rectangleS, int a, HUDLabel label, int page)
        {
            if (fonts.ContainsKey(label.Font)
                && fonts[label.Font][page].Image.IsLoaded)
            {



                if (!stringCache.ContainsKey(label)
                    || !StringCache.FromLabel(label).Equals(stringCache[label]))
                {
                    form.Wait();

                    
                    CacheLabel(label);

                    form.Resume();
                }

                // An entry can exist with a null texture, for example a label with no glyphs, and
                // it is then skipped until the label changes.
                if (stringCache.ContainsKey(label)
                    && stringCache[label] != null
                    && stringCache[label].image.Texture != null
                    && !stringCache[label].image.Texture.Disposed)
                {
                    // rectangleS is the visible part of the label in its own coordinates. With
                    // Source (4,2,100,20) and rectangleS (0,0,50,30), drawRect is (4,2,46,20),
                    // source is moved into texture space as (0,0,46,20), and with bounds at
                    // (200,100) the sprite is placed at (204,102).
                    RectangleS drawRect = RectangleS.Intersect(rectangleS, stringCache[label].image.Source);

                    if (drawRect == RectangleS.Empty)
                        return;

                    RectangleS source = RectangleS.Intersect(stringCache[label].image.Source, drawRect);
                    source.Location -= stringCache[label].image.Source.Location;

                    if (source.Size == SizeS.Empty)
                        return;


                    mainDrawSprite.Begin(SpriteFlags.AlphaBlend | SpriteFlags.DoNotSaveState);
                    // Each term of the position is rounded separately so the text lands on whole
                    // pixels; the label alpha is applied here, since the texture was rendered
                    // opaque.
                    mainDrawSprite.Draw2D(stringCache[label].image.Texture,
                        C(source),
                        new System.Drawing.SizeF(source.Width, source.Height),
                        PointF.Empty, 0,
                        new PointF(
                            (int)Math.Round(drawRect.Location.X) + (int)Math.Round(bounds.Left) - (int)Math.Round(rectangleS.X),
                            (int)Math.Round(drawRect.Location.Y) + (int)Math.Round(bounds.Top) - (int)Math.Round(rectangleS.Y)
                            ),
                        Color.FromArgb(a, Color.FromArgb(label.Color.A, label.Color.R, label.Color.G, label.Color.B)));


                    mainDrawSprite.End();
                }


            }
        }

        /// <summary>
        /// The XML descriptor is parsed only if the font is not loaded yet, and its XmlResolver is
        /// null so external references in it are not fetched. Page textures are loaded in the order
        /// of font.Pages.Values, relative to the .fnt file's directory.
        /// </summary>
        public void LoadFont(HUDFont font)
        {
            string target = Path.Combine(FontRootDir, font.Name + ".fnt");

            if (!File.Exists(target))
                return;

            if (!font.IsLoaded)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.Load(target);

                font.LoadFromFile(doc);
            }

            // The list is added before the pages load. If a page file is missing, the font is
            // taken out again, so HasFont never reports one with fewer pages. Add throws if the
            // name is already present.
            fonts.Add(font.Name, new List<ImageContainer>());

            foreach (string str in font.Pages.Values)
            {

                string texturePath = Path.Combine(Path.GetDirectoryName(target), str);

                if (!File.Exists(texturePath))
                {
                    fonts.Remove(font.Name);
                    return;
                }


                MDXImage im = MDXImage.MDXImageLoader.FromFile(form.GraphicsDevice, Path.GetFullPath(texturePath), null, Size.Empty);
                
                fonts[font.Name].Add(new ImageContainer(im));
            }
        }

        /// <summary>
        /// Matches by name only, so two HUDFont objects with the same name share one set of pages.
        /// </summary>
        public bool HasFont(HUDFont font)
        {
            return fonts.ContainsKey(font.Name);
        }

        /// <summary>
        /// Holds a label's render texture and its bounding box in label coordinates. The stamp
        /// starts at construction and is refreshed by every read of Texture, but not by setting it.
        /// </summary>
        class TextureContainer
        {
            

            private Texture texture;

            private RectangleS source;
            public RectangleS Source
            {
                get { return source; }
                set { source = value; }
            }
            private DateTime lastUsed = DateTime.Now;
            public DateTime LastUsed
            {
                get { return lastUsed; }
            }

            public Texture Texture
            {
                get
                {
                    this.lastUsed = DateTime.Now;
                    return texture;
                }
                set { texture = value; }
            }

            public TextureContainer(Texture t)
            {
                texture = t;
            }

        }
        /// <summary>
        /// Every read of Image refreshes the stamp, including reads made only to check IsLoaded, so
        /// any such check keeps the entry out of GarbageCollect.
        /// </summary>
        class ImageContainer
        {

            private DateTime lastUsed = DateTime.Now;
            public DateTime LastUsed
            {
                get { return lastUsed; }
            }

            private MDXImage image;
            public MDXImage Image
            {
                get
                {
                    this.lastUsed = DateTime.Now;
                    return image;
                }
                set { image = value; }
            }

            public ImageContainer(MDXImage image)
            {
                this.image = image;
            }
        }

        /// <summary>
        /// A snapshot of the label properties that decide what its texture looks like. Equals
        /// compares those four fields and ignores image, so a fresh FromLabel snapshot equals the
        /// stored entry exactly when the label is unchanged. Snapshots are compared directly and
        /// the dictionary keys are labels, so the inherited GetHashCode does not affect lookups
        /// here.
        /// </summary>
        class StringCache
        {

            public StringCache(string font, Alignment alignment, string text, SizeS size)
            {
                this.font = font;
                this.alignment = alignment;
                this.text = text;
                this.size = size;
                this.image = null;
            }

            public static StringCache FromLabel(HUDLabel label)
            {
                return new StringCache(label.Font, label.Alignment, label.Text, label.Size);
            }

            public string font;
            public Alignment alignment;
            public string text;
            public SizeS size;
            public TextureContainer image;

            public override bool Equals(object obj)
            {
                if (obj is StringCache)
                {
                    StringCache cache = (StringCache)obj;

                    return (cache.font == font && cache.alignment == alignment
                        && cache.text == text && size == cache.size);
                }


                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

        }
        /// <summary>
        /// Returns without an entry when the size or text is empty, the font is not loaded or the
        /// device is unavailable, and also when any page texture has not loaded; PaintText then
        /// tries again on its next call. Otherwise an old texture is disposed and a new entry is
        /// added before any drawing. A label with no glyphs therefore keeps an entry with a null
        /// texture and is not retried until it changes.
        /// </summary>
        private void CacheLabel(HUDLabel label)
        {
            StringCache myCache = StringCache.FromLabel(label);

            if (label.Size == SizeS.Empty
                || string.IsNullOrEmpty(label.Text)
                || !HUDFont.GetFont(label.Font).IsLoaded
                || !form.DeviceAvailable())
            {   
                return;
            }


            foreach (ImageContainer container in fonts[label.Font])
            {
                if (!container.Image.IsLoaded)
                    return;
            }

            if (stringCache.ContainsKey(label))
            {
                if (stringCache[label].image.Texture != null)
                {
                    stringCache[label].image.Texture.Dispose();
                    stringCache[label].image.Texture = null;
                }
                stringCache.Remove(label);
            }

            myCache.image = new TextureContainer(null);

            stringCache.Add(label, myCache);


            //find bounding box
            float l = float.MaxValue;
            float r = 0;
            float t = float.MaxValue;
            float b = 0;



            foreach (HUDFont.DrawInfo drawChar in label.GetCharInfo())
            {

                if (drawChar.Destination.Left < l)
                {
                    l = (int)drawChar.Destination.Left;
                }
                if (drawChar.Destination.Right > r)
                {
                    r = (int)drawChar.Destination.Right;
                }

                if (drawChar.Destination.Top < t)
                {
                    t = (int)drawChar.Destination.Top;
                }

                if (drawChar.Destination.Bottom > b)
                {


                    b = (int)drawChar.Destination.Bottom;
                }
            }

            if (label.GetCharInfo().Count == 0)
                return;

            RectangleS boundingBox = new RectangleS(l, t, r - l, b - t);

            // The label receives the same box so its layout can tell where the visible text lies.
            label.SourceRectangle = stringCache[label].image.Source = boundingBox;


            //start to draw
            int textureWidth = (int)boundingBox.Width;
            int textureHeight = (int)boundingBox.Height;

            
            // When the device requires power-of-two textures, each side is doubled up to the next
            // power, e.g. 19x14 becomes 32x16. Source keeps the true box, so the padding is never
            // drawn.
            if (form.GraphicsDevice.DeviceCaps.TextureCaps.SupportsPower2)
            { //Must use power-of-two texture

                int texWidth = 1;
                int texHeight = 1;

                

                while (texWidth < boundingBox.Width)
                {
                    texWidth <<= 1;
                }

                while (texHeight < boundingBox.Height)
                {
                    texHeight <<= 1;
                }

                textureWidth = texWidth;
                textureHeight = texHeight;
            }

            // Pool.Default is required for a render target, which is why these textures have to be
            // released before a device reset.
            Texture renderTexture = new Texture(form.GraphicsDevice,
                textureWidth,
                textureHeight,
                1, Usage.RenderTarget,
                Format.A8R8G8B8, Pool.Default);
            
            Surface renderSurface = renderTexture.GetSurfaceLevel(0);

            stringCache[label].image.Texture = renderTexture;

            // The current render target is saved here and restored after the glyphs are drawn, so
            // later draws go back to the back buffer.
            Surface oldRenderTarget = form.GraphicsDevice.GetRenderTarget(0);

            form.GraphicsDevice.SetRenderTarget(0, renderSurface);

            // The clear is fully transparent but carries the label's RGB, so blended glyph edges
            // mix toward the text color rather than black.
            form.GraphicsDevice.Clear(ClearFlags.Target, Color.FromArgb(0, label.Color.R, label.Color.G, label.Color.B), 0.0f, 0);

            stringCacheSprite.Begin(SpriteFlags.AlphaBlend | SpriteFlags.DoNotSaveState);

            foreach (HUDFont.DrawInfo drawChar in label.GetCharInfo())
            {
                // DrawInfo.Page selects the font page texture; destinations are shifted by the box
                // origin so the box's top-left maps to texel (0,0).
                stringCacheSprite.Draw2D(fonts[label.Font][drawChar.Page].Image.Texture,
                    C(drawChar.Source),
                    F(drawChar.Destination.Size), PointF.Empty, 0,
                    F(drawChar.Destination.Location - boundingBox.Location),
                    Color.FromArgb(255, label.Color.R,label.Color.G,label.Color.B));
            }



            stringCacheSprite.End();


            form.GraphicsDevice.SetRenderTarget(0, oldRenderTarget);
            // Both surfaces came from GetSurfaceLevel and GetRenderTarget, and disposing them
            // releases the references those calls took.
            renderSurface.Dispose();
            oldRenderTarget.Dispose();
        }

        /// <summary>
        /// C converts to System.Drawing integer types by casting, which truncates toward zero, so
        /// 2.9 becomes 2; F keeps the float values.
        /// </summary>
        public static Size C(SizeS size)
        {
            return new Size((int)size.Width, (int)size.Height);
        }

        public static Point C(PointS point)
        {
            return new Point((int)point.X, (int)point.Y);
        }

        public static Rectangle C(RectangleS rectangle)
        {
            return new Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, (int)rectangle.Height);
        }

        public static SizeF F(SizeS size)
        {
            return new SizeF(size.Width, size.Height);
        }

        public static PointF F(PointS point)
        {
            return new PointF(point.X, point.Y);
        }

        public static RectangleF F(RectangleS rectangle)
        {
            return new RectangleF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// Font pages are released only by GarbageCollect and Dispose; this leaves the fonts
        /// dictionary as it is.
        /// </summary>
        public void UnloadFont(HUDFont hudFont)
        {

        }

        /// <summary>
        /// A Disposed entry is removed under the video lock so the video can be loaded again. A
        /// video flagged for restart is restarted before drawing. Drawing happens only once it has
        /// an allocator and a live texture; source sizes round down, and the frame is tinted white
        /// with the given alpha.
        /// </summary>
        public void PaintVideo(RectangleS bounds, RectangleS source, byte alpha,
            HUDVideo2 video)
        {
            string key = VideoKey(video);
            //Videos are disposed on reset so recreate them
            if (videos.ContainsKey(key) &&
                videos[key].Disposed)
            {
                lock (videoListLock)
                {
                    videos.Remove(key);
                }
            }

            if (videos.ContainsKey(key) &&
                videos[key].restart)
            {
                videos[key].Restart();
            }

            if (videos.ContainsKey(key)
                && videos[key].allocator != null
                && videos[key].Texture != null
                && !videos[key].Texture.Disposed)
            {
                mainDrawSprite.Begin(SpriteFlags.AlphaBlend | SpriteFlags.DoNotSaveState);

                mainDrawSprite.Draw2D(videos[key].Texture,
                    new Rectangle(
                        (int)source.X,
                        (int)source.Y,
                        (int)Math.Floor(source.Width),
                        (int)Math.Floor(source.Height)),
                    new SizeF(bounds.Width, bounds.Height), PointF.Empty, 0,
                    new PointF(bounds.Location.X, bounds.Location.Y),
                    Color.FromArgb(alpha, Color.White));

                mainDrawSprite.End();
            }
            
        }

        public void EnterContainer(RectangleS activeArea)
        {

        }

        public void LeaveContainer(RectangleS activeArea)
        {

        }

        /// <summary>
        /// Sources with the tv prefix are not file paths and are used as given; any other source is
        /// normalized to a lower-cased full path.
        /// </summary>
        private string VideoKey(HUDVideo2 video)
        {
            if (video.SourceUrl.StartsWith("\\\\tv\\"))
                return video.SourceUrl;

            return Path.GetFullPath(video.SourceUrl).ToLower();
        }

        /// <summary>
        /// A Disposed entry is removed first, so this returns false for it and the caller can load
        /// the video again; taking the same lock again inside is allowed because Monitor locks are
        /// re-entrant.
        /// </summary>
        public bool VideoLoaded(HUDVideo2 video)
        {
            lock (videoListLock)
            {
                if (videos.ContainsKey(VideoKey(video))
                    && videos[VideoKey(video)].Disposed)
                {
                    lock (videoListLock)
                    {
                        videos.Remove(VideoKey(video));
                    }
                }

                return videos.ContainsKey(VideoKey(video));
            }
        }

        /// <summary>
        /// A tv source gets MDXVideoTV, an existing .ifo file gets MDXVideoDVD and any other
        /// existing file gets MDXVideoFile. A closed video or a missing file adds nothing, and an
        /// already-registered key makes Add throw.
        /// </summary>
        public void LoadVideo(HUDVideo2 video)
        {
            if (video.Closed)
                return;

            lock (videoListLock)
            {
                if (video.SourceUrl.StartsWith("\\\\tv\\"))
                {
                    videos.Add(VideoKey(video), new MDXVideoTV(form, video));
                }
                else if (System.IO.File.Exists(video.SourceUrl))
                {
                    if (video.SourceUrl.ToLower().EndsWith(".ifo"))
                    {
                        videos.Add(VideoKey(video), new MDXVideoDVD(form, video));
                    }
                    else
                    {
                        videos.Add(VideoKey(video), new MDXVideoFile(form, video));
                    }
                }
            }
        }

        /// <summary>
        /// Only closes the video and marks it NotLoaded; its entry stays in videos until it reports
        /// Disposed in HandleVideoCommandQueue, PaintVideo or VideoLoaded.
        /// </summary>
        public void UnloadVideo(HUDVideo2 video)
        {
            video.Close();
            video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
        }

        public void Reset()
        {

        }

        public void Initialize()
        {

        }

        #endregion
    }

}
