using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SharpMedia;
using SharpMedia.Input;
using SharpMedia.MDX;
using Tests.Media;
using Velravan.Media;
using Velravan.SimpleHUD;
using Xunit;
using App = SharpMedia.SharpMedia;

namespace Tests.SharpMediaApp {
    /// <summary>
    /// The program, started once for all its tests as Program.Main starts it after the settings:
    /// the window runs its message loop on a thread of its own, Init runs on the pool and is handed
    /// that thread. The catalogue is a scan of a root made for it.
    /// </summary>
    public class AppFixture : IDisposable {
        public readonly MountedRoot Media = new MountedRoot();
        public readonly MountedRoot Dvd = new MountedRoot();
        public readonly string SettingsDir;
        public MDXForm Form;
        public bool SettingsFound;

        public AppFixture() {
            File.WriteAllBytes(Media.File("tvshows/Mr. Robot/Season 1/Mr.Robot.S01E01.mkv"), new byte[50]);     // half a second
            Media.File("tvshows/Mr. Robot/Season 1/Mr.Robot.S01E02.mkv");
            Media.File("tvshows/Alpha/Alpha.S01E01.mkv");
            Media.File("tvshows/Zeta/Zeta.S01E01.mkv");
            Media.File("movies/Heat/cd1/heat.cd1.avi");                               // a tenth of a second
            File.WriteAllBytes(Media.File("movies/Heat/cd2/heat.cd2.avi"), new byte[6000]);     // a minute
            Media.File("movies/Heat/cd2/heat.cd2.mka");                                // a second sound track
            Disc("VTS_01_1.VOB", "VTS_01_2.VOB", "VTS_02_1.VOB");
            Process.Start("xorriso", "-as mkisofs -quiet -R -o \"" + Media.File("movies/Disc/disc.iso") + "\" \"" + Dvd.Source + "\"").WaitForExit();
            App.RootDirectory = Directory.CreateDirectory(Media.Source + "-app").FullName;
            SettingsDir = Path.Combine(App.RootDirectory, "settings");
            SettingsFound = App.LoadSettings(SettingsDir);
            Tests.Scrapers.WebStandIn.Ensure();
            string plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../SharpMedia/bin/Debug/net48/plugins");
            Directory.CreateDirectory(Path.Combine(App.RootDirectory, "plugins"));
            foreach (string dll in Directory.GetFiles(plugins, "*.dll")) File.Copy(dll, Path.Combine(App.RootDirectory, "plugins", Path.GetFileName(dll)));
            App.Settings.QuickLinks.Clear();
            App.Settings.QuickLinks.Add(new QuickLink(Media.Mount, "Media", "Library", "folder.png"));
            App.Settings.MountProgramPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/mount/mount-image"));
            App.Settings.MountDrive = Path.Combine(App.RootDirectory, "disc");
            App.Settings.MountProgramArguments = "\"{0}\" \"" + App.Settings.MountDrive + "\"";
            File.WriteAllText(Path.Combine(App.DataDirectory, "Stand-in TV Tuner.xml"),
                "<TVTuner><Channels><ChannelInfo><Channel>5</Channel><Name>One</Name></ChannelInfo><ChannelInfo><Channel>7</Channel><Name>Two</Name></ChannelInfo></Channels></TVTuner>");

            var db = new SQLiteTypedDBTestThing<TestData>(Path.Combine(App.DataDirectory, "media.db"));
            db.Connect();
            db.LoadData();
            VolumeScanner v = new VolumeScanner(db.Data) { MaxDepth = 2 };
            v.Scanners.Add(new TVScanner("tvshows"));
            v.Scanners.Add(new MovieScanner("movies"));
            ManualResetEvent scanned = new ManualResetEvent(false);
            v.ScanComplete += delegate { scanned.Set(); };
            v.RefreshVolumes();
            v.Scan(Media.Mount);
            scanned.WaitOne(20000);
            db.Data.AcceptChanges();
            db.Commit(db.Data.LastChanges);
            db.CloseConnection();

            Thread ui = new Thread(() => {
                Form = new MDXForm(new Size(1280, 720));
                App.renderer = new MDXRenderer(Form) { ImageRoot = Path.Combine(App.RootDirectory, "images"), FontRootDir = Path.Combine(App.RootDirectory, "fonts"), GarbageCollectionInterval = new TimeSpan(0, 4, 30) };
                App.Engine = Form;
                Form.Renderer = (MDXRenderer)App.renderer;
                Form.DoUpdate += delegate { App.Update(); };
                Form.Render += delegate { App.Render(); };
                Form.Shown += delegate { Util.RunAsync<Thread>(App.Init, Thread.CurrentThread); };
                new FormInputController(Path.Combine(App.DataDirectory, "input.xml"), Form).FireCommand += App.HandleInput;
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(Until(() => { try { return App.CurrentPage != null; } catch (NullReferenceException) { return false; } }, 20));     // pages come with Init
        }

        /// <summary>
        /// Keys pressed one after the other, each once the page it goes to is shown and settled.
        /// </summary>
        public void Keys(params Keys[] keys) {
            foreach (Keys k in keys) { Press(k); Thread.Sleep(300); }
        }

        /// <summary>
        /// Opens the grid of a main menu category (0 the first) and selects a title by typing its
        /// first letter.
        /// </summary>
        public void Pick(int category, Keys letter) {
            for (int i = 0; i < category; i++) Press(System.Windows.Forms.Keys.Right);
            Keys(System.Windows.Forms.Keys.Return);
            Press(letter, char.ToLower((char)letter));
            Thread.Sleep(800);                                       // the typing window closes
        }

        /// <summary>
        /// Back to the main menu.
        /// </summary>
        public void Home() {
            for (int i = 0; i < 10 && !(App.CurrentPage is global::SharpMedia.Pages.MainMenuPage); i++) {
                // the file browser leaves from its quick links
                if (App.CurrentPage is global::SharpMedia.Pages.FileBrowserPage) Press(System.Windows.Forms.Keys.Left);
                Press(System.Windows.Forms.Keys.Back);
                Thread.Sleep(200);
            }
            Assert.IsType<global::SharpMedia.Pages.MainMenuPage>(App.CurrentPage);
            Keys(System.Windows.Forms.Keys.Left, System.Windows.Forms.Keys.Left, System.Windows.Forms.Keys.Left, System.Windows.Forms.Keys.Left, System.Windows.Forms.Keys.Left);     // the first category
        }

        public static string[] Labels(HUDContainerSimple c) {
            return All<HUDLabel>(c).Select(l => l.Text).ToArray();
        }

        /// <summary>
        /// A DVD's folder on the disc volume: one title a VTS_nn_0.IFO, one chapter a VOB of a minute.
        /// </summary>
        void Disc(params string[] vobs) {
            Dvd.File("VIDEO_TS/VIDEO_TS.IFO");
            foreach (string vob in vobs) {
                Dvd.File("VIDEO_TS/" + vob.Substring(0, 7) + "0.IFO");
                File.WriteAllBytes(Dvd.File("VIDEO_TS/" + vob), new byte[6000]);
            }
        }

        public static bool Until(Func<bool> condition, int seconds = 5) {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end) Thread.Sleep(20);
            return condition();
        }

        /// <summary>
        /// A key pressed in the window, with the character it types.
        /// </summary>
        public void Press(Keys key, char typed = '\0') {
            Form.Invoke((MethodInvoker)delegate {
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, new object[] { new KeyEventArgs(key) });
                if (typed != '\0') typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, new object[] { new KeyPressEventArgs(typed) });
            });
            Thread.Sleep(50);
        }

