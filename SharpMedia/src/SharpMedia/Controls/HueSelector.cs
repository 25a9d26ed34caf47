/*
 * Adjusts video hue with a slider, moving one step per press. UpdateLabels copies the video's hue
 * into value, the slider and the labels, and it also sets the limits. Reapply writes value back.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class HueSelector : SliderContextBarItem {
        public HueSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {
        }

        public override void Selected() {
            base.Selected();
            UpdateLabels();
        }

        private void UpdateLabels() {
            // Re-reads Hue on every refresh, so value matches what the video holds.
            sldLblValue.Text = (value = sldBar.Value = Options.Video.Hue).ToString();
            sldLblMaxValue.Text = (sldBar.MaxValue = Options.Video.MaxHue).ToString();
            sldLblMinValue.Text = (sldBar.MinValue = Options.Video.MinHue).ToString();
        }

        public override void Ok() {

        }

        public override void Up() {
            // One step per press, for example hue 0 with step 5 becomes 5.
            value = Options.Video.Hue = Options.Video.Hue + Options.Video.StepHue;
            UpdateLabels();
        }

        public override void Down() {
            value = Options.Video.Hue = Options.Video.Hue - Options.Video.StepHue;
            UpdateLabels();
        }

        public override void Reapply() {
            Options.Video.Hue = value;
        }
    }
}
