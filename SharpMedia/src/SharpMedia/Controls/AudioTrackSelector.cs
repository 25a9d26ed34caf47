/*
 * Lets the user choose the active audio track from a list built from the video's audio tracks.
 * Selected rebuilds the list and highlights the track that is active now. Up and Down move the
 * highlight and call Trigger on a one-second timer, and the track is only switched in the timer's
 * TimeOut handler, which Update polls. That handler also stores the index, which Reapply writes
 * back to the video.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class AudioTrackSelector : ListContextBarItem {
        private int selectedAudioTrack = 0;
        /// <summary>
        /// One-second trigger whose TimeOut applies the highlighted track; Up and Down arm it and
        /// Update polls it.
        /// </summary>
        private TimedTrigger<String> languageTrigger = new TimedTrigger<String>(null, new TimeSpan(0, 0, 1));

        public AudioTrackSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {

            languageTrigger.TimeOut += new EventHandler(languageTrigger_TimeOut);
        }

        void languageTrigger_TimeOut(object sender, EventArgs e) {
            // The list index doubles as the track index because UpdateTracks adds rows in
            // Audiotracks order.
            selectedAudioTrack = Options.Video.ActiveAudiotrack = list.SelectedIndex;
        }

        public override void Deselect() {
            base.Deselect();
        }

        public void UpdateTracks() {
            list.Clear();
            // Height grows with the track count, for example three tracks with 30-pixel rows give
            // 90.
            Control.Size = new SizeS(Control.Size.Width, list.ItemSize.Height * Options.Video.Audiotracks.Count);
            int i = 0;
            foreach (HUDVideo2.TrackIdentifier item in Options.Video.Audiotracks) {
                HUDContainerSimple container = new HUDContainerSimple();
                container.Size = list.ItemSize;
                container.Tag = item;
                list.Add(container);
                // Highlights the row at the ActiveAudiotrack position; if no row matches, the
                // selection is left as the list has it.
                if (i == Options.Video.ActiveAudiotrack) {
                    list.SelectedIndex = i;
                }

                HUDLabel language = new HUDLabel(item.name, "tahoma23b");
                language.Size = list.ItemSize;
                container.Add(language);
                i++;
            }

            // Not animated, so the highlight jumps straight to the active row when the list opens.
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
            Options.Video.ActiveAudiotrack = selectedAudioTrack;
        }
    }
}
