/*
 * Scans each media root with every registered scanner, collecting new files and catalogue paths
 * whose files are gone, then passes them to the subclass's add and remove hooks. Subclasses supply
 * the catalogue side: the existence check, adding, removing and listing stored paths per volume.
 * Each root raises BeginImport and EndImport with its own counts. Only after every root is scanned
 * does the commit run between BeginCommit and EndCommit, so an exception while scanning means no
 * AddItem or RemoveItem call is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaData
{
    /// <summary>
    /// The progress of one root's import.
    /// </summary>
    public class ImportEventArgs : EventArgs
    {
        public MediaRoot Root { get; private set; }
        public int Added { get; private set; }
        public int Removed { get; private set; }

        public ImportEventArgs(MediaRoot root, int added, int removed)
        {
            Root = root;
            Added = added;
            Removed = removed;
        }
    }

    /// <summary>
    /// Scans the roots with the scanners and hands what is new and what is gone to the catalogue:
    /// each root is imported into queues first, then all of them are committed at once.
    /// </summary>
    public abstract class MediaImporter
    {
        protected MediaRootManager roots;

        public List<MediaItemScanner> Scanners { get; private set; }

        public event EventHandler<ImportEventArgs> BeginImport;
        public event EventHandler<ImportEventArgs> EndImport;
        public event EventHandler BeginCommit;
        public event EventHandler EndCommit;

        protected MediaImporter(MediaRootManager roots)
        {
            this.roots = roots;
            Scanners = new List<MediaItemScanner>();
        }

        protected abstract bool ItemExists(MediaItem item);
        protected abstract void AddItem(MediaItem item);
        protected abstract void RemoveItem(MediaItem item);
        /// <summary>
        /// The full paths of the catalogue's files on the volume.
        /// </summary>
        protected abstract IEnumerable<string> GetExistingItems(string volume);

        public void ScanVolumes(IEnumerable<MediaRoot> volumes)
        {
            var added = new List<MediaItem>();
            var removed = new List<MediaItem>();

            foreach (var root in volumes.ToList())
            {
                if (BeginImport != null) BeginImport(this, new ImportEventArgs(root, 0, 0));
                // These counts let EndImport report only this root's items: with 5 added by
                // earlier roots and 8 after this one, it reports 3.
                int addedBefore = added.Count, removedBefore = removed.Count;

                foreach (var scanner in Scanners)
                {
                    // A root without this scanner's type folder is skipped for that scanner, so
                    // Scan only runs on folders that exist.
                    if (!Directory.Exists(Path.Combine(root.Path, scanner.Type))) continue;
                    // ItemExists lets the scanner drop files already in the catalogue before they
                    // are reported.
                    scanner.Scan(root, ItemExists, item =>
                    {
                        item.CreationTime = File.GetCreationTime(item.Path);
                        added.Add(item);
                    });
                }
                // Each stored path on this root's volume whose file no longer exists becomes a
                // removal, built from the volume and path alone.
                removed.AddRange(GetExistingItems(root.Volume).Where(path => !File.Exists(path)).Select(path => new MediaItem(root.Volume, path)).ToList());

                if (EndImport != null) EndImport(this, new ImportEventArgs(root, added.Count - addedBefore, removed.Count - removedBefore));
            }

            if (BeginCommit != null) BeginCommit(this, EventArgs.Empty);
            // All additions are applied before any removal.
            added.ForEach(AddItem);
            removed.ForEach(RemoveItem);
            if (EndCommit != null) EndCommit(this, EventArgs.Empty);
        }
    }
}
