/*
 * Static helpers shared by the pages. They run delegates in the background, either queued on the
 * thread pool or started with BeginInvoke and a callback. They link database rows for titles,
 * episodes and files to volumes and disk paths, and report which volumes are online. They also
 * pick the next step for a scrape, find DVDs, run the external mount program and check for Managed
 * DirectX at startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Velravan.Media;
using Velravan.SimpleHUD;

namespace SharpMedia
{
    public static class Util
    {
        public static string MDXDownloadSite = "http://www.microsoft.com/downloads/details.aspx?familyid=2da43d38-db71-4c1b-bc6a-9b6652cd92a3";
        #region Command processing
        /// <summary>
        /// Each of these overloads packs the delegate and its arguments into a job object and
        /// queues it on the thread pool, where RunAction runs it.
        /// </summary>
        public static void RunAsync<T, V, X, Y>(Action<T, V, X, Y> function, T a, V b, X c, Y d)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(RunAction, new ActionJob<T, V, X, Y>(function, a, b, c, d));
        }

        public static void RunAsync<T, V, X>(Action<T, V, X> function, T a, V b, X c)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(RunAction, new ActionJob<T, V, X>(function, a, b, c));
        }

        public static void RunAsync<T, V>(Action<T, V> function, T a, V b)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(RunAction, new ActionJob<T, V>(function, a, b));
        }

        public static void RunAsync<T>(Action<T> function, T a)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(RunAction, new ActionJob<T>(function, a));
        }

        public static void RunAsync(Action function)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(RunAction, new ActionJob(function));
        }

        /// <summary>
        /// The pool callback shared by every queued job: it casts the state back to a job and calls
        /// Execute.
        /// </summary>
        private static void RunAction(object obj)
        {
            ActionJob job = obj as ActionJob;
            job.Execute();
        }

        /// <summary>
        /// Starts the function through delegate BeginInvoke, passing job.End as the completion
        /// callback and the job as the state, so the job can hand the result to callBack.
        /// </summary>
        public static void RunAsync<T>(Func<T> function, Action<T> callBack)
        {
            FuncJob<T> job = new FuncJob<T>(function, callBack);
            function.BeginInvoke(job.End, job);
        }

        public static void RunAsync<T, V>(Func<V, T> function, Action<T> callBack, V a)
        {
            FuncJob<V, T> job = new FuncJob<V, T>(function, callBack);
            function.BeginInvoke(a, job.End, job);
        }
        #endregion

        /// <summary>
        /// Counts decimal digits by dividing by 10 until zero: 305 goes to 30, 3, then 0, giving 3.
        /// Zero and negative numbers skip the loop and return 1.
        /// </summary>
        public static int CountDigits(int i)
        {
            int digits = 0;
            while(i>0)
            {
                i /= 10;
                digits++;
            }
            if (digits == 0)
                digits = 1;
            return digits;
        }

        /// <summary>
        /// An episode is unwatched when Watched is 0; among those, the lowest season and then the
        /// lowest episode wins, so S1E5 comes before S2E1. Returns null when every episode has been
        /// watched.
        /// </summary>
        public static Velravan.Media.TestData.EpisodesRow SelectEarliestUnwatchedEpisode(Velravan.Media.TestData.TitlesRow title)
        {
            return title.GetEpisodesRows().Where(e => e.Watched == 0).OrderBy(e => e.Season).ThenBy(e => e.Episode).FirstOrDefault();
        }

        /// <summary>
        /// A title is offline when none of the distinct volumes of its files is online; a title
        /// with no files counts as offline.
        /// </summary>
        public static bool IsTitleOffline(Velravan.Media.TestData.TitlesRow title)
        {
            var files = from f in title.GetFilesRows()
                        select f.Volume;
            files = files.Distinct();
            foreach (var volume in files)
            {
                if (SharpMedia.Volumes.IsOnline(volume))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the distinct offline volumes of the title's files, one per line, or returns an
        /// empty string when all of them are online.
        /// </summary>
        public static string PrintVolumeInfo(Velravan.Media.TestData.TitlesRow title)
        {
            var files = from f in title.GetFilesRows()
                            where !SharpMedia.Volumes.IsOnline(f.Volume)
                            select f.Volume;
            files = files.Distinct();
            string info = "";
            foreach (var volume in files)
            {
                if(info == "")
                    info = string.Format("{0}", volume);
                else
                    info += "\n" + string.Format("{0}", volume);
            }
            return info;
        }

        /// <summary>
        /// Finds a file's row by its volume label and its path relative to that volume's root: if
        /// GetRoot gives D: for the label, D:\Shows\a.avi becomes Shows\a.avi. The key array has to
        /// follow the order of the Files table's primary key columns, and Find returns null when no
        /// row matches.
        /// </summary>
        public static Velravan.Media.TestData.FilesRow GetDBFileFromPath(string fullPath)
        {
            DriveInfo drive = new DriveInfo(fullPath);
            string volume = drive.VolumeLabel;
            string path = fullPath.Replace(SharpMedia.Volumes.GetRoot(volume) + Path.DirectorySeparatorChar, "");
            TestData.FilesRow file = (TestData.FilesRow)SharpMedia.Database.Data.Files.Rows.Find(new object[] { volume, path });
            return file;
        }

        /// <summary>
        /// Returns null rather than an empty sequence when the path has no file row, so callers
        /// must check for null; the query is evaluated lazily.
        /// </summary>
        public static IEnumerable<Velravan.Media.TestData.EpisodesRow> GetEpisodeFromPath(string fullPath)
        {
            var info = GetDBFileFromPath(fullPath);
            if (info != null)
            {
                var episodes = from e in info.GetEpisodeFilesRows()
                          select e.EpisodesRow;
                return episodes;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the full path from a row, the reverse of GetDBFileFromPath.
        /// </summary>
        public static string GetDBFilePath(Velravan.Media.TestData.FilesRow file)
        {
            return Path.Combine(SharpMedia.Volumes.GetRoot(file.Volume), file.Path);
        }

        /// <summary>
        /// A title with no scraper state is treated as None. None or Done starts a new scrape,
        /// several matches open a page to choose one, an error opens a manual search page, and a
        /// scrape that is already in progress is left alone.
        /// </summary>
        public static void TryScrape(HUDPage parent, TestData.TitlesRow title)
        {
            ScraperHandler.ScraperState state = SharpMedia.ScraperHandler.Get(title);
            switch (state == null ? ScraperHandler.ScraperStatus.None : state.Status)
            {
                case ScraperHandler.ScraperStatus.None:
                case ScraperHandler.ScraperStatus.Done:
                    SharpMedia.ScraperHandler.Scrape(title);
                    break;
                case ScraperHandler.ScraperStatus.MultipleResults:
                    SharpMedia.Navigate(new Pages.ScraperResultPage(parent, title));
                    break;
                case ScraperHandler.ScraperStatus.Error:
                    SharpMedia.Navigate(new Pages.ScraperSearchPage(parent, title));
                    break;
                case ScraperHandler.ScraperStatus.InProgress:
                    break;
            }
        }

        /// <summary>
        /// Collects the VIDEO_TS\VIDEO_TS.IFO path of each ready, non-network drive that has this
        /// file at its root.
        /// </summary>
        public static string[] AvailableDVDs()
        {
            List<string> files = new List<string>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType != DriveType.Network &&
                    drive.IsReady)
                {
                    string path = Path.Combine(drive.RootDirectory.FullName, "VIDEO_TS", "VIDEO_TS.IFO");
                    if (File.Exists(path))
                    {
                        files.Add(path);
                    }
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// The configured arguments are a format string in which {0} is replaced by the image path;
        /// the call blocks until the mount program exits.
        /// </summary>
        public static void MountImage(string path)
        {
            using (Process p = Process.Start(SharpMedia.Settings.MountProgramPath, string.Format(SharpMedia.Settings.MountProgramArguments, path)))
            {
                p.WaitForExit();
            }
        }

        /// <summary>
        /// Loads the assembly by its full strong name. Any failure offers to open the download page
        /// through the shell, and the process then exits with code 1 whatever the answer.
        /// </summary>
        public static void CheckForManagedDirectX()
        {
            try
            {
                System.Reflection.Assembly.Load("Microsoft.DirectX, Version=1.0.2902.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            }
            catch 
            {
                if (System.Windows.Forms.MessageBox.Show("Managed DirectX not found, download it now?", "Install MDX", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Error) == System.Windows.Forms.DialogResult.Yes)
                {
                    Process.Start(new ProcessStartInfo()
                        {
                            UseShellExecute = true,
                            FileName = MDXDownloadSite
                        });
                }
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// True when none of the episode's files is on an online volume, which includes an episode
        /// with no files.
        /// </summary>
        public static bool IsEpisodeOffline(TestData.EpisodesRow episode)
        {
            var q = from f in episode.GetEpisodeFilesRows()
                    where SharpMedia.Volumes.IsOnline(f.FilesRowParent.Volume)
                    select f.FilesRowParent;
            return q.Count() == 0;
        }

        /// <summary>
        /// Returns one volume for each linked file, so the same volume can appear more than once.
        /// </summary>
        public static string[] GetEpisodeVolumes(TestData.EpisodesRow episode)
        {
            var q = from f in episode.GetEpisodeFilesRows()
                    select f.FilesRowParent.Volume;
            return q.ToArray();
        }
    }
}
