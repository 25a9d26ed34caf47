/*
 * Adjusts video contrast with a slider, moving two steps per press. UpdateLabels copies the
 * video's contrast into value, the slider and the labels, and it also sets the limits. Reapply
 * writes value back.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class ContrastSelector : SliderContextBarItem {
        public ContrastSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {
        }

        public override void Selected() {
            base.Selected();
            UpdateLabels();
        }

        private void UpdateLabels() {
            // value follows the video on every refresh, so after Selected, Reapply restores the
            // contrast shown when the item opened.
            sldLblValue.Text = (value = sldBar.Value = Options.Video.Contrast).ToString();
            sldLblMaxValue.Text = (sldBar.MaxValue = Options.Video.MaxContrast).ToString();
            sldLblMinValue.Text = (sldBar.MinValue = Options.Video.MinContrast).ToString();
        }

        public override void Ok() {

        }

        public override void Up() {
            // Two steps per press, for example contrast 100 with step 10 becomes 120.
            value = Options.Video.Contrast = Options.Video.Contrast + Options.Video.StepContrast*2;
            UpdateLabels();
        }

        public override void Down() {
            value = Options.Video.Contrast = Options.Video.Contrast - Options.Video.StepContrast*2;
            UpdateLabels();
        }

        public override void Reapply() {
            Options.Video.Contrast = value;
        }
    }
}
