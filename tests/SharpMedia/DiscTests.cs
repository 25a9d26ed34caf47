/*
 * Drives disc and tuner playback through the shared AppFixture. The DVD category plays a disc's
 * menu, titles and chapters, and a disc image under movies is mounted with the mount program named
 * in the settings. Live TV reads its channels from the tuner file the fixture wrote to the data
 * directory. Player state is read through AppFixture.Player and the page's video through
 * AppFixture.Video, both polled with Until because playback changes arrive later.
 */
using System.Linq;
using System.Windows.Forms;
using SharpMedia.Pages;
using Velravan.DShowPlayer;
using Velravan.SimpleHUD;
using Xunit;
using App = SharpMedia.SharpMedia;

namespace Tests.SharpMediaApp {
    [Collection("App")]
    public class DiscTests {
        readonly AppFixture app;

        public DiscTests(AppFixture app) {
            this.app = app;
            app.Home();
        }

        [Fact]
        public void A_DVD_plays_from_its_menu_moves_between_chapters_and_resumes_where_it_was_left() {
            app.Keys(Keys.Right, Keys.Right, Keys.Right, Keys.Return);          // DVD, the disc
            Assert.IsType<PlayerPage>(App.CurrentPage);
            // The disc first reaches its menu state, and up to 10 seconds are allowed for it.
            Assert.True(AppFixture.Until(() => AppFixture.Video() != null && AppFixture.Video().State == HUDVideo2.PlayerState.Menu, 10));
            app.Keys(Keys.Return);                                              // the first title
            Assert.True(AppFixture.Until(() => AppFixture.Player<DVDPlayer>().CurrentTitle == 1 && AppFixture.Video().State == HUDVideo2.PlayerState.Playing));
            // Control+Right moves to the next chapter.
            app.Press(Keys.Right | Keys.Control);
            Assert.True(AppFixture.Until(() => AppFixture.Player<DVDPlayer>().CurrentChapter == 2));
            app.Keys(Keys.Back);                                                // the place is kept
            Assert.True(AppFixture.Until(() => App.CurrentPage is MainMenuPage));
            // Leaving playback must write exactly one bookmark file.
            Assert.Single(System.IO.Directory.GetFiles(global::Velravan.DShowPlayer.DVDPlayer.BookMarkFile));
            app.Keys(Keys.Return);
            // The player is checked for null first, because a new one is made after the return.
            // Play must resume at title 1, chapter 2.
            Assert.True(AppFixture.Until(() => AppFixture.Player<DVDPlayer>() != null && AppFixture.Player<DVDPlayer>().CurrentTitle == 1 && AppFixture.Player<DVDPlayer>().CurrentChapter == 2, 10));
            app.Keys(Keys.Home);                                                // the disc menu
            Assert.True(AppFixture.Until(() => AppFixture.Video().State == HUDVideo2.PlayerState.Menu));
            app.Keys(Keys.Down, Keys.Return);                                   // the second title
            Assert.True(AppFixture.Until(() => AppFixture.Player<DVDPlayer>().CurrentTitle == 2));
        }

        [Fact]
        public void A_disc_image_is_mounted_and_played() {
            // This opens the movies grid and types D, which selects Disc.
            app.Pick(1, Keys.D);                                                // all movies
            app.Keys(Keys.Return, Keys.Return);                                 // Disc, play
            // Playing the image leads to the disc selection page, with up to 10 seconds for the
            // mount.
            Assert.True(AppFixture.Until(() => App.CurrentPage is DVDSelectionPage, 10));
            // The disc is at the mount drive; this kernel has no CD-ROM file system, so the drive
            // is not a CD-ROM drive for the page to list.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(App.Settings.MountDrive, "VIDEO_TS", "VIDEO_TS.IFO")));
        }

        [Fact]
        public void Live_TV_changes_channels() {
            app.Keys(Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Return);   // Live TV, the tuner
            Assert.IsType<LiveTVPage>(App.CurrentPage);
            Assert.True(AppFixture.Until(() => AppFixture.Video() != null && AppFixture.Video().State == HUDVideo2.PlayerState.Playing, 10));
            // The first channel in the tuner file is 5, and Right moves to the next listed
            // channel, 7.
            Assert.Equal(5, AppFixture.Player<TVPlayer>().Channel);
            app.Press(Keys.Right);
            Assert.True(AppFixture.Until(() => AppFixture.Player<TVPlayer>().Channel == 7));
        }
    }
}
