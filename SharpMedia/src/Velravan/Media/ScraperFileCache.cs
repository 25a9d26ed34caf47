/*
 * Caches scraper results per title in a dictionary and copies each result into the title's dataset
 * rows when it is saved. The whole dictionary can be written to and read back from one file with
 * DataContractSerializer, using the scraper result types as known types. Saving either reads a
 * result from an XML file or takes one directly. Both paths apply it under the dataset's lock and
 * then replace any cached entry. Distribute writes a cached result next to a show as its name plus
 * .xml, and FindExisting looks for such a file in a title folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Velravan.WebScraper;

namespace Velravan.Media
{
    public class ScraperFileCache : FileCache
    {
        public string Root { get; set; }
        /// <summary>
        /// The key is title.Type + title.Name with no separator, e.g. "movies" and "Alien" give
        /// "moviesAlien".
        /// </summary>
        Dictionary<string, ScraperResult> inMemoryCache = new Dictionary<string, ScraperResult>();

        public ScraperFileCache(string root)
        {
            this.Root = root;
        }

        public void SaveCompleteCache(string targetFile)
        {
            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, ScraperResult>), Scraper.ResultTypes);
            using (FileStream fs = File.Create(targetFile))
            {
                serializer.WriteObject(fs, this.inMemoryCache);
            }
        }

        public void LoadCompleteCache(string file)
        {
            // A missing file leaves the current cache as it is, while a file that fails to
            // deserialize resets it to empty.
            if (!File.Exists(file))
            {
                return;
            }
            try
            {
                System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, ScraperResult>), Scraper.ResultTypes);
                using (FileStream fs = File.OpenRead(file))
                {
                    inMemoryCache = (Dictionary<string, ScraperResult>)serializer.ReadObject(fs);
                }
            }
            catch
            {
                inMemoryCache = new Dictionary<string, ScraperResult>();
            }
        }

        /// <summary>
        /// Returns the same file under Root for every title. The Save methods use it only to make
        /// sure Root exists.
        /// </summary>
        public string MakeCachePath(TestData.TitlesRow title)
        {
            return Path.Combine(Root, "tmp_scrapedInfo.xml");
        }

        public override bool Contains(TestData.TitlesRow title)
        {
            return this.inMemoryCache.ContainsKey(title.Type + title.Name);
        }

        public ScraperResult GetResult(TestData.TitlesRow title)
        {
            if (this.inMemoryCache.ContainsKey(title.Type + title.Name))
            {
                return this.inMemoryCache[title.Type + title.Name];
            }
            return null;
        }

        public override bool Save(TestData.TitlesRow title, string artworkPath)
        {
            string fileName = MakeCachePath(title);
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            ScraperResult result = ScraperResult.FromFile(artworkPath);
            // The dataset's lock object serializes the row edits made by ApplyScraperResult.
            lock (((TestData)title.Table.DataSet).LockObject) {
                this.ApplyScraperResult(result, title);
            }
            // Remove and then Add replaces an existing entry, because Dictionary.Add alone throws
            // on a duplicate key.
            if (inMemoryCache.ContainsKey(title.Type + title.Name))
            {
                inMemoryCache.Remove(title.Type + title.Name);
            }
            this.inMemoryCache.Add(title.Type + title.Name, result);

            return true;
        }
        public bool Save(TestData.TitlesRow title, ScraperResult result)
        {
            string fileName = MakeCachePath(title);
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            // Unlike the file-based overload, failures here are caught and reported as false. If
            // applying fails, the cache keeps its previous entry for the title.
            try
            {
                lock (((TestData)title.Table.DataSet).LockObject) {
                    this.ApplyScraperResult(result, title);
                }
                if (inMemoryCache.ContainsKey(title.Type + title.Name))
                {
                    inMemoryCache.Remove(title.Type + title.Name);
                }
                this.inMemoryCache.Add(title.Type + title.Name, result);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public override string FindExisting(string titlePath)
        {

            // Expects a file named after the folder inside that folder, e.g. C:\Shows\Lost gives
            // C:\Shows\Lost\Lost.xml.
            string artworkFile = Path.Combine(titlePath, Path.GetFileName(titlePath) + ".xml");
            if (File.Exists(artworkFile))
            {
                return artworkFile;
            }
            return null;
        }
        public void ApplyScraperResult(ScraperResult result, TestData.TitlesRow title)
        {
            title.Description = result.Summary;
            foreach (Episode episode in result.Episodes)
            {
                // Entries with episode number 0 never reach the dataset.
                if (episode.EpisodeNumber == 0)
                {
                    continue;
                }

                // Seasons of zero or below are set to 0 on the result object itself, so the cached
                // result carries the change too.
                if (episode.Season <= 0)
                {
                    episode.Season = 0;
                }
                var eps = from ep in title.GetEpisodesRows() where ((ep.Episode == episode.EpisodeNumber) && (ep.Season == episode.Season)) select ep;

                bool existing = false;

                // Every row with the same season and episode gets the new name and description. A
                // new row is added, with 0 in the last column, only when no row matched.
                foreach (TestData.EpisodesRow ep in eps)
                {
                    existing = true;
                    ep.Name = episode.Title;
                    ep.Description = episode.Summary;
                }
                if (!existing)
                {
                    ((TestData)title.Table.DataSet).Episodes.AddEpisodesRow(title,
                        episode.Title,
                         episode.Season,
                         episode.EpisodeNumber,
                         episode.Summary,
                         0);
                }
            }
        }
        public override void Distribute(TestData.TitlesRow title, string showPath)
        {
            if (Contains(title))
            {


                try
                {
                    // Write errors are ignored, so the caller is not told when a copy fails.
                    ScraperResult.SaveResult(GetResult(title), Path.Combine(showPath, title.Name + ".xml"));
                }
                catch
                {
                }


            }

        }
    }
}
