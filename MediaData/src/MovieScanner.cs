/*
 * Walks each movie folder under the root's folder for this scanner's type, uses the folder name as
 * the title, and passes every video or disc image file beneath it to mediaAdded when the exists
 * callback reports it as unknown.
 */
using System;
using System.IO;

namespace MediaData
{
    public class MovieScanner : MediaItemScanner
    {
        public MovieScanner(string type)
            : base(type)
        {
        }

        public override void Scan(MediaRoot root, Predicate<MediaItem> exists, Action<MediaItem> mediaAdded)
        {
            // Format: media_volume/movie/movie_name/movie.type
            foreach (var movieDir in Directory.GetDirectories(Path.Combine(root.Path, Type)))
            {
                var dirName = Path.GetFileName(movieDir);
                // Folders whose names start with a dot or underscore are skipped along with
                // everything inside them.
                if (dirName.StartsWith(".") || dirName.StartsWith("_")) continue;
                foreach (var file in Directory.GetFiles(movieDir, "*", SearchOption.AllDirectories))
                {
                    var t = GetType(Path.GetFileName(file));
                    if (t != MediaUtil.FileType.Video && t != MediaUtil.FileType.DiscImage) continue;
                    var m = new MediaItem(root.Volume, file);
                    // Files in nested subfolders still take the top movie folder's name as their
                    // title.
                    m.Title = dirName;
                    m.Type = Type;

                    if (!exists(m))
                    {
                        mediaAdded(m);
                    }
                }
            }
        }
    }
}
