/*
 * Draws HUD images, videos and text through one shared XNA SpriteBatch, and keeps the device
 * resources they need in caches keyed by lowercased full path, font name or label object. Callers
 * load resources first, then paint them between BeginDraw and EndDraw. BeginDraw first re-renders
 * queued labels into textures, then opens the batch; PaintVideo briefly ends the batch and
 * restarts it. Only the video dictionary is guarded by videoListLock; the image, font and label
 * caches are unlocked. Device resetting and disposing release the cached images, font pages and
 * label textures, and GarbageCollect drops entries idle longer than GarbageCollectionInterval.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Velravan.SimpleHUD;
using Velravan.Utilities;

using SharpMedia.MDX;
using SharpMedia.XNA;

using D = System.Diagnostics;
using DP = Velravan.DShowPlayer;
using XNA = Microsoft.Xna.Framework.Graphics;

namespace XNAHUDEngine
{
    /// <summary>
    /// XNA-Renderer for the HUD.
    /// </summary>
    public class XNARenderer : HUDRenderer, IDisposable
    {
        /// <summary>
        /// Spritebatch for drawing.
        /// </summary>
        SpriteBatch mainDrawSprite;

        /// <summary>
        /// XNAForm for graphicscard-access.
        /// </summary>
        XNAForm form;

        /// <summary>
        /// Where are the fonts located?
        /// </summary>
        public string FontRootDir { get; set; }

        /// <summary>
        /// How often a collection should be made.
        /// </summary>
        public TimeSpan GarbageCollectionInterval { get; set; }

        /// <summary>
        /// Where is image-root?
        /// </summary>
        public string ImageRoot { get; set; }

        /// <summary>
        /// Wraps an XNAImage with a last-access time. Reading Image refreshes the time, and
        /// GarbageCollect compares that time against GarbageCollectionInterval; assigning Image
        /// does not refresh it.
        /// </summary>
        private class ImageContainer
        {
            /// <summary>
            /// When whas it last used?
            /// </summary>
            public DateTime LastUsed
            {
                get { return lastUsed; }
            }
            /// <summary>
            /// Starts at construction time, so a freshly loaded image is not collected before it is
            /// first read.
            /// </summary>
            private DateTime lastUsed = DateTime.Now;

            /// <summary>
            /// Actual image get.
            /// </summary>
            public XNAImage Image
            {
                // Every read counts as a use, including reads from ImageLoaded, PaintImage and the
                // device handlers.
                get { lastUsed = DateTime.Now; return image; }
                set { image = value; }
            }
            XNAImage image;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="image">Image to set.</param>
            public ImageContainer(XNAImage image)
            {
                this.image = image;
            }
        }
        /// <summary>
        /// Cached image-files.
        /// </summary>
        Dictionary<string, ImageContainer> images = new Dictionary<string, ImageContainer>();

        /// <summary>
        /// Snapshot of the label fields that affect its rendered text, plus the rendered texture. A
        /// fresh snapshot is compared with the stored one to decide whether the label must be
        /// re-rendered.
        /// </summary>
        private class StringCache
        {
            public string font;
            public Alignment alignment;
            public string text;
            public SizeS size;

            /// <summary>
            /// Stays null until CacheLabel assigns a TextureContainer, which happens before
            /// CacheLabel measures the glyphs.
            /// </summary>
            public TextureContainer image;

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
            /// <summary>
            /// Compares font, alignment, text and size by value. For example, the same text with
            /// the size changed from 100x20 to 120x20 gives false, and the label is queued again.
            /// Colour is not compared, because PaintText tints with the current label colour on
            /// every draw.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is StringCache)
                {
                    StringCache c = (StringCache)obj;
                    return c.font == this.font &&
                        c.alignment == this.alignment &&
                        c.text == this.text &&
                        this.size == c.size;
                }
                return base.Equals(obj);
            }
            /// <summary>
            /// The hash is the reference-based one from object; comparisons in this file go through
            /// Equals only.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Holds a label's rendered texture and the rectangle of label coordinates that texture
        /// covers. The Texture getter refreshes LastUsed, just as ImageContainer's Image getter
        /// does.
        /// </summary>
        private class TextureContainer
        {
            private DateTime lastUsed = DateTime.Now;
            /// <summary>
            /// Actual texture.
            /// </summary>
            private Texture2D texture;
            /// <summary>
            /// The text's bounding box in the label's glyph layout, set by CacheLabel. PaintText
            /// intersects it with the requested area and subtracts its location to get texture
            /// coordinates.
            /// </summary>
            private RectangleS source;

            public RectangleS Source
            {
                get { return source; }
                set { source = value; }
            }

            /// <summary>
            /// When whas it last used?
            /// </summary>
            public DateTime LastUsed
            {
                get { return lastUsed; }
            }

            /// <summary>
            /// Actual texture get.
            /// </summary>
            public Texture2D Texture
            {
                get { lastUsed = DateTime.Now; return texture; }
                set { texture = value; }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="t">Texture to set.</param>
            public TextureContainer(Texture2D t)
            {
                this.texture = t;
            }

        }


        /// <summary>
        /// Cached images for precompiling text.
        /// </summary>
        Dictionary<HUDLabel, StringCache> stringCache = new Dictionary<HUDLabel, StringCache>();

        /// <summary>
        /// Loaded fonts. Some fonts have more than one page.
        /// </summary>
        Dictionary<string, List<ImageContainer>> fonts = new Dictionary<string, List<ImageContainer>>();
        /// <summary>
        /// Initializes the XNARenderer.
        /// </summary>
        /// <param name="form">Form to use.</param>
        public XNARenderer(XNAForm form)
        {
            // The device events let the caches be released before a reset or dispose; the message
            // hook forwards window messages to the video players.
            this.form = form;
            form.GraphicsDeviceService.DeviceReset += new EventHandler(GraphicsDevice_DeviceReset);
            form.GraphicsDeviceService.DeviceResetting += new EventHandler(GraphicsDeviceService_DeviceResetting);
            form.GraphicsDeviceService.DeviceDisposing += new EventHandler(GraphicsDevice_DeviceDisposing);
            
            // This single batch is used by every Paint method and also by CacheLabel while it
            // renders into a render target.
            this.mainDrawSprite = new SpriteBatch(form.GraphicsDevice);
            form.WindowsMessages += new XNAForm.WndProcHandler(form_WindowsMessages);
        }

        /// <summary>
        /// Releases device-bound resources before a reset. Each video is unloaded under the lock,
        /// and its entry is removed only if Unload left it disposed. Images, label textures and
        /// font pages are disposed and their dictionaries emptied.
        /// </summary>
        void GraphicsDeviceService_DeviceResetting(object sender, EventArgs e)
        {
            D.Trace.WriteLine("Resetting");

            List<XNAVideo> videoCopy;
            lock (videoListLock)
            {
                // The copy is needed because entries are removed from the dictionary inside the
                // loop.
                videoCopy = new List<XNAVideo>(videos.Values);
                foreach (XNAVideo v in videoCopy)
                {
                    v.Unload();
                    if (v.Disposed && videos.ContainsKey(VideoKey(v.video)))
                        videos.Remove(VideoKey(v.video));
                }
            }

            // After this, ImageLoaded returns false for every image, so each one has to be loaded
            // again.
            foreach (ImageContainer i in this.images.Values)
                i.Image.Dispose();

            this.images.Clear();

            // A label whose text produced no glyphs keeps a null texture, hence the check.
            foreach (StringCache s in stringCache.Values)
                if (s.image.Texture != null)
                    s.image.Texture.Dispose();

            stringCache.Clear();

            foreach (KeyValuePair<string, List<ImageContainer>> s in fonts)
                foreach (ImageContainer i in s.Value)
                    i.Image.Dispose();

            fonts.Clear();
        }


        /// <summary>
        /// Has the renderer a video that still plays/pauses?
        /// </summary>
        public bool VideoRunning
        {
            get
            {
                // Starts at true so that, when another thread holds the lock, the answer is
                // "running" instead of blocking the caller. With the lock taken and no videos, the
                // result is false.
                bool vr = true;
                if (Monitor.TryEnter(videoListLock))
                {
                    vr = false;

                    // Any one video that is not closed makes the result true.
                    foreach (KeyValuePair<string, XNAVideo> v in videos)
                        if (!v.Value.video.Closed)
                            vr = true;

                    Monitor.Exit(videoListLock);
                }
                return vr;
            }
        }
        /// <summary>
        /// Same release sequence as the resetting handler. In addition, each video is stopped
        /// before it is unloaded, and DVD players first save a bookmark under the volume label of
        /// the source's drive.
        /// </summary>
        void GraphicsDevice_DeviceDisposing(object sender, EventArgs e)
        {
            D.Trace.WriteLine("Resetting");

            List<XNAVideo> videoCopy;
            lock (videoListLock)
            {
                videoCopy = new List<XNAVideo>(videos.Values);
                foreach (XNAVideo v in videoCopy)
                {
                    try {
                        // Any exception from the bookmark step is swallowed, so the remaining
                        // videos are still stopped and unloaded.
                        if (v.Player is DP.DVDPlayer)
                            ((DP.DVDPlayer)v.Player).SaveBookmark(new DriveInfo(v.video.SourceUrl).VolumeLabel);
                    }catch { }


                    v.video.Stop();
                    v.Unload();
                    if (v.Disposed && videos.ContainsKey(VideoKey(v.video)))
                        videos.Remove(VideoKey(v.video));
                }
            }

            foreach (ImageContainer i in this.images.Values)
                i.Image.Dispose();

            this.images.Clear();

            foreach (StringCache s in stringCache.Values)
                if (s.image.Texture != null)
                    s.image.Texture.Dispose();

            stringCache.Clear();

            foreach (KeyValuePair<string, List<ImageContainer>> s in fonts)
                foreach (ImageContainer i in s.Value)
                    i.Image.Dispose();

            fonts.Clear();
        }

        /// <summary>
        /// Nothing is recreated here. The caches cleared in DeviceResetting make ImageLoaded and
        /// HasFont report false until the resources are loaded again.
        /// </summary>
        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            D.Trace.WriteLine("Reset");
        }
        /// <summary>
        /// Pre-filter XNAForms Windows-messages.
        /// </summary>
        /// <param name="m">Message received.</param>
        /// <param name="callBase">If true, base-method is called.</param>
        void form_WindowsMessages(ref Message m, ref bool callBase)
        {
            // Every player with a non-null Player sees every message. callBase is left unchanged,
            // and the dictionary is read without taking videoListLock.
            foreach (var player in videos)
                if (player.Value.Player != null)
                    player.Value.Player.PreFilterMessage(ref m);
        }

        /// <summary>
        /// Match all video-objects with the state.
        /// </summary>
        public void HandleVideoCommandQueue()
        {
            // Iterates over a copy so that disposed entries can be removed inside the loop. Update
            // is still called on an entry that was just removed.
            foreach (XNAVideo v in new List<XNAVideo>(videos.Values))
            {
                if (v.Disposed && videos.ContainsKey(VideoKey(v.video)))
                    videos.Remove(VideoKey(v.video));

                v.Update(); // Do updating handling state
            }
        }

        /// <summary>
        /// Guards the video dictionary for the device handlers, VideoRunning, VideoLoaded and
        /// LoadVideo.
        /// </summary>
        object videoListLock = new object();

        /// <summary>
        /// Operating on the video-dictionary.
        /// </summary>
        Dictionary<string, XNAVideo> videos = new Dictionary<string, XNAVideo>();

        /// <summary>
        /// Produces a key for the video recieved.
        /// </summary>
        /// <param name="video">Video to produce key for.</param>
        /// <returns>Key for video-dictionary.</returns>
        string VideoKey(HUDVideo2 video)
        {
            // Sources with this prefix are used verbatim, with case preserved. Other sources
            // become lowercase absolute paths, resolved against the current directory, so
            // "Movies\a.avi" and "movies\A.AVI" share one key.
            if (video.SourceUrl.StartsWith(@"\\tv\"))
                return video.SourceUrl;

            return Path.GetFullPath(video.SourceUrl).ToLower();
        }

        /// <summary>
        /// Gets the full image path for an image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public string ImagePath(string image)
        {
            // A file that exists as given takes priority; otherwise the name is tried under
            // ImageRoot. If neither exists, the original string is returned unchanged. For
            // example, "logo.png" missing from the working directory but present under ImageRoot
            // yields the combined path. ImageRoot must be set before a missing file is looked up,
            // because Path.Combine rejects null.
            if (!File.Exists(image)) {
                string test = Path.Combine(ImageRoot, image);
                if (File.Exists(test))
                    return test;
            }
            return image;
        }

        /// <summary>
        /// Is the image loaded?
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public bool ImageLoaded(HUDImage image)
        {
            // An entry can exist before its texture has finished loading. On the first call after
            // loading completes, an empty ImageSize is filled from the texture's source rectangle.
            // If the image is not already fading and FadeOnLoad is set, a fade-in is also started.
            if (string.IsNullOrEmpty(image.File))
                return false;

            if (images.ContainsKey(Path.GetFullPath(ImagePath(image.File)).ToLower()))
            {
                if (image.ImageSize == RectangleS.Empty &&
                    images[Path.GetFullPath(ImagePath(image.File)).ToLower()].Image.IsLoaded)
                {
                    image.ImageSize = new RectangleS(
                                images[Path.GetFullPath(ImagePath(image.File)).ToLower()].Image.SourceRectangle.X,
                                images[Path.GetFullPath(ImagePath(image.File)).ToLower()].Image.SourceRectangle.Y,
                                images[Path.GetFullPath(ImagePath(image.File)).ToLower()].Image.SourceRectangle.Width,
                                images[Path.GetFullPath(ImagePath(image.File)).ToLower()].Image.SourceRectangle.Height);

                    if (!image.IsFading && image.FadeOnLoad)
                    {
                        // The current alpha becomes the fade target. For example, alpha 200 is set
                        // to 1 and then faded back to 200 with a fade value of 6.0.
                        byte al = (byte)image.Alpha;
                        image.Alpha = 1;
                        image.Fade(al, 6.0f);
                    }

                }
                // Returns true as soon as the entry exists, even while IsLoaded is false; in that
                // case ImageSize is filled on a later call.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loads an image.
        /// </summary>
        /// <param name="image">Image to load, uses HUDImage.File</param>
        public void LoadImage(HUDImage image)
        {
            // Empty or missing files are ignored silently, and nothing is added to the cache.
            if (string.IsNullOrEmpty(image.File))
                return;

            if (!File.Exists(ImagePath(image.File)))
                return;

            XNAImage i = XNAImage.FromFile(form.GraphicsDevice, Path.GetFullPath(ImagePath(image.File)).ToLower(),
                null, System.Drawing.Size.Empty);

            // Add throws if the key is already present, so callers must check ImageLoaded before
            // loading the same file again.
            images.Add(Path.GetFullPath(ImagePath(image.File)).ToLower(),
                new ImageContainer(i));
        }

        public void UnloadImage(HUDImage image)
        {
            // An image with no cache entry is ignored, so unloading the same image twice has no
            // further effect.
            if (string.IsNullOrEmpty(image.File) || string.IsNullOrEmpty(ImagePath(image.File)))
                return;

            if (images.ContainsKey(Path.GetFullPath(ImagePath(image.File)).ToLower()))
            {
                if (images[Path.GetFullPath(ImagePath(image.File)).ToLower()] != null)
                    images[Path.GetFullPath(ImagePath(image.File)).ToLower()].Image.Dispose();

                images.Remove(Path.GetFullPath(ImagePath(image.File)).ToLower());
            }
        }
        public void PaintImage(RectangleS bounds, RectangleS source, byte alpha, HUDImage image)
        {
            // Nothing is drawn unless the entry exists, its texture is loaded and the image has no
            // EffectTag.
            string path = Path.GetFullPath(ImagePath(image.File)).ToLower();
            if (images.ContainsKey(path) &&
                images[path].Image.IsLoaded &&
                image.EffectTag == null)
            {
                XNAImage img = images[path].Image;

                // The image can occupy a sub-rectangle of its texture, so the source is shifted by
                // that sub-rectangle's origin, and its size is rounded up. Example: source
                // (10,5,20.3,8) with SourceRectangle at (64,0) gives (74,5,21,8).
                Rectangle src = new Rectangle((int)source.X + img.SourceRectangle.X,
                        (int)source.Y + img.SourceRectangle.Y,
                        (int)Math.Ceiling(source.Width),
                        (int)Math.Ceiling(source.Height));

                // An all-zero rectangle is skipped instead of being drawn.
                if (src == Rectangle.Empty)
                    return;

                // The bounds are truncated to ints. The tint uses the image's RGB with the alpha
                // passed in.
                this.mainDrawSprite.Draw(img.Texture,
                    new Rectangle(
                        (int)bounds.X,
                        (int)bounds.Y,
                        (int)bounds.Width,
                        (int)bounds.Height),
                        src, new XNA.Color(image.Color.R, image.Color.G, image.Color.B, alpha));
            }
        }

        public bool VideoLoaded(HUDVideo2 video)
        {
            // Disposed entries are dropped before answering, so a disposed video reports not
            // loaded and can be loaded again. The inner lock re-enters the same monitor, which
            // Monitor allows.
            lock (videoListLock)
            {
                if (videos.ContainsKey(VideoKey(video)) && videos[VideoKey(video)].Disposed)
                    lock (videoListLock)
                    {
                        videos.Remove(VideoKey(video));
                    }
                return videos.ContainsKey(VideoKey(video));
            }
        }

        public void LoadVideo(HUDVideo2 video)
        {
            // Closed videos, sources with the \\tv\ prefix and files that do not exist add
            // nothing. Add throws if the key already exists.
            if (video.Closed)
                return;

            lock (videoListLock)
            {
                if (!video.SourceUrl.StartsWith(@"\\tv\") && File.Exists(video.SourceUrl))
                {
                    // ".ifo" sources get the DVD wrapper; every other existing file gets the file
                    // wrapper.
                    if (video.SourceUrl.ToLower().EndsWith(".ifo"))
                        videos.Add(VideoKey(video), new XNAVideoDVD(form, video));
                    else
                        videos.Add(VideoKey(video), new XNAVideoFile(form, video));
                }
            }
        }
        public void UnloadVideo(HUDVideo2 video)
        {
            // The dictionary is not touched here. The entry is removed later, by VideoLoaded,
            // HandleVideoCommandQueue or PaintVideo, once its wrapper reports Disposed.
            video.Close();
            video.Updater.SetState(HUDVideo2.PlayerState.Unknown);
            return;
        }

        /// <summary>
        /// Paints a HUDVideo.
        /// </summary>
        /// <param name="bounds">Drawing bounds.</param>
        /// <param name="source">Drawing source-rectangle in the Texture.</param>
        /// <param name="alpha">Alpha-value.</param>
        /// <param name="video">HUDVideo with state and filename.</param>
        public void PaintVideo(RectangleS bounds, RectangleS source, byte alpha, HUDVideo2 video)
        {
            // Looks the video up by lowercased full path, which matches VideoKey for file sources.
            string path = Path.GetFullPath(video.SourceUrl).ToLower();
            if (videos.ContainsKey(path) && videos[path].Disposed)
            {
                lock (videoListLock)
                {
                    videos.Remove(path);
                }
            }

            // A wrapper that has raised its restart flag is restarted before drawing.
            if (videos.ContainsKey(path) && videos[path].restart)
                videos[path].Restart();

            // Nothing is drawn until the wrapper has an allocator and a texture.
            if (videos.ContainsKey(path) && videos[path].allocator != null && videos[path].Texture != null)
            {
                // The shared alpha-blended batch is ended, and the frame is drawn in an immediate
                // batch with blending off and an opaque white tint. The video pixels therefore
                // replace what lies beneath, whatever alpha was passed in. The source size is
                // floored here, whereas PaintImage rounds it up.
                mainDrawSprite.End();
                mainDrawSprite.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

                mainDrawSprite.Draw(videos[path].Texture,
                    new Rectangle(
                            (int)bounds.X,
                            (int)bounds.Y,
                            (int)bounds.Width,
                            (int)bounds.Height),
                            new Rectangle((int)source.X, (int)source.Y, (int)Math.Floor(source.Width), (int)Math.Floor(source.Height)), new XNA.Color((byte)255,(byte)255, (byte)255, (byte)255));
                mainDrawSprite.End();

                // Reopens the batch with BeginDraw's settings, so later Paint calls and EndDraw
                // keep working. PaintVideo therefore has to be called between BeginDraw and
                // EndDraw.
                mainDrawSprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            }
        }

        /// <summary>
        /// Has the renderer the font?
        /// </summary>
        /// <param name="hudFont">Font.</param>
        /// <returns>True if font is loaded.</returns>
        public bool HasFont(HUDFont hudFont)
        {
            // True once LoadFont has completed for this name. A font with a missing page is
            // removed again, so it reports false.
            return fonts.ContainsKey(hudFont.Name);
        }

        /// <summary>
        /// Loads a font-file.
        /// </summary>
        /// <param name="font"></param>
        public void LoadFont(HUDFont font)
        {
            // The font description is "<FontRootDir>\<Name>.fnt". If that file is missing, nothing
            // is registered and HasFont stays false.
            string fontfile = Path.Combine(FontRootDir, font.Name + ".fnt");
            if (!File.Exists(fontfile))
                return;

            // The XML is parsed only when the HUDFont has not been loaded already; the page
            // textures are loaded either way.
            if (!font.IsLoaded)
            {
                // Some of the fonts are not loaded.
                // Load them.
                XmlDocument doc = new XmlDocument();
                doc.Load(fontfile);
                font.LoadFromFile(doc);
            }

            // The font is registered before its pages load, so Add throws if the name is already
            // present. A missing page stops loading and takes the font out again.
            fonts.Add(font.Name, new List<ImageContainer>());

            // Load all the textures files.
            foreach (string page in font.Pages.Values)
            {
                // Page files are resolved relative to the directory of the .fnt file, not relative
                // to FontRootDir's subfolders.
                string pagePath = Path.Combine(Path.GetDirectoryName(fontfile), page);
                if (!File.Exists(pagePath))
                {
                    fonts.Remove(font.Name);
                    return;
                }

                // Pages are stored in dictionary order, and glyphs later index this list by their
                // page number.
                XNAImage i = XNAImage.FromFile(form.GraphicsDevice,
                    Path.GetFullPath(pagePath).ToLower(),
                    null,
                    System.Drawing.Size.Empty);

                fonts[font.Name].Add(new ImageContainer(i));
            }
        }
        public void UnloadFont(HUDFont hudFont)
        {
            // Does nothing. Font pages are released only by GarbageCollect and the device
            // handlers.
            return;
        }

        /// <summary>
        /// Paint a label shortcut.
        /// </summary>
        public void PaintText(RectangleS bounds, RectangleS rectangleS, int a, HUDLabel label, int page)
        {
            // Needs the font to be registered and the requested page to be ready. The page index
            // goes straight into the page list.
            if (fonts.ContainsKey(label.Font) && fonts[label.Font][page].Image.IsLoaded)
            {
                // Determine if the cache is valid or not.
                // Cache is valid if the text is equal and size, alignment and font are the same.

                if (!stringCache.ContainsKey(label) || ! StringCache.FromLabel(label).Equals(stringCache[label]))
                {
                    // Stale or unknown labels are queued, and nothing is drawn this frame. The
                    // next BeginDraw renders them, after which they are drawn from their texture.
                    cacheQueue.Enqueue(label);
                    return;
                }
                // Each Texture read here refreshes the label's LastUsed, which keeps displayed
                // labels from being collected.
                if (stringCache.ContainsKey(label) && stringCache[label] != null &&
                    stringCache[label].image.Texture != null && !stringCache[label].image.Texture.IsDisposed)
                {
                    // Find the intersection between rectangleS and what is to be drawn.
                    RectangleS srcRect = RectangleS.Intersect(rectangleS, stringCache[label].image.Source);

                    // The requested area does not overlap the rendered text, so there is nothing
                    // to draw.
                    if (srcRect == RectangleS.Empty)
                        return;

                    // srcRect already lies inside Source, so this intersection gives the same
                    // rectangle. Subtracting Source's location then converts it to texture pixels.
                    // Example: Source (4,2,100,20) and request (0,0,50,30) give srcRect
                    // (4,2,46,20), texture rectangle (0,0,46,20), and destination x = 4 +
                    // bounds.Left − 0.
                    RectangleS draw = RectangleS.Intersect(stringCache[label].image.Source, srcRect);
                    draw.Location -= stringCache[label].image.Source.Location;
                    if (draw.Size == SizeS.Empty)
                        return;

                    // The destination places the visible part at bounds plus the offset of srcRect
                    // inside the requested area, so a clipped label keeps its position.
                    this.mainDrawSprite.Draw(stringCache[label].image.Texture,
                        new Rectangle(
                            (int)Math.Round(srcRect.Location.X) + (int)Math.Round(bounds.Left) - (int)Math.Round(rectangleS.X),
                            (int)Math.Round(srcRect.Location.Y) + (int)Math.Round(bounds.Top) - (int)Math.Round(rectangleS.Y),
                            (int)draw.Width,
                            (int)draw.Height),
                        new Rectangle(
                            (int)draw.Left,
                            (int)draw.Top,
                            (int)draw.Width, (int)draw.Height), new XNA.Color(label.Color.R, label.Color.G, label.Color.B, (byte)a));
                }
            }
        }

        /// <summary>
        /// Labels waiting to be rendered, filled by PaintText and BeginDraw. It is drained in
        /// BeginDraw before the batch opens, because CacheLabel switches the render target and runs
        /// its own batch.
        /// </summary>
        Queue<HUDLabel> cacheQueue = new Queue<HUDLabel>();

        /// <summary>
        /// Forces a label to be cached.
        /// Has to be run from the rendering-thread.
        /// </summary>
        /// <param name="label"></param>
        void CacheLabel(HUDLabel label)
        {
            // Returns before touching the cache when the size or text is empty, the font is not
            // loaded, or any font page is not ready. The label then stays uncached, and PaintText
            // queues it again next frame.
            StringCache s = StringCache.FromLabel(label);
            if (label.Size == SizeS.Empty || string.IsNullOrEmpty(label.Text) || !HUDFont.GetFont(label.Font).IsLoaded)
                return;

            foreach (ImageContainer i in this.fonts[label.Font])
                if (!i.Image.IsLoaded)
                    return;

            // The previous texture is disposed before its entry is replaced, so no texture is left
            // behind.
            if (stringCache.ContainsKey(label))
            {
                if (stringCache[label].image.Texture != null)
                {
                    stringCache[label].image.Texture.Dispose();
                    stringCache[label].image.Texture = null;
                }
                stringCache.Remove(label);
            }

            // The entry is added before measuring. A label with no glyphs therefore keeps an entry
            // with a null texture that matches its snapshot, is not re-queued, and is removed
            // later by GarbageCollect.
            s.image = new TextureContainer(null);
            this.stringCache.Add(label, s);

            // The bounds start inverted, and each extreme is truncated to an int. Example: glyphs
            // spanning x 3.7–12.2 and 12.2–20.9 give left 3, right 20 and width 17.
            float left = float.MaxValue;
            float right = 0;
            float top = float.MaxValue;
            float bottom = 0;

            List<HUDFont.DrawInfo> info = label.GetCharInfo();
            foreach (HUDFont.DrawInfo i in info)
            {
                if (i.Destination.Left < left)
                    left = (int)i.Destination.Left;
                if (i.Destination.Right > right)
                    right = (int)i.Destination.Right;
                if (i.Destination.Top < top)
                    top = (int)i.Destination.Top;
                if (i.Destination.Bottom > bottom)
                    bottom = (int)i.Destination.Bottom;
            }

            if (info.Count == 0)
                return;

            RectangleS textSize = new RectangleS(left, top, right - left, bottom - top);
            label.SourceRectangle = s.image.Source = textSize;
            int sizetexW = (int)textSize.Width, sizetexH = (int)textSize.Height;

            // On devices that need power-of-two textures, each side is rounded up; for example,
            // 17x9 becomes 32x16. Source keeps 17x9, so only that corner is sampled, and a side
            // that is already a power of two, such as 16, stays unchanged.
            if (form.GraphicsDevice.GraphicsDeviceCapabilities.TextureCapabilities.RequiresPower2)
            {
                int wIterator = 1, hIterator = 1;
                while (wIterator < textSize.Width)
                    wIterator <<= 1;
                while (hIterator < textSize.Height)
                    hIterator <<= 1;

                sizetexW = wIterator;
                sizetexH = hIterator;
            }

            // Render the complete text into a texture to speed up rendering
            RenderTarget2D texture = new RenderTarget2D(form.GraphicsDevice, sizetexW, sizetexH, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            // Rendering goes to this target instead of the back buffer. Clearing with the label's
            // RGB at zero alpha makes glyph edges blend toward the label colour rather than toward
            // black.
            form.GraphicsDevice.SetRenderTarget(0, texture);
            form.GraphicsDevice.Clear(new XNA.Color(label.Color.R, label.Color.G, label.Color.B, (byte)0));
            // SaveState restores the device state when this batch ends, so the main batch opened
            // later in BeginDraw is unaffected.
            this.mainDrawSprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            foreach (HUDFont.DrawInfo i in info)
            {
                // Each glyph is shifted by the bounding box's location, so the box's top-left
                // corner lands at texture pixel (0,0).
                mainDrawSprite.Draw(fonts[label.Font][i.Page].Image.Texture,
                    C(new RectangleS(i.Destination.Location - textSize.Location,
                        i.Destination.Size)), C(i.Source),
                    new Microsoft.Xna.Framework.Graphics.Color(label.Color.R, label.Color.G, label.Color.B, label.Color.A));

            }
            this.mainDrawSprite.End();
            // The back buffer has to be restored before any further drawing this frame.
            form.GraphicsDevice.SetRenderTarget(0, null);

            // Grab a copy to cache.
            s.image.Texture = texture.GetTexture();
        }

        /// <summary>
        /// Truncates each float toward zero; for example, (1.9, 2.5, 10.7, 3.2) becomes (1,2,10,3).
        /// </summary>
        public static Rectangle C(RectangleS c)
        {
            return new Rectangle((int)c.X, (int)c.Y, (int)c.Width, (int)c.Height);
        }
        /// <summary>
        /// When the HUD enters a container.
        /// </summary>
        /// <param name="activeArea">The container-area.</param>
        public void EnterContainer(RectangleS activeArea)
        {
        }
        /// <summary>
        /// When the HUD leaves a container.
        /// </summary>
        /// <param name="activeArea">Last active area.</param>
        public void LeaveContainer(RectangleS activeArea)
        {
        }
        /// <summary>
        /// Gets the canvas-size.
        /// </summary>
        /// <returns></returns>
        public SizeS GetCanvasSize()
        {
            SizeS size = form.CurrentSize;
            return new SizeS(size.Width, form.CurrentSize.Height);
        }
        public void Reset()
        {
        }
        public void Initialize()
        {
        }
        /// <summary>
        /// Prepare for drawing.
        /// </summary>
        public void BeginDraw()
        {
            // Video textures are refreshed first. Label re-rendering then happens between
            // XNAUtil.Wait and XNAUtil.Resume.
            foreach (XNAVideo x in videos.Values)
            {
                x.UpdateTexture();
            }
            XNAUtil.Wait();
            // Labels whose snapshot no longer matches are queued at most once here. The loop only
            // reads stringCache, and CacheLabel runs after the loop ends.
            foreach (HUDLabel l in stringCache.Keys)
            {
                if (!stringCache.ContainsKey(l) || !StringCache.FromLabel(l).Equals(stringCache[l]))
                {
                    if (!cacheQueue.Contains(l))
                        cacheQueue.Enqueue(l);
                }
            }
            // The queue must be empty before Begin below, because CacheLabel opens and closes the
            // same batch itself.
            while (cacheQueue.Count > 0)
            {
                CacheLabel(cacheQueue.Dequeue());
            }
            XNAUtil.Resume();

            // Left open for the Paint calls. EndDraw closes it, and PaintVideo reopens it with
            // these same settings.
            this.mainDrawSprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
        }
        /// <summary>
        /// Clean up after drawing.
        /// </summary>
        public void EndDraw()
        {
            this.mainDrawSprite.End();
        }

        #region IDisposable Members

        /// <summary>
        /// Releases nothing. Device resources are freed by the device handlers and by
        /// GarbageCollect.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
        /// <summary>
        /// Cleans up unused images, fonts and cached texts.
        /// </summary>
        public void GarbageCollect()
        {
            // Keys are gathered first and removed afterwards, because a dictionary cannot change
            // while it is being enumerated.
            List<string> disposeList = new List<string>();
            List<string> disposeFonts = new List<string>();

            List<HUDLabel> disposeStrings = new List<HUDLabel>();

            DateTime now = DateTime.Now;
            // An image is dropped when it has been idle longer than the interval. For example,
            // with a 5-minute interval, an image last read 6 minutes ago is disposed.
            foreach (KeyValuePair<string, ImageContainer> s in images)
                if (now.Subtract(s.Value.LastUsed) > GarbageCollectionInterval)
                    disposeList.Add(s.Key);

            foreach (KeyValuePair<string, List<ImageContainer>> f in fonts)
            {
                // A font is kept if any page was used within the interval. A font with no pages
                // counts as idle and is removed.
                bool canDispose = true;
                foreach (ImageContainer r in f.Value)
                    if (now.Subtract(r.LastUsed) < GarbageCollectionInterval)
                        canDispose = false;

                if (canDispose)
                    disposeFonts.Add(f.Key);
            }
            foreach (KeyValuePair<HUDLabel, StringCache> f in stringCache)
            {
                // Entries with no container are dropped as well as idle ones. A label dropped here
                // is re-queued by PaintText the next time it is drawn.
                if (f.Value.image == null || now.Subtract(f.Value.image.LastUsed) > GarbageCollectionInterval)
                    disposeStrings.Add(f.Key);
            }

            foreach (HUDLabel f in disposeStrings)
            {
                if (stringCache[f].image != null && stringCache[f].image.Texture != null)
                {
                    stringCache[f].image.Texture.Dispose();
                    stringCache[f].image.Texture = null;
                }
                stringCache.Remove(f);
            }
            foreach (string f in disposeFonts)
            {
                foreach (ImageContainer r in fonts[f])
                    r.Image.Dispose();

                fonts.Remove(f);
            }
            foreach (string s in disposeList)
            {
                images[s].Image.Dispose();
                images.Remove(s);
            }
        }
    }
}
