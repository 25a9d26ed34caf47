/*
 * HUDVideo extends the image control with queued playback commands instead of driving a player
 * itself. Each public command method wraps a VideoCommands value and its arguments into a pair and
 * appends it to one queue, which an outside player reads through PendingCommands. The player
 * writes results back through the plain setters, such as State, Position, Chapter, Error and the
 * track counts. An error blocks every command except Stop, and Update enqueues one Stop each time
 * the error flag turns on.
 */
using System;
using System.Collections.Generic;


namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Video element that does not drive playback itself. It queues commands for a player to drain
    /// through PendingCommands, and the player writes state back through the setters.
    /// </summary>
    public class HUDVideo : HUDImage
    {
        /// <summary>
        /// Each value is the key of a queued pair; the public methods below each enqueue one fixed
        /// value.
        /// </summary>
        public enum VideoCommands
        {
            Play, Pause, Stop, Seek, ChangeSubtitle, ChangeAudioTrack, ChangeAngle, RootMenu, TitleMenu, SetTitle, SetChapter, MenuUp, MenuDown,
            MenuLeft, MenuRight, MenuSelect, MenuMouseHover
        }

        public enum PlayerState
        {
            NotLoaded, Stopped, Playing, Paused
        }

        public enum MenuMode
        {
            No, Menu, Still
        }

        /// <summary>
        /// Set only by the constructor; IsDVD has no setter.
        /// </summary>
        bool isDVD = false;
        bool attemptRestart = false;
        private PlayerState playerState = PlayerState.NotLoaded;
        private int title = 0;
        private int chapter = 0;
        private MenuMode menuState = MenuMode.No;
        private int audioTrack;
        private int subtitle;
        private int angle = 0;

        /// <summary>
        /// Written by the player through Error; both EnqueueCommand and Update read it, so setting
        /// it changes which commands get queued.
        /// </summary>
        bool error = false;
        string errorMessage = "";
        /// <summary>
        /// Remembers whether Update has already queued a Stop for the current error state.
        /// </summary>
        bool stopSent = false;

        /// <summary>
        /// Shared with the player: PendingCommands returns this same instance, so the player
        /// dequeues from it directly and nothing here ever clears it.
        /// </summary>
        Queue<KeyValuePair<VideoCommands, object[]>> pendingCommands =
            new Queue<KeyValuePair<VideoCommands, object[]>>();

        /// <summary>
        /// MinValue marks the duration as not known yet.
        /// </summary>
        TimeSpan titleDuration = TimeSpan.MinValue;
        /// <summary>
        /// Also starts at MinValue, so a reader can tell no position has been reported yet.
        /// </summary>
        TimeSpan position = TimeSpan.MinValue;
        /// <summary>
        /// No setter, so the player fills this same dictionary in place rather than replacing it.
        /// </summary>
        Dictionary<int, string> audioTracks = new Dictionary<int, string>();
        bool enableSubtitles;
        int titleCount = 0;
        int chapterCount = 0;
        /// <summary>
        /// Starts at one, as content always has at least one angle.
        /// </summary>
        int angleCount = 1;
        Dictionary<int, string> subtitles = new Dictionary<int, string>();

        public bool EnableSubtitles
        {
            get { return enableSubtitles; }
            set { enableSubtitles = value; }
        }

        public bool Error
        {
            get { return error; }
            set { error = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public bool IsDVD
        {
            get { return isDVD; }
        }

        public bool AttemptRestart
        {
            get { return attemptRestart; }
            set { attemptRestart = value; }
        }

        public int Chapter
        {
            get { return chapter; }
            set { chapter = value; }
        }

        public int Title
        {
            get { return title; }
            set { title = value; }
        }

        public int Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        public int ChapterCount
        {
            get { return chapterCount; }
            set { chapterCount = value; }
        }

        public int TitleCount
        {
            get { return titleCount; }
            set { titleCount = value; }
        }

        public int AngleCount
        {
            get { return angleCount; }
            set { angleCount = value; }
        }

        public int Subtitle
        {
            get { return subtitle; }
            set { subtitle = value; }
        }

        public int AudioTrack
        {
            get { return audioTrack; }
            set { audioTrack = value; }
        }

        public TimeSpan TitleDuration
        {
            get { return titleDuration; }
            set { titleDuration = value; }
        }

        public TimeSpan Position
        {
            get { return position; }
            set { position = value; }
        }

        public Dictionary<int, string> AudioTracks
        {
            get { return audioTracks; }
        }

        public Dictionary<int, string> Subtitles
        {
            get { return subtitles; }
        }

        /// <summary>
        /// Play, Pause and Stop only queue commands and never touch this field; it changes only
        /// when the player writes State.
        /// </summary>
        public PlayerState State
        {
            get { return playerState; }
            set { playerState = value; }
        }

        /// <summary>
        /// Items come out in the order the command methods were called.
        /// </summary>
        public Queue<KeyValuePair<VideoCommands, object[]>> PendingCommands
        {
            get { return pendingCommands; }
        }

        public MenuMode MenuState
        {
            get { return menuState; }
            set { menuState = value; }
        }

        /// <summary>
        /// The path goes to the image constructor, which stores it as the file.
        /// </summary>
        public HUDVideo(string path, bool isDVD)
            : base(path)
        {
            this.isDVD = isDVD;
        }

        /// <summary>
        /// While in error, every command except Stop is dropped, so a stop can still reach the
        /// player.
        /// </summary>
        private void EnqueueCommand(VideoCommands command, params object[] o)
        {
            // Stop passes even in error, so the Stop that Update queues is never dropped.
            if (error && command != VideoCommands.Stop)
                return;

            pendingCommands.Enqueue(new KeyValuePair<VideoCommands, object[]>(command, o));
        }

        public void Play()
        {
            // A literal null binds as the params array itself, so the queued pair holds a null
            // argument array, not an array with one null.
            EnqueueCommand(VideoCommands.Play, null);
        }

        public void Pause()
        {
            EnqueueCommand(VideoCommands.Pause, null);
        }

        public void Stop()
        {
            EnqueueCommand(VideoCommands.Stop, null);
        }

        public void Seek(TimeSpan ts, bool absolute)
        {
            // Arguments are taken in order as time span, then the absolute flag. The player has to
            // read them in this order.
            EnqueueCommand(VideoCommands.Seek, ts, absolute);
        }

        public void RootMenu()
        {
            EnqueueCommand(VideoCommands.RootMenu, null);
        }

        public void TitleMenu()
        {
            EnqueueCommand(VideoCommands.TitleMenu, null);
        }

        public void MenuMoveUp()
        {
            EnqueueCommand(VideoCommands.MenuUp, null);
        }

        public void MenuMoveDown()
        {
            EnqueueCommand(VideoCommands.MenuDown, null);
        }

        public void MenuMoveLeft()
        {
            EnqueueCommand(VideoCommands.MenuLeft, null);
        }

        public void MenuMoveRight()
        {
            EnqueueCommand(VideoCommands.MenuRight, null);
        }

        public void MenuSelect()
        {
            EnqueueCommand(VideoCommands.MenuSelect, null);
        }

        public void ChangeSubtitle(int id)
        {
            // The id is boxed into a one-element array, so the player reads it as the first
            // argument.
            EnqueueCommand(VideoCommands.ChangeSubtitle, id);
        }

        public void ChangeAudioTrack(int id)
        {
            EnqueueCommand(VideoCommands.ChangeAudioTrack, id);
        }

        public void NextChapter()
        {
            // Based on the chapter last reported by the player, with no range check. Two quick
            // calls both target the same chapter.
            EnqueueCommand(VideoCommands.SetChapter,chapter+1);
        }

        public void PreviousChapter()
        {
            // Example: with chapter 3 reported, this queues SetChapter with 2; the chapter field
            // changes only when the player writes it back.
            EnqueueCommand(VideoCommands.SetChapter, chapter - 1);
        }

        public override void Update(TimeSpan ts)
        {
            // Sends a single Stop per error state; the flag is reset once the error is cleared,
            // so a later error sends another Stop.
            if (Error && !stopSent)
            {
                EnqueueCommand(VideoCommands.Stop, null);
                stopSent = true;
            }
            else if (!Error)
                stopSent = false;
            // Runs on every update, after the error check, so the base update still happens in
            // error.
            base.Update(ts);
        }

        public void ChangeAngle(int angle)
        {
            // The parameter hides the angle field, so the requested value is queued while Angle
            // keeps the player's last reported value.
            EnqueueCommand(VideoCommands.ChangeAngle, angle);
        }
    }
}
