/*
 * Keeps one PNG per title under Root, in a folder named after the title's type, and copies it out
 * to show folders. Both Save overloads create the folder first, scale the image down when
 * MaxImageSize is set, and return false instead of throwing when loading or encoding fails.
 * Contains, TryGetImagePath, Save and Distribute all build the path through MakeCachePath, so an
 * entry is found only while Root and the title's Type and Name stay the same.
 */
using Velravan.Utilities;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Velravan.Media
{
    public class ImageCache : FileCache
    {
        public string Root { get; set; }
        public Size MaxImageSize { get; set; }

        public ImageCache(string root)
        {
            Root = root;
            // Size.Empty turns resizing off, so images keep their own size until a caller sets a
            // limit.
            MaxImageSize = Size.Empty;
        }

        private string MakeCachePath(TestData.TitlesRow title)
        {
            // Example: Root "C:\cache", Type "Anime" and Name "Foo" give "C:\cache\Anime\Foo.png".
            return Path.Combine(Root, title.Type + Path.DirectorySeparatorChar + title.Name) + ".png";
        }

        public override bool Contains(TestData.TitlesRow title)
        {
            var path = MakeCachePath(title);
            return File.Exists(path);
        }

        public string TryGetImagePath(TestData.TitlesRow title, string def)
        {
            return Contains(title) ? MakeCachePath(title) : def;
        }

        public override bool Save(TestData.TitlesRow title, string artworkPath)
        {
            var path = MakeCachePath(title);

            // The folder is created outside the try, so an error here propagates instead of
            // returning false.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            try
            {
                // Whatever Image.FromFile can read is re-encoded as PNG; a missing or unreadable
                // file ends in the catch and yields false.
                using (Image img = Image.FromFile(artworkPath))
                {
                    // resize the image to maxsize
                    if (MaxImageSize != Size.Empty)
                    {
                        using (Image resized = ImageTools.Resize(img, MaxImageSize, true, InterpolationMode.HighQualityBicubic))
                        {
                            resized.Save(path, ImageFormat.Png);
                        }
                    }
                    else // else save with original size
                    {
                        img.Save(path, ImageFormat.Png);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The caller keeps ownership of image: only the resized copy is disposed here.
        /// </summary>
        public bool Save(TestData.TitlesRow title, Image image)
        {
            var path = MakeCachePath(title);

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            try
            {
                // resize the image to maxsize
                if (MaxImageSize != Size.Empty)
                {
                    using (Image resized = ImageTools.Resize(image, MaxImageSize, true, InterpolationMode.HighQualityBicubic))
                    {
                        resized.Save(path, ImageFormat.Png);
                    }
                }
                else // else save with original size
                {
                    image.Save(path, ImageFormat.Png);
                }

            }
            catch
            {
                return false;
            }
            return true;
        }

        public override string FindExisting(string titlePath)
        {
            // Searches the given folder through MediaUtil for a file with a basic picture
            // extension; callers treat null as nothing found.
            return MediaUtil.FindImage(titlePath, MediaUtil.BasicPictureExtensions);
        }


        public override void Distribute(TestData.TitlesRow title, string showPath)
        {
            if (Contains(title))
            {
                try
                {
                    var path = MakeCachePath(title);
                    // The copy keeps the cache file name, such as "Foo.png", and overwrites an
                    // earlier copy in the show folder; copy errors are swallowed, so one bad
                    // folder does not end a distribution pass.
                    File.Copy(path, Path.Combine(showPath, Path.GetFileName(path)), true);
                }
                catch
                {
                }
            }
        }

    }
}
