using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Data;
using System.Linq;

namespace MediaData
{
    /// <summary>
    /// Import media files into the database
    /// </summary>
    public class MediaDataImporter : MediaImporter
    {
        #region Properties

        private MediaDataSet data;

        public MediaDataSet Data
        {
            get { return data; }
            set { data = value; }
        }

        private FileCache[] caches = new FileCache[0];

        /// <summary>
        /// Automatically distributes metadata to added titles
        /// </summary>
        public bool DistributeMetadata { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Cache order follows the sequence given, so when several caches apply to one folder they
        /// are consulted in that order.
        /// </summary>
        public MediaDataImporter(MediaRootManager roots, MediaDataSet data, IEnumerable<FileCache> caches)
            : this(roots, data)
        {
            // Make array, keeping order intact
            this.caches = caches.ToArray();
        }
        public MediaDataImporter(MediaRootManager roots, MediaDataSet data)
            : base(roots)
        {
            this.data = data;

            BeginCommit += new EventHandler(MediaDataImporter_BeginCommit);
            EndCommit += new EventHandler(MediaDataImporter_EndCommit);

            DistributeMetadata = true;
        }

        /// <summary>
        /// Runs after the commit: unused titles are dropped while the lock is still held, then the
        /// lock taken in BeginCommit is released.
        /// </summary>
        void MediaDataImporter_EndCommit(object sender, EventArgs e)
        {
            RemoveUnusedTitles();

            Monitor.Exit(data.LockObject);
        }

        void MediaDataImporter_BeginCommit(object sender, EventArgs e)
        {
            // Held across the whole commit and released only in EndCommit, so both handlers must
            // always fire as a pair.
            Monitor.Enter(data.LockObject);

            // Re-entrant lock on the same object; the Monitor.Enter above is what keeps it held
            // after this block ends.
            lock (data.LockObject)
            {
                UpdateCaches();
            }
        }

        #endregion

        #region Item modification

        protected override bool ItemExists(MediaItem item)
        {
            // Files are keyed by volume plus the path relative to that volume's root, so the
            // lookup must use the same relative form as AddItem.
            return data.Files.Rows.Contains(new object[] { item.Volume, MakeDBPath(item) });
        }

        protected override void AddItem(MediaItem item)
        {
            // Titles match on name and type ignoring case, so "Alien" and "alien" of the same type
            // share one title row.
            var title = data.Titles.Where(t => t.Name.Equals(item.Title, StringComparison.CurrentCultureIgnoreCase) &&
                t.Type.Equals(item.Type, StringComparison.CurrentCultureIgnoreCase)).
                FirstOrDefault();
            if (title == null)
            {
                title = data.Titles.AddTitlesRow(item.Title, item.Type, "");
            }

            // The creation time may be void if the file has been copied somewhere
            //  using RoboCopy or similar applications. In this case just
            //  substitute the value with the time of the moment the item was added.
            long creationTime = (item.CreationTime <= DateTime.Now ?
                item.CreationTime.ToFileTime() : DateTime.Now.ToFileTime());
            // We replace the actual time with DateTime.Now, since it lets
            //  the user decide in which order new items are added/shown when
            //  sorting by date
            if (item.CreationTime > DateTime.Now)
            {
                // However, on the lesser off chance the time is actually void,
                //  we must correct that to avoid getting confused the next time
                //  the importer is run
                try
                {
                    File.SetLastWriteTime(item.Path, DateTime.Now);
                }
                catch
                {
                    // Silently ignore
                }
            }

            // Added date is stored as midnight of today, while creation time keeps the full file
            // time.
            MediaDataSet.FilesRow file = data.Files.AddFilesRow(
                item.Volume, MakeDBPath(item), title, DateTime.Now.Date.ToFileTime(), creationTime);

            // Specifying only the first episode and no last episode means one episode
            //  only was ripped
            if (item.LastEpisode <= 0) item.LastEpisode = item.Episode;
            // Episode 0 means the file is not an episode, so no episode rows are created.
            if (item.Episode != 0)
            {
                // Crete episodes for this file
                Func<MediaDataSet.EpisodesRow, bool> predicate = null;
                for (int i = item.Episode; i <= item.LastEpisode; ++i)
                {
                    // The lambda captures the loop variable i, so one predicate built once still
                    // sees each new value of i on every pass.
                    if (predicate == null)
                    {
                        predicate = e => e.Episode == i && e.Season == item.Season;
                    }
                    MediaDataSet.EpisodesRow ep = title.GetEpisodesRows().Where(predicate).FirstOrDefault();
                    // Episodes are shared per title, season and number; a second file for the same
                    // episode reuses the existing row.
                    if (ep == null) ep = data.Episodes.AddEpisodesRow(title, "", item.Season, i, "", 0);
                    data.EpisodeFiles.AddEpisodeFilesRow(ep, file.Volume, file.Path);
                }
            }
        }

        /// <summary>
        /// Strips the root prefix, with one trailing separator enforced, e.g. root "D:\media" and
        /// path "D:\media\movie\X\x.mkv" give "movie\X\x.mkv".
        /// </summary>
        private string MakeDBPath(MediaItem item)
        {
            string root = roots[item.Volume];
            return item.Path.Replace(
                root.EndsWith("" + Path.DirectorySeparatorChar) ? root : root + Path.DirectorySeparatorChar, "");
        }

        protected override void RemoveItem(MediaItem item)
        {
            MediaDataSet.FilesRow row = (MediaDataSet.FilesRow)data.Files.Rows.Find(
                new object[] { item.Volume, MakeDBPath(item) });
            // Marks the row deleted rather than removing it; its title is cleaned up later by
            // RemoveUnusedTitles during EndCommit.
            row.Delete();
        }

        protected override IEnumerable<string> GetExistingItems(string volume)
        {
            // Rebuilds absolute paths from volume root plus relative path, the inverse of
            // MakeDBPath.
            return  from file in data.Files
                    where file.Volume == volume
                    select Path.Combine(roots[volume], file.Path);
        }

        protected void RemoveUnusedTitles()
        {
            // A title added since the last AcceptChanges leaves the table when it is deleted, so
            // the loop walks a copy.
            foreach (MediaDataSet.TitlesRow title in data.Titles.ToList())
            {
                if (title.GetFilesRows().Length == 0)
                {
                    title.Delete();
                }
            }
        }

        #endregion

        #region Metadata distribution

        public void UpdateCaches()
        {
            foreach (MediaDataSet.TitlesRow title in data.Titles)
            {
                DistributeCaches(title);
            }
        }

        public void DistributeCaches(MediaDataSet.TitlesRow title)
        {
            // Titles deleted during this commit are skipped, since their fields can no longer be
            // read.
            if (title.RowState == DataRowState.Deleted) return;

            // Find all active files of this show and group by volume
            var sets =
                from f in title.GetFilesRows()
                where f.RowState != DataRowState.Deleted && roots.IsOnline(f.Volume)
                group f by f.Volume
                    into v
                    select new { Volume = v.Key, File = v.FirstOrDefault() };

            foreach (var set in sets)
            {
                // Find in which folder the title root folder is located
                string path = Path.Combine(roots[set.Volume], set.File.Path);
                string dir = FindParentDir(title.Name, path);

                // Skips files not under a folder named after the title, and folders that no longer
                // exist.
                if (dir == null || !Directory.Exists(dir)) continue;

                foreach (var cache in caches)
                {
                    // If this dir has an existing cache, then update the database cache
                    string existingCache = cache.FindExisting(dir);
                    // Disk cache wins when the database has none; the database copy is written to
                    // disk only when the folder has none. When both exist, nothing is changed.
                    if (existingCache != null && !cache.Contains(title))
                    {
                        cache.Save(title, existingCache);
                    }
                        // If there is not cache for this show at this location, write the cache and images
                        // from the database, if they exist.
                    else if (existingCache == null && cache.Contains(title) && DistributeMetadata)
                    {
                        cache.Distribute(title, dir);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the directory in the given path whose name matches the target directory name.
        /// </summary>
        /// <param name="targetDirName"></param>
        /// <param name="currentPath"></param>
        /// <returns></returns>
        public static string FindParentDir(string targetDirName, string currentPath)
        {
            string path = currentPath;
            // Climbs one folder at a time; Path.GetDirectoryName returns null at the root, so null
            // means no match.
            while (path != null
                && !Path.GetFileName(path).Equals(targetDirName, StringComparison.CurrentCultureIgnoreCase))
            {
                path = Path.GetDirectoryName(path);
            }
            return path;
        }

        #endregion

        public void ScanVolumes()
        {
            ScanVolumes(roots.Roots);
        }
    }
}
