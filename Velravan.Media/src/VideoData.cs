/*
 * Holds the metadata of one video file and derives episode numbers from its file name.
 * ParseTVShowFilename tries season-and-episode patterns in order and fills season, episode,
 * lastepisode and comment from the first match. ParseAnimeFilename removes CRC, encoder, version
 * and bracketed notes, then reads an episode number or range and the title before it.
 * DataRowObject flattens the fields into a positional array.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;

namespace Velravan.Media {
	public class VideoData {
		public string volume = "";
		public string path = "";
		public long filesize;
		public string mimetype = "";
		public string crc = "";
		public string encoder = "";
		public string title = "";
		public string show = "";
		public string creator = "";
		public string description = "";
		public string comment = "";
		public string genre = "";
		public string type = "";
		public string source = "";
		public string format = "";
		public int duration;
		public string artwork = "";
		/// <summary>
		/// Starts at long.MaxValue; the scanners overwrite it with the file's creation time as a
		/// file time.
		/// </summary>
		public long lastmodified = long.MaxValue;
		public int episode;
		public int total_episodes;
		public int season;
		/// <summary>
		/// Equals episode for a single episode; for a range such as 05-06 it holds the last number.
		/// </summary>
		public int lastepisode;

		public static void ParseAnimeFilename(VideoData video, string file) {
			string crc = "";
			string encoder = "";
			string number = "";
			string title = "";

			// A CRC candidate is eight letters or digits in round or square brackets; the loop
			// below skips candidates without a digit, so a bracketed eight-letter word is not
			// taken.
			var crcBrackets = new Regex("(?i)(\\(|\\[)([A-Z0-9]{8})(\\)|\\])");
			var crcLoose = new Regex("(?i)([^A-Z0-9]([A-Z0-9]{8})[^A-Z0-9])"); // likely crc @ begin/end
			var num = new Regex("[0-9]+");
			var encBegin = new Regex("^(\\(|\\[)([^\\(\\[\\]\\)]+)(\\)|\\]).*?");
			var encEnd = new Regex(".*?(\\(|\\[)([^\\(\\[\\]\\)]+)(\\)|\\])$");
			var encTypeA = new Regex(".*?(\\(|\\[)([^\\(\\[\\]\\)]+)(\\)|\\]).*?");
			var versionRegex = new Regex("(?i).*?[^A-Z](v[0-9])([^A-Z0-9]|$).*?"); // version of file

			string filename = Path.GetFileNameWithoutExtension(file);

			Match m;
			if ((m = crcBrackets.Match(filename)).Success) {
				while (!num.IsMatch(m.Groups[2].ToString()) && (m = m.NextMatch()).Success) {
				}
				if (m.Success) {
					filename = filename.Replace(m.Groups[1] + m.Groups[2].ToString() + m.Groups[3], "");
					crc = m.Groups[2].ToString();
				}
			}

			if (crc.Length == 0 && (m = crcLoose.Match(filename)).Success) {
				while (!num.IsMatch(m.Groups[2].ToString()) && (m = m.NextMatch()).Success) {
				}
				if (m.Success) {
					// Group 1 includes the character on each side, so those characters are removed
					// along with the CRC.
					filename = filename.Replace(m.Groups[1].ToString(), "");
					crc = m.Groups[2].ToString();
				}
			}

			// Only one encoder tag is taken: from the start if there is one, otherwise from the
			// end.
			if ((m = encBegin.Match(filename)).Success) {
				filename = filename.Replace(m.Groups[1] + m.Groups[2].ToString() + m.Groups[3], "");
				encoder = m.Groups[2].ToString();
			} else if ((m = encEnd.Match(filename)).Success) {
				filename = filename.Replace(m.Groups[1] + m.Groups[2].ToString() + m.Groups[3], "").Trim();
				encoder = m.Groups[2].ToString();
			}

			filename = filename.Replace(".", " ").Replace("_", " ").Trim(); // SET SPACE
			filename = Regex.Replace(filename, "\\s{2,}", " "); // REPLACE "EX  MPLE" WITH "EX MPLE"

			// get V1 v2 meaning each file has a version
			if ((m = versionRegex.Match(filename)).Success) {
				filename = filename.Replace(m.Groups[1].ToString(), "");
			}

			var comments = new List<string>();
			// Every bracketed group still left is removed and kept as a comment; the comments are
			// joined later with commas.
			while ((m = encTypeA.Match(filename)).Success) {
				filename = filename.Replace(m.Groups[1] + m.Groups[2].ToString() + m.Groups[3], "");
				comments.Add(m.Groups[2].ToString());
			}

			// The patterns are tried in order and the first match wins: number ranges, then ep or
			// episode prefixes, then a bare number of one to three digits, preferring one followed
			// only by non-digits.
			var regex = new Regex[] {
				new Regex("(?i)(.*?)(\\W|^)(\\d{1,3}-\\d{1,3})(\\W|$)(.*?)"),
				new Regex("(?i)(.*?)(\\W|^)(\\d{1,3}\\s*&\\s*\\d{1,3})(\\W|$)(.*?)"),
				new Regex("(?i)(.*?)(\\W|^)(ep\\s*(\\d{1,3}))(\\W|$)(.*?)"),
				new Regex("(?i)(.*?)(\\W|^)(episode\\s*(\\d{1,3}))(\\W|$)(.*?)"),
				new Regex("(?i)(.*?)(\\W|^)(ep[A-Z]*\\s*(\\d{1,3}))(\\W|$)(.*?)"),
				new Regex("(.*?)(\\W|^)(\\d{1,3})(\\W\\D+$|$)"),
				new Regex("(.*?)(\\W|^)(\\d{1,3})(\\W|$)(.*?)"),
			};

			var numOnly = new Regex("^.*?(\\d+).*?$");
			for (int i = 0; i < regex.Length; i++) {
				if ((m = regex[i].Match(filename)).Success) {
					// Example: "[Group] Some Show - 05 [ABCD1234]" loses CRC ABCD1234 and encoder
					// Group, then matches pattern 5 with the text "Some Show -". The range from +
					// to = in the class keeps the dash, and the trailing " -" is then dropped,
					// giving title "Some Show" and number 05.
					title = Regex.Replace(Regex.Replace(m.Groups[1].ToString(), "(?i)[^A-Z0-9 !~\\+-=']+", ""), "\\s+[^\\w]+$", "").Trim();

					switch (i) {
					case 5:
					case 0:
					case 1:
					case 6:
						filename = filename.Replace(m.Groups[2].ToString() + m.Groups[3] + m.Groups[4], "");
						// SET NUMBER
						if (i < 2) {
							var nums = new List<string>();

							number = m.Groups[3].ToString();
							// Takes out each run of digits in turn, so "01-02" and "01 & 02" both
							// become "01-02".
							while ((m = numOnly.Match(number)).Success) {
								nums.Add(m.Groups[1].ToString());
								number = number.Remove(m.Groups[1].Index, m.Groups[1].Length);
							}

							number = "";
							for (int j = 0; j < nums.Count; j++) {
								if (j != 0)
									number += "-";
								number += nums[j];
							}
						} else { // parse only single number
							number = m.Groups[3].ToString();
						}
						break;
					case 2:
					case 3:
					case 4:
						// These patterns have an extra group holding just the digits, so the
						// number is group 4 and the trailing separator group 5.
						filename = filename.Replace(m.Groups[2].ToString() + m.Groups[3] + m.Groups[5], "");
						number = m.Groups[4].ToString();
						m = numOnly.Match(number);
						number = m.Groups[1].ToString();
						break;
					}
					break; // stop the loop
				}
			}

			// NEW TITLE FORMATTING
			video.title = title != "" ?
				title :
				Regex.Replace(Regex.Replace(Regex.Replace(filename, "(?i)[^A-Z0-9 !~\\+-=]+", ""), "\\s{2,}", " "), "\\s+[^\\w]+$", "").Trim();

			video.encoder = encoder;
			video.crc = crc;
			video.comment = string.Join(", ", comments.ToArray());

			// When no number was found, the episode fields keep their previous values.
			if (Regex.IsMatch(number, "\\d{1,3}-\\d{1,3}")) {
				string[] nums = number.Split(new char[] { '-' });
				video.episode = int.Parse(nums[0]);
				video.lastepisode = int.Parse(nums[1]);
			} else if (number != "") {
				video.episode = int.Parse(number);
				video.lastepisode = video.episode;
			}
		}

		public static void ParseTVShowFilename(VideoData video, string file) {
			// Each pattern ends with a separator and an extension of at least three word
			// characters, so the name must include its extension.
			Regex[] regex = new Regex[] {
				new Regex(@"(?i)(?:^.*?[^a-z0-9]|^)s?(\d{1,2})[a-z]+(\d{1,2})[\-_. ](?:ep|[a-z])?(\d{1,2})((?:[^a-z0-9].*?|\.)\w{3,})$"),
				new Regex(@"(?i)(?:^.*?[^a-z0-9]|^)s?(\d{1,2})[a-z]+(\d{1,2})((?:[^a-z0-9].*?|\.)\w{3,})$"),
				new Regex(@"(?i)(?:^.*?[^a-z0-9]|^)(\d{3})((?:[^a-z0-9](\D)*?|\.)\w{3,})$"),
				new Regex(@"(?i)(?:^.*?[^a-z0-9]|^)(\d{3})((?:[^a-z0-9].*?|\.)\w{3,})$"),
				new Regex(@"(?i)(?:^.*?[^a-z0-9]|^)s?(\d{1,2})[^a-z0-9].*?(?:e|d|ep)(\d{1,2})((?:[^a-z0-9].*?|\.)\w{3,})$"),
				new Regex(@"(?i)(?:^.*?[^a-z0-9]|^)[a-z]+(\d{1,2})((?:[^a-z0-9].*?|\.)\w{3,})$"),
			};

			for (int i = 0; i < regex.Length; i++) {
				Match match = regex[i].Match(Path.GetFileName(file));
				if (!match.Success)
					continue;

				switch (i) {
				case 0:
					// Example: "Show.S01E02-03.Title.mkv" gives season 1, episodes 2 to 3 and
					// comment ".Title", whose leading dot MoveTVShow strips.
					video.season = int.Parse(match.Groups[1].Value);
					video.episode = int.Parse(match.Groups[2].Value);
					video.lastepisode = int.Parse(match.Groups[3].Value);
					if (video.lastepisode < video.episode)
						video.lastepisode = video.episode;
					video.comment = Path.GetFileNameWithoutExtension(match.Groups[4].ToString());
					return;
				case 1:
				case 4:
					video.season = int.Parse(match.Groups[1].Value);
					video.lastepisode = video.episode = int.Parse(match.Groups[2].Value);
					video.comment = Path.GetFileNameWithoutExtension(match.Groups[3].ToString());
					return;
				case 2:
				case 3:
					// The three digits split into one season digit and two episode digits, so
					// "105" is season 1, episode 5.
					video.season = int.Parse(match.Groups[1].Value.Substring(0, 1));
					video.lastepisode = video.episode = int.Parse(match.Groups[1].Value.Substring(1, 2));
					video.comment = Path.GetFileNameWithoutExtension(match.Groups[2].ToString());
					return;
				case 5:
					// Season 0 keeps the file out of sorting in TVScanner, which needs a positive
					// season.
					video.season = 0;
					video.lastepisode = video.episode = int.Parse(match.Groups[1].Value);
					video.comment = Path.GetFileNameWithoutExtension(match.Groups[2].ToString());
					return;
				default:
					return;
				}
			}
		}

		public object[] DataRowObject {
			get {
				// The values are positional, so reordering them changes which column each one
				// lands in for any caller that adds this array as a row.
				return new object[] { this.volume, this.path, this.filesize, this.mimetype, this.crc, this.encoder, this.format,
								this.duration, this.title, this.episode, this.lastepisode, this.total_episodes, this.season, this.show, this.creator,
								this.description, this.comment, this.genre, this.type, this.source, this.artwork, this.lastmodified };
			}
		}
	}
}
