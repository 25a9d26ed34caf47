/*
 * Turns TheTVDB series lookups into scraper results for the scraping framework, in two variants
 * that differ only in how episodes are numbered. Both scrapers share one lazily built TVDB client,
 * so mirrors loaded through either one are seen by the other. Search reports progress, makes sure
 * mirrors are known, runs a name search and maps each hit to a bare result; a single hit is handed
 * to GetTitleInfo instead. GetTitleInfo parses the numeric id, downloads the series and copies
 * summary, rating, banner, actors, genres and episodes into one result before raising
 * ScrapeComplete. The anime variant flattens all seasons into one numbered run under season 0.
 */
using System.Collections.Generic;
using System.Linq;
using Velravan.WebScraper;
using TheTVDB;

namespace TVScrapers
{
    /// <summary>
    /// Keeps TheTVDB's own season and episode numbers on each episode.
    /// </summary>
    public class TVDBScraper : Scraper
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        static TVDB _instance;
        public static TVDB Instance
        {
            get
            {
                // The client is built on first access, and its default languages are loaded here
                // before any caller receives it.
                if (_instance == null)
                {
                    _instance = new TVDB("YOUR_TVDB_API_KEY");
                    _instance.LoadDefaultLanguages();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns true when mirrors are already known or AddDefaultMirrors returns without
        /// throwing. Any exception becomes false, and a later call tries again only if the mirror
        /// list is still empty.
        /// </summary>
        bool CheckConnection()
        {
            if (Instance.XmlMirrors.Count == 0)
            {
                try
                {
                    Instance.AddDefaultMirrors();
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public override ScraperResult[] Search(string search)
        {
            UpdateProgress(new ScraperEventArgs("Connecting to TheTvDB", ScraperEventArgs.ScaperStatus.Connecting));

            // Try to connect to the mirrors if necessary
            if (!CheckConnection())
            {
                UpdateProgress(new ScraperEventArgs("Unable to connect to TheTVDB", ScraperEventArgs.ScaperStatus.Error));
                // A failed connection gives callers an empty array rather than null, and
                // SearchComplete is not raised.
                return new ScraperResult[0];
            }
            UpdateProgress(new ScraperEventArgs("Scraping...", ScraperEventArgs.ScaperStatus.Downloading));
            var searchResults = Instance.Search(search);

            // Results are built one for one from the hits, in search order, and carry only the id
            // as text, the name and the overview. Zero hits give an empty array, which still
            // reaches SearchComplete below.
            var scraperResults = new ScraperResult[searchResults.Count];
            for (var i = 0; i < searchResults.Count; i++)
            {
                scraperResults[i] = new ScraperResult(searchResults[i].ID.ToString());
                scraperResults[i].Title = searchResults[i].Name;
                scraperResults[i].Summary = searchResults[i].Overview;
            }

            // A single match goes straight to the full series details instead of a pick list;
            // GetTitleInfo raises ScrapeComplete. The returned array then holds that one result,
            // which is null if the details could not be fetched.
            if (scraperResults.Length == 1)
            {
                var result = GetTitleInfo(scraperResults[0].ID);
                return new ScraperResult[] { result };
            }
            
            UpdateProgress(new ScraperEventArgs("Search completed!", ScraperEventArgs.ScaperStatus.Done));
            SearchComplete(scraperResults);
            return scraperResults;
        }

        /// <summary>
        /// Gets the info of a specific series from TheTVDB.
        /// </summary>
        /// <param name="id">The ID of the series.</param>
        /// <returns>The results of the scrape</returns>
        public override ScraperResult GetTitleInfo(string id)
        {
            UpdateProgress(new ScraperEventArgs("Connecting to TVDB", ScraperEventArgs.ScaperStatus.Connecting));
            int seriesId;
            // A non-numeric id fails TryParse and takes the same path as a failed connection. It
            // returns null without raising ScrapeComplete.
            if (!CheckConnection() || !int.TryParse(id, out seriesId))
            {
                UpdateProgress(new ScraperEventArgs("Unable to connect to TheTVDB", ScraperEventArgs.ScaperStatus.Error));
                return null;
            }

            UpdateProgress(new ScraperEventArgs("Scraping...", ScraperEventArgs.ScaperStatus.Downloading));

            //  Download the series
            var series = Instance.GetSeries(seriesId);

            if (series == null)
            {
                UpdateProgress(new ScraperEventArgs("Could not find series!", ScraperEventArgs.ScaperStatus.Error));
                return null;
            }

            var result = new ScraperResult(id);
            // A null or empty overview becomes "", so Summary is not null here; Title is copied as
            // it stands.
            result.Summary = string.IsNullOrEmpty(series.Overview) ? "" : series.Overview;
            result.Title = series.Name;
            result.RuntimeInMinutes = series.Runtime;
            result.Rating = series.Rating;
            // The client turns the stored banner path into the URL used for the image.
            result.ImageUrl = Instance.GetBannerUrl(series.BannerPath);
            foreach (var actor in series.Actors)
            {
                // Each actor name becomes a Person with an empty first argument and the job Actor.
                result.People.Add(new Person("", actor) { Job = "Actor" });
            }
            // Only the year of the first air date is kept.
            result.Year = series.FirstAired.Year;
            result.Genres.AddRange(series.Genres);
            foreach (var episode in series.Episodes)
            {
                var ep = new Episode(episode.Name);
                ep.AirDate = episode.FirstAired;
                ep.EpisodeNumber = episode.EpisodeNumber;
                ep.Season = episode.Season;
                ep.Summary = episode.Overview == null ? "" : episode.Overview;
                // The Episode was constructed with the raw name, which may be null; Title is set
                // again here, with Unknown Title as the fallback.
                ep.Title = episode.Name == null ? "Unknown Title" : episode.Name;

                result.Episodes.Add(ep);
            }

            UpdateProgress(new ScraperEventArgs("Scrape completed!", ScraperEventArgs.ScaperStatus.Done));
            // ScrapeComplete is raised only on this success path; the earlier null returns skip
            // it.
            ScrapeComplete(result);
            return result;
        }
    }

    public class AnimeTVDBScraper : Scraper
    {
        /// <summary>
        /// Delegates to TVDBScraper.Instance, so both scrapers use one client and one mirror list.
        /// </summary>
        public static TheTVDB.TVDB Instance { get { return TVDBScraper.Instance; } }

        /// <summary>
        /// Same mirror check as in TVDBScraper, applied to the shared client.
        /// </summary>
        bool CheckConnection()
        {
            if (Instance.XmlMirrors.Count == 0)
            {
                try
                {
                    Instance.AddDefaultMirrors();
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public override ScraperResult[] Search(string search)
        {
            UpdateProgress(new ScraperEventArgs("Connecting to TheTvDB", ScraperEventArgs.ScaperStatus.Connecting));

            // Try to connect to the mirrors if necessary
            if (!CheckConnection())
            {
                UpdateProgress(new ScraperEventArgs("Unable to connect to TheTVDB", ScraperEventArgs.ScaperStatus.Error));
                return new ScraperResult[0];
            }
            UpdateProgress(new ScraperEventArgs("Scraping...", ScraperEventArgs.ScaperStatus.Downloading));
            var searchResults = Instance.Search(search);

            var scraperResults = new ScraperResult[searchResults.Count];
            for (var i = 0; i < searchResults.Count; i++)
            {
                scraperResults[i] = new ScraperResult(searchResults[i].ID.ToString());
                scraperResults[i].Title = searchResults[i].Name;
                scraperResults[i].Summary = searchResults[i].Overview;
            }

            // With zero or several hits the list is reported through SearchComplete instead.
            if (scraperResults.Length == 1)
            {
                // A single match goes straight to the full series details, and GetTitleInfo raises
                // ScrapeComplete. The returned array holds null if that fetch failed.
                var result = GetTitleInfo(scraperResults[0].ID);
                return new ScraperResult[] { result };
            }

            UpdateProgress(new ScraperEventArgs("Search completed!", ScraperEventArgs.ScaperStatus.Done));
            SearchComplete(scraperResults);
            return scraperResults;
        }

        /// <summary>
        /// Gets the info of a specific series from TheTVDB.
        /// </summary>
        /// <param name="id">The ID of the series.</param>
        /// <returns>The results of the scrape</returns>
        public override ScraperResult GetTitleInfo(string id)
        {
            UpdateProgress(new ScraperEventArgs("Connecting to TVDB", ScraperEventArgs.ScaperStatus.Connecting));
            int seriesId;
            if (!CheckConnection() || !int.TryParse(id, out seriesId))
            {
                UpdateProgress(new ScraperEventArgs("Unable to connect to TheTVDB", ScraperEventArgs.ScaperStatus.Error));
                return null;
            }

            UpdateProgress(new ScraperEventArgs("Scraping...", ScraperEventArgs.ScaperStatus.Downloading));

            //  Download the series
            var series = Instance.GetSeries(seriesId);

            if (series == null)
            {
                UpdateProgress(new ScraperEventArgs("Could not find series!", ScraperEventArgs.ScaperStatus.Error));
                return null;
            }

            var result = new ScraperResult(id);
            result.Summary = string.IsNullOrEmpty(series.Overview) ? "" : series.Overview;
            result.Title = series.Name;
            result.RuntimeInMinutes = series.Runtime;
            result.Rating = series.Rating;
            result.ImageUrl = Instance.GetBannerUrl(series.BannerPath);
            foreach (var actor in series.Actors)
            {
                result.People.Add(new Person("", actor) { Job = "Actor" });
            }
            result.Year = series.FirstAired.Year;
            result.Genres.AddRange(series.Genres);

            // Running counter for the flattened numbering, starting at 1.
            int epNum = 1;
            // Sorting by season, then by episode number, makes the counter run across seasons in
            // order. For example, season 1 episodes 1 and 2 followed by season 2 episode 1 become
            // episodes 1, 2 and 3.
            foreach (var episode in series.Episodes.OrderBy(e => e.Season).ThenBy(e => e.EpisodeNumber))
            {
                var ep = new Episode(episode.Name);
                ep.AirDate = episode.FirstAired;

                // Entries whose season or episode number is zero or less, such as season 0
                // entries, get no EpisodeNumber here and do not advance the counter. This keeps
                // them from shifting the numbers of the regular episodes.
                if (episode.EpisodeNumber > 0 && episode.Season > 0)
                {
                    ep.EpisodeNumber = epNum++;
                }
                // Every episode is placed in season 0, so the flattened episode number alone
                // orders the list.
                ep.Season = 0;

                ep.Summary = episode.Overview == null ? "" : episode.Overview;
                // As in TVDBScraper, a null name falls back to Unknown Title after the constructor
                // received the raw value.
                ep.Title = episode.Name == null ? "Unknown Title" : episode.Name;

                result.Episodes.Add(ep);
            }

            UpdateProgress(new ScraperEventArgs("Scrape completed!", ScraperEventArgs.ScaperStatus.Done));
            // Raised only when the series was found; the null returns above leave ScrapeComplete
            // unraised.
            ScrapeComplete(result);
            return result;
        }
    }
}
