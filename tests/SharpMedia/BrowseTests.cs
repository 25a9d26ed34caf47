/*
 * Drives the running program through the shared AppFixture of the "App" collection. Every test in
 * the collection uses the same window, pages and database, and xunit runs them one at a time. Each
 * constructor calls Home, so a test starts on the main menu's first category whatever page the
 * previous test left. Keys and Press go through the window's key handlers. Page changes are read
 * from App.CurrentPage, and data changes from App.Database, polled with Until where they arrive
 * later.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpMedia.Pages;
using Velravan.Media;
using Velravan.SimpleHUD;
using Xunit;
using App = SharpMedia.SharpMedia;

namespace Tests.SharpMediaApp {
    [Collection("App")]
    public class BrowseTests {
        readonly AppFixture app;

        public BrowseTests(AppFixture app) {
            this.app = app;
            // Without this, a test would start on whatever page the test before it left open.
            app.Home();
        }

        [Fact]
        public void The_main_menu_opens_the_category_grid_a_title_and_the_file_browser() {
            app.Keys(Keys.Return);                                  // "All TV-Shows"
            Assert.IsType<GridTitleSelectionPage>(App.CurrentPage);
            app.Home();
            app.Keys(Keys.Right, Keys.Down, Keys.Return);            // Movies, a movie
            Assert.IsType<MovieInfoPage>(App.CurrentPage);
            app.Home();
            app.Keys(Keys.Right, Keys.Right, Keys.Return);           // File Browser, the quick link
            Assert.IsType<FileBrowserPage>(App.CurrentPage);
            app.Home();
        }

        [Fact]
        public void A_click_on_a_category_selects_it() {
            // The click only selects the category whose image is files.png; the Return after it
            // opens it.
            app.Click(AppFixture.All<HUDImage>(App.CurrentPage).First(i => i.File == "files.png"));
            app.Keys(Keys.Return);
            Assert.IsType<FileBrowserPage>(App.CurrentPage);
        }

        [Fact]
        public void The_grid_finds_a_title_by_typing_and_opens_its_episodes() {
            // This opens the grid of the first category and types M, which selects Mr. Robot.
            app.Pick(0, Keys.M);
            app.Keys(Keys.Return);
            Assert.Equal("EpisodeSelectionPage", App.CurrentPage.GetType().Name);     // internal to the program
            Assert.Contains("Mr. Robot", AppFixture.Labels(App.CurrentPage));
        }

        [Fact]
        public void Episodes_are_marked_watched() {
            // The grid is sorted by title, so Alpha comes before Mr. Robot and Zeta.
            app.Keys(Keys.Return, Keys.Return);                       // the grid, Alpha
            Assert.Equal("EpisodeSelectionPage", App.CurrentPage.GetType().Name);
            // Insert marks the episode, and the database is then polled, since the change lands
            // later.
            int watched = App.Database.Data.Episodes.Count(e => e.Watched == 1);
            app.Keys(Keys.Insert);
            Assert.True(AppFixture.Until(() => App.Database.Data.Episodes.Count(e => e.Watched == 1) > watched));
        }

        [Fact]
        public void The_file_browser_enters_folders_and_goes_up() {
            app.Keys(Keys.Right, Keys.Right, Keys.Return);
            FileBrowserPage page = Assert.IsType<FileBrowserPage>(App.CurrentPage);
            // The quick link is labelled with the mount path.
            Assert.Contains(app.Media.Mount, AppFixture.Labels(page));
            app.Keys(Keys.Down, Keys.Return);                        // the first folder
            // Either folder is accepted, since the test does not fix which one is listed first.
            Assert.True(AppFixture.Until(() => AppFixture.Labels(page).Any(l => l == Path.Combine(app.Media.Mount, "movies") || l == Path.Combine(app.Media.Mount, "tvshows"))));
            // Back goes up a folder and stays on the same page instance, as the check on the next
            // lines shows.
            app.Keys(Keys.Back);
            Assert.True(AppFixture.Until(() => AppFixture.Labels(page).Contains(app.Media.Mount)));
            Assert.Same(page, App.CurrentPage);
        }

        [Fact]
        public void The_volumes_page_forgets_a_volume_and_a_rescan_brings_it_back() {
            // F4 opens the volumes page.
            app.Keys(Keys.F4);
            HarddiskConfigPage page = Assert.IsType<HarddiskConfigPage>(App.CurrentPage);
            Assert.Contains(app.Media.Mount, AppFixture.Labels(page));
            // Return forgets the selected volume, which removes all of its files from the
            // database.
            app.Keys(Keys.Return);
            Assert.True(AppFixture.Until(() => !App.Database.Data.Files.Any(f => f.Volume == app.Media.Mount)));
            app.Home();
            // The rescan is given 20 seconds to bring the volume's file count back to 7.
            app.Press(Keys.F5 | Keys.Control);                      // rescan
            Assert.True(AppFixture.Until(() => App.Database.Data.Files.Count(f => f.Volume == app.Media.Mount) == 7, 20));
        }

        [Fact]
        public void The_overlay_switches_the_window_mode() {
            // Control+Return switches between the two window modes, so a second press restores the
            // first mode.
            app.Press(Keys.Return | Keys.Control);
            Assert.True(AppFixture.Until(() => App.Engine.Windowed == WindowMode.WindowedFullScreen));
            app.Press(Keys.Return | Keys.Control);
            Assert.True(AppFixture.Until(() => App.Engine.Windowed == WindowMode.BorderlessWindow));
        }
    }
}
