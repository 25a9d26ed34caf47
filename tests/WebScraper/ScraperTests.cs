/*
 * Tests the WebScraper plug-in registry and the Scrape text helpers. EchoScraper is a plug-in
 * whose Search echoes the query as a single result. For "slow" it blocks on the Slow event, so the
 * test can check that a newer BeginSearch replaces a search that is still running. SiteScraper is
 * abstract and must not be registered as a scraper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Velravan.WebScraper;
using Xunit;

namespace Tests.WebScraper {
    public class EchoScraper : Scraper {
        /// <summary>
        /// Static and manual-reset, so once set it releases every current and later waiter.
        /// </summary>
        public static readonly ManualResetEvent Slow = new ManualResetEvent(false);
        public override ScraperResult[] Search(string search) {
            if (search == "slow") Slow.WaitOne();
            // Progress is reported before SearchComplete, so the test's status is already Done
            // when completion is seen.
            UpdateProgress(new ScraperEventArgs("Search completed", ScraperEventArgs.ScaperStatus.Done));
            ScraperResult[] r = { new ScraperResult("1") { Title = search } };
            SearchComplete(r);
            return r;
        }
        public override ScraperResult GetTitleInfo(string id) { return null; }
    }

    public abstract class SiteScraper : Scraper { }         // a base for a plug-in's scrapers

    public class ScraperTests {
        [Fact]
        public void A_loaded_plugin_is_found_by_name_and_searches_on_its_own_thread() {
            Scraper.LoadPluginAssembly(typeof(EchoScraper).Assembly);
            // Loading the same assembly twice must still register EchoScraper only once.
            Scraper.LoadPluginAssembly(typeof(EchoScraper).Assembly);
            Assert.Single(Scraper.Scrapers, t => t == typeof(EchoScraper));
            Assert.DoesNotContain(typeof(SiteScraper), Scraper.Scrapers);
            Scraper s = Scraper.GetScraperInstance("EchoScraper");
            List<ScraperResult> hits = null;
            ScraperEventArgs.ScaperStatus status = ScraperEventArgs.ScaperStatus.Idle;
            ManualResetEvent done = new ManualResetEvent(false);
            s.ProgressUpdated += (o, e) => status = e.Status;
            s.SearchCompleted += (o, e) => { hits = e.ResultsFound.ToList(); done.Set(); };
            s.BeginSearch("Heat");
            Assert.True(done.WaitOne(5000));
            Assert.Equal("Heat", Assert.Single(hits).Title);
            Assert.Equal(ScraperEventArgs.ScaperStatus.Done, status);
            done.Reset();
            s.BeginSearch("slow");
            // Gives the slow search time to start and block on Slow.
            Thread.Sleep(100);
            s.BeginSearch("Alien");                                 // the slow search is stopped
            Assert.True(done.WaitOne(5000));
            // Releasing the blocked search and waiting 200 ms shows that its late result does not
            // replace the hits from "Alien".
            EchoScraper.Slow.Set();
            Thread.Sleep(200);
            Assert.Equal("Alien", Assert.Single(hits).Title);
            Assert.Null(Scraper.GetScraperInstance("NoSuchScraper"));
        }

        [Fact]
        public void Scrape_chains_through_a_page_and_gives_empty_text_when_the_end_is_missing() {
            string page = "<b>One</b><b>Two</b>";
            int end;
            Assert.Equal("One", Scraper.Scrape(0, page, "<b>", "</b>", out end));
            // The end index from the first call is where the second scrape starts, so it finds the
            // second element.
            Assert.Equal("Two", Scraper.Scrape(end, page, "<b>", "</b>"));
            // With a missing end marker the result is empty and end is 0. The next line shows the
            // same empty result for a missing start marker.
            Assert.Equal("", Scraper.Scrape(0, page, "<b>", "</i>", out end));
            Assert.Equal(0, end);
            Assert.Equal("", Scraper.Scrape(0, page, "<i>", "</b>", out end));
            // br2nl turns the break into a newline, and ClearHTML drops the tags. Removing "\r"
            // lets the check hold whatever line ending is produced.
            Assert.Equal("a\nb", Scraper.ClearHTML(Scraper.br2nl("<p>a<br />b</p>")).Replace("\r", ""));
        }
    }
}
