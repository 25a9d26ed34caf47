/*
 * Caches one PNG per title under Root, at Root/Type/Name.png, and copies it out on request. Save
 * copies a given artwork file into that slot, Contains and TryGetImagePath test for it on disk,
 * and Distribute copies it into a show folder.
 */
using System;
using System.IO;

namespace MediaData {
	public class ImageCache : FileCache{

		public string Root { get; set; }
		public ImageCache(string root) {
			Root = root;
		}

		private string MakeCachePath(MediaDataSet.TitlesRow title) {
			// Example: Root "/c", Type "tv", Name "Show" gives "/c/tv/Show.png".
			return Path.Combine (Root, title.Type + Path.DirectorySeparatorChar + title.Name) + ".png";
		}

		public override bool Contains(MediaDataSet.TitlesRow title) {
			var cachePath = MakeCachePath(title);
			return File.Exists(cachePath);
		}

		public string TryGetImagePath(MediaDataSet.TitlesRow title, string def) {
			var path = Contains (title) ? MakeCachePath (title) : null;
			return path ?? def;
		}

		public override bool Save(MediaDataSet.TitlesRow title, string artworkPath) {
			var cachePath = MakeCachePath (title);
			if (!Directory.Exists (Path.GetDirectoryName (cachePath))) {
				Directory.CreateDirectory (Path.GetDirectoryName(cachePath));
			}
			try {
				// Copy without overwrite throws if the cached file already exists, so any existing
				// image is kept and false is returned.
				File.Copy (artworkPath, cachePath);
			} catch {
				return false;
			}
			return true;
		}
		public override string FindExisting(string titlePath) {
			return MediaUtil.FindImage (titlePath, MediaUtil.BasicPictureExtensions);
		}

		public override void Distribute(MediaDataSet.TitlesRow title, string showPath) {
			if (Contains (title)) {
				try {
					string cachePath = MakeCachePath (title);
					// Overwrites any file of the same name in showPath; failures are swallowed.
					File.Copy (cachePath, Path.Combine (showPath, Path.GetFileName (cachePath)), true);
				} catch {
				}
			}
		}
	}
}
