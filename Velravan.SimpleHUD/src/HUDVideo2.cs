/*
 * Holds the playback state of one video control and passes requests to the renderer through a
 * command queue. Public methods and setters do not change state directly; they enqueue
 * VideoCommands into the VideoUpdater. A renderer reads them from Updater.PendingCommands and
 * reports results back through the updater's Set methods, which write the private fields and raise
 * StateChange, TrackChange or TrackAmountChange. Most getters therefore return the last value the
 * renderer reported, not the last one requested. Track and channel properties use list indexes,
 * while the commands carry the renderer's track ids.
 */
using System;
using System.Collections.Generic;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// HUDEngine paints this control only when SourceUrl is non-empty, and asks the renderer to
    /// load it first if needed.
    /// </summary>
    public class HUDVideo2 : HUDControl
    {
        /// <summary>
        /// Command sent to the HUDRenderer.
        /// </summary>
        public enum VideoCommands
        {
            /// <summary>
            /// Parameters sent with each command: SetTitle and SetChapter carry the number itself.
            /// SetChannel, ChangeSubtitle, ChangeAudioTrack and ChangeAngle carry a track id. Seek
            /// carries a TimeSpan and the absolute flag. The remaining commands are sent with a
            /// null argument.
            /// </summary>
            Load,
            Play,
            Pause,
            Stop,
            Seek,
            ChangeSubtitle,
            ChangeAudioTrack,
            ChangeAngle,
            RootMenu,
            TitleMenu,
            SetTitle,
            SetChapter,
            SetChannel,
            MenuUp,
            MenuDown,
            MenuLeft,
            MenuRight,
            MenuSelect,
            MenuMouseHover,
            SetProcAmp,
        }

        /// <summary>
        /// State of the Video player.
        /// </summary>
        public enum PlayerState
        {
            /// <summary>
            /// Video has not been loaded into the renderer yet.
            /// </summary>
            NotLoaded,
            /// <summary>
            /// Video loaded but not playing.
            /// </summary>
            Stopped,
            /// <summary>
            /// Playback.
            /// </summary>
            Playing,
            /// <summary>
            /// Paused but into memory still.
            /// </summary>
            Paused,
            /// <summary>
            /// Movie menu.
            /// </summary>
            Menu,
            /// <summary>
            /// A problem has occurred playing the video.
            /// </summary>
            Error,
            /// <summary>
            /// The video has played to its end.
            /// </summary>
            Done
        };

        /// <summary>
        /// currentChannel is an index into channels, not a channel id. All three values are written
        /// only by the updater.
        /// </summary>
        int currentChapter, currentTitle, currentChannel;
        string sourceUrl;
        SizeS sourceSize;
        /// <summary>
        /// The counts stay 0 until the renderer reports them. Until then the CurrentTitle setter
        /// rejects every value.
        /// </summary>
        int chapterCount = 0;
        int titleCount = 0;
        TimeSpan duration;
        TimeSpan position;
        /// <summary>
        /// Changes only through VideoUpdater.SetState.
        /// </summary>
        PlayerState state = PlayerState.NotLoaded;
        /// <summary>
        /// Created in the constructor, one per video, and holds a back reference used to write the
        /// private fields.
        /// </summary>
        VideoUpdater updater;
        ProcAmp procAmpCaps;

        /// <summary>
        /// Set by Close. No code in this class clears it.
        /// </summary>
        public bool Closed { get; private set; }

        /// <summary>
        /// The updater replaces these lists rather than changing them in place. A list obtained
        /// earlier from a getter no longer reflects the video after a new Set call.
        /// </summary>
        List<TrackIdentifier> subtitles = new List<TrackIdentifier>();
        public List<TrackIdentifier> Subtitles { get { return subtitles; } }
        List<TrackIdentifier> audiotracks = new List<TrackIdentifier>();
        public List<TrackIdentifier> Audiotracks { get { return audiotracks; } }
        List<TrackIdentifier> angles = new List<TrackIdentifier>();
        public List<TrackIdentifier> Angles { get { return angles; } }
        List<TrackIdentifier> channels = new List<TrackIdentifier>();
        public List<TrackIdentifier> Channels { get { return channels; } }

        /// <summary>
        /// Get the amount of different titles available on the DVD.
        /// </summary>
        public int TitleCount{ get { return titleCount; } }

        /// <summary>
        /// Get the amount of chapters available on the DVD.
        /// </summary>
        public int ChapterCount{ get { return chapterCount; } }

        /// <summary>
        /// Set or get current title.
        /// </summary>
        public int CurrentTitle
        {
            set
            {
                // Accepts only 0 to titleCount-1. For example, with 3 titles, 3 is ignored.
                if(value < 0 || value >= titleCount)
                {
                    return;
                }
                // currentTitle does not change until the renderer calls SetCurrentTitle. Setting
                // the same new value twice before that queues two SetTitle commands.
                if(currentTitle != value)
                {
                    updater.Command(VideoCommands.SetTitle, value);
                }
            }
            get
            {
                return currentTitle;
            }
        }

        /// <summary>
        /// Set or get current chapter.
        /// </summary>
        public int CurrentChapter
        {
            set
            {
                if (currentChapter != value)
                {
                    // Sends the chapter number itself, whereas CurrentChannel sends a track id.
                    updater.Command(VideoCommands.SetChapter, value);
                }
            }
            get
            {
                return currentChapter;
            }
        }

        /// <summary>
        /// Set or get current channel.
        /// </summary>
        public int CurrentChannel
        {
            set
            {
                if (value < 0 || value >= channels.Count)
                {
                    return;
                }
                if (currentChannel != value)
                {
                    // Converts the index to an id. With channel ids [7, 9], setting 1 sends 9, and
                    // SetCurrentChannel(9) later maps it back to index 1.
                    updater.Command(VideoCommands.SetChannel, channels[value].id);
                }
            }
            get
            {
                return currentChannel;
            }
        }

        /// <summary>
        /// Get the duration of the video.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        /// <summary>
        /// Get the current playback position.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                return position;
            }
        }

        /// <summary>
        /// Get current player state.
        /// </summary>
        public PlayerState State
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// Get the video updater.
        /// </summary>
        public VideoUpdater Updater
        {
            get
            {
                return updater;
            }
        }

        /// <summary>
        /// Get the current source of the video.
        /// </summary>
        public string SourceUrl
        {
            get
            {
                return sourceUrl;
            }
        }

        /// <summary>
        /// Size of the source video.
        /// </summary>
        public SizeS SourceSize
        {
            get
            {
                return sourceSize;
            }
        }

        /// <summary>
        /// Keep video proportions.
        /// </summary>
        public bool ConstrainProportions
        {
            get
            {
                return constrain;
            }
            set
            {
                constrain = value;
            }
        }

        /// <summary>
        /// If a problem occurs playing the video the reason will be shown here.
        /// </summary>
        public String ErrorMessage { get; set; }

        /// <summary>
        /// Flags saying which of Brightness, Contrast, Saturation and Hue the renderer lets you
        /// change. The value is None until SetProcAmp is called.
        /// </summary>
        public ProcAmp ProcAmpCaps { get { return procAmpCaps; } }

        /// <summary>
        /// Filled only by VideoUpdater.SetProcAmp. With the default ProcAmp of 0, every adjustment
        /// setter below ignores its value.
        /// </summary>
        protected float brightness;
        protected float hue;
        protected float contrast;
        protected float saturation;
        protected float maxBrightness;
        protected float minBrightness;
        protected float stepBrightness;
        protected float maxHue;
        protected float minHue;
        protected float stepHue;
        protected float maxContrast;
        protected float minContrast;
        protected float stepContrast;
        protected float maxSaturation;
        protected float minSaturation;
        protected float stepSaturation;

        public float Brightness
        {
            get
            {
                return brightness;
            }
            set
            {
                // Requires four things: the capability flag is set, the value is new, and it lies
                // in [min, max]. For example, with a range of -100 to 100, 50 is stored and 150 is
                // ignored.
                if ((procAmpCaps&ProcAmp.Brightness) == ProcAmp.Brightness && value != Brightness && value <= maxBrightness && value >= minBrightness)
                {
                    brightness = value;
                    // Unlike the track setters, this one stores the value immediately. The queued
                    // command carries no values, so its consumer has to read them back from the
                    // properties.
                    updater.Command(VideoCommands.SetProcAmp, null);
                }
            }
        }
        public float Contrast
        {
            get
            {
                return contrast;
            }
            set
            {
                // For a single-bit flag, != 0 gives the same result as the == test the other
                // setters use.
                if ((procAmpCaps & ProcAmp.Contrast) != 0 && value != Contrast && value <= maxContrast && value >= minContrast)
                {
                    contrast = value;
                    updater.Command(VideoCommands.SetProcAmp, null);
                }
            }
        }
        public float Hue
        {
            get
            {
                return hue;
            }
            set
            {
                if ((procAmpCaps & ProcAmp.Hue) == ProcAmp.Hue && value != Hue && value <= maxHue && value >= minHue)
                {
                    hue = value;
                    updater.Command(VideoCommands.SetProcAmp, null);
                }
            }
        }
        public float Saturation
        {
            get
            {
                return saturation;
            }
            set
            {
                if ((procAmpCaps & ProcAmp.Saturation) == ProcAmp.Saturation && value != Saturation && value <= maxSaturation && value >= minSaturation)
                {
                    saturation = value;
                    updater.Command(VideoCommands.SetProcAmp, null);
                }
            }
        }

        public float MaxBrightness { get { return maxBrightness; } }
        public float MinBrightness{ get { return minBrightness; } }
        public float StepBrightness { get { return stepBrightness; } }

        public float MaxContrast { get { return maxContrast; } }
        public float MinContrast { get { return minContrast; } }
        public float StepContrast { get { return stepContrast; } }

        public float MaxSaturation { get { return maxSaturation; } }
        public float MinSaturation { get { return minSaturation; } }
        public float StepSaturation { get { return stepSaturation; } }

        public float MaxHue { get { return maxHue; } }
        public float MinHue { get { return minHue; } }
        public float StepHue { get { return stepHue; } }

        /// <summary>
        /// -1 until the renderer reports an active track whose id appears in the matching list.
        /// </summary>
        int activeSubtitle = -1;
        int activeAudiotrack = -1;
        int activeAngle = -1;

        /// <summary>
        /// Gets or sets the active subtitle.
        /// </summary>
        public int ActiveSubtitle {
            get { return activeSubtitle; }
            set {
                // Like CurrentChannel, the value is an index into the list. The command sends that
                // entry's id, and the index updates only when SetActiveSubtitle reports back.
                if (value < 0 || value >= subtitles.Count)
                {
                    return;
                }
                if (activeSubtitle != value)
                {
                    updater.Command(VideoCommands.ChangeSubtitle, subtitles[value].id);
                }
                
            }
        }

        /// <summary>
        /// Gets or sets the active audiotrack.
        /// </summary>
        public int ActiveAudiotrack
        {
            get { return activeAudiotrack; }
            set {
                if (value < 0 || value >= audiotracks.Count)
                {
                    return;
                }
                if (activeAudiotrack != value)
                {
                    updater.Command(VideoCommands.ChangeAudioTrack, audiotracks[value].id);
                }
            }
        }

        /// <summary>
        /// Gets or sets the active angle.
        /// </summary>
        public int ActiveAngle
        {
            get { return activeAngle; }
            set {
                if (value < 0 || value >= angles.Count)
                {
                    return;
                }
                if (activeAngle != value)
                {
                    updater.Command(VideoCommands.ChangeAngle, angles[value].id);
                }
            }
        }

        /// <summary>
        /// Event to fire when the amount of tracks changes.
        /// </summary>
        public event EventHandler TrackAmountChange;

        /// <summary>
        /// Event to fire when the active track changes.
        /// </summary>
        public event EventHandler TrackChange;

        /// <summary>
        /// Event to fire when the state of the player changes.
        /// </summary>
        public event EventHandler StateChange;

        bool constrain = true;

        /// <summary>
        /// The source URL can be set only here.
        /// </summary>
        public HUDVideo2(string sourceUrl)
        {
            updater = new VideoUpdater(this);
            this.sourceUrl = sourceUrl;
        }

        /// <summary>
        /// Only queues the command. State stays NotLoaded until the renderer calls SetState.
        /// </summary>
        public void Load()
        {
            updater.Command(VideoCommands.Load, null);
        }

        public void Play()
        {
            updater.Command(VideoCommands.Play, null);
        }

        public void Pause()
        {
            updater.Command(VideoCommands.Pause, null);
        }

        public void Stop()
        {
            updater.Command(VideoCommands.Stop, null);
        }

        /// <summary>
        /// Closed is already true by the time the queued Stop is taken from the queue.
        /// </summary>
        public void Close()
        {
            Closed = true;
            updater.Command(VideoCommands.Stop, null);
        }

        public void Seek(TimeSpan ts, bool absolute)
        {
            // The queued parameters are the TimeSpan followed by the absolute flag.
            updater.Command(VideoCommands.Seek, ts, absolute);
        }

        public void RootMenu()
        {
            updater.Command(VideoCommands.RootMenu, null);
        }

        public void TitleMenu()
        {
            updater.Command(VideoCommands.TitleMenu, null);
        }

        public void MenuMoveUp()
        {
            updater.Command(VideoCommands.MenuUp, null);
        }
        public void MenuMoveDown()
        {
            updater.Command(VideoCommands.MenuDown, null);
        }
        public void MenuMoveLeft()
        {
            updater.Command(VideoCommands.MenuLeft, null);
        }
        public void MenuMoveRight()
        {
            updater.Command(VideoCommands.MenuRight, null);
        }
        public void MenuSelect()
        {
            updater.Command(VideoCommands.MenuSelect, null);
        }

        /// <summary>
        /// Gives the HUDRenderer access to HUDVideo without allowing change.
        /// </summary>
        public class VideoUpdater
        {
            /// <summary>
            /// FIFO queue. Commands come out in the order the methods above were called. Nothing in
            /// this class removes them.
            /// </summary>
            Queue<KeyValuePair<VideoCommands, object[]>> pendingCommands = new Queue<KeyValuePair<VideoCommands, object[]>>();
            HUDVideo2 video;

            /// <summary>
            /// Internal, so only code in this assembly can create an updater. HUDVideo2 creates its
            /// own.
            /// </summary>
            internal VideoUpdater(HUDVideo2 video)
            {
                this.video = video;
            }

            public Queue<KeyValuePair<VideoCommands, object[]>> PendingCommands
            {
                get
                {
                    return pendingCommands;
                }
            }

            /// <summary>
            /// A lone null argument binds to the params array itself, so parameters is null, not an
            /// array containing null. Consumers must allow for that.
            /// </summary>
            internal void Command(VideoCommands command, params object[] parameters)
            {
                pendingCommands.Enqueue(new KeyValuePair<VideoCommands, object[]>(command, parameters));
            }

            /// <summary>
            /// Raises StateChange on every call, even when the state has not changed.
            /// </summary>
            public void SetState(PlayerState state)
            {
                video.state = state;
                if (video.StateChange != null)
                {
                    video.StateChange(video, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Unlike the track setters, position and duration updates raise no event.
            /// </summary>
            public void SetPosition(TimeSpan position)
            {
                video.position = position;
            }

            public void SetDuration(TimeSpan duration)
            {
                video.duration = duration;
            }

            public void SetAudiotracks(IEnumerable<TrackIdentifier> tracks)
            {
                // Copies the tracks into a new list and then raises TrackAmountChange.
                // activeAudiotrack is not changed here.
                video.audiotracks = new List<TrackIdentifier>(tracks);
                if (video.TrackAmountChange != null)
                {
                    video.TrackAmountChange(video, EventArgs.Empty);
                }
            }

            public void SetSubtitles(IEnumerable<TrackIdentifier> tracks)
            {
                video.subtitles = new List<TrackIdentifier>(tracks);
                if (video.TrackAmountChange != null)
                {
                    video.TrackAmountChange(video, EventArgs.Empty);
                }
            }

            public void SetChannels(IEnumerable<TrackIdentifier> tracks)
            {
                video.channels = new List<TrackIdentifier>(tracks);
                if (video.TrackAmountChange != null)
                {
                    video.TrackAmountChange(video, EventArgs.Empty);
                }
            }

            public void SetAngles(IEnumerable<TrackIdentifier> angles)
            {
                video.angles = new List<TrackIdentifier>(angles);
                if (video.TrackAmountChange != null)
                {
                    video.TrackAmountChange(video, EventArgs.Empty);
                }
            }

            public void SetActiveAudiotrack(int id)
            {
                // Searches for the reported id and stores its list index. If no entry matches, the
                // old index stays. If ids repeat, the last match wins. TrackChange fires either
                // way.
                for (int a = 0; a < video.audiotracks.Count; a++)
                {
                    if (video.audiotracks[a].id == id)
                    {
                        video.activeAudiotrack = a;
                    }
                }
                if (video.TrackChange != null)
                {
                    video.TrackChange(video, EventArgs.Empty);
                }
            }

            public void SetActiveSubtitle(int id)
            {
                for (int a = 0; a < video.subtitles.Count; a++)
                {
                    if (video.subtitles[a].id == id)
                    {
                        video.activeSubtitle = a;
                    }
                }
                if (video.TrackChange != null)
                {
                    video.TrackChange(video, EventArgs.Empty);
                }
            }

            public void SetActiveAngle(int id)
            {
                for (int a = 0; a < video.angles.Count; a++)
                {
                    if (video.angles[a].id == id)
                    {
                        video.activeAngle = a;
                    }
                }
                if (video.TrackChange != null)
                {
                    video.TrackChange(video, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Stores the number as given and raises no event. SetCurrentTitle does the same.
            /// </summary>
            public void SetCurrentChapter(int id)
            {
                video.currentChapter = id;
            }
            public void SetCurrentTitle(int id)
            {
                video.currentTitle = id;
            }
            /// <summary>
            /// Maps the id back to an index as SetActiveAudiotrack does, so currentChannel stays an
            /// index.
            /// </summary>
            public void SetCurrentChannel(int id)
            {
                for (int a = 0; a < video.channels.Count; a++)
                {
                    if (video.channels[a].id == id)
                    {
                        video.currentChannel = a;
                    }
                }
                if (video.TrackChange != null)
                {
                    video.TrackChange(video, EventArgs.Empty);
                }
            }

            public void SetChapterCount(int id)
            {
                // Stores a count, not an id, despite the parameter's name. The CurrentTitle range
                // check depends on SetTitleCount in the same way.
                video.chapterCount = id;
            }

            public void SetTitleCount(int id)
            {
                video.titleCount = id;
            }

            public void SetSourceSize(SizeS size)
            {
                video.sourceSize = size;
            }

            /// <summary>
            /// Within each group the arguments come in the order value, step, max, min, and the
            /// groups run Brightness, Contrast, Saturation, Hue. No event is raised and nothing is
            /// queued.
            /// </summary>
            public void SetProcAmp(ProcAmp procAmpCaps, float Brightness, float stepBrightness, float maxBrightness, float minBrightness, float Contrast, float stepContrast, float maxContrast, float minContrast, float Saturation, float stepSaturation, float maxSaturation, float minSaturation, float Hue, float stepHue, float maxHue, float minHue)
            {
                video.procAmpCaps = procAmpCaps;
                video.brightness = Brightness;
                video.stepBrightness = stepBrightness;
                video.minBrightness = minBrightness;
                video.maxBrightness = maxBrightness;
                video.contrast = Contrast;
                video.stepContrast = stepContrast;
                video.minContrast = minContrast;
                video.maxContrast = maxContrast;
                video.saturation = Saturation;
                video.stepSaturation = stepSaturation;
                video.minSaturation = minSaturation;
                video.maxSaturation = maxSaturation;
                video.hue = Hue;
                video.stepHue = stepHue;
                video.minHue = minHue;
                video.maxHue = maxHue;
            }
        }

        /// <summary>
        /// id is the renderer's identifier for the track. The Active and Current properties expose
        /// the entry's position in its list instead.
        /// </summary>
        public struct TrackIdentifier
        {
            public string name;
            public int id;
        }

        /// <summary>
        /// Capabilities combine with OR. For example, Brightness | Hue = 0x9 enables only those two
        /// setters.
        /// </summary>
        [Flags]
        public enum ProcAmp
        {
            Brightness = 0x0001,
            Contrast = 0x0002,
            Saturation = 0x0004,
            Hue = 0x0008,
            None = 0x0
        }
    }
}
