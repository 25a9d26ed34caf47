using System;
using System.Collections.Generic;
using System.IO;
using Velravan.Media;

namespace MediaData
{
    /// <summary>
    /// Finds the media files of one type folder of a root and reports the new ones.
    /// </summary>
    public abstract class MediaItemScanner
    {
        /// <summary>
        /// The name of the type folder, such as "movies".
        /// </summary>
        public string Type { get; set; }

        protected MediaItemScanner(string type)
        {
            Type = type;
        }

        public MediaUtil.FileType GetType(string fileName)
        {
            return MediaUtil.GetFiletype(fileName);
        }

        public abstract void Scan(MediaRoot root, Predicate<MediaItem> exists, Action<MediaItem> mediaAdded);

        /// <summary>
        /// Reports every new video or disc image under a show folder, numbered by parse.
        /// </summary>
        protected void ScanShow(MediaRoot root, string showDir, Action<VideoData, string> parse, Predicate<MediaItem> exists, Action<MediaItem> mediaAdded)
        {
            foreach (var file in Directory.GetFiles(showDir, "*", SearchOption.AllDirectories))
            {
                var t = GetType(Path.GetFileName(file));
                if (t != MediaUtil.FileType.Video && t != MediaUtil.FileType.DiscImage) continue;
                var m = new MediaItem(root.Volume, file, Type) { Title = Path.GetFileName(showDir) };
                if (exists(m)) continue;

                var v = new VideoData();
                parse(v, file);
                m.Season = v.season;
                m.Episode = v.episode;
                m.LastEpisode = v.lastepisode;
                mediaAdded(m);
            }
        }
    }

    /// <summary>
    /// tvshows/Show/**: episodes named like S01E02 or 1x02.
    /// </summary>
    public class TVScanner : MediaItemScanner
    {
        public TVScanner(string type)
            : base(type)
        {
        }

        public override void Scan(MediaRoot root, Predicate<MediaItem> exists, Action<MediaItem> mediaAdded)
        {
            foreach (var showDir in Directory.GetDirectories(Path.Combine(root.Path, Type)))
            {
                if (Path.GetFileName(showDir).StartsWith(".")) continue;
                ScanShow(root, showDir, VideoData.ParseTVShowFilename, exists, mediaAdded);
            }
        }
    }

    /// <summary>
    /// anime/Show/** or anime/#Group/Show/**: fansub-style names, always season 0.
    /// </summary>
    public class AnimeScanner : MediaItemScanner
    {
        public AnimeScanner(string type)
            : base(type)
        {
        }

        public override void Scan(MediaRoot root, Predicate<MediaItem> exists, Action<MediaItem> mediaAdded)
        {
            var dirs = new List<string>();
            foreach (var dir in Directory.GetDirectories(Path.Combine(root.Path, Type)))
            {
                if (Path.GetFileName(dir).StartsWith("#")) dirs.AddRange(Directory.GetDirectories(dir));
                else dirs.Add(dir);
            }

            foreach (var showDir in dirs)
            {
                var show = Path.GetFileName(showDir);
                if (show.StartsWith(".") || show.StartsWith("_")) continue;
                ScanShow(root, showDir, (v, file) => { VideoData.ParseAnimeFilename(v, file); v.season = 0; }, exists, mediaAdded);
            }
        }
    }
}
