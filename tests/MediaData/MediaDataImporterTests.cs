/*
 * Runs MediaDataImporter end to end over a temporary MountedRoot. Files sit under three category
 * folders, a MediaRootManager resolves the mount, and the importer scans the volume with one
 * scanner per category and an ImageCache. The test records the begin and end import events and the
 * commit events in the order they are raised. A second ScanVolumes on the same importer, after
 * files are deleted, must count only removals, keep the rows of titles that still have files, and
 * store the show's poster. A second test checks FindParentDir on a path string alone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using MediaData;
using Tests.Media;
using Xunit;

namespace Tests.MediaData {
    public class MediaDataImporterTests {
        [Fact]
        public void The_console_import_lists_the_root_catalogues_it_and_counts_the_changes_of_a_second_scan() {
            using (MountedRoot r = new MountedRoot()) {
                r.File("movies/Heat/cd1/heat.cd1.avi");
                // This one file names episodes 2 and 3, so deleting it later leaves both episode
                // rows with no files.
                string gone = r.File("tvshows/Mr. Robot/Season 1/mr.robot.1x02-03.avi");
                r.File("tvshows/Mr. Robot/Season 1/Mr.Robot.S01E01.mkv");
                // The title is expected as FLCL, so the #-prefixed folder above it is not taken as
                // the title.
                r.File("anime/#Gainax/FLCL/[Grp] FLCL - 01 [ABCD1234].mkv");
                // No title comes from this file and the first scan adds 4, so it is left out of
                // the import.
                r.File("anime/_old/Other - 01.mkv");
                // The poster sits in the show folder, where the commit of the second scan finds
                // it.
                using (Bitmap b = new Bitmap(4, 4)) b.Save(Path.Combine(r.Mount, "tvshows/Mr. Robot/poster.png"));

                var roots = new MediaRootManager(new[] { "tvshows", "anime", "movies" });
                roots.Refresh();
                // After Refresh, the mount path is expected to resolve to itself as a root.
                Assert.Equal(r.Mount, roots[r.Mount]);
                var data = new MediaDataSet();
                var images = new ImageCache(r.Source + "-data");
                var importer = new MediaDataImporter(roots, data, new FileCache[] { images });
                importer.Scanners.Add(new MovieScanner("movies"));
                importer.Scanners.Add(new AnimeScanner("anime"));
                importer.Scanners.Add(new TVScanner("tvshows"));
                var log = new List<string>();
                importer.BeginImport += (s, e) => log.Add("begin " + e.Root.Volume);
                importer.EndImport += (s, e) => log.Add("end " + e.Added + " " + e.Removed);
                importer.BeginCommit += (s, e) => log.Add("commit");
                importer.EndCommit += (s, e) => log.Add("done");
                // The scan is limited to this mount, so other volumes on the machine stay out of
                // the counts.
                var mine = roots.Roots.Where(x => x.Volume == r.Mount).ToList();

                importer.ScanVolumes(mine);
                // Four files are added: the Heat part, the two Mr. Robot files and the FLCL
                // episode. Both commit events follow the end of the import.
                Assert.Equal(new[] { "begin " + r.Mount, "end 4 0", "commit", "done" }, log);
                Assert.Equal(new[] { "anime:FLCL", "movies:Heat", "tvshows:Mr. Robot" },
                    importer.Data.Titles.Select(t => t.Type + ":" + t.Name).OrderBy(n => n).ToArray());
                var robot = data.Titles.Single(t => t.Name == "Mr. Robot");
                // Episodes 2 and 3 both come from the single 1x02-03 file.
                Assert.Equal(new[] { "1x1", "1x2", "1x3" }, robot.GetEpisodesRows().Select(e => e.Season + "x" + e.Episode).OrderBy(x => x).ToArray());
                // File paths are stored relative to the mount.
                Assert.Equal(Path.Combine("movies", "Heat", "cd1", "heat.cd1.avi"), data.Titles.Single(t => t.Name == "Heat").GetFilesRows().Single().Path);
                Assert.True(data.Files.All(f => f.LastModified > 0));

                File.Delete(gone);
                Directory.Delete(Path.Combine(r.Mount, "movies", "Heat"), true);
                log.Clear();
                importer.ScanVolumes(mine);
                // The entry after "begin" reports two removals: the two-episode Mr. Robot file and
                // the only Heat part.
                Assert.Equal("end 0 2", log[1]);
                Assert.True(images.Contains(robot));     // the commit took the poster from the show folder
                Assert.True(File.Exists(Path.Combine(r.Source + "-data", "tvshows", "Mr. Robot.png")));     // the whole name, dot and all
                // Heat is gone once its only file is removed, while Mr. Robot keeps one file.
                Assert.Equal(new[] { "FLCL", "Mr. Robot" }, data.Titles.Select(t => t.Name).OrderBy(n => n).ToArray());
                // The rows of episodes 2 and 3 remain, but they no longer have any files.
                Assert.Equal(new[] { "1x1" }, robot.GetEpisodesRows().Where(e => e.GetEpisodeFilesRows().Length > 0).Select(e => e.Season + "x" + e.Episode).ToArray());
            }
        }

        [Fact]
        public void The_show_folder_is_found_upwards_in_the_case_it_has_on_disk() {
            string file = Path.Combine("/m", "tvshows", "Mr. Robot", "Season 1", "a.mkv");
            // The name matches in any case, and the returned folder keeps the casing of the file
            // path.
            Assert.Equal(Path.Combine("/m", "tvshows", "Mr. Robot"), MediaDataImporter.FindParentDir("mr. robot", file));
            Assert.Null(MediaDataImporter.FindParentDir("Other", file));
        }
    }
}
