/*
 * Imports video files from media roots on fixed and network drives into the TestData set and keeps
 * title artwork in step with the caches. Scan starts one Importer per volume label on the thread
 * pool; each runs the TypeScanners, which report new files through Added, then queues rows whose
 * files are gone. The importer that finishes last flushes every queue into the data set under
 * set.LockObject, removes titles without files and raises ScanComplete. RefreshVolumes must run
 * before GetRoot, IsOnline, GetVolume or either Distribute, since they read the drive list it
 * builds.
 */
using Velravan.Utilities.Net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

namespace Velravan.Media
{
    public class VolumeScanner
    {
        private TestData set;
        /// <summary>
        /// Guards the importers map, the addition queues, each Importer's completion state and
        /// Complete.
        /// </summary>
        public object CompletionLock = new object();
        /// <summary>
        /// Guards onlineDrives, which RefreshVolumes rebuilds and the lookup methods read.
        /// </summary>
        private object lockObject = new object();
        private FileCache[] caches;

        /// <summary>
        /// Keyed by volume label; an entry stays after its import finishes until a later Scan finds
        /// the whole batch complete.
        /// </summary>
        private Dictionary<string, Importer> importers = new Dictionary<string, Importer>();
        private DriveType[] acceptedTypes = new DriveType[] { DriveType.Network, DriveType.Fixed };

        /// <summary>
        /// The constructor never sets this, so it is 0 until assigned, and then the drive-level
        /// searches test only each drive root itself, by marker file or by a type-named subfolder.
        /// </summary>
        public int MaxDepth { get; set; }
        public List<TypeScanner> Scanners { get; private set; }

        public event EventHandler ScanBegun;
        public event EventHandler DatabaseUpdateBegun;
        public event EventHandler ScanComplete;

        /// <summary>
        /// True while no batch is running; Scan clears it when a new batch begins, and the last
        /// importer of the batch sets it again after the flush.
        /// </summary>
        public bool Complete { get; set; }
        #region Stats
        /// <summary>
        /// Per-volume import state: the queues hold what scanning found until every importer of the
        /// batch is done, so the data set changes only in one locked flush; Message and the counts
        /// feed GetMessage.
        /// </summary>
        private class Importer
        {
            public bool Complete { get; set; }
            public string Message { get; set; }
            public Queue<VideoData> AdditionQueue { get; set; }
            public Queue<TestData.FilesRow> DeletionQueue { get; set; }

            public int AddCount { get; set; }
            public int DeleteCount { get; set; }
            public string Path { get; set; }

            public Importer()
            {
                AddCount = 0;
                DeleteCount = 0;
                AdditionQueue = new Queue<VideoData>();
                DeletionQueue = new Queue<TestData.FilesRow>();
                Message = "Importing...";
            }
        }
        #endregion

        #region Public Members
        public VolumeScanner(TestData set, params FileCache[] caches)
        {
            Scanners = new List<TypeScanner>();
            this.set = set;
            // Starts true so the first Scan can prune and begin a batch.
            Complete = true;

            this.caches = caches;
        }

