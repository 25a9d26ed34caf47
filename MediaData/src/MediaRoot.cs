/*
 * Pairs a volume name with a filesystem path and orders such roots by volume name alone, and
 * declares an abstract cache of per-title metadata that can be found in a directory, saved from
 * there into the cache, or written out to one.
 */
using System;

namespace MediaData
{
    public class MediaRoot : IComparable
    {
        public string Volume { get; set; }
        public string Path { get; set; }

        public MediaRoot() { }
        public MediaRoot(string volume, string path)
        {
            Volume = volume;
            Path = path;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            MediaRoot root = obj as MediaRoot;
            // Null or any object that is not a MediaRoot throws instead of being ordered.
            if (root == null) throw new ArgumentException("Object was not a Root");
            // Only Volume is compared, so two roots on the same volume compare equal even when
            // their paths differ.
            return Volume.CompareTo(root.Volume);
        }

        #endregion
    }

    public abstract class FileCache
    {
        public abstract void Distribute(MediaDataSet.TitlesRow title, string showPath);
        public abstract bool Contains(MediaDataSet.TitlesRow title);
        public abstract string FindExisting(string titlePath);

        /// <summary>
        /// Saves this title into into an existing cache
        /// </summary>
        /// <param name="title"></param>
        /// <param name="path"></param>
        /// <returns>True on success, false on failure</returns>
        public abstract bool Save(MediaDataSet.TitlesRow title, string path);
    }
}
