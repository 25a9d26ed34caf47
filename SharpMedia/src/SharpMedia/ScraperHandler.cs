/*
 * Tracks one web scrape per title through search, choice of a result and detail fetch, and reports
 * finished scrapes through the ScrapeComplete event. Scrape picks a scraper by the title's Type
 * using the mapping built from settings, subscribes to its events, stores a ScraperState in
 * activeScrapes and starts a search. s_SearchCompleted stores the hits with status
 * MultipleResults, after which a caller reads them via Get and passes one to ScrapeInfo to fetch
 * details. s_ScrapeCompleted marks the state Done, raises ScrapeComplete and drops the entry,
 * while errors leave the entry in place with status Error.
 */
using Velravan.Media;
using static Velravan.Media.TestData;
using Velravan.WebScraper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EventHandler = System.EventHandler;
using EventArgs = System.EventArgs;

namespace SharpMedia
{
    public class ScraperHandler
    {
        public enum ScraperStatus
        {
            None,
            InProgress,
            MultipleResults,
            Error,
            Done
        }

        public class ScraperStatusArgs : EventArgs
        {
            public ScraperState Result
            {
                get;
                set;
            }

            public ScraperStatusArgs(ScraperState state)
            {
                Result = state;
            }
        }

        /// <summary>
        /// Mutable per-title record shared between the handler's event callbacks and callers of
        /// Get, who see status and results change as scraper events arrive.
        /// </summary>
        public class ScraperState
        {
            private Scraper scraper;
            private TitlesRow title;
            private ScraperStatus status;
            private ScraperResult[] results;

            public string ErrorMessage
            {
                get { return errorMessage; }
                set { errorMessage = value; }
            }

            public Scraper Scraper
            {
                get { return scraper; }
                set { scraper = value; }
            }

            public TitlesRow Title
            {
                get { return title; }
                set { title = value; }
            }
            
            public ScraperStatus Status
            {
                get { return status; }
                set { status = value; }
            }

            /// <summary>
            /// Convenience view of the first result; it is null when Results is null or empty, and
            /// s_ScrapeCompleted sets Results to the single final result before raising the event.
            /// </summary>
            public ScraperResult Result
            {
                get
                {
                    if (results != null && results.Length > 0)
                        return results[0];
                    return null;
                }
            }

            public ScraperResult[] Results
            {
                get { return results; }
                set { results = value; }
            }

            private string errorMessage = "";

            public ScraperState(Scraper s, TitlesRow title, ScraperStatus status)
            {
                scraper = s;
                this.title = title;
                this.status = status;
            }
        }

        /// <summary>
        /// Keyed by title; an entry exists from Scrape until a completed s_ScrapeCompleted removes
        /// it, and entries with status Error stay until the next Scrape on that title.
        /// </summary>
        private Dictionary<TitlesRow, ScraperState> activeScrapes = new Dictionary<TitlesRow, ScraperState>();
        /// <summary>
        /// Maps a title's Type to the scraper type name passed to Scraper.GetScraperInstance.
        /// </summary>
        private Dictionary<string, string> scraperTypes = new Dictionary<string, string>();
        private EventHandler<ScraperStatusArgs> scrapeComplete;

        /// <summary>
        /// Dictionary.Add throws ArgumentException when two settings share the same Type, so each
        /// Type may appear only once.
        /// </summary>
        public ScraperHandler(params Settings.ScraperSettings[] settings)
        {
            foreach (Settings.ScraperSettings s in settings)
                scraperTypes.Add(s.Type, s.ScraperType);
        }

