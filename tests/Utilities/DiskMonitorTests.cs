/*
 * Tests for the utility classes. DiskMonitor must report a temporarily mounted volume as found and
 * then as removed after a device-change message. NetworkDrive is checked against the temp path and
 * against a path that doesn't exist. XmlSettings must survive a save and load, and
 * ImageTools.Resize must keep proportions. DiskMonitor raises its events on a worker thread, so
 * the test collects names under locks and waits on an AutoResetEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Velravan.Utilities;
using Velravan.Utilities.Net;
using Xunit;

namespace Tests.Utilities {
    public class DiskMonitorTests {
        [Fact]
        public void A_mounted_volume_is_found_and_then_removed_after_a_device_message() {
            List<string> found = new List<string>(), removed = new List<string>();
            AutoResetEvent seen = new AutoResetEvent(false);
            DiskMonitor dm = new DiskMonitor();
            // The events arrive off the test thread, so the lock guards the list and Set wakes the
            // waiting loop below.
            dm.DiskFound += (s, d) => { lock (found) found.Add(d.Name); seen.Set(); };
            dm.DiskRemoved += (s, d) => { lock (removed) removed.Add(d.Name); seen.Set(); };
            Thread.Sleep(500);                                 // the silent first pass
            // Only the message id is filled in. Feeding this message to PreFilterMessage is what
            // the test relies on to make the monitor look at the volumes again.
            Message msg = Message.Create(IntPtr.Zero, DiskMonitor.WM_DEVICECHANGE, IntPtr.Zero, IntPtr.Zero);
            string mnt = null;
            // Other tests mount volumes of their own meanwhile, so this waits for its own one.
            Func<List<string>, bool> reported = list => { while (seen.WaitOne(5000)) lock (list) if (list.Contains(mnt)) return true; return false; };
            using (Tests.Media.MountedRoot volume = new Tests.Media.MountedRoot()) {
                mnt = volume.Mount;
                // False means the filter does not consume the message, so it goes on through the
                // message loop.
                Assert.False(dm.PreFilterMessage(ref msg));
                Assert.True(reported(found));
            }
            // The using block has disposed the mounted volume, so the same message must now be
            // reported as a removal.
            dm.PreFilterMessage(ref msg);
            Assert.True(reported(removed));
            // The private worker thread is read by reflection so the test can check that it ends
            // after Dispose.
            Thread worker = (Thread)typeof(DiskMonitor).GetField("worker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dm);
            dm.Dispose();
            Assert.True(worker.Join(2000));                   // the waiting worker is woken and ends
        }

        [Fact]
        public void A_missing_share_is_offline_and_cannot_be_restored() {
            // A random name under the temp path, so the directory doesn't exist.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.True(NetworkDrive.IsNetworkDriveOnline(Path.GetTempPath(), 1000));
            Assert.False(NetworkDrive.IsNetworkDriveOnline(missing, 1000));
            Assert.Throws<IOException>(() => NetworkDrive.RestoreConnection(missing));
        }
    }

    public class XmlSettingsTests {
        public class Link { public string Directory; public string Title; }
        public class Options {
            public int Width;
            /// <summary>
            /// A get-only list that the test expects to be filled again on load.
            /// </summary>
            public List<Link> Links { get; } = new List<Link>();
        }

        [Fact]
        public void Settings_with_a_get_only_list_survive_a_round_trip_and_a_bad_file_throws() {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.xml");
            Options o = new Options { Width = 1280 };
            o.Links.Add(new Link { Directory = "/home", Title = "Home" });
            XmlSettings.saveXml(o, file);
            Options back = XmlSettings.loadXml<Options>(file);
            Assert.Equal(1280, back.Width);
            Assert.Equal("Home", Assert.Single(back.Links).Title);
            // Cut-off XML with unclosed elements, which loading must reject with an exception.
            File.WriteAllText(file, "<Options><Width>x");
            Assert.ThrowsAny<Exception>(() => XmlSettings.loadXml<Options>(file));
        }

        [Fact]
        public void Resize_keeps_proportions_within_the_box() {
            using (System.Drawing.Bitmap img = new System.Drawing.Bitmap(400, 200))
            using (System.Drawing.Image r = ImageTools.Resize(img, new System.Drawing.Size(100, 100), true, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic)) {
                // 400×200 scaled to fit 100×100 keeps its 2:1 shape: the factor is 0.25, which
                // gives 100×50.
                Assert.Equal(new System.Drawing.Size(100, 50), r.Size);
            }
        }
    }
}
