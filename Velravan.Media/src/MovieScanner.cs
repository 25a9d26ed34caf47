/*
 * Scans a media root for movies, treating each folder under the subfolder named by Type as one
 * movie. Every recognised video file inside that folder, at any depth, is reported through the
 * callback with a path relative to the root.
 */
using System;
using System.IO;

namespace Velravan.Media {
	public class MovieScanner : TypeScanner {
		public MovieScanner(string type)
			: base(type) { }

		public override void Scan(string rootPath, Predicate<VideoData> exists, Action<VideoData> mediaAdded) {
			string volume = new DriveInfo(rootPath).VolumeLabel;

			// With the trailing separator in the prefix, removing it leaves a relative path such
			// as "Movies\Title\film.mkv" with no leading separator.
			string rootWithSlash = rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? rootPath : rootPath + Path.DirectorySeparatorChar;
			foreach (string movieDirectory in Directory.GetDirectories(Path.Combine(rootPath, Type))) {
				string currentMovie = Path.GetFileName(movieDirectory);
				if (currentMovie.StartsWith(".") || currentMovie.StartsWith("_"))
					continue;

				string cover = MediaUtil.FindImage(movieDirectory, PictureExtensions);
				if (cover != null)
					cover = cover.Replace(rootWithSlash, "");

				foreach (string movie in Directory.GetFiles(movieDirectory, "*", SearchOption.AllDirectories)) {
					string videoType = GetVideoType(Path.GetFileName(movie));
					if (videoType == null)
						continue;

					var video = new VideoData();
					video.path = movie.Replace(rootWithSlash, "");
					video.volume = volume;

					// The exists check runs once path and volume are set but before the file is
					// read, so files already known cost no more I/O.
					if (exists != null && exists(video))
						continue;

					var info = new FileInfo(movie);

					video.mimetype = MediaUtil.GetMimeType(info.Extension.Substring(1));
					video.filesize = info.Length;
					video.title = video.show = currentMovie;
					video.type = Type;
					video.format = videoType;
					video.lastmodified = info.CreationTime.ToFileTime();

					video.artwork = cover != null ? cover : "";

					mediaAdded(video);
				}
			}
		}
	}
}
