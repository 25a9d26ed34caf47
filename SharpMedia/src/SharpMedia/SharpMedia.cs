/*
 * Wires the media front end together in one static hub. LoadSettings must run before Init, which
 * opens the SQLite database, loads scraper plugins, builds the caches and scanners, and builds the
 * HUD tree starting at the main menu. The host then forwards mouse, keyboard, Update and Render
 * calls, and each of these returns early until Init has finished. Background work coordinates with
 * the update thread through an InterfaceLock: Update turns a pending request into a lock and shows
 * it on the overlay, and on unlock it raises MediaChanged while the changes are committed
 * asynchronously. Closing commits what is left and saves the scraper cache and the settings.
 */
using System;
using System.IO;
using Velravan.Utilities;
using Velravan.SimpleHUD;
using System.Drawing;
using Velravan.Media;
using System.Threading;
using SharpMedia.Controls;
using SharpMedia.Pages;
using Velravan.DShowPlayer;
using System.Reflection;
using System.Diagnostics;
using Velravan.WebScraper;

namespace SharpMedia
{
    public static class SharpMedia
    {
        /// <summary>
        /// This flag is set only as the last step of Init.
        /// </summary>
        private static bool Initialized = false;

        private static InterfaceLock iLock = new InterfaceLock();
        private static object initObject = new object();
        /// <summary>
        /// Records whether Update has already reacted to the lock, so that the lock and unlock
        /// transitions each reach the overlay once.
        /// </summary>
        private static bool isUpdateLocked = false;

        private static HUDEngine hud;
        private static HUDPageHandler pages;
        private static OverlayPage2 overlay;
        /// <summary>
        /// The renderer must be assigned before Init, which builds the HUDEngine from it and reads
        /// its canvas size.
        /// </summary>
        public static HUDRenderer renderer;
        /// <summary>
        /// LoadSettings fills this, and Init reads Settings.Scrapers, so LoadSettings must come
        /// first.
        /// </summary>
        public static Settings Settings;
        public static VolumeScanner Volumes;

        public static HUDLabel DebugLabel { get; private set; }

        public static string RootDirectory { get; set; }
        /// <summary>
        /// Derived from RootDirectory, so RootDirectory must be set before LoadSettings or Init is
        /// called.
        /// </summary>
        public static string DataDirectory { get { return Path.Combine(RootDirectory, "data"); } }

        public static Engine Engine { get; set; }

        public static HUDPage CurrentPage { get { return pages.CurrentPage; } }

        public static ImageCache ImageCache { get; private set; }
        public static ScraperFileCache ScraperCache { get; private set; }

        public static ScraperHandler ScraperHandler { get; private set; }

        public static ExecutionQueue JobQueue { get; set; }

        public static SQLiteTypedDBTestThing<TestData> Database { get; private set; }

        /// <summary>
        /// The settings.xml that is loaded at start and saved at close.
        /// </summary>
        public static string SettingsFile { get; private set; }

        /// <summary>
        /// Loads settings.xml from the folder; false when there was none to load.
        /// </summary>
        public static bool LoadSettings(string settingsDirectory)
        {
            // The data folder is created here because Init later opens media.db and the cache
            // folder inside it.
            if (!Directory.Exists(DataDirectory))
                Directory.CreateDirectory(DataDirectory);

            // Raises the pool minimum so that up to five worker and five I/O threads start on
            // demand, without the pool's usual injection delay.
            ThreadPool.SetMinThreads(5, 5);

            SettingsFile = Path.Combine(settingsDirectory, "settings.xml");
            // The path is kept so that Closing saves the settings back to the same file.
            return Settings.TryLoadSettings(SettingsFile, out Settings);
        }