        /// <summary>
        /// The video of the page that is shown.
        /// </summary>
        public static HUDVideo2 Video() {
            return All<HUDVideo2>(App.CurrentPage).FirstOrDefault();
        }

        /// <summary>
        /// The player of a kind that the renderer made for a video being shown.
        /// </summary>
        public static T Player<T>() where T : global::Velravan.DShowPlayer.Player {
            var videos = (System.Collections.IDictionary)typeof(MDXRenderer).GetField("videos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.renderer);
            lock (videos.SyncRoot)
                foreach (MDXVideo v in videos.Values)
                    if (v.Player is T && v.Player.State != global::Velravan.DShowPlayer.PlayerState.Disposed) return (T)v.Player;
            return null;
        }

        /// <summary>
        /// A left click on the middle of a control.
        /// </summary>
        public void Click(HUDControl c) {
            RectangleS r = c.AbsoluteBounds;
            PointS p = new PointS(r.X + r.Width / 2, r.Y + r.Height / 2);
            Form.Invoke((MethodInvoker)delegate {
                App.MouseDown(p, HUDControl.MouseButtons.Left);
                App.MouseUp(p, HUDControl.MouseButtons.Left);
            });
            Thread.Sleep(300);
        }

        /// <summary>
        /// Every control of a kind under a container.
        /// </summary>
        public static IEnumerable<T> All<T>(HUDContainerSimple c) where T : HUDControl {
            foreach (HUDControl child in (IEnumerable<HUDControl>)c) {
                if (child is T) yield return (T)child;
                if (child is HUDContainerSimple)
                    foreach (T t in All<T>((HUDContainerSimple)child)) yield return t;
            }
        }

        public void Dispose() {
            Form.Invoke((MethodInvoker)Form.Close);
            if (File.Exists("/proc/mounts") && File.ReadAllText("/proc/mounts").Contains(App.Settings.MountDrive)) Process.Start("fusermount", "-u " + App.Settings.MountDrive).WaitForExit();
            Media.Dispose();
            Dvd.Dispose();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
