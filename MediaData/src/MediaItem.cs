/*
 * Plain data holder for one media file, identified by its volume and path, with optional title,
 * type, creation time and season and episode numbers that callers set after construction.
 */
using System;

namespace MediaData
{
    public class MediaItem
    {
        public string Path { get; set; }
        public string Volume { get; set; }
        public String Title { get; set; }
        public string Type { get; set; }
        
        public DateTime CreationTime { get; set; }

        public MediaItem(string volume, string path, string type)
        {
            this.Volume = volume;
            this.Path = path;
            this.Type = type;
        }

        /// <summary>
        /// Leaves Type null, unlike the three-argument constructor.
        /// </summary>
        public MediaItem(string volume, string path)
        {
            this.Volume = volume;
            this.Path = path;
        }

        public int Episode { get; set; }
        
        public int LastEpisode { get; set; }


        public int Season { get; set; }
    }
}