        /// <summary>
        /// One time initialization.
        /// </summary>
        public static void Init(Thread formThread)
        {
            // The lock together with the flag makes a second or concurrent call wait and then
            // return, so the setup runs only once.
            lock (initObject)
            {
                if (Initialized)
                    return;

                // initialize error handling
                ErrorHandling.Initialize(Path.Combine(RootDirectory, "errors.log"));

                // Subscribed before any background work starts, so every unlock leads to a commit
                // of the pending changes.
                iLock.Unlocked += new EventHandler(iLock_Unlocked);

                Database = new SQLiteTypedDBTestThing<TestData>(Path.Combine(DataDirectory, "media.db"));

                // Database.Data must be loaded before the scanner and the lock handlers below use
                // it.
                Database.Connect();
                Database.LoadData();

                DVDPlayer.BookMarkFile = Path.Combine(DataDirectory, "DVDBookmarks.bmk");

                if (Directory.Exists(Path.Combine(RootDirectory, "plugins")))
                    LoadScraperPlugins(Path.Combine(RootDirectory, "plugins"));

                // The thread that calls Update, since WaitForLock compares against this thread to
                // decide whether to take the lock itself.
                updateThread = formThread;

                JobQueue = new ExecutionQueue();

                ImageCache = new ImageCache(Path.Combine(DataDirectory, "cache"));

                // Both caches share the one cache folder.
                ScraperCache = new ScraperFileCache(Path.Combine(DataDirectory, "cache"));

                ScraperHandler = new ScraperHandler(Settings.Scrapers.ToArray());
                ScraperHandler.ScrapeComplete += new EventHandler<ScraperHandler.ScraperStatusArgs>(ScraperHandler_ScrapeComplete);

                // Both caches are handed over here; ScrapeComplete later passes each of them back
                // to Distribute by title.
                Volumes = new VolumeScanner(Database.Data, new FileCache[] { ImageCache, ScraperCache });
                Volumes.MaxDepth = 2;

                // initialize scanners

                Volumes.Scanners.Add(new TVScanner("tvshows") { SortSeasons = false });
                Volumes.Scanners.Add(new AnimeScanner("anime"));
                Volumes.Scanners.Add(new MovieScanner("movies"));

                Volumes.RefreshVolumes();

                ScraperCache.LoadCompleteCache(Path.Combine(DataDirectory, "scrapercache.bin"));

                hud = new HUDEngine(renderer);
                // The label is always added, but it is invisible (alpha 0) unless a debugger is
                // attached.
                DebugLabel = new HUDLabel("", "tahoma14b")
                {
                    Size = new SizeS(hud.Size.Width, 20),
                    Anchor = Anchor.Left | Anchor.Bottom | Anchor.Right,
                    Alpha = Debugger.IsAttached ? 255 : 0
                };

                pages = new HUDPageHandler()
                {
                    Size = hud.Size,
                    Anchor = Anchor.All
                };

                overlay = new OverlayPage2() { Alpha = 255, Size = hud.Size };

                hud.Add(new HUDImage("blank-background.jpg") { ConstrainProportions = false, Anchor = Anchor.All, FadeOnLoad = true, Size = hud.Size });

                var mainPage = new MainMenuPage(overlay) { Alpha = 255 };
                // Navigate brackets the change with Engine.Wait and Resume, so Engine must already
                // be set. The main page becomes index 0 before pages joins the HUD.
                Navigate(mainPage);

                hud.Add(pages);
                hud.Add(overlay);

                hud.Add(DebugLabel);

                // Render repeats this resize on every frame, so a change in window size is picked
                // up.
                hud.Size = renderer.GetCanvasSize();

                Initialized = true;
            }
        }

        /// <summary>
        /// Holds bit flags for the buttons that are currently held down.
        /// </summary>
        public static HUDControl.MouseButtons PressedMouseButtons { get; private set; }

        public static void MouseUp(PointS location, HUDControl.MouseButtons buttons)
        {
            if (!Initialized)
                return;

            // Clears only the released bits: with Left and Right held, releasing Left leaves Right
            // set.
            PressedMouseButtons &= ~buttons;

            pages.MouseUp(location, buttons);
        }

        public static void MouseDown(PointS location, HUDControl.MouseButtons buttons)
        {
            if (!Initialized)
                return;

            PressedMouseButtons |= buttons;

            pages.MouseDown(location, buttons);
        }

        /// <summary>
        /// Accepts the changes on the thread that raises the event, then commits LastChanges on
        /// another thread through CommitDatabase, which takes the data lock.
        /// </summary>
        static void iLock_Unlocked(object sender, EventArgs e)
        {
            Database.Data.AcceptChanges();

            Util.RunAsync(new Action<TestData>(CommitDatabase), Database.Data.LastChanges);
        }

        /// <summary>
        /// The image download runs without the interface lock; only saving the scrape result takes
        /// the interface lock and the data lock.
        /// </summary>
        private static void ScraperHandler_ScrapeComplete(object sender, ScraperHandler.ScraperStatusArgs e)
        {
            // save image
            if (!ImageCache.Contains(e.Result.Title) && !string.IsNullOrEmpty(e.Result.Result.ImageUrl))
            {
                string img;

                if (e.Result.Scraper.TryDownloadImage(e.Result.Result.ImageUrl, out img))
                {
                    ImageCache.Save(e.Result.Title, img);
                    // Once the image is saved into the cache, the downloaded file is deleted.
                    File.Delete(img);

                    Volumes.Distribute(e.Result.Title, ImageCache, false);
                }
            }

            // This calls iLock directly, so this worker never locks the interface itself; Update
            // on the update thread grants the lock.
            iLock.WaitForLock();

            lock (Database.Data.LockObject)
                ScraperCache.Save(e.Result.Title, e.Result.Result);

            iLock.WorkDone();

            // Distribution from the scraper cache happens after WorkDone, outside the lock.
            Volumes.Distribute(e.Result.Title, ScraperCache, true);
        }

        public static void Render()
        {
            if (!Initialized)
                return;

            renderer.BeginDraw();

            hud.Size = renderer.GetCanvasSize();
            hud.PaintContainer(255, hud.Bounds, hud.Bounds, hud);

            renderer.EndDraw();
        }

