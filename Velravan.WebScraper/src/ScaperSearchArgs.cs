/*
 * Carries the results of a finished search to SearchCompleted handlers. Scraper.SearchComplete
 * passes the sequence through as given, and the parameterless constructor leaves it null.
 */
using System;
using System.Collections.Generic;

namespace Velravan.WebScraper
{
    public class ScaperSearchArgs : EventArgs
    {
        public ScaperSearchArgs()
        {

        }

        public ScaperSearchArgs(IEnumerable<ScraperResult> results)
        {
            this.itemsFound = results;
        }

        private IEnumerable<ScraperResult> itemsFound;
        public IEnumerable<ScraperResult> ResultsFound
        {
            get { return itemsFound; }
            set { itemsFound = value; }
        }
    }
}
