/*
 * Exercises FilePlayer through a PlayerWindow, a form whose WndProc passes each message to the
 * player, and a NullAllocator that stands in for the video surface allocator. The first test loads
 * a generated file and checks the duration and the single audio track. It then checks that the
 * position freezes while paused, and tries an absolute seek, a relative seek and playing to the
 * end, which pauses the player. It also checks the order of the StateChanged events and the
 * Disposed state. The second test checks that a missing file throws and leaves the player
 * NotLoaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using Velravan.DShowPlayer;
using Xunit;

namespace Tests.DShowPlayer {
    /// <summary>
    /// A window that hands its messages to a player, as the program's window does.
    /// </summary>
    public class PlayerWindow : Form {
        public Player Player;

        /// <summary>
        /// The player sees each message before the form's own handling does; with no player set,
        /// messages go straight to the base class.
        /// </summary>
        protected override void WndProc(ref Message m) {
            if (Player != null) Player.PreFilterMessage(ref m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Runs the window's messages until the condition holds or five seconds pass.
        /// </summary>
        public bool Until(Func<bool> condition) {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < end) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }
    }

    /// <summary>
    /// Every method reports success (0) and GetSurface returns a null pointer, so Load gets an
    /// allocator that creates nothing.
    /// </summary>
    public class NullAllocator : IVMRSurfaceAllocator9 {
        public int InitializeDevice(IntPtr dwUserID, ref VMR9AllocationInfo lpAllocInfo, ref int lpNumBuffers) { return 0; }
        public int TerminateDevice(IntPtr dwID) { return 0; }
        public int GetSurface(IntPtr dwUserID, int SurfaceIndex, int SurfaceFlags, out IntPtr lplpSurface) { lplpSurface = IntPtr.Zero; return 0; }
        public int AdviseNotify(IVMRSurfaceAllocatorNotify9 lpIVMRSurfAllocNotify) { return 0; }
    }

    public class FilePlayerTests {
        /// <summary>
        /// Writes the given number of zero bytes as movie.avi in a new, uniquely named temp folder,
        /// and returns its path. Each sidecar suffix adds an empty file beside it, so ".srt" gives
        /// movie.srt.
        /// </summary>
        public static string MediaFile(int bytes, params string[] sidecars) {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"))).FullName;
            string file = Path.Combine(dir, "movie.avi");
            File.WriteAllBytes(file, new byte[bytes]);
            foreach (string s in sidecars) File.WriteAllText(Path.Combine(dir, "movie" + s), "");
            return file;
        }

        [Fact]
        public void A_file_loads_plays_pauses_seeks_and_ends() {
            string file = MediaFile(50);                         // half a second
            using (PlayerWindow w = new PlayerWindow()) {
                FilePlayer p = new FilePlayer(file);
                w.Player = p;
                List<PlayerState> states = new List<PlayerState>();
                p.StateChanged += (s, e) => states.Add(e.NewState);
                p.Load(w, new NullAllocator());
                Assert.Equal(TimeSpan.FromMilliseconds(500), p.Duration);
                Assert.Equal("Audio", Assert.Single(p.AudioTracks).Value);
                p.Play();
                Thread.Sleep(100);
                p.Pause();
                TimeSpan paused = p.Position;
                Assert.True(paused > TimeSpan.Zero);
                Thread.Sleep(100);
                Assert.Equal(paused, p.Position);
                // True makes the seek absolute, so the position becomes exactly 300 ms.
                p.Seek(TimeSpan.FromMilliseconds(300).Ticks, true);
                Assert.Equal(TimeSpan.FromMilliseconds(300), p.Position);
                // False makes the seek relative to the current position: 300 ms - 100 ms = 200 ms.
                p.Seek(TimeSpan.FromMilliseconds(-100).Ticks, false);
                Assert.Equal(TimeSpan.FromMilliseconds(200), p.Position);
                p.Play();
                Assert.True(w.Until(() => p.State == PlayerState.Paused));     // the end of the stream pauses it
                Assert.Equal(p.Duration, p.Position);
                // Load gives Loaded, each Play gives Playing, and both the Pause call and the end
                // of the stream give Paused; the seeks add no state change.
                Assert.Equal(new[] { PlayerState.Loaded, PlayerState.Playing, PlayerState.Paused, PlayerState.Playing, PlayerState.Paused }, states.ToArray());
                p.Dispose();
                Assert.Equal(PlayerState.Disposed, p.State);
            }
        }

        [Fact]
        public void A_missing_file_does_not_load() {
            using (PlayerWindow w = new PlayerWindow()) {
                // A fresh Guid as the name makes sure no such file exists.
                FilePlayer p = new FilePlayer(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi"));
                Assert.Throws<FileNotFoundException>(() => p.Load(w, new NullAllocator()));
                Assert.Equal(PlayerState.NotLoaded, p.State);
            }
        }
    }
}
