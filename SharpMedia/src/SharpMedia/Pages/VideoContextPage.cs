/*
 * Hosts the video options strip as a page over playback and keeps its entries matched to what the
 * current video offers. The constructor creates all eight entries but adds only zoom and, for
 * non-DVD sources, the stop-menu toggle. UpdateItems adds or removes the track selectors and
 * picture sliders based on the video's track counts and ProcAmpCaps flags. A 2.5 second timed
 * trigger closes the page: Show starts it, each navigation key calls Trigger on it again, and on
 * timeout the app goes back if this page is still current.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velravan.SimpleHUD;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
    public class VideoContextPage : MediaPage
    {
        HUDVideoOptions vOptions;

        SliderContextBarItem ctxBrightness;
        SliderContextBarItem ctxContrast;
        SliderContextBarItem ctxSaturation;
        SliderContextBarItem ctxHue;
        AudioTrackSelector ctxAudioTracks;
        SubtitleTrackSelector ctxSubtitles;
        ZoomSelector ctxZoom;
        YesNoSelector ctxContinue;

        public Velravan.SimpleHUD.HUDVideo2 Video
        {
            get
            {
                return VOptions.Video;
            }
            set
            {
                VOptions.Video = value;
            }
        }

        public HUDVideoOptions VOptions
        {
            get
            {
                return vOptions;
            }
        }

        /// <summary>
        /// Case-insensitive check on the ending only; for example, "Movie.IFO" lowercases to
        /// "movie.ifo" and counts as a DVD.
        /// </summary>
        public bool IsDVD(string file)
        {
            return file.ToLower().EndsWith(".ifo");
        }

        /// <summary>
        /// Maps to the enabled state of the stop-menu toggle, which the constructor sets to
        /// enabled.
        /// </summary>
        public bool StopBetweenParts
        {
            get
            {
                return ctxContinue.Enabled;
            }
            set
            {
                ctxContinue.Enabled = value;
            }
        }

        /// <summary>
        /// Set to 2.5 s; Show and each navigation key call Trigger on it, and its TimeOut handler
        /// leaves the page.
        /// </summary>
        TimedTrigger<string> ctxTrigger = new TimedTrigger<string>(null, new TimeSpan(0, 0, 0, 2, 500));

        public VideoContextPage(HUDPage parent, HUDVideo2 video) : base(parent)
        {
            Anchor = Velravan.SimpleHUD.Anchor.Allround;

            vOptions = new HUDVideoOptions(video);

            // Sized to the page here and kept in step by the Allround anchor; UpdateItems later
            // resizes the page to its parent.
            vOptions.Size = Size;
            vOptions.Anchor = Velravan.SimpleHUD.Anchor.Allround;
            vOptions.Alpha = 255;
            Add(vOptions);
            
            ctxAudioTracks  = new AudioTrackSelector(vOptions, "Audio Tracks", "movie.png");
            ctxSubtitles    = new SubtitleTrackSelector(vOptions, "Subtitles", "anime.png");
            ctxBrightness   = new BrightnessSelector(vOptions, "Brightness", "movie.png");
            ctxContrast     = new ContrastSelector(vOptions, "Contrast", "movie.png");
            ctxSaturation   = new SaturationSelector(vOptions, "Saturation", "movie.png");
            ctxHue          = new HueSelector(vOptions, "Hue", "movie.png");
            ctxZoom         = new ZoomSelector(vOptions, "Zoom", "movie.png");
            ctxContinue = new YesNoSelector(vOptions, "Show StopMenu after Episode", "pb_stop140.png");
            ctxContinue.Enabled = true;

            // Zoom is always first in the strip. The stop-menu toggle follows only for non-DVD
            // sources, and nothing else in this page adds it.
            vOptions.AddItem(ctxZoom);
            if (!IsDVD(video.SourceUrl))
            {
                vOptions.AddItem(ctxContinue);
            }
            ctxTrigger.TimeOut += new EventHandler(ctxTrigger_TimeOut);
            ctxTrigger.FirstTrigger += ctxTrigger_FirstTrigger;
        }
        
        /// <summary>
        /// Each optional entry is appended when it first appears, so a fresh strip after zoom ends
        /// in the order subtitles, audio, brightness, contrast, saturation, hue; an entry that is
        /// removed and re-added goes to the end. Track selectors appear only with two or more
        /// tracks and refresh their track lists on every call.
        /// </summary>
        public void UpdateItems()
        {
            Size = parent.Size;
            if (Video.Subtitles.Count > 1)
            {
                if (!vOptions.Contains(ctxSubtitles))
                    vOptions.AddItem(ctxSubtitles);
                ctxSubtitles.UpdateTracks();
            }
            else
            {
                vOptions.Remove(ctxSubtitles);
            }
            if (Video.Audiotracks.Count > 1)
            {
                if (!vOptions.Contains(ctxAudioTracks))
                    vOptions.AddItem(ctxAudioTracks);
                ctxAudioTracks.UpdateTracks();
            }
            else
            {
                vOptions.Remove(ctxAudioTracks);
            }
            // A newly added slider takes its starting Value from the video; one already present
            // keeps its Value and has Reapply called instead. Contrast, saturation and hue follow
            // the same pattern, each tested by masking its own ProcAmpCaps flag.
            if ((Video.ProcAmpCaps & HUDVideo2.ProcAmp.Brightness) == HUDVideo2.ProcAmp.Brightness)
            {
                if (!vOptions.Contains(ctxBrightness))
                {
                    vOptions.AddItem(ctxBrightness);
                    ctxBrightness.Value = Video.Brightness;
                }
                else
                {
                    ctxBrightness.Reapply();
                }
            }
            else
            {
                vOptions.Remove(ctxBrightness);
            }
            if ((Video.ProcAmpCaps & HUDVideo2.ProcAmp.Contrast) == HUDVideo2.ProcAmp.Contrast)
            {
                if (!vOptions.Contains(ctxContrast))
                {
                    vOptions.AddItem(ctxContrast);
                    ctxContrast.Value = Video.Contrast;
                }
                else
                {
                    ctxContrast.Reapply();
                }
            }
            else
            {
                vOptions.Remove(ctxContrast);
            }
            if ((Video.ProcAmpCaps & HUDVideo2.ProcAmp.Saturation) == HUDVideo2.ProcAmp.Saturation)
            {
                if (!vOptions.Contains(ctxSaturation))
                {
                    vOptions.AddItem(ctxSaturation);
                    ctxSaturation.Value = Video.Saturation;
                }
                else
                {
                    ctxSaturation.Reapply();
                }
            }
            else
            {
                vOptions.Remove(ctxSaturation);
            }
            if ((Video.ProcAmpCaps & HUDVideo2.ProcAmp.Hue) == HUDVideo2.ProcAmp.Hue)
            {
                if (!vOptions.Contains(ctxHue))
                {
                    vOptions.AddItem(ctxHue);
                    ctxHue.Value = Video.Hue;
                }
                else
                {
                    ctxHue.Reapply();
                }
            }
            else
            {
                vOptions.Remove(ctxHue);
            }
                
            // Zoom is never removed, so it only has Reapply called.
            ctxZoom.Reapply();
        }

        void ctxTrigger_FirstTrigger(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Goes back only while this page is still current, so a timeout after the user has moved
        /// elsewhere does nothing.
        /// </summary>
        void ctxTrigger_TimeOut(object sender, EventArgs e)
        {
            if (SharpMedia.CurrentPage == this)
                SharpMedia.Back();
        }

        /// <summary>
        /// Fades in and calls Trigger at once, so the 2.5 s auto-close starts as soon as the page
        /// opens.
        /// </summary>
        public override void Show()
        {
            Fade(255, 6);
            ctxTrigger.Trigger();
        }

        public override void Close()
        {
            Fade(0, 6);
            base.Close();
        }

        /// <summary>
        /// Advances the auto-close trigger before the children update.
        /// </summary>
        public override void Update(TimeSpan ts)
        {
            ctxTrigger.Update();
            base.Update(ts);
        }

        /// <summary>
        /// Select and Back stop the auto-close trigger. Up and Down go to the selected entry, Left
        /// and Right move the selection, and each of these four calls Trigger again. Any other
        /// command goes to the parent page, if there is one.
        /// </summary>
        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Select:
                case HUDCommands.Back:
                    ctxTrigger.Stop(true);
                    break;
                case HUDCommands.Up:
                    vOptions.Up();
                    ctxTrigger.Trigger();
                    break;
                case HUDCommands.Down:
                    vOptions.Down();
                    ctxTrigger.Trigger();
                    break;
                case HUDCommands.Left:
                    vOptions.SelectedIndex--;
                    ctxTrigger.Trigger();
                    break;
                case HUDCommands.Right:
                    vOptions.SelectedIndex++;
                    ctxTrigger.Trigger();
                    break;
                default:
                    if (parent != null)
                    {
                        parent.Command(command, tag);
                    }
                    break;
            }
        }
    }
}
