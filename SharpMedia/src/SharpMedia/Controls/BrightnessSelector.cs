/*
 * Adjusts video brightness with a slider. Each Up or Down press changes Brightness by one step at
 * once and keeps the sum in value. UpdateLabels then reads the current, maximum and minimum values
 * back into the slider and its labels. Reapply writes value back to the video.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class BrightnessSelector : SliderContextBarItem {
        public BrightnessSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {
        }

        public override void Selected() {
            base.Selected();
            UpdateLabels();
        }

        private void UpdateLabels() {
            // value is not set here, so it changes only on Up or Down and keeps its earlier
            // content until then.
            sldLblValue.Text = (sldBar.Value = Options.Video.Brightness).ToString();
            sldLblMaxValue.Text = (sldBar.MaxValue = Options.Video.MaxBrightness).ToString();
            sldLblMinValue.Text = (sldBar.MinValue = Options.Video.MinBrightness).ToString();
        }

        public override void Ok() {

        }

        public override void Up() {
            // The chained assignment stores the computed sum, not a re-read of Brightness; for
            // example 50 with step 5 gives 55.
            value = Options.Video.Brightness = Options.Video.Brightness + Options.Video.StepBrightness;
            UpdateLabels();
        }

        public override void Down() {
            value = Options.Video.Brightness = Options.Video.Brightness - Options.Video.StepBrightness;
            UpdateLabels();
        }

        public override void Reapply() {
            Options.Video.Brightness = value;
        }
    }
}