        public event EventHandler<ScraperStatusArgs> ScrapeComplete
            {
                // Synchronized accessors lock the handler instance, so concurrent subscriptions do
                // not lose each other's handlers.
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { scrapeComplete += value; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { scrapeComplete -= value; }
            }

        public void Scrape(TitlesRow title)
        {
            Scrape(title, title.Name);
        }

        /// <summary>
        /// Second step after a search: it proceeds only when an entry exists and is not InProgress,
        /// e.g. after s_SearchCompleted set MultipleResults. It reuses the scraper stored by
        /// Scrape, so the outcome arrives through s_ScrapeCompleted.
        /// </summary>
        public void ScrapeInfo(TitlesRow title, ScraperResult searchResult)
        {
            if (!activeScrapes.ContainsKey(title) || activeScrapes[title].Status == ScraperStatus.InProgress)
                return;

            activeScrapes[title].Status = ScraperStatus.InProgress;
            activeScrapes[title].Scraper.BeginGetInfo(searchResult.ID);
        }

        /// <summary>
        /// Returns without changing state when the title is already being scraped, its Type has no
        /// configured scraper, or no scraper instance can be created. A title in Error or
        /// MultipleResults can be scraped again, and its existing state object is kept with the new
        /// scraper swapped in.
        /// </summary>
        public void Scrape(TitlesRow title, string searchString)
        {
            if (activeScrapes.ContainsKey(title) && activeScrapes[title].Status == ScraperStatus.InProgress)
                return;

            string scraperType;
            if (!scraperTypes.TryGetValue(title.Type, out scraperType))
                return;

            Scraper s = Scraper.GetScraperInstance(scraperType);
            if (s == null)
                return;

            // Handlers are attached before BeginSearch is called, so an early completion still
            // reaches them.
            s.ProgressUpdated += new EventHandler<ScraperEventArgs>(s_ProgressUpdated);
            s.ScrapeCompleted += new EventHandler<ScrapeEndResultArgs>(s_ScrapeCompleted);
            s.SearchCompleted += new EventHandler<ScaperSearchArgs>(s_SearchCompleted);
            // Tag is how each event handler maps a scraper back to its title and so to its entry
            // in activeScrapes.
            s.Tag = title;

            if(!activeScrapes.ContainsKey(title))
                activeScrapes.Add(title, new ScraperState(s, title, ScraperStatus.InProgress));
            else
            {
                // A new scraper replaces the old one, whose late events are no longer heard.
                Scraper old = activeScrapes[title].Scraper;
                old.ProgressUpdated -= s_ProgressUpdated;
                old.ScrapeCompleted -= s_ScrapeCompleted;
                old.SearchCompleted -= s_SearchCompleted;
                activeScrapes[title].Scraper = s;
                activeScrapes[title].Status = ScraperStatus.InProgress;
            }
            s.BeginSearch(searchString);
        }

        private void s_SearchCompleted(object sender, ScaperSearchArgs e)
        {
            Scraper s = (Scraper)sender;
            TitlesRow t = (TitlesRow)s.Tag;

            if(!activeScrapes.ContainsKey(t))
                return;

            // ResultsFound is enumerated only to test for at least one element; it is then copied
            // into a new array for the state.
            bool results = false;
            foreach (ScraperResult r in e.ResultsFound)
                results = true;

            if (results)
            {
                activeScrapes[t].Status = ScraperStatus.MultipleResults;
                activeScrapes[t].Results = new List<ScraperResult>(e.ResultsFound).ToArray();
            }
            else
            {
                activeScrapes[t].Status = ScraperStatus.Error;
                activeScrapes[t].ErrorMessage = "No results found!";
            }
        }

        private void s_ScrapeCompleted(object sender, ScrapeEndResultArgs e)
        {
            Scraper s = (Scraper)sender;
            TitlesRow t = (TitlesRow)s.Tag;

            if (!activeScrapes.ContainsKey(t))
                return;

            // A null result is treated as a failure: the entry stays with status Error, so a
            // caller can read the message via Get and call Scrape again.
            if (e.Result == null)
            {
                activeScrapes[t].Status = ScraperStatus.Error;
                activeScrapes[t].ErrorMessage = "No result found";
                return;
            }

            activeScrapes[t].Status = ScraperStatus.Done;
            // When nobody is subscribed, Results is left as it was and no event is raised, but the
            // entry is still removed below.
            if (e.Result != null && scrapeComplete != null)
            {
                activeScrapes[t].Results = new ScraperResult[] { e.Result };
                scrapeComplete(this, new ScraperStatusArgs(activeScrapes[t]));
            }

            // After removal Get returns null for this title, so the final state reaches callers
            // only through the event.
            activeScrapes.Remove(t);
        }

        private void s_ProgressUpdated(object sender, ScraperEventArgs e)
        {
            Scraper s = (Scraper)sender;
            TitlesRow t = (TitlesRow)s.Tag;

            if (!activeScrapes.ContainsKey(t))
                return;

            // Only the Error status is acted on; other progress reports leave the state unchanged.
            switch (e.Status)
            {
                case ScraperEventArgs.ScaperStatus.Error:
                    activeScrapes[t].Status = ScraperStatus.Error;
                    activeScrapes[t].ErrorMessage = "Scrape failed";
                    break;
            }
        }

        /// <summary>
        /// Returns the live state object, or null when the title has no active or failed scrape.
        /// </summary>
        public ScraperState Get(TitlesRow title)
        {
            if(!activeScrapes.ContainsKey(title))
                return null;

            return activeScrapes[title];
        }
    }
}
