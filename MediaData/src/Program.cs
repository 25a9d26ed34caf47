/*
 * Console driver that refreshes the media roots for three category names and prints each root. It
 * then wires three scanners into an importer that writes into a MediaDataSet, logs the importer's
 * commit and per-root import events, and scans all roots. After Enter it prints each title with
 * its episodes and their files, then the title's files not tied to any episode. Finally it scans
 * the same roots again into the same data set.
 */
using System;
using System.Linq;
using System.IO;
using System.Data;

namespace MediaData
{
    class Program
    {
        static void Main(string[] args)
        {
            // The same category names are passed to the scanner constructors below.
            var rootManager = new MediaRootManager(new[] { "tvshows", "anime", "movies" });
            rootManager.Refresh();
            foreach (var root in rootManager.Roots)
            {
                Console.WriteLine("{0} - {1}", root.Volume, root.Path);
            }

            var movieScanner = new MovieScanner("movies");
            var tvScanner = new TVScanner("tvshows");
            var animeScanner = new AnimeScanner("anime");
            var data = new MediaDataSet();
            var importer = new MediaDataImporter(rootManager, data);
            importer.Scanners.Add(movieScanner);
            importer.Scanners.Add(animeScanner);
            importer.Scanners.Add(tvScanner);

            // Handlers are attached before ScanVolumes so the first scan reports through them, and
            // they stay attached for the second scan.
            importer.BeginCommit += (sender, e) =>
                                   {
                                       Console.WriteLine("BeginCommit");
                                   };

            importer.BeginImport += (sender, e) =>
                                    {
                                        Console.WriteLine("Begin Import: " + e.Root.Volume);
                                    };

            importer.EndImport += (sender, e) =>
                                  {
                                      // Added and Removed are the counts reported for this one
                                      // root.
                                      Console.WriteLine("End Import: " + e.Root.Volume + String.Format(" added {0} removed {1}", e.Added, e.Removed));
                                  };

            importer.EndCommit += (sender, e) =>
                                 {
                                     Console.WriteLine("EndCommit");
                                     Console.WriteLine("-----");

                                     Console.WriteLine("Done!");
                                 };

            importer.ScanVolumes(rootManager.Roots);
            // Blocks until Enter before the data set is printed.
            Console.ReadLine();

            foreach (MediaDataSet.TitlesRow title in importer.Data.Titles)
            {
                Console.WriteLine(title.Name);
                foreach (MediaDataSet.EpisodesRow episode in title.GetEpisodesRows())
                {
                    // PadLeft gives episodes two digits, so season 1 episode 3 prints as a tab
                    // then "1x03", while episode 12 stays "12".
                    Console.WriteLine("{2}{0}x{1}", episode.Season, episode.Episode.ToString().PadLeft(2, '0'), "\t");
                    foreach (var epfile in episode.GetEpisodeFilesRows())
                    {
                        // Each linked file prints as volume, directory separator and path,
                        // indented two tabs under its episode.
                        Console.WriteLine("{3}{0}{1}{2}", epfile.FilesRowParent.Volume, Path.DirectorySeparatorChar,
                                          epfile.FilesRowParent.Path, "\t\t");
                    }
                }

                // Keeps only the title's files with no episode link, so files already printed
                // under an episode are not printed twice.
                foreach (var file in title.GetFilesRows().Where(x => x.GetEpisodeFilesRows().Count() == 0))
                {
                    Console.WriteLine("{3}{0}{1}{2}", file.Volume, Path.DirectorySeparatorChar, file.Path, "\t");
                }

            }

            // Rescans into the same data set, and the EndImport handler again prints each root's
            // added and removed counts.
            importer.ScanVolumes(rootManager.Roots);
            Console.ReadLine();
        }
    }
}
