/*
 * Tests the media catalogue: scanning volumes into TestData, saving it to SQLite and reading it
 * back, moving posters into the image cache, and parsing file names. MountedRoot makes a temp src
 * folder and bind-mounts it on a sibling mnt folder (this needs root), so the scanner sees a
 * volume of its own; test files are written through the mount. Scan refreshes the volumes, scans
 * one root, waits for ScanComplete and accepts the changes. The main test then commits, reopens
 * the database and compares the data. Finally it deletes files and rescans a fresh scanner to
 * check that they leave the catalogue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Velravan.Media;
using Xunit;

namespace Tests.Media {
    /// <summary>
    /// A media root of its own on a bind mount, so it is a volume the scanner finds.
    /// </summary>
    public sealed class MountedRoot : IDisposable {
        public readonly string Source, Mount;

        public MountedRoot() {
            // Deep enough that a search of "/" does not find the source as a root of its own
            string dir = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N"));
            Source = Directory.CreateDirectory(Path.Combine(dir, "src")).FullName;
            Mount = Directory.CreateDirectory(Path.Combine(dir, "mnt")).FullName;
            // Run asserts exit code 0, so without root the constructor fails the test, naming the
            // command.
            Run("mount", "--bind " + Source + " " + Mount);
        }

        /// <summary>
        /// Creates any missing parent folders and writes a one-character file through the mount.
        /// Returns the full path under Mount.
        /// </summary>
        public string File(string relative) {
            string path = Path.Combine(Mount, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, "x");
            return path;
        }

        public static void Run(string cmd, string args) {
            using (Process p = Process.Start(new ProcessStartInfo(cmd, args) { UseShellExecute = false })) {
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, cmd + " " + args + " needs root");
            }
        }

        /// <summary>
        /// Unmounting first leaves mnt a plain empty folder, so deleting their shared parent
        /// removes src, mnt and also the src-data folder that the main test creates beside them.
        /// </summary>
        public void Dispose() {
            Run("umount", Mount);
            Directory.Delete(Path.GetDirectoryName(Source), true);
        }
    }

    public class VolumeScannerTests {
        /// <summary>
        /// The three type scanners are keyed by the folder names "tvshows", "anime" and "movies",
        /// which are the folders the main test fills. The optional caches go straight to the
        /// VolumeScanner.
        /// </summary>
        static VolumeScanner Scanner(TestData data, params FileCache[] caches) {
            VolumeScanner v = new VolumeScanner(data, caches) { MaxDepth = 2 };
            v.Scanners.Add(new TVScanner("tvshows") { SortSeasons = false });
            v.Scanners.Add(new AnimeScanner("anime"));
            v.Scanners.Add(new MovieScanner("movies"));
            return v;
        }

        /// <summary>
        /// One scan as SharpMedia runs it: the changes are accepted when it completes.
        /// </summary>
        static void Scan(VolumeScanner v, TestData data, string root) {
            // The handler is attached before Scan starts, so the completion cannot be missed. It
            // is detached afterwards, so later scans by the same scanner do not reach this event.
            // The wait is capped at 20 seconds.
            ManualResetEvent done = new ManualResetEvent(false);
            EventHandler h = (s, e) => done.Set();
            v.ScanComplete += h;
            v.RefreshVolumes();
            v.Scan(root);
            Assert.True(done.WaitOne(20000));
            v.ScanComplete -= h;
            data.AcceptChanges();
        }

        [Fact]
        public void A_scan_fills_the_catalogue_which_survives_the_database_and_forgets_removed_files() {
            using (MountedRoot r = new MountedRoot()) {
                // Expected file paths are relative to the root and use the platform's separator.
                string sep = Path.DirectorySeparatorChar.ToString();
                r.File("tvshows/Mr. Robot/Season 1/Mr.Robot.S01E02.mkv");
                // A lower-case "1x03" name in the same show folder joins the S01E02 file, giving
                // episodes 1x2 and 1x3 of one title.
                r.File("tvshows/Mr. Robot/Season 1/mr.robot.1x03.avi");
                r.File("anime/Haibane Renmei/[Grp] Haibane Renmei - 03 [ABCD1234].mkv");
                // The path of the second part is kept so that it can be deleted before the rescan.
                string part2 = r.File("movies/Heat/cd2/heat.cd2.avi");
                r.File("movies/Heat/cd1/heat.cd1.avi");
                using (Bitmap b = new Bitmap(4, 4)) { b.Save(Path.Combine(r.Mount, "movies/Heat/poster.png")); b.Save(Path.Combine(r.Mount, "tvshows/Mr. Robot/folder.png")); }

                // src-data sits beside src rather than under the mount, so the scan never sees the
                // database or the cache.
                string dataDir = Directory.CreateDirectory(r.Source + "-data").FullName;
                var db = new SQLiteTypedDBTestThing<TestData>(Path.Combine(dataDir, "media.db"));
                db.Connect();
                db.LoadData();
                ImageCache images = new ImageCache(Path.Combine(dataDir, "cache"));
                VolumeScanner v = Scanner(db.Data, images);
                Scan(v, db.Data, r.Mount);

                // The bind mount is reported as an online volume whose path is the mount itself.
                Assert.Contains(v.OnlineVolumes, o => o.Volume == r.Mount && o.Path == r.Mount);
                var titles = db.Data.Titles.OrderBy(t => t.Name).Select(t => t.Type + ":" + t.Name).ToArray();
                Assert.Equal(new[] { "anime:Haibane Renmei", "movies:Heat", "tvshows:Mr. Robot" }, titles);
                var robot = db.Data.Titles.Single(t => t.Name == "Mr. Robot");
                Assert.Equal(new[] { "1x2", "1x3" }, robot.GetEpisodesRows().Select(e => e.Season + "x" + e.Episode).OrderBy(x => x).ToArray());
                Assert.All(robot.GetEpisodesRows(), e => Assert.Single(e.GetEpisodeFilesRows()));
                var haibane = db.Data.Titles.Single(t => t.Type == "anime").GetEpisodesRows().Single();
                // A fansub name carries no season, so its episode is stored with season 0: "- 03"
                // becomes 0x3.
                Assert.Equal("0x3", haibane.Season + "x" + haibane.Episode);
                var heat = db.Data.Titles.Single(t => t.Name == "Heat");
                // The two cd folders make one movie title with two files and no episode rows.
                Assert.Equal(new[] { "movies" + sep + "Heat" + sep + "cd1" + sep + "heat.cd1.avi", "movies" + sep + "Heat" + sep + "cd2" + sep + "heat.cd2.avi" },
                    heat.GetFilesRows().Select(f => f.Path).OrderBy(p => p).ToArray());
                Assert.Empty(heat.GetEpisodesRows());

                // The posters go from the show folders to the cache, under the whole title name
                v.Distribute();
                Assert.True(images.Contains(heat));
                Assert.Equal(Path.Combine(dataDir, "cache", "tvshows", "Mr. Robot.png"), images.TryGetImagePath(robot, null));
                // The lower-case name "mr. robot" still finds the "Mr. Robot" folder from a file
                // two levels below it.
                Assert.Equal(Path.Combine(r.Mount, "tvshows", "Mr. Robot"), v.GetShowPath("mr. robot", Path.Combine(r.Mount, "tvshows", "Mr. Robot", "Season 1", "a.mkv")));

                // Commit returns true on success. A second instance then loads the same file, to
                // show the rows came from the database.
                Assert.True(db.Commit(db.Data.LastChanges));
                db.CloseConnection();
                var again = new SQLiteTypedDBTestThing<TestData>(Path.Combine(dataDir, "media.db"));
                again.Connect();
                again.LoadData();
                Assert.Equal(titles, again.Data.Titles.OrderBy(t => t.Name).Select(t => t.Type + ":" + t.Name).ToArray());
                Assert.Equal(db.Data.Files.Rows.Count, again.Data.Files.Rows.Count);
                Assert.Equal(db.Data.EpisodeFiles.Rows.Count, again.Data.EpisodeFiles.Rows.Count);
                Assert.Equal(2, again.Data.Titles.Single(t => t.Name == "Mr. Robot").GetEpisodesRows().Length);

                // Files that are gone leave the catalogue, and a title with none left goes too
                File.Delete(part2);
                File.Delete(Path.Combine(r.Mount, "anime/Haibane Renmei/[Grp] Haibane Renmei - 03 [ABCD1234].mkv"));
                // This second scanner is given no caches and scans the reloaded data.
                VolumeScanner v2 = Scanner(again.Data);
                Scan(v2, again.Data, r.Mount);
                // Haibane Renmei goes because its only file was deleted; Heat stays with the one
                // part that is left.
                Assert.Equal(new[] { "Heat", "Mr. Robot" }, again.Data.Titles.Select(t => t.Name).OrderBy(n => n).ToArray());
                Assert.Single(again.Data.Titles.Single(t => t.Name == "Heat").GetFilesRows());
                Assert.True(again.Commit(again.Data.LastChanges));
                again.CloseConnection();
            }
        }

        [Fact]
        public void A_folder_with_a_type_folder_or_a_mediadir_file_is_a_root_within_the_depth() {
            // Movies sits two levels below top (top/a/b/Movies), and its capital M still counts as
            // a type folder.
            string top = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "roots-" + Guid.NewGuid().ToString("N"))).FullName;
            VolumeScanner v = Scanner(new TestData());
            v.MaxDepth = 1;
            Directory.CreateDirectory(Path.Combine(top, "a", "b", "Movies"));
            // With a depth of 1 the search does not reach a/b, so no root is found; with 2 it is,
            // even though MaxDepth is 1.
            Assert.Null(v.FindMediaRoot(top, 1));
            Assert.Equal(Path.Combine(top, "a", "b"), v.FindMediaRoot(top, 2));
            // A .mediadir file makes its own folder a root, found at depth 1 without any type
            // folder.
            File.WriteAllText(Path.Combine(top, "a", ".mediadir"), "");
            Assert.Equal(Path.Combine(top, "a"), v.FindMediaRoot(top, 1));
            Directory.Delete(top, true);
        }
    }

    public class NameParsingTests {
        static VideoData TV(string name) { VideoData v = new VideoData(); VideoData.ParseTVShowFilename(v, name); return v; }
        static VideoData Anime(string name) { VideoData v = new VideoData(); VideoData.ParseAnimeFilename(v, name); return v; }

        [Fact]
        public void Episode_numbers_come_from_tv_and_fansub_names() {
            // Fmt prints season, episode and last episode. A single episode has the same first and
            // last number, so S01E02 gives "1 2 2".
            Assert.Equal("1 2 2", Fmt(TV("Show.S01E02.720p.mkv")));
            Assert.Equal("1 2 2", Fmt(TV("show 1x02.avi")));
            // A range such as e03-04 keeps the first episode in episode and the second in
            // lastepisode: "1 3 4".
            Assert.Equal("1 3 4", Fmt(TV("show.s01e03-04.mkv")));
            // Spelled-out "Season 2 Episode 5" is not recognised, so the episode stays 0.
            Assert.Equal(0, TV("Show Season 2 Episode 5.avi").episode);
            Assert.Equal(3, Anime("[Grp] Title - 03 [ABCD1234].mkv").episode);
            VideoData range = Anime("[Grp] Title - 01-02 [ABCD1234].mkv");
            Assert.Equal("1-2", range.episode + "-" + range.lastepisode);
            range = Anime("[Grp] Title - 1-12 [ABCD1234].mkv");
            Assert.Equal("1-12", range.episode + "-" + range.lastepisode);
            // A version suffix such as v2 is dropped, leaving episode 5.
            Assert.Equal(5, Anime("[Grp] Title - 05v2 [ABCD1234].mkv").episode);
        }

        static string Fmt(VideoData v) { return v.season + " " + v.episode + " " + v.lastepisode; }

        [Fact]
        public void File_types_follow_the_extension_whatever_its_case() {
            // The extension decides the type whatever its case, so .MKV counts as video. A name
            // with no extension gives Unknown.
            Assert.Equal(MediaUtil.FileType.Video, MediaUtil.GetFiletype("/a/b.MKV"));
            Assert.Equal(MediaUtil.FileType.Iso, MediaUtil.GetFiletype("/a/b.iso"));
            Assert.Equal(MediaUtil.FileType.Music, MediaUtil.GetFiletype("/a/b.mp3"));
            Assert.Equal(MediaUtil.FileType.Unknown, MediaUtil.GetFiletype("/a/README"));
            // GetMimeType takes the bare extension, without a dot, and ignores its case too.
            Assert.Equal("video/x-matroska", MediaUtil.GetMimeType("MKV"));
            Assert.Equal("video/mpeg", MediaUtil.GetMimeType("mpg"));
        }
    }
}
