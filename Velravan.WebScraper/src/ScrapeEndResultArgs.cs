/*
 * Carries one scraped result to ScrapeCompleted handlers; the parameterless constructor leaves
 * Result null.
 */
using System;

namespace Velravan.WebScraper
{
    public class ScrapeEndResultArgs : EventArgs
    {
        public ScrapeEndResultArgs()
        {

        }

        public ScrapeEndResultArgs(ScraperResult results)
        {
            this.result = results;
        }

        private ScraperResult result;
        public ScraperResult Result
        {
            get { return result; }
            set{ result = value; }
        }
    }
}
