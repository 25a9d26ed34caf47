using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velravan.Media;

namespace MediaData
{
    /// <summary>
    /// Finds the media root of each mounted volume: the first folder, at most MaxDepth levels
    /// down, that holds a folder of one of the types or a .mediadir file.
    /// </summary>
    public class MediaRootManager
    {
        private string[] types;

        public int MaxDepth { get; set; }
        public List<MediaRoot> Roots { get; private set; }

        public MediaRootManager(string[] types)
        {
            this.types = types;
            MaxDepth = 2;
            Roots = new List<MediaRoot>();
        }

        /// <summary>
        /// Rebuilds Roots from the fixed and network drives that are ready, one root a volume.
        /// </summary>
        public void Refresh()
        {
            var roots = new List<MediaRoot>();
            foreach (var path in VolumeScanner.FindAllMediaRoots(MaxDepth, types, DriveType.Fixed, DriveType.Network))
            {
                var volume = new DriveInfo(path).VolumeLabel;
                if (!roots.Any(r => r.Volume == volume)) roots.Add(new MediaRoot(volume, path));
            }
            roots.Sort();
            Roots = roots;
        }

        /// <summary>
        /// The root path on the volume, or null when the volume is not online.
        /// </summary>
        public string this[string volume]
        {
            get { return Roots.Where(r => r.Volume == volume).Select(r => r.Path).FirstOrDefault(); }
        }

        public bool IsOnline(string volume)
        {
            return this[volume] != null;
        }
    }
}
