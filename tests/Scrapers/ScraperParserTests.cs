/*
 * Checks how the scrapers ImdbScraper, AnimeDBScraper, TVRageScraper, TVDBScraper and
 * AnimeTVDBScraper parse pages fetched through the proxy that WebStandIn sets up. Search returns
 * its hits as an array. When a search has a single hit, the scraper reads that title's details and
 * reports them through ScrapeCompleted, which the Details helper captures. GetTitleInfo reads one
 * title by ID into a ScraperResult. The tests check its year, rating, runtime, people, genres and
 * episode list, and the season numbering the anime scrapers give the episodes.
 */
using System.Collections.Generic;
using System.Linq;
using AnimeScrapers;
using MovieScrapers;
using TVScrapers;
using Velravan.WebScraper;
using Xunit;

namespace Tests.Scrapers {
    public class ScraperParserTests {
        /// <summary>
        /// Ensure takes a lock and returns at once after its first call, so each test class
        /// instance can call it before any request goes out.
        /// </summary>
        public ScraperParserTests() { WebStandIn.Ensure(); }

        /// <summary>
        /// The handler is attached before the call. Because done is read as soon as the call
        /// returns, ScrapeCompleted must be raised before Search or GetTitleInfo returns. If it is
        /// never raised, the result is null, and the call's own return value is dropped.
        /// </summary>
        static ScraperResult Details(Scraper s, System.Func<ScraperResult[]> call) {
            ScraperResult done = null;
            s.ScrapeCompleted += (o, e) => done = e.Result;
            call();
            return done;
        }

        [Fact]
        public void IMDb_lists_several_hits_and_reads_a_title_page() {
            ImdbScraper s = new ImdbScraper();
            ScraperResult[] hits = s.Search("heat");
            // Sorting the hits keeps the check from depending on the order of the results page.
            Assert.Equal(new[] { "Heat (1995)", "Heat Wave (1990)" }, hits.Select(h => h.Title).OrderBy(t => t).ToArray());
            // The hit is chosen by its title prefix, and its ID is then used to read the title
            // page.
            ScraperResult heat = s.GetTitleInfo(hits.Single(h => h.Title.StartsWith("Heat (")).ID);
            Assert.Equal("Heat", heat.Title);
            Assert.Equal(1995, heat.Year);
            Assert.Equal(8.2f, heat.Rating);
            Assert.Equal(512345, heat.Votes);
            Assert.Equal(170, heat.RuntimeInMinutes);
            Assert.Equal("A Los Angeles crime saga", heat.TagLine);
            Assert.StartsWith("A group of professional", heat.Summary);
            Assert.Equal(new[] { "Crime", "Drama" }, heat.Genres.ToArray());
            Assert.Equal("Vincent Hanna", heat.People.Single(p => p.Job == "Actor" && p.Name == "Al Pacino").Role);
            Assert.Contains(heat.People, p => p.Job == "Director" && p.Name == "Michael Mann");
            // Only the extension of the image URL is checked.
            Assert.EndsWith(".png", heat.ImageUrl);
        }

        [Fact]
        public void IMDb_takes_a_single_hit_straight_to_its_details() {
            ImdbScraper s = new ImdbScraper();
            // With a single hit, the details arrive through the completion event and carry the
            // hit's ID.
            ScraperResult wave = Details(s, () => s.Search("heat wave"));
            Assert.Equal("tt0080000", wave.ID);
            Assert.Equal(1990, wave.Year);
            // A search with no hits gives an empty array, not null.
            Assert.Empty(new ImdbScraper().Search("no such film"));
        }

        [Fact]
        public void AniDB_reads_the_list_and_a_title_with_its_episodes() {
            AnimeDBScraper s = new AnimeDBScraper();
            // An empty query lists every title, each with its year.
            ScraperResult[] all = s.Search("");
            Assert.Equal(new[] { "Cowboy Bebop:1998", "FLCL:2000" }, all.Select(r => r.Title + ":" + r.Year).OrderBy(t => t).ToArray());
            AnimeDBScraper one = new AnimeDBScraper();
            ScraperResult bebop = Details(one, () => one.Search("cowboy"));     // one hit goes to its page
            Assert.Equal("Cowboy Bebop", bebop.Title);
            Assert.Equal(1998, bebop.Year);
            Assert.Equal("Bounty hunters travel the solar system.", bebop.Summary);
            // This scraper files the episodes under season 0 and numbers them from 1.
            Assert.Equal(new[] { "0x1 Asteroid Blues", "0x2 Stray Dog Strut" }, bebop.Episodes.Select(e => e.Season + "x" + e.EpisodeNumber + " " + e.Title).ToArray());
            ScraperResult flcl = new AnimeDBScraper().GetTitleInfo("246");     // no episode list yet
            Assert.Equal("FLCL", flcl.Title);
            // A title with no episode list gives an empty collection, not null.
            Assert.Empty(flcl.Episodes);
        }

        [Fact]
        public void TVRage_lists_shows_and_reads_a_show_with_its_episode_guide() {
            TVRageScraper s = new TVRageScraper();
            // These titles are not sorted, so they must come back in page order.
            Assert.Equal(new[] { "Alpha", "Alpha Centauri" }, s.Search("alpha").Select(r => r.Title).ToArray());
            // Single makes the test fail unless this search gives exactly one hit.
            ScraperResult robot = s.GetTitleInfo(s.Search("robot").Single().ID);
            Assert.Equal("Mr. Robot", robot.Title);
            Assert.Equal(2015, robot.Year);
            Assert.Equal(new[] { "Drama", "Thriller" }, robot.Genres.ToArray());
            // Each episode keeps its title and summary, in page order.
            Assert.Equal(new[] { "1x1 eps1.0_hellofriend.mov: Elliot meets Mr. Robot.", "1x2 eps1.1_ones-and-zer0es.mpeg: Elliot is asked to join fsociety." },
                robot.Episodes.Select(e => e.Season + "x" + e.EpisodeNumber + " " + e.Title + ": " + e.Summary).ToArray());
        }

        [Fact]
        public void TheTVDB_takes_a_single_hit_to_the_series_and_the_anime_scraper_numbers_across_seasons() {
            TVDBScraper tv = new TVDBScraper();
            ScraperResult robot = Details(tv, () => tv.Search("robot"));
            Assert.Equal("Mr. Robot", robot.Title);
            Assert.Equal(45, robot.RuntimeInMinutes);
            // Cast members must come back in page order.
            Assert.Equal(new[] { "Rami Malek", "Christian Slater" }, robot.People.Select(p => p.Name).ToArray());
            Assert.Equal(3, robot.Episodes.Count);
            // Unlike the three episodes of TVDBScraper, this scraper numbers episodes across
            // seasons under season 0, with the pilot preview as episode 0.
            ScraperResult anime = new AnimeTVDBScraper().GetTitleInfo("289590");
            Assert.Equal(new[] { "0x0 Pilot preview", "0x1 eps1.0_hellofriend.mov", "0x2 eps1.1_ones-and-zer0es.mpeg" },
                anime.Episodes.Select(e => e.Season + "x" + e.EpisodeNumber + " " + e.Title).ToArray());
            Assert.Empty(new TVDBScraper().Search("no such show"));
            foreach (Scraper one in new Scraper[] { new TVDBScraper(), new AnimeTVDBScraper() }) {    // one hit, one completion
                int completed = 0;
                one.ScrapeCompleted += (o, e) => completed++;
                one.Search("robot");
                // Exactly one completion is expected per search; a second detail read would raise
                // the count.
                Assert.Equal(1, completed);
            }
        }
    }
}
