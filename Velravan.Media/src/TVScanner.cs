/*
 * Scans a media root for TV shows, one folder per show under the Type subfolder, and reports each
 * recognised video file through the callback. Files of type "media" get season and episode read
 * from their name. When SortSeasons is set and both numbers are positive, MoveTVShow moves the
 * file into a season folder named by SeasonString, along with same-named companion files, and the
 * reported path follows the move.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Velravan.Media {
	public class TVScanner : TypeScanner {
		public bool SortSeasons { get; set; }
		public string SeasonString { get; set; }

		public TVScanner(string type)
			: base(type) {
			// Format string that takes the season number; the default gives "Season 3" for season
			// 3.
			SeasonString = "Season {0}";
		}

		public override void Scan(string rootPath, Predicate<VideoData> exists, Action<VideoData> mediaAdded) {
			string volume = new DriveInfo(rootPath).VolumeLabel;

			string rootWithSlash = rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? rootPath : rootPath + Path.DirectorySeparatorChar;
			foreach (string showDirectory in Directory.GetDirectories(Path.Combine(rootPath, Type))) {
				string currentShow = Path.GetFileName(showDirectory);
				if (currentShow.StartsWith("."))
					continue;

				string cover = MediaUtil.FindImage(showDirectory, PictureExtensions);
				if (cover != null)
					cover = cover.Replace(rootWithSlash, "");

				foreach (string episode in Directory.GetFiles(showDirectory, "*.*", SearchOption.AllDirectories)) {
					string videoType = GetVideoType(Path.GetFileName(episode));
					if (videoType == null)
						continue;

					string filePath = episode.Replace(rootWithSlash, "");
					var video = new VideoData();
					video.path = filePath;
					video.volume = volume;

					if (exists != null && exists(video))
						continue;

					var info = new FileInfo(episode);

					if (videoType == "media")
						VideoData.ParseTVShowFilename(video, episode);

					video.mimetype = MediaUtil.GetMimeType(info.Extension.Substring(1));
					video.filesize = info.Length;
					video.title = video.show = currentShow;
					video.type = Type;
					video.lastmodified = info.CreationTime.ToFileTime();
					video.format = videoType;
					video.artwork = cover != null ? cover : "";

					// For show "Foo", season 2, episode 7 the title becomes "Foo 2x07"; files
					// lacking either number use their own base name as the title.
					if (video.episode > 0 && video.season > 0 && SortSeasons) {
						video.title = video.show + " " + video.season + "x" + video.episode.ToString().PadLeft(2, '0');
						string newPath = MoveTVShow(showDirectory, episode, video);
						if (newPath != episode)
							video.path = newPath.Replace(rootWithSlash, "");
					} else {
						video.title = Path.GetFileNameWithoutExtension(episode);
					}

					mediaAdded(video);
				}
			}
		}

		protected string MoveTVShow(string showDir, string path, VideoData v) {
			string comment = v.comment;
			// This pattern can match an empty string, so it succeeds for any comment; it trims
			// leading and trailing underscores, dashes, dots and spaces, so "_Pilot." becomes
			// "Pilot".
			var commentMatch = Regex.Match(comment, "(?i)^[_\\-\\. ]*(.*?)[_\\-\\. ]*$");
			if (commentMatch.Success)
				comment = commentMatch.Groups[1].Value;
			if (comment.Length > 0)
				comment = "." + comment.Trim();

			string epSpan = v.lastepisode > v.episode ? "-" + v.lastepisode.ToString().PadLeft(2, '0') : "";
			// Example: show "My Show", season 1, episodes 5 to 6, comment "Pilot" and ".mkv" give
			// "My Show.s01e05-06.Pilot.mkv"; the next line turns the space into a dot.
			string newName = v.show + ".s" + v.season.ToString().PadLeft(2, '0') + "e" + v.episode.ToString().PadLeft(2, '0') + epSpan + comment + Path.GetExtension(path);
			newName = Regex.Replace(newName, "\\s+", ".");

			string newPath = showDir + Path.DirectorySeparatorChar + string.Format(SeasonString, v.season) + Path.DirectorySeparatorChar + newName;
			// The comparison ignores case, so a file already at its target name is left in place.
			if (path.ToLower().Equals(newPath.ToLower()))
				return path;

			try {
				// If the season folder already has that name, the file goes into the show folder
				// itself; if that is taken too, nothing moves and the file keeps its path.
				if (File.Exists(newPath))
					newPath = showDir + Path.DirectorySeparatorChar + newName;

				if (!File.Exists(newPath)) {
					if (!Directory.Exists(Path.GetDirectoryName(newPath)))
						Directory.CreateDirectory(Path.GetDirectoryName(newPath));

					File.Move(path, newPath);

					// The main file has already left its old place, so this lists only companions
					// such as subtitles. Other video files with the same base name stay, and a
					// companion is not moved over an existing file.
					foreach (string f in MediaUtil.RelatedFiles(path)) {
						if (GetVideoType(f) != null)
							continue;

						string renamed = Path.ChangeExtension(newPath, Path.GetExtension(f));
						if (!File.Exists(renamed))
							File.Move(f, renamed);
					}
				} else
					return path;
			} catch {
				// Any I/O error returns the original path for the caller to report.
				return path;
			}

			return newPath;
		}
	}
}
