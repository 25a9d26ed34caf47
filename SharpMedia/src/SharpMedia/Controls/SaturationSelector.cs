/*
 * Adjusts video saturation with a slider, moving two steps per press. UpdateLabels copies the
 * video's saturation into value, the slider and the labels, and it also sets the limits. Reapply
 * writes value back.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class SaturationSelector : SliderContextBarItem {
        public SaturationSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {
        }

        public override void Selected() {
            base.Selected();
            UpdateLabels();
        }

        private void UpdateLabels() {
            // Re-reads Saturation on every refresh, so value matches what the video holds.
            sldLblValue.Text = (value = sldBar.Value = Options.Video.Saturation).ToString();
            sldLblMaxValue.Text = (sldBar.MaxValue = Options.Video.MaxSaturation).ToString();
            sldLblMinValue.Text = (sldBar.MinValue = Options.Video.MinSaturation).ToString();
        }

        public override void Ok() {

        }

        public override void Up() {
            // Two steps per press, for example saturation 100 with step 10 becomes 120.
            value = Options.Video.Saturation = Options.Video.Saturation + Options.Video.StepSaturation * 2;
            UpdateLabels();
        }

        public override void Down() {
            value = Options.Video.Saturation = Options.Video.Saturation - Options.Video.StepSaturation * 2;
            UpdateLabels();
        }

        public override void Reapply() {
            Options.Video.Saturation = value;
        }
    }
}
