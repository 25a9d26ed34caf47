/*
 * Loads image files into XNA textures on a single background thread. FromFile creates an XNAImage,
 * enqueues it while holding the queue's monitor, and pulses. The nested loader's static
 * constructor starts the worker on first use. The worker waits on that same monitor, dequeues each
 * image and builds its texture, taking the size from the decoded bitmap. That size is first moved
 * to powers of two if the device requires them. On success it sets isLoaded and raises
 * TextureLoaded on the worker thread, and application exit sets a flag, clears the queue and wakes
 * the worker so it returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using System.IO;
using Velravan.Utilities;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Velravan.SimpleHUD;
using System.Drawing.Drawing2D;


namespace SharpMedia.MDX
{
    public class XNAImage : IDisposable
    {
        private GraphicsDevice device;
        private Texture2D texture;
        private string textureFile;
        private Size maxSize;
        /// <summary>
        /// Starts as the decoded bitmap's size, or the resized size when the device needs
        /// power-of-two textures; exposed as SourceRectangle.
        /// </summary>
        private Rectangle textureBounds;
        private bool isLoaded;
        private bool disposed = false;

        public event EventHandler TextureLoaded;

        public string TexturePath
        {
            get { return textureFile; }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public Rectangle SourceRectangle
        {
            get { return textureBounds; }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public bool Disposed
        {
            get { return disposed; }
        }


        /// <summary>
        /// Private, so instances come only through FromFile; the handler is attached before
        /// queuing, so it cannot miss the event.
        /// </summary>
        private XNAImage(GraphicsDevice device, string file, EventHandler loadCompleteHandler)
        {
            this.device = device;
            this.textureFile = file;
            this.TextureLoaded += loadCompleteHandler;
        }

        ~XNAImage()
        {
            Dispose();
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                if ((texture != null) && (!texture.IsDisposed))
                {
                    texture.Dispose();
                    texture = null;
                }

                disposed = true;
            }
        }


        public static XNAImage FromFile(GraphicsDevice device, string file, EventHandler eh, Size maxSize)
        {
            // The lock is held while the item is built and enqueued, so the worker only dequeues
            // complete items; the caller returns at once and the texture arrives later.
            Monitor.Enter(MDXImageLoader.loadQueue);

            XNAImage img = new XNAImage(device, file, eh);
            img.maxSize = maxSize;
            MDXImageLoader.loadQueue.Enqueue(img);
            Monitor.Pulse(MDXImageLoader.loadQueue);

            Monitor.Exit(MDXImageLoader.loadQueue);
            return img;
        }

        static class MDXImageLoader
        {
            private static Thread loadWorker = null;
            /// <summary>
            /// Read by the worker only when the queue is empty, so it ends after draining.
            /// </summary>
            internal static bool theEnd = false;
            internal static Queue<XNAImage> loadQueue = new Queue<XNAImage>();

            static MDXImageLoader()
            {
                loadWorker = new Thread(ProcessQueue);
                loadWorker.Name = "MDXImage Worker";
                loadWorker.Start();
                System.Windows.Forms.Application.ApplicationExit += Application_ApplicationExit;
            }

            private static void Application_ApplicationExit(object sender, EventArgs e)
            {
                // Clearing drops pending loads; PulseAll wakes the waiting worker, which sees the
                // flag and an empty queue and exits.
                theEnd = true;
                Monitor.Enter(loadQueue);
                loadQueue.Clear();
                Monitor.PulseAll(loadQueue);
                Monitor.Exit(loadQueue);
            }

            private static void ProcessQueue()
            {
                XNAImage img;

                while (true)
                {
                    Monitor.Enter(loadQueue);
                    // Rechecked after every Wait, since a wake-up may find the queue still empty.
                    while (loadQueue.Count == 0)
                    {
                        if (theEnd)
                        {
                            Monitor.Exit(loadQueue);
                            return;
                        }

                        Monitor.Wait(loadQueue);
                    }

                    img = loadQueue.Dequeue();
                    Monitor.Pulse(loadQueue);
                    // Released before loading so FromFile callers are not blocked by file reads.
                    Monitor.Exit(loadQueue);

                    if (!img.isLoaded)
                    {
                        LoadTexture(img);
                    }
                }
            }

            private static int Pow2Adjust(int i)
            {
                // Rounds log2 to the nearest integer, giving the nearest power of two: 300 becomes
                // 256 (log2 ≈ 8.23), 400 becomes 512 (≈ 8.64).
                return (int)Math.Pow(2, Math.Round(Math.Log(i, 2)));
            }

            private static void LoadTexture(object o)
            {
                // Casting throws InvalidCastException for anything but an XNAImage.
                LoadTexture((XNAImage)o);
            }

            private static void LoadTexture(XNAImage image)
            {
                // A null or empty path returns with isLoaded false and no event.
                if (string.IsNullOrEmpty(image.textureFile))
                {
                    return;
                }

                FileStream fStream = null;
                Image img;
                try
                {
                    fStream = File.OpenRead(image.textureFile);
                    // The stream stays open because a GDI+ Image needs its source stream for its
                    // lifetime.
                    img = Image.FromStream(fStream, false, true);
                }
                catch (Exception)
                {
                    // A missing, locked or broken file leaves the image unloaded.
                    if (fStream != null)
                        fStream.Dispose();
                    return;
                }

                image.textureBounds = new Rectangle(Point.Empty, img.Size);

                if (image.device.GraphicsDeviceCapabilities.TextureCapabilities.RequiresPower2)
                {
                    // Targets come from Pow2Adjust, so 300x400 gives targets 256x512; the returned
                    // size drives both the resize and the bounds.
                    RectangleS imageSizes = HUDImage.ResizeConstrained(true, new SizeS(img.Width, img.Height), new SizeS(Pow2Adjust(img.Width), Pow2Adjust(img.Height)));
                    img = ImageTools.Resize(img, new Size((int)imageSizes.Width, (int)imageSizes.Height), true, InterpolationMode.HighQualityBicubic);
                    image.textureBounds = new Rectangle(0, 0, (int)imageSizes.Width, (int)imageSizes.Height);
                }

                // The texture is read from the file's original bytes, so the stream is rewound
                // after FromStream consumed it; only the dimensions come from img.
                fStream.Seek(0, SeekOrigin.Begin);

                try
                {
                    // One level and one mip level, Color format, magenta as the color key, and
                    // linear filtering.
                    image.texture = Texture2D.FromFile(image.device, fStream, new TextureCreationParameters(img.Size.Width, img.Size.Height, 1, 1, SurfaceFormat.Color, TextureUsage.None, new Color(0xFF, 0x00, 0xFF), FilterOptions.Linear, FilterOptions.Linear));
                }

                catch (Exception)
                {
                }

                // Runs whether or not creation succeeded; an exception above leaves texture null.
                img.Dispose();
                fStream.Dispose();

                // The handler runs on the worker thread with the image as sender and null args.
                if (image.texture != null)
                {
                    image.isLoaded = true;
                    if (image.TextureLoaded != null)
                    {
                        image.TextureLoaded(image, null);
                    }
                }
            }

        }

    }
}
