/*
 * Checks the application's start-up state, key navigation between pages and the saving of
 * settings, all against the shared AppFixture. The menu test walks the HUD tree of the main menu
 * page. The navigation test opens the volumes page and returns. The settings test closes the
 * application and reloads the settings from the fixture's settings directory.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpMedia;
using SharpMedia.Pages;
using Velravan.SimpleHUD;
using Xunit;
using App = SharpMedia.SharpMedia;

namespace Tests.SharpMediaApp {
    [Collection("App")]
    public class StartTests {
        readonly AppFixture app;

        public StartTests(AppFixture app) { this.app = app; }

        [Fact]
        public void Init_builds_the_main_menu_from_the_catalogue() {
            // No settings file was found at start-up, so what follows checks the defaults.
            Assert.False(app.SettingsFound);
            MainMenuPage menu = Assert.IsType<MainMenuPage>(App.CurrentPage);
            string[] images = AppFixture.All<HUDImage>(menu).Select(i => i.File).ToArray();
            // Only the category icons pass the filter: names ending in "s.png", plus dvd.png.
            // Other images in the tree can't disturb the order being checked.
            Assert.Equal(new[] { "tvshows.png", "movies.png", "files.png", "dvd.png" }, images.Where(i => i != null && (i.EndsWith("s.png") || i == "dvd.png")).ToArray());
            string[] labels = AppFixture.All<HUDLabel>(menu).Select(l => l.Text).ToArray();
            Assert.Contains("Mr. Robot", labels);             // the sub-lists hold the titles
            Assert.Contains("Heat", labels);
            Assert.True(File.Exists(Path.Combine(App.DataDirectory, "input.xml")));     // the default bindings
        }

        [Fact]
        public void A_key_reaches_the_command_of_the_page_that_is_shown() {
            app.Press(Keys.F4);                                     // the volumes page
            Assert.True(AppFixture.Until(() => App.CurrentPage is HarddiskConfigPage));
            app.Press(Keys.Back);
            Assert.True(AppFixture.Until(() => App.CurrentPage is MainMenuPage));
            // With no earlier page to return to, Back leaves the main menu shown.
            App.Back();                                             // the first page stays
            Assert.IsType<MainMenuPage>(App.CurrentPage);
        }

        [Fact]
        public void Settings_saved_at_close_load_again() {
            App.Settings.QuickLinks.Add(new QuickLink("/srv", "Media", "Library", "folder.png"));
            // Closing is expected to write the settings, including the quick link just added.
            // LoadSettings then has to report success and give back the same values.
            App.Closing();
            Assert.True(App.LoadSettings(app.SettingsDir));
            Assert.Equal(new SizeS(1280, 720), App.Settings.WindowSize);
            Assert.Equal(WindowMode.Windowed, App.Settings.WindowedMode);
            Assert.Equal("Library", App.Settings.QuickLinks.Last().Subtitle);
            Assert.Equal(3, App.Settings.Scrapers.Count);
        }
    }
}