        public void Scan(params string[] roots)
        {
            // do default scan
            if (roots.Length == 0)
            {
                // With no roots given, every ready fixed or network drive is searched, giving at
                // most one root per drive.
                roots = FindAllMediaRoots(DriveType.Fixed, DriveType.Network);
            }

            lock (CompletionLock)
            {
                // remove finished imports, once the last of them has flushed their queues
                var complete = importers.Where(a => Complete && a.Value.Complete).Select(a => a.Key).ToArray();
                // The lambda reads the scanner-wide Complete, so while any importer of the batch
                // still runs none is removed, and a Scan of a volume that already finished in this
                // batch is skipped by the ContainsKey test below.
                foreach (var volume in complete)
                {
                    importers.Remove(volume);
                }

                // begin import tasks
                for (int i = 0; i < roots.Length; i++)
                {
                    var drive = new DriveInfo(roots[i]);
                    // Volumes are keyed by label, so two roots on drives with the same label get
                    // only one import.
                    if (!importers.ContainsKey(drive.VolumeLabel))
                    {
                        // An empty map after pruning means a new batch, so ScanBegun fires once
                        // per batch, not once per volume.
                        if (importers.Count == 0)
                        {
                            Complete = false;
                            if (ScanBegun != null)
                            {
                                ScanBegun.Invoke(this, EventArgs.Empty);
                            }
                        }
                        importers.Add(drive.VolumeLabel, new Importer { Path = roots[i] });

                        // The Importer is added under CompletionLock before its work item is
                        // queued, so the Added calls from its scan find their entry.
                        ThreadPool.QueueUserWorkItem(BeginScan, importers[drive.VolumeLabel]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for the single Importer passed in.
        /// </summary>
        private void BeginScan(object obj)
        {
            var body = (Importer)obj;

            // scan types
            for (int i = 0; i < Scanners.Count; i++)
            {
                if (Directory.Exists(Path.Combine(body.Path, Scanners[i].Type)))
                {
                    // Exists lets a scanner skip files already in the Files table; Added receives
                    // each new file.
                    Scanners[i].Scan(body.Path, Exists, Added);
                }
            }

            // Missing files are only queued here; their rows are deleted in the final flush.
            lock (set.LockObject)
            {
                // delete bad files
                DeleteMissingMedia(body.Path);
            }

            lock (CompletionLock)
            {
                body.Complete = true;
                body.Message = "Import Complete";
                // Example: 2 added and 1 removed make the message "Import Complete\nNew: 2
                // Removed: 1".
                if (body.DeleteCount > 0 || body.AddCount > 0)
                {
                    string message = "\n";

                    if (body.AddCount > 0)
                    {
                        message += "New: " + body.AddCount + " ";
                    }
                    if (body.DeleteCount > 0)
                    {
                        message += "Removed: " + body.DeleteCount;
                    }
                    body.Message += message;
                }

                // wait till every drive has finished importing	
                foreach (var importer in importers.Values)
                {
                    // Every importer but the last returns here, so the flush, the title cleanup
                    // and ScanComplete happen once per batch.
                    if (!importer.Complete)
                    {
                        return;
                    }
                }

                // if yes fire off update events
                if (DatabaseUpdateBegun != null)
                {
                    // Raised with null event data while CompletionLock is still held.
                    DatabaseUpdateBegun(this, null);
                }

                // acquire database lock
                lock (set.LockObject)
                {
                    // flush queues
                    foreach (var importer in importers.Values)
                    {
                        // add anything new
                        AddQueue(importer.AdditionQueue);

                        // delete anything that no longer exists
                        while (importer.DeletionQueue.Count > 0)
                        {
                            // Each queue is emptied as it is flushed, so its rows are applied once
                            // even though the importers stay in the map.
                            importer.DeletionQueue.Dequeue().Delete();
                        }
                    }
                }

                // Runs after the deletions, so titles whose last file was just removed are dropped
                // as well.
                lock (set.LockObject)
                {
                    // Clean Up Unused Titles;
                    RemoveUnusedTitles(set);
                }

                // Setting this lets the next Scan prune this batch's importers.
                Complete = true;
            }

            if (ScanComplete != null)
            {
                // Raised after CompletionLock is released, and only by the importer that did the
                // flush.
                ScanComplete.Invoke(this, EventArgs.Empty);
            }
        }

        private void Added(VideoData v)
        {
            // A file reported for a volume with no importer entry is dropped.
            lock (CompletionLock)
            if (importers.ContainsKey(v.volume))
            {
                var importer = importers[v.volume];
                importer.AdditionQueue.Enqueue(v);

                // While importing, Message shows the latest file name; the completion summary
                // replaces it.
                importer.Message = "Added: " + Path.GetFileName(v.path);
                importer.AddCount++;
            }
        }

        #endregion

        /// <summary>
        /// Called only from the final flush with set.LockObject held; for each queued video it
        /// finds or creates the Titles row, adds a Files row, then adds or reuses Episodes rows and
        /// links them through EpisodeFiles.
        /// </summary>
        private void AddQueue(Queue<VideoData> videoData)
        {
            while (videoData.Count > 0)
            {
                var v = videoData.Dequeue();
                // Titles are matched by name ignoring case in the current culture, so "Lost" and
                // "lost" share one row and the existing row's type is kept.
                var title = set.Titles.Where(t => t.Name.Equals(v.show, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                if (title == null)
                {
                    title = set.Titles.AddTitlesRow(v.show, v.type, "");
                    // For a newly created title, each cache that already reports an entry for it
                    // has that entry saved again from art found in the show folder, if any.
                    foreach (var cache in caches)
                    {
                        if (cache.Contains(title))
                        {
                            var art = cache.FindExisting(GetShowPath(title.Name, Path.Combine(GetRoot(v.volume), v.path)));
                            if (art != null)
                            {
                                cache.Save(title, art);
                            }
                        }
                    }
                }
                // File times in the future are clamped to now, so a date a year ahead is stored as
                // the current time.
                long lastmod = v.lastmodified > DateTime.Now.ToFileTime() ? DateTime.Now.ToFileTime() : v.lastmodified;

                // fix the date
                if (v.lastmodified > DateTime.Now.ToFileTime())
                {
                    // The file's own last-write time is set to now too, so disk and row agree.
                    File.SetLastWriteTime(Path.Combine(GetRoot(v.volume), v.path), DateTime.Now);
                }

                // The added date is today at midnight as a file time; the row links the file to
                // its title.
                var file = set.Files.AddFilesRow(v.volume, v.path, title, DateTime.Now.Date.ToFileTime(), lastmod);
                if (v.lastepisode <= 0)
                {
                    // A lastepisode of 0 or less means the file holds one episode.
                    v.lastepisode = v.episode;
                }


                // Episode 0 means no episode numbering, so the file gets no episode rows.
                if (v.episode != 0)
                {
                    // Example: season 2, episode 3, lastepisode 5 links this one file to episodes
                    // 3, 4 and 5 of season 2, creating any missing row with the video's
                    // description.
                    for (int i = v.episode; i <= v.lastepisode; i++)
                    {
                        var episode = title.GetEpisodesRows().Where(e => e.Episode == i && e.Season == v.season).FirstOrDefault();
                        if (episode == null)
                        {
                            episode = set.Episodes.AddEpisodesRow(title, "", v.season, i, v.description, 0);
                        }
                        set.EpisodeFiles.AddEpisodeFilesRow(episode, file.Volume, file.Path);
                    }
                }
            }
        }

        private bool Exists(VideoData v)
        {
            // Rows.Contains with a key array looks up the Files primary key, here the volume and
            // path pair.
            return set.Files.Rows.Contains(new object[] { v.volume, v.path });
        }

        public static void RemoveUnusedTitles(TestData set)
        {
            // clean up titles
            foreach (var title in set.Titles)
            {
                // A title with no file rows on any volume is deleted.
                if (title.GetFilesRows().Length == 0)
                {
                    title.Delete();
                }
            }
        }

        private void DeleteMissingMedia(string rootPath)
        {
            // delete missing
            var volume = new DriveInfo(rootPath).VolumeLabel;
            // Uses the same label lookup as Scan, so it finds the importer created for this root.
            if (!importers.ContainsKey(volume))
            {
                return;
            }

            // Only rows on this volume are checked; their paths are relative to the root passed
            // in.
            foreach (var file in set.Files.Where(file => file.Volume == volume))
            {
                if (!File.Exists(Path.Combine(rootPath, file.Path)))
                {
                    // DeleteCount feeds the completion message built in BeginScan.
                    importers[volume].DeletionQueue.Enqueue(file);
                    importers[volume].DeleteCount++;
                }
            }
        }

        public string GetMessage(string volume)
        {
            // An unknown or pruned volume gives an empty message.
            if (importers.ContainsKey(volume))
            {
                return importers[volume].Message;
            }
            return "";
        }

        public bool IsImporting(string volume)
        {
            // False for unknown volumes and for volumes whose import has finished.
            return importers.ContainsKey(volume) && !importers[volume].Complete;
        }

        #region Volume Finding Methods

        public DriveType[] AcceptedTypes
        {
            get
            {
                return acceptedTypes;
            }
            set
            {
                acceptedTypes = value;
            }
        }

        private List<Root> onlineDrives;
        public List<Root> OnlineVolumes
        {
            // Null until RefreshVolumes has run; GetVolume, IsOnline, GetRoot and both Distribute
            // methods read this list.
            get
            {
                return onlineDrives;
            }
        }

        public string GetVolume(string path)
        {
            lock (lockObject)
            {
                // Matches by label only, returning the label when that volume is among the online
                // roots, otherwise null.
                var drive = new DriveInfo(path);
                foreach (var root in onlineDrives)
                {
                    if (root.Volume == drive.VolumeLabel)
                    {
                        return root.Volume;
                    }
                }

                return null;
            }
        }

        public void RefreshVolumes()
        {
            lock (lockObject)
            {
                // The list is rebuilt from scratch under lockObject, so drives that went away drop
                // out.
                onlineDrives = new List<Root>();
                foreach (var info in DriveInfo.GetDrives())
                {
                    if (Array.IndexOf(acceptedTypes, info.DriveType) > -1)
                    {
                        // Unreachable network drives are skipped before IsReady is read.
                        if (info.DriveType == DriveType.Network && !NetworkDrive.IsNetworkDriveOnline(info.RootDirectory.FullName,1000))
                            continue;
                        if (info.IsReady)
                        {
                            // FindSingleMediaRoot enumerates the drives again and uses the first
                            // one with this label; drives without a media root are left out.
                            var root = FindSingleMediaRoot(info.VolumeLabel, acceptedTypes);
                            if (root != null)
                            {
                                onlineDrives.Add(new Root { Volume = info.VolumeLabel, Path = root });
                            }
                        }
                    }
                }
                // Sorted by volume label through Root.CompareTo.
                onlineDrives.Sort();
            }
        }

        public class Root : IComparable
        {
            public string Volume { get; set; }
            public string Path { get; set; }

            public int CompareTo(object obj)
            {
                var root = obj as Root;
                if (root == null)
                    throw new ArgumentException("Object was not a Root");

                // Uses culture-sensitive string ordering; a null or non-Root argument throws
                // ArgumentException.
                return Volume.CompareTo(root.Volume);
            }
        }

        public bool IsOnline(string volume)
        {
            lock (lockObject)
            {
                foreach (var root in onlineDrives)
                    if (root.Volume == volume)
                        return true;

                return false;
            }
        }

        public string GetRoot(string volume)
        {
            lock (lockObject)
            {
                // Null when the volume is not online; callers combine the result with a file's
                // relative path.
                foreach (var root in onlineDrives)
                    if (root.Volume == volume)
                        return root.Path;

                return null;
            }
        }

        #endregion

        /// <summary>
        /// Visits each online volume holding a file of the title once and finds the show folder
        /// above that file; art found there fills a cache that lacks the title, otherwise the
        /// cached copy, if any, is copied into the folder.
        /// </summary>
        public void Distribute(TestData.TitlesRow title, FileCache cache, bool overwrite)
        {
            // Distribute poster
            var distributed = new List<string>(OnlineVolumes.Count);
            // The distributed list makes a title with many files on one volume get handled once
            // per volume.
            foreach (var file in title.GetFilesRows())
            {
                if (!distributed.Contains(file.Volume) && IsOnline(file.Volume))
                {
                    distributed.Add(file.Volume);

                    var showPath = GetShowPath(title.Name, Path.Combine(GetRoot(file.Volume), file.Path));
                    // GetShowPath gives null when no folder above the file has the show's name,
                    // and Directory.Exists then returns false.
                    if (Directory.Exists(showPath))
                    {
                        var art = cache.FindExisting(showPath);
                        if (art != null)
                        {
                            if (!cache.Contains(title))
                            {
                                cache.Save(title, art);
                            }
                            else
                            {
                                cache.Distribute(title, showPath);
                            }
                        }
                        else
                        {
                            if (cache.Contains(title))
                            {
                                cache.Distribute(title, showPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the per-volume pass for every title and every cache; holding CompletionLock keeps
        /// it from running during a scan's final flush.
        /// </summary>
        public void Distribute()
        {
            lock (CompletionLock)
            {
                foreach (var title in set.Titles)
                {
                    var distributed = new List<string>(OnlineVolumes.Count);
                    foreach (var file in title.GetFilesRows())
                    {
                        if (!distributed.Contains(file.Volume) && IsOnline(file.Volume))
                        {
                            distributed.Add(file.Volume);

                            var showPath = GetShowPath(title.Name, Path.Combine(GetRoot(file.Volume), file.Path));
                            if (Directory.Exists(showPath))
                            {
                                foreach (var cache in caches)
                                {
                                    var art = cache.FindExisting(showPath);
                                    // Unlike the single-cache overload, art found in the folder
                                    // only fills a cache that lacks the title; the cached copy is
                                    // written out only when the folder has no art.
                                    if (art != null)
                                    {
                                        if (!cache.Contains(title))
                                        {
                                            cache.Save(title, art);
                                        }
                                    }
                                    else
                                    {
                                        if (cache.Contains(title))
                                        {
                                            cache.Distribute(title, showPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up from the file path to the folder whose name matches the show, ignoring case.
        /// "D:\TV\Lost\S1\e1.avi" with show "lost" gives "D:\TV\Lost".
        /// </summary>
        public string GetShowPath(string show, string artworkPath)
        {
            // The loop climbs with Path.GetDirectoryName, which gives null above the drive root,
            // so null comes back when no folder matches.
            var path = artworkPath;
            while (path != null && !string.Equals(Path.GetFileName(path), show, StringComparison.OrdinalIgnoreCase)) path = Path.GetDirectoryName(path);
            return path;
        }
        #region Scanning for Shows

        public string FindMediaRoot(string path, int depth)
        {
            // The folder names looked for are the type names of the configured scanners.
            return FindMediaRoot(path, depth, Scanners.Select(scanner => scanner.Type).ToArray());
        }

        /// <summary>
        /// The same search for the given type folder names.
        /// </summary>
        public static string FindMediaRoot(string path, int depth, string[] types)
        {
            // A ".mediadir" file marks a root whatever folders it holds; otherwise path is a root
            // when one of its immediate subfolders is named after a type.
            try
            {
                // check for the .mediadir file
                if (File.Exists(Path.Combine(path, ".mediadir")))
                {
                    return path;
                }

                // testing if the root directory contains a type directory ("Anime, or Movies...")
                foreach (var dir in Directory.GetDirectories(path))
                {
                    var name = Path.GetFileName(dir);
                    foreach (var type in types)
                    {
                        // Names are compared after lowering case, so a folder "anime" matches the
                        // type "Anime".
                        if (name.ToLower() == type.ToLower())
                        {
                            return path;
                        }
                    }
                }

                // recursive depth search
                if (depth > 0)
                {
                    // Depth-first search: from "D:\" with depth 2 it also tests the subfolders and
                    // their subfolders, and the first match in enumeration order wins.
                    foreach (var dir in Directory.GetDirectories(path))
                    {
                        var find = FindMediaRoot(dir, depth - 1, types);
                        if (find != null) return find;
                    }
                }
            }
            catch
            {
                // An error, such as an unreadable folder, makes this branch give null; each
                // recursive call catches its own errors, so one failing subfolder does not stop
                // its siblings.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns the media root of the first usable drive whose label equals volumeLabel,
        /// searched to MaxDepth, or null.
        /// </summary>
        public string FindSingleMediaRoot(string volumeLabel, DriveType[] acceptedTypes)
        {
            string root = null;

            // get a list of drives
            foreach (var drive in DriveInfo.GetDrives())
            {
                // make sure its in an acceptable type

                if (Array.IndexOf(acceptedTypes, drive.DriveType) == -1) continue;

                // make sure its online
                if (drive.DriveType == DriveType.Network)
                {
                    if (!NetworkDrive.IsNetworkDriveOnline(drive.RootDirectory.FullName, 1000)) continue;

                    // A reachable network drive that is not ready gets one reconnect attempt, and
                    // it is skipped only if that attempt throws.
                    if (!drive.IsReady)
                    {
                        //if no try restoring the connection
                        try
                        {
                            NetworkDrive.RestoreConnection(drive.Name);
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
                else if (!drive.IsReady) continue;

                // if its ready or the network problem is fixed
                if (drive.VolumeLabel == volumeLabel)
                {
                    // find the media root if it exists
                    root = FindMediaRoot(drive.RootDirectory.FullName, MaxDepth);
                    // The loop stops at the first drive with the label, even if no media root was
                    // found on it.
                    break;
                }
            }

            return root;
        }

        public string[] FindAllMediaRoots(params DriveType[] acceptedTypes)
        {
            // Uses MaxDepth and the scanners' type names.
            return FindAllMediaRoots(MaxDepth, Scanners.Select(scanner => scanner.Type).ToArray(), acceptedTypes);
        }

        /// <summary>
        /// The same search for the given type folder names.
        /// </summary>
        public static string[] FindAllMediaRoots(int maxDepth, string[] types, params DriveType[] acceptedTypes)
        {
            // Filters drives the same way as FindSingleMediaRoot and keeps at most one root per
            // drive; the result is empty when no drive has one.
            var paths = new List<string>();

            // get a list of drives
            foreach (var drive in DriveInfo.GetDrives())
            {
                // make sure its in an acceptable type

                if (Array.IndexOf(acceptedTypes, drive.DriveType) == -1) continue;

                // make sure its online
                if (drive.DriveType == DriveType.Network)
                {
                    if (!NetworkDrive.IsNetworkDriveOnline(drive.RootDirectory.FullName, 1000)) continue;

                    if (!drive.IsReady)
                    {
                        //if no try restoring the connection
                        try
                        {
                            NetworkDrive.RestoreConnection(drive.Name);
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
                else if (!drive.IsReady) continue;

                // if its ready or the network problem is fixed
                // find the media root if it exists
                var root = FindMediaRoot(drive.RootDirectory.FullName, maxDepth, types);
                if (root != null) paths.Add(root);
            }

            return paths.ToArray();
        }

        #endregion
    }
}
