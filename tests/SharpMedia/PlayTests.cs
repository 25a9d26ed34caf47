/*
 * Plays media through the shared AppFixture. The Heat tests use its parts: cd1, a tenth of a
 * second, and cd2, a minute long with a second sound track beside it. Another test plays from Mr.
 * Robot's first episode. Keys sent to the PlayerPage and its VideoContextPage options are checked
 * where they land: the HUDVideo2 state and position, the player's audio track, the VMR9 mixer's
 * brightness, and the Watched flag in the database. Each test polls with Until, and tests that
 * leave the options page call Home.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SharpMedia.Pages;
using Velravan.SimpleHUD;
using Xunit;
using App = SharpMedia.SharpMedia;

namespace Tests.SharpMediaApp {
    [Collection("App")]
    public class PlayTests {
        readonly AppFixture app;

        public PlayTests(AppFixture app) {
            this.app = app;
            app.Home();
        }

        /// <summary>
        /// Plays Heat from the grid of movies.
        /// </summary>
        void PlayHeat() {
            // This opens the movies grid and types H to select Heat; the two Returns then open the
            // title and play it.
            app.Pick(1, Keys.H);
            app.Keys(Keys.Return, Keys.Return);
        }

        [Fact]
        public void A_movie_plays_its_parts_pauses_and_seeks() {
            PlayHeat();
            Assert.IsType<PlayerPage>(App.CurrentPage);
            // cd1 lasts a tenth of a second, so the wait is for cd2, the second part, to be
            // playing.
            Assert.True(AppFixture.Until(() => AppFixture.Video() != null && AppFixture.Video().SourceUrl.EndsWith("heat.cd2.avi") && AppFixture.Video().State == HUDVideo2.PlayerState.Playing, 10));
            app.Press(Keys.Pause);
            Assert.True(AppFixture.Until(() => AppFixture.Video().State == HUDVideo2.PlayerState.Paused));
            // The position is read while paused, so the seek is measured from a fixed point.
            TimeSpan at = AppFixture.Video().Position;
            app.Press(Keys.Right);                                              // 15 s on
            // Checking for 14 seconds leaves a margin under the 15-second step.
            Assert.True(AppFixture.Until(() => AppFixture.Video().Position - at > TimeSpan.FromSeconds(14)));
            app.Press(Keys.Down);                                               // a minute on, to the end of the last part
            Assert.True(AppFixture.Until(() => App.CurrentPage is StopMenuPage, 10));
            app.Press(Keys.Back);                                               // back to the player, and out of it
            Assert.True(AppFixture.Until(() => App.CurrentPage is PlayerPage));
            app.Press(Keys.Back);
            Assert.True(AppFixture.Until(() => App.CurrentPage is MovieInfoPage));
        }

        [Fact]
        public void A_sound_track_chosen_in_the_options_reaches_the_player() {
            PlayHeat();
            // Two audio tracks are expected: the video's own and the .mka beside it.
            Assert.True(AppFixture.Until(() => AppFixture.Video() != null && AppFixture.Video().SourceUrl.EndsWith("heat.cd2.avi") && AppFixture.Video().Audiotracks.Count == 2, 10));
            app.Keys(Keys.F10);
            VideoContextPage options = Assert.IsType<VideoContextPage>(App.CurrentPage);
            // Right is pressed up to 8 times until the audio track selector is selected, so the
            // loop always ends.
            for (int i = 0; i < 8 && !(options.VOptions.SelectedItem is global::SharpMedia.Controls.AudioTrackSelector); i++) app.Press(Keys.Right);
            // Down picks track index 1, the second track.
            app.Press(Keys.Down);
            Assert.True(AppFixture.Until(() => AppFixture.Player<global::Velravan.DShowPlayer.Player>().AudioTrack == 1));
            app.Keys(Keys.Back);                                     // the options close, and open again
            Assert.True(AppFixture.Until(() => App.CurrentPage is PlayerPage));
            app.Keys(Keys.F10);
            // Opening the options again returns the same page instance, not a new one.
            Assert.Same(options, App.CurrentPage);
            app.Home();
        }

        [Fact]
        public void Brightness_chosen_in_the_options_reaches_the_mixer() {
            PlayHeat();
            Assert.True(AppFixture.Until(() => AppFixture.Video() != null && AppFixture.Video().SourceUrl.EndsWith("heat.cd2.avi") && AppFixture.Video().MaxBrightness > 0, 10));
            app.Keys(Keys.F10);
            VideoContextPage options = Assert.IsType<VideoContextPage>(App.CurrentPage);
            // As with the audio selector, Right is pressed up to 8 times until the brightness
            // selector is selected.
            for (int i = 0; i < 8 && !(options.VOptions.SelectedItem is global::SharpMedia.Controls.BrightnessSelector); i++) app.Press(Keys.Right);
            app.Press(Keys.Up);
            // Brightness is read from the player's VMR9 filter, through its ProcAmp.
            Assert.True(AppFixture.Until(() => ((DirectShowLib.VideoMixingRenderer9)AppFixture.Player<global::Velravan.DShowPlayer.Player>().GrabVMR9Filter()).ProcAmp.Brightness > 0));
            app.Home();
        }

        [Fact]
        public void An_episode_played_past_half_is_marked_watched() {
            app.Pick(0, Keys.M);
            app.Keys(Keys.Return, Keys.Return);                    // Mr. Robot, play from the first episode
            // The first episode lasts half a second, so the stop menu appears once it ends.
            Assert.True(AppFixture.Until(() => App.CurrentPage is StopMenuPage, 10));
            app.Press(Keys.End);                                     // stop
            Assert.True(AppFixture.Until(() => App.CurrentPage.GetType().Name == "EpisodeSelectionPage"));
            // the stop menu comes after each episode, so the first one has been played
            Assert.True(AppFixture.Until(() => App.Database.Data.Episodes.Single(e => e.TitlesRow.Name == "Mr. Robot" && e.Episode == 1).Watched == 1));
        }
    }
}
