/*
 * Classifies files by extension against fixed lists of video, disc image and picture extensions,
 * finds the first file in a directory tree with an accepted extension, lists files sharing a base
 * name, and maps a few video extensions to MIME types. Extension checks use the extension without
 * its leading dot.
 */
namespace MediaData
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class MediaUtil
    {

        public enum FileType
        {
            Unknown,
            Video,
            DiscImage,
            Picture
        }

        public static string[] BasicVideoExtensions =
            new string[] { "mkv", "mp4", "avi", "mpg", "ogm", "wmv", "mov", "divx", "ifo" };
        public static string[] BasicDiscImageExtensions =
            new string[] { "img", "cue", "iso" };
        public static string[] BasicPictureExtensions =
            new string[] { "jpg", "png", "gif" };

        public static FileType GetFiletype(string filePath)
        {
            // Path.GetExtension keeps the dot, so "Movie.MKV" gives ".MKV", which is lowered to
            // ".mkv" and then cut to "mkv" before lookup.
            string ext = Path.GetExtension(filePath).ToLower();
            if (String.IsNullOrEmpty(ext)) return FileType.Unknown;
            ext = ext.Substring(1);
            // Lists are tried in the order video, disc image, picture; an extension in none of
            // them, or a file with no extension, is Unknown.
            if (Array.IndexOf(BasicVideoExtensions, ext) > -1)
            {
                return FileType.Video;
            }
            else if (Array.IndexOf(BasicDiscImageExtensions, ext) > -1)
            {
                return FileType.DiscImage;
            }
            else if (Array.IndexOf(BasicPictureExtensions, ext) > -1)
            {
                return FileType.Picture;
            }
            else
            {
                return FileType.Unknown;
            }
        }

        public static string FindImage(
            string dir, ICollection<string> acceptedExtensions)
        {
            // The whole tree under dir is listed first, and the first file in that order whose
            // lowered extension equals any accepted extension, also lowered, is returned; null
            // when nothing matches.
            string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            foreach (string f in files)
            {
                string ext = System.IO.Path.GetExtension(f).ToLower();
                if (ext.Length < 1) continue;
                foreach (string e in acceptedExtensions)
                {
                    if (ext.Substring(1).Equals(e.ToLower())) return f;
                }
            }
            return null;
        }

        /// <summary>
        /// Similar to Directory.GetFiles, except the returned array includes all the filepaths
        /// with the same filename but different extension
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string[] RelatedFiles(string path)
        {
            return Directory.GetFiles(
                Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".*");
        }

        public static string GetMimeType(string extension)
        {
            // Matching is exact and case-sensitive without a dot, so "MKV" or ".mkv" fall through
            // to the generic binary type.
            switch (extension)
            {
                case "mkv": return "video/x-matroska";
                case "mp4": return "video/mp4v-es";
                case "avi": return "video/x-msvideo";
                case "ogm": return "video/x-mpeg";
                case "mpeg": return "video/mpeg";
            }
            return "application/octet-stream";
        }

    }
}
