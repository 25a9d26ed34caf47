/*
 * Loads Direct3D textures from image files on one background thread, so callers get an MDXImage
 * handle at once and the texture later. FromFile builds the image under queueLock, enqueues it and
 * pulses the worker. ProcessQueue waits on the same lock, takes one image at a time and calls
 * LoadTexture outside the lock. LoadTexture reads the image size, may change the bounds when the
 * device's SupportsPower2 cap is set, creates the texture, then sets isLoaded and raises
 * TextureLoaded. On application exit the queue is cleared and the worker returns once it finds the
 * queue empty.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;

// DirectX
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

// Drawing
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SharpMedia.MDX
{
    public class MDXImage : IDisposable
    {
        private Device device;
        private Texture texture;
        private string textureFile;
        private Size maxSize;
        /// <summary>
        /// Starts as the file's pixel size and may be replaced by the constrained power-of-two
        /// size; it is the size the texture is created with.
        /// </summary>
        private Rectangle textureBounds;
        private bool isLoaded;
        private bool disposed;

        public event EventHandler TextureLoaded;

        public string TexturePath
        {
            get { return textureFile; }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public System.Drawing.Rectangle TextureSize
        {
            get { return textureBounds; }
        }
        
        public Texture Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public bool Disposed
        {
            get { return disposed; }
        }        

        private MDXImage(Device d, string file, EventHandler eh)
        {
            device = d;
            textureFile = file;
            this.TextureLoaded += eh;
        }

        ~MDXImage()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // The disposed flag makes repeated calls, including the one from the finalizer,
            // no-ops.
            if (!disposed)
            {
                if (texture != null && !texture.Disposed)
                {
                    texture.Dispose();
                    texture = null;
                }

                disposed = true;
            }
        }

        public static class MDXImageLoader
        {
            /// <summary>
            /// Set only on application exit; the worker checks it only while the queue is empty.
            /// </summary>
            static bool theEnd = false;
            static Queue<MDXImage> loadQueue = new Queue<MDXImage>();
            static Thread loadWorker = null;
            static object queueLock = new object();

            /// <summary>
            /// Runs on first use of the loader, so the worker thread starts with the first FromFile
            /// call.
            /// </summary>
            static MDXImageLoader()
            {
                loadWorker = new Thread(ProcessQueue);
                loadWorker.Name = "MDXImage Worker";
                loadWorker.Start();
                Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            }

            static void Application_ApplicationExit(object sender, EventArgs e)
            {
                theEnd = true;

                // Clearing under the lock and pulsing wakes a waiting worker, which then sees an
                // empty queue with theEnd set and exits; queued images are dropped and never load.
                Monitor.Enter(queueLock);
                loadQueue.Clear();
                Monitor.PulseAll(queueLock);
                Monitor.Exit(queueLock);
            }

            public static MDXImage FromFile(Device device, string file, EventHandler eh, Size maxSize)
            {
                Monitor.Enter(queueLock);
                // Returned before loading, so Texture stays null until TextureLoaded fires.
                MDXImage img = new MDXImage(device, file, eh);
                img.maxSize = maxSize;
                loadQueue.Enqueue(img);
                Monitor.PulseAll(queueLock);
                Monitor.Exit(queueLock);

                return img;
            }

            static void ProcessQueue()
            {
                while (true)
                {
                    Monitor.Enter(queueLock);
                    // Rechecked after every wake because pulses also follow dequeues and exit, not
                    // only new work.
                    while (loadQueue.Count == 0)
                    {
                        if (theEnd)
                        {
                            Monitor.Exit(queueLock);
                            return;
                        }

                        Monitor.Wait(queueLock);
                    }

                    MDXImage img = loadQueue.Dequeue();
                    Monitor.PulseAll(queueLock);
                    // The lock is released before the file I/O so FromFile callers are not blocked
                    // during a load.
                    Monitor.Exit(queueLock);

                    if (img.isLoaded == false)
                        LoadTexture(img);
                }
            }

            static int Pow2Adjust(int i)
            {
                // Rounds log2 to the nearest integer: 300 gives about 8.23, so 256; 400 gives
                // about 8.64, so 512.
                return (int)Math.Pow(2, Math.Round(Math.Log(i, 2)));                
            }

            static void LoadTexture(MDXImage image)
            {
                // An empty or missing path returns silently; the image stays unloaded and no event
                // fires.
                if (String.IsNullOrEmpty(image.textureFile) || !File.Exists(image.textureFile))
                    return;

                try
                {
                    using (FileStream fs = File.OpenRead(image.textureFile))
                    {
                        ImageInformation info = TextureLoader.ImageInformationFromStream(fs);
                        // Reading the image information advanced the stream, and FromStream reads
                        // from the current position.
                        fs.Seek(0, SeekOrigin.Begin);

                        image.textureBounds = new Rectangle(0, 0, info.Width, info.Height);
                        if (image.device.DeviceCaps.TextureCaps.SupportsPower2)
                        {
                            Velravan.SimpleHUD.RectangleS newSize =
                                Velravan.SimpleHUD.HUDImage.ResizeConstrained(true, 
                                new Velravan.SimpleHUD.SizeS(info.Width, info.Height), 
                                new Velravan.SimpleHUD.SizeS(Pow2Adjust(info.Width), 
                                    Pow2Adjust(info.Height)));
                            
                            // Replaces the bounds with the ResizeConstrained result for the
                            // original size against the power-of-two-rounded size.
                            image.textureBounds = new Rectangle(0, 0, (int)newSize.Width, (int)newSize.Height);
                        }                        

                        // Two mip levels, 32-bit ARGB, managed pool, linear filtering; a color key
                        // of 0 turns color keying off.
                        image.texture = TextureLoader.FromStream(image.device,
                            fs, image.textureBounds.Width, image.textureBounds.Height, 2, Usage.None, 
                            Format.A8R8G8B8, Pool.Managed, 
                            Filter.Linear, Filter.Linear, 0);
                    }
                }
                catch (Exception) { }

                // Any exception above is swallowed, leaving texture null, so isLoaded stays false
                // and no event fires.
                if (image.texture != null)
                {
                    image.isLoaded = true;

                    // Handlers run on the worker thread and receive null event arguments.
                    if (image.TextureLoaded != null)
                        image.TextureLoaded(image, null);
                }
            }
        }
    }
}
