/*
 * Drives the running media application, shared through AppFixture, to check scraping from a title
 * grid. The first F5 starts a scrape, and a second F5 opens the page that matches the status the
 * scrape ended in. The tests then check the catalogue, the image cache and the title's folder.
 * Each test returns to the home page in its constructor and selects a title by category and first
 * letter. Because the scrape finishes off the test thread, every outcome is polled with
 * AppFixture.Until rather than read once.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpMedia;
using SharpMedia.Pages;
using Velravan.Media;
using Xunit;
using App = SharpMedia.SharpMedia;

namespace Tests.SharpMediaApp {
    /// <summary>
    /// The shared "App" collection keeps these tests from running in parallel with other tests that
    /// use the same fixture and the static application state.
    /// </summary>
    [Collection("App")]
    public class ScrapeTests {
        readonly AppFixture app;

        public ScrapeTests(AppFixture app) {
            this.app = app;
            // Starting every test from the home page keeps one test's navigation from changing
            // where the next one's Pick lands.
            app.Home();
        }

        /// <summary>
        /// Selects a title in a category's grid by typing its first letter.
        /// </summary>
        TestData.TitlesRow Select(int category, Keys letter, string name) {
            app.Pick(category, letter);
            // Single fails the test if the catalogue holds no title with this name or holds it
            // more than once.
            return App.Database.Data.Titles.Single(t => t.Name == name);
        }

        /// <summary>
        /// Gives null while the handler has no state for the title, which keeps "no scrape yet"
        /// apart from every real status.
        /// </summary>
        ScraperHandler.ScraperStatus? Status(TestData.TitlesRow title) {
            var state = App.ScraperHandler.Get(title);
            return state == null ? (ScraperHandler.ScraperStatus?)null : state.Status;
        }

        [Fact]
        public void A_movie_with_several_hits_is_picked_and_its_details_fill_the_catalogue_and_the_folder() {
            TestData.TitlesRow heat = Select(1, Keys.H, "Heat");
            app.Keys(Keys.F5);
            // The second F5 does different things depending on the status, so the test waits until
            // the scrape has settled on MultipleResults.
            Assert.True(AppFixture.Until(() => Status(heat) == ScraperHandler.ScraperStatus.MultipleResults));
            app.Keys(Keys.F5);
            Assert.IsType<ScraperResultPage>(App.CurrentPage);
            app.Keys(Keys.Return);                                     // the first hit, Heat (1995)
            Assert.True(AppFixture.Until(() => heat.Description.StartsWith("A group of professional"), 10));
            // Both the cached image and Heat.xml under movies/Heat on the fixture's mount must
            // appear before the details count as saved.
            Assert.True(AppFixture.Until(() => App.ImageCache.Contains(heat) && File.Exists(Path.Combine(app.Media.Mount, "movies", "Heat", "Heat.xml"))));
            Assert.Equal("Heat", App.ScraperCache.GetResult(heat).Title);
        }

        [Fact]
        public void A_show_scraped_gets_its_episode_names() {
            TestData.TitlesRow robot = Select(0, Keys.M, "Mr. Robot");
            app.Keys(Keys.F5);
            Assert.True(AppFixture.Until(() => Status(robot) == ScraperHandler.ScraperStatus.MultipleResults));
            // Keys takes several keys in one call: F5 opens the result list and Return takes its
            // first hit.
            app.Keys(Keys.F5, Keys.Return);
            // Single also requires exactly one episode row numbered 2.
            Assert.True(AppFixture.Until(() => robot.GetEpisodesRows().Single(e => e.Episode == 2).Name == "eps1.1_ones-and-zer0es.mpeg", 10));
        }

        [Fact]
        public void A_title_without_hits_opens_the_search_page() {
            TestData.TitlesRow zeta = Select(0, Keys.Z, "Zeta");
            app.Keys(Keys.F5);
            // A title with no hits ends in Error, and from that status the second F5 opens the
            // search page instead of a result list.
            Assert.True(AppFixture.Until(() => Status(zeta) == ScraperHandler.ScraperStatus.Error));
            app.Keys(Keys.F5);
            Assert.IsType<ScraperSearchPage>(App.CurrentPage);
        }
    }
}
