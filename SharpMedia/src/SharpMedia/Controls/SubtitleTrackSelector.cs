/*
 * Lets the user choose the active subtitle from a list built from the video's subtitle tracks.
 * Selected rebuilds the list and highlights the subtitle that is active now. Up and Down move the
 * highlight and call Trigger on a one-second timer, and the subtitle is only switched in the
 * timer's TimeOut handler, which Update polls. That handler also stores the index, which Reapply
 * writes back.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class SubtitleTrackSelector : ListContextBarItem {
        private int selectedSubtitle = 0;
        /// <summary>
        /// One-second trigger whose TimeOut applies the highlighted subtitle; Up and Down arm it
        /// and Update polls it.
        /// </summary>
        private TimedTrigger<String> languageTrigger = new TimedTrigger<String>(null, new TimeSpan(0, 0, 1));

        public SubtitleTrackSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {

            languageTrigger.TimeOut += new EventHandler(languageTrigger_TimeOut);
        }

        void languageTrigger_TimeOut(object sender, EventArgs e) {
            // The list index doubles as the subtitle index because UpdateTracks adds rows in
            // Subtitles order.
            selectedSubtitle = Options.Video.ActiveSubtitle = list.SelectedIndex;
        }

        public override void Deselect() {
            base.Deselect();
        }

        public void UpdateTracks() {
            list.Clear();
            // Height grows with the subtitle count, for example four subtitles with 30-pixel rows
            // give 120.
            Control.Size = new SizeS(Control.Size.Width, list.ItemSize.Height * Options.Video.Subtitles.Count);
            int i = 0;
            foreach (HUDVideo2.TrackIdentifier item in Options.Video.Subtitles) {
                HUDContainerSimple container = new HUDContainerSimple();
                container.Size = list.ItemSize;
                container.Tag = item;
                list.Add(container);
                // Highlights the row at the ActiveSubtitle position; if no row matches, the
                // selection is left as the list has it.
                if (i == Options.Video.ActiveSubtitle) {
                    list.SelectedIndex = i;
                }

                HUDLabel language = new HUDLabel(item.name, "tahoma23b");
                language.Size = list.ItemSize;
                container.Add(language);
                i++;
            }

            // Not animated, so the highlight jumps straight to the active row.
            UpdateList(false);
        }

        public override void Selected() {
            base.Selected();
            UpdateTracks();
        }

        public override void Ok() {

        }

        public override void Up() {
            base.Up();
            languageTrigger.Trigger();
        }

        public override void Down() {
            base.Down();
            languageTrigger.Trigger();
        }

        public override void Update(TimeSpan ts) {
            base.Update(ts);
            languageTrigger.Update();
        }

        public override void Reapply() {
            Options.Video.ActiveSubtitle = selectedSubtitle;
        }
    }
}