        public static void Closing()
        {
            // Unlike the asynchronous commit after an unlock, this one runs synchronously under
            // the data lock, before the program exits.
            lock (Database.Data.LockObject)
            {
                Database.Data.AcceptChanges();
                Database.Commit(Database.Data.LastChanges);
            }

            ScraperCache.SaveCompleteCache(Path.Combine(DataDirectory, "scrapercache.bin"));

            Settings.WindowedMode = Engine.Windowed;

            // The window size is stored only in windowed mode, so a full-screen size does not
            // overwrite the saved window size.
            if (Settings.WindowedMode == WindowMode.Windowed)
                Settings.WindowSize = Engine.WindowSize;

            XmlSettings.saveXml(Settings, SettingsFile);
        }

        #region Page Handling

        /// <summary>
        /// A command from the keyboard goes to the page that is shown.
        /// </summary>
        public static void HandleInput(object sender, CommandEventArgs e)
        {
            // After Init, CurrentPage is the main menu or a page navigated to later.
            if (Initialized)
                CurrentPage.Command(e.Command, e.Tag);
        }

        public static void Navigate(HUDPage page)
        {
            Engine.Wait();
            pages.Navigate(page);
            Engine.Resume();
        }

        public static void Back()
        {
            Engine.Wait();
            pages.Back();
            Engine.Resume();
        }

        #endregion

        #region Interface Locking

        /// <summary>
        /// True only once Update has seen the lock; a lock that was requested but not yet picked up
        /// by Update still reads as unlocked.
        /// </summary>
        public static bool UpdateLock { get { return iLock.IsLocked && isUpdateLocked; } }

        public static object UpdateLockObject { get { return iLock.lockObject; } }

        /// <summary>
        /// A worker waits for Update to grant the lock. Update runs on updateThread, though, so a
        /// call from that same thread locks directly instead of waiting for itself.
        /// </summary>
        public static void WaitForLock()
        {
            // if running on update thread lock ui
            if (Thread.CurrentThread == updateThread)
            {
                iLock.Lock();
            }

            iLock.WaitForLock();
        }

        /// <summary>
        /// Must pair with a preceding WaitForLock to release the interface again.
        /// </summary>
        public static void WorkDone()
        {
            iLock.WorkDone();
        }

        /// <summary>
        /// Set in Init from the thread that the host passes in.
        /// </summary>
        private static Thread updateThread;

        #endregion

        /// <summary>
        /// Raised with Database.Data.LastChanges after an unlock, or with null from
        /// NotifyMediaChanges.
        /// </summary>
        public static event Action<TestData> MediaChanged;

        public static void Update()
        {
            if (!Initialized)
                return;

            TimeSpan elapsed = Engine.TimeElapsed;

            // This is the same object that CanUseDatabase locks through UpdateLockObject, so its
            // check sees a consistent pair of flags.
            lock (iLock.lockObject)
            {
                // if somebody is waiting for lock, instantly lock
                if (iLock.WaitingForLock && !iLock.IsLocked)
                    iLock.Lock();

                // Lock transition: the overlay is told once and isUpdateLocked stays set until the
                // lock is released.
                if (iLock.IsLocked && !isUpdateLocked)
                {
                    isUpdateLocked = true;

                    overlay.InterfaceLocked();
                }

                // Unlock transition: the overlay is restored, and subscribers get the changes that
                // the Unlocked handler has just accepted.
                if (isUpdateLocked && !iLock.IsLocked)
                {
                    isUpdateLocked = false;

                    overlay.InterfaceUnlocked();

                    if (MediaChanged != null)
                        MediaChanged(Database.Data.LastChanges);
                }
            }

            PointS mPos = Engine.MousePosition;
            // The casts truncate, so a mouse position of (10.7, 20.2) becomes (10, 20).
            Point mousePoint = new Point((int)mPos.X, (int)Engine.MousePosition.Y);
            hud.UpdateMousePosition(new PointS(mousePoint.X, mousePoint.Y));
            hud.Update(elapsed);

            // Queued jobs run on the update thread after the HUD has been updated.
            JobQueue.ExecuteQueue();
        }

        /// <summary>
        /// Runs on a worker thread that Util.RunAsync starts from the Unlocked handler.
        /// </summary>
        static void CommitDatabase(TestData changes)
        {
            lock (Database.Data.LockObject)
            {
                Database.Commit(changes);
            }
        }
        /// <summary>
        /// Callers check this before they change media data. While the interface is update-locked,
        /// it shows the overlay warning and returns false.
        /// </summary>
        public static bool CanUseDatabase
        {
            get
            {
                lock (SharpMedia.UpdateLockObject)
                    if (!SharpMedia.UpdateLock)
                        return true;
                    else
                    {
                        overlay.ShowLockedWarning();
                        return false;
                    }
            }
        }

        public static void NotifyMediaChanges()
        {
            if (MediaChanged != null)
                MediaChanged(null);
        }

        private static void LoadScraperPlugins(string pluginDir)
        {
            // Every .dll in the folder is loaded. A file that cannot be loaded as an assembly
            // throws out of Init before Initialized is set.
            foreach (string file in Directory.GetFiles(pluginDir, "*.dll"))
            {
                var asm = Assembly.LoadFile(Path.GetFullPath(file));
                Scraper.LoadPluginAssembly(asm);
            }
        }
    }
}
