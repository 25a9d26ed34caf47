/*
 * Classifies media files by extension and finds files on disk. GetFiletype and GetMimeType look up
 * a lowercased extension without its dot. FindImage returns the first file found recursively whose
 * extension is accepted, and RelatedFiles lists files in the same folder that share a base name.
 * The scanners use these to pick cover art, set MIME types and move companion files.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Velravan.Media {
	public class MediaUtil {
		/// <summary>
		/// Entries are lowercase and have no dot, because lookups use the lowercased extension with
		/// its dot removed.
		/// </summary>
		public static string[] BasicVideoExtensions = new string[] { "mkv", "mp4", "avi", "mpg", "ogm", "wmv", "mov", "divx", "ifo" };
		public static string[] BasicDiscImageExtensions = new string[] { "img", "cue", "iso" };
		public static string[] BasicPictureExtensions = new string[] { "jpg", "png", "gif" };
		public static string[] BasicMusicExtensions = new string[] { "mp3", "wma", "ogg", "flac", "wav" };

		public enum FileType {
			Unknown,
			Video,
			DiscImage,
			Picture,
			Music,
			Application,
			Iso = DiscImage
		}

		public static FileType GetFiletype(string filePath) {
			string extension = Path.GetExtension(filePath).ToLower();
			// A path without an extension gives an empty string, so it returns Unknown before any
			// dot is removed.
			if (string.IsNullOrEmpty(extension))
				return FileType.Unknown;

			// remove first dot
			extension = extension.Substring(1);
			if (Array.IndexOf(BasicVideoExtensions, extension) > -1)
				return FileType.Video;

			if (Array.IndexOf(BasicDiscImageExtensions, extension) > -1)
				return FileType.DiscImage;

			if (Array.IndexOf(BasicPictureExtensions, extension) > -1)
				return FileType.Picture;

			if (Array.IndexOf(BasicMusicExtensions, extension) > -1)
				return FileType.Music;

			return FileType.Unknown;
		}

		// (First Picture File Found In Directory)
		public static string FindImage(string dir, ICollection<string> acceptedExtensions) {
			// The search is recursive and stops at the first match in the order the file system
			// lists files, so which of several pictures wins does not depend on its name; null
			// means nothing matched.
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) {
				string ext = Path.GetExtension(file).ToLower();
				if (ext.Length >= 1) {
					foreach (string e in acceptedExtensions) {
						if (ext.Substring(1).Equals(e.ToLower()))
							return file;
					}
				}
			}
			return null;
		}

		public static string[] RelatedFiles(string path) {
			string name = Path.GetFileNameWithoutExtension(path);
			// The pattern matches the file itself and every file in the same folder named with the
			// base name and a dot; for "show.s01e02.mkv" it is "show.s01e02.*", which also finds
			// "show.s01e02.srt".
			return Directory.GetFiles(Path.GetDirectoryName(path), name + ".*");
		}

		/// <summary>
		/// The extension is without its dot, in any case; anything not listed maps to the
		/// generic binary type.
		/// </summary>
		public static string GetMimeType(string extension) {
			switch (extension.ToLower()) {
			case "mkv":
				return "video/x-matroska";
			case "mp4":
				return "video/mp4v-es";
			case "avi":
				return "video/x-msvideo";
			case "ogm":
				return "video/x-mpeg";
			case "mpg":
			case "mpeg":
				return "video/mpeg";
			default:
				return "application/octet-stream";
			}
		}
	}
}
