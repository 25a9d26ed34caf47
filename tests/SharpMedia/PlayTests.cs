using System;
using System.Linq;
using System.Threading;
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

        static HUDVideo2 Video() {
            return AppFixture.All<HUDVideo2>(App.CurrentPage).FirstOrDefault();
        }

        [Fact]
        public void A_movie_plays_its_parts_pauses_and_seeks() {
            app.Keys(Keys.Right, Keys.Down, Keys.Return, Keys.Return);        // Movies, Heat, play
            Assert.IsType<PlayerPage>(App.CurrentPage);
            Assert.True(AppFixture.Until(() => Video() != null && Video().SourceUrl.EndsWith("heat.cd2.avi") && Video().State == HUDVideo2.PlayerState.Playing, 10));
            app.Press(Keys.Pause);
            Assert.True(AppFixture.Until(() => Video().State == HUDVideo2.PlayerState.Paused));
            TimeSpan at = Video().Position;
            app.Press(Keys.Right);                                              // 15 s on
            Assert.True(AppFixture.Until(() => Video().Position - at > TimeSpan.FromSeconds(14)));
            app.Press(Keys.Back);
            Assert.True(AppFixture.Until(() => App.CurrentPage is MovieInfoPage));
        }
    }
}
