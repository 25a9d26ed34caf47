/*
 * Caches scraper results in memory per title and applies them to the title's rows. Each Save
 * overload applies a result to the title and its episode rows under the data set's LockObject,
 * then stores it under a key built from Type and Name. SaveCompleteCache and LoadCompleteCache
 * persist the whole dictionary as one DataContract file, and Distribute writes one title's result
 * into its show folder.
 */
using System.Runtime.Serialization;
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;
using Velravan.WebScraper;
namespace MediaData {
	public class ScraperFileCache : FileCache {
		public string Root { get; set; }
		/// <summary>
		/// Keys are Type and Name joined with no separator, e.g. "tv" and "Show" give "tvShow".
		/// </summary>
		private Dictionary<string, ScraperResult> inMemoryCache = new Dictionary<string, ScraperResult>();
		public ScraperFileCache(string root) {
			Root = root;
		}

		public void SaveCompleteCache(string targetFile) {
			var serializer = new DataContractSerializer (typeof(Dictionary<string, ScraperResult>));
			using (var s = File.Create (targetFile)) {
				serializer.WriteObject (s, inMemoryCache);
			}
		}
		public void LoadCompleteCache(string file) {
			// A missing file leaves the current cache as it is.
			if (!File.Exists (file)) {
				return;
			}
			try {
				var serializer = new DataContractSerializer (typeof(Dictionary<string, ScraperResult>));
				using (var s = File.OpenRead (file)) {
					inMemoryCache = (Dictionary<string, ScraperResult>)serializer.ReadObject (s);
				}
			} catch {
				// Any read or deserialization error replaces the cache with an empty one.
				inMemoryCache = new Dictionary<string, ScraperResult> ();
			}
		}

		public string MakeCachePath(MediaDataSet.TitlesRow title) {
			// The same path is returned for every title, so Save only makes sure Root exists.
			return Path.Combine (Root, "tmp_scrapedInfo.xml");
		}
		public override bool Contains(MediaDataSet.TitlesRow title) {
			return inMemoryCache.ContainsKey(title.Type + title.Name);
		}

		public ScraperResult GetResult(MediaDataSet.TitlesRow title) {
			if (inMemoryCache.ContainsKey (title.Type + title.Name)) {
				return inMemoryCache [title.Type + title.Name];
			}
			return null;
		}
		public override bool Save(MediaDataSet.TitlesRow title, string artworkPath) {
			var cachePath = MakeCachePath(title);
			if (!Directory.Exists (Path.GetDirectoryName (cachePath))) {
				Directory.CreateDirectory (Path.GetDirectoryName(cachePath));
			}
			// artworkPath is read as a scraper result file, not an image.
			var result = ScraperResult.FromFile (artworkPath);
			lock (((MediaData.MediaDataSet)title.Table.DataSet).LockObject) {
				ApplyScraperResult(result, title);
			}
			// Removing first turns Add into a replace when the title is cached again.
			if (inMemoryCache.ContainsKey (title.Type + title.Name)) {
				inMemoryCache.Remove (title.Type + title.Name);
			}
			inMemoryCache.Add (title.Type + title.Name, result);
			return true;
		}
		/// <summary>
		/// Unlike the file overload, errors from applying or caching are caught and reported as
		/// false.
		/// </summary>
		public bool Save(MediaDataSet.TitlesRow title, ScraperResult result) {
			var cachePath = MakeCachePath(title);
			if (!Directory.Exists (Path.GetDirectoryName (cachePath))) {
				Directory.CreateDirectory (Path.GetDirectoryName(cachePath));
			}
			try {
				lock (((MediaData.MediaDataSet)title.Table.DataSet).LockObject) {
					ApplyScraperResult(result, title);
				}
				if (inMemoryCache.ContainsKey (title.Type + title.Name)) {
					inMemoryCache.Remove (title.Type + title.Name);
				}
				inMemoryCache.Add (title.Type + title.Name, result);
			} catch {
				return false; 
			}
			return true;
		}
			
		public override string FindExisting(string titlePath) {
			// Example: "/shows/Foo" gives "/shows/Foo/Foo.xml".
			var xmlPath = Path.Combine (titlePath, Path.GetFileName (titlePath) + ".xml");
			if (File.Exists (xmlPath)) {
				return xmlPath;
			}
			return null;
		}

		public void ApplyScraperResult(ScraperResult result, MediaDataSet.TitlesRow title) {
			title.Description = result.Summary;
			foreach (Episode episode in result.Episodes) {
				// Episodes numbered 0 are skipped entirely.
				if (episode.EpisodeNumber != 0) {
					if (episode.Season <= 0) {
						// Negative seasons are clamped to 0 on the result's episode object itself,
						// so the cached result keeps the clamped value.
						episode.Season = 0;
					}
					var rows = from ep in title.GetEpisodesRows ()
						where ep.Episode == episode.EpisodeNumber && ep.Season == episode.Season
						select ep;
					var found = false;
					// Every row matching both season and episode number has its name and
					// description updated.
					foreach (var row in rows) {
						found = true;
						row.Name = episode.Title;
						row.Description = episode.Summary == null ? "" : episode.Summary;
					}
					if (!found) {
						((MediaDataSet)title.Table.DataSet).Episodes.AddEpisodesRow (title, episode.Title, episode.Season, episode.EpisodeNumber, episode.Summary, 0);
					}
				}
			}
		}

		public override void Distribute(MediaDataSet.TitlesRow title, string showPath) {
			if (Contains (title)) {
				try {
					// Written as showPath/Name.xml, the same name FindExisting looks for inside a
					// folder named after the title; errors are swallowed.
					ScraperResult.SaveResult(GetResult(title), Path.Combine (showPath, title.Name + ".xml"));
				} catch {
				}
			}
		}
	}
}
