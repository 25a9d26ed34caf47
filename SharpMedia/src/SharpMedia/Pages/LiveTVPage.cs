/*
 * Plays live TV from a tuner through one HUD video element, with a bottom bar that slides up to
 * show the channel number, channel name and a clock, plus a stop-menu overlay. Show loads the
 * video and starts fading in a black background; Update runs every frame, starts playback once
 * that background is opaque and the player is ready, commits pending channel changes and hides the
 * bar on timers. Command maps remote keys to channel stepping, bar toggling, aspect cycling,
 * pause/resume and going back, while the video's StateChange and TrackChange events refresh the
 * labels. The fields seekTimeout, seeking, seekAmount, started and stopped are the state these
 * paths share, so changes to one path usually affect the others.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Velravan.SimpleHUD;

namespace SharpMedia.Pages
{
    public class LiveTVPage : MediaPage
    {
        /// <summary>
        /// True until Update starts playback, and set true again when the position reaches the end
        /// of a stream with a known duration; the Play command reads it to decide whether to
        /// restart from zero.
        /// </summary>
        private bool stopped = true;
        /// <summary>
        /// True while a channel change is waiting in seekAmount; it suppresses StateChange label
        /// handling, and Update commits the change after 500 ms without further input.
        /// </summary>
        private bool seeking;
        /// <summary>
        /// Flipped by the Play command while a channel change is pending.
        /// </summary>
        private bool resumeAfterSeek;
        /// <summary>
        /// Set when the player reports Playing, and cleared by Play from the stop menu; it gates
        /// ChangeChannel and the automatic start in Update.
        /// </summary>
        private bool started;

        /// <summary>
        /// While true, channel changes and bar toggling are ignored, and Play closes the menu
        /// instead of just toggling playback.
        /// </summary>
        private bool showStopMenu;

        /// <summary>
        /// Pending offset from video.CurrentChannel; ChangeChannel keeps CurrentChannel +
        /// seekAmount a valid channel index.
        /// </summary>
        private int seekAmount;
        /// <summary>
        /// Time of the last action that showed the bar or changed channel; DateTime.MinValue means
        /// no timer is running. Update commits channel changes 500 ms after this time and hides the
        /// bar after 2500 ms.
        /// </summary>
        private DateTime seekTimeout = DateTime.MinValue;
        private TimeSpan jumpTime = new TimeSpan(0, 1, 0);
        private TimeSpan stepTime = new TimeSpan(0, 0, 15);

        private HUDVideo2 video;
        private HUDLabel labelPosition, labelDuration, labelCurrentFile, clock, lblStopPrev, lblStopNext, lblStopPlay, lblStopStop, lblError;
        private HUDImage imgChannel, background, bottomBarBackground, subSeekbar, stopMenuBack, imgStopNext, imgStopPrev, imgStopStop, imgStopPlay;
        private HUDContainerSimple bottomBar, seekBarContainer, seekBar, stopMenu;
        /// <summary>
        /// Tuner settings, handed to the video element through its Tag.
        /// </summary>
        private Velravan.DShowPlayer.TvSettings tuner;

        /// <summary>
        /// Display modes cycled by the Aspect command in the order Normal, Stretch,
        /// FullscreenToWidescreen, then back to Normal.
        /// </summary>
        private enum Zoom
        {
            Normal,
            Stretch,
            FullscreenToWidescreen
        }
        /// <summary>
        /// Starts as Normal, the enum's default value.
        /// </summary>
        private Zoom currentZoom;

        public LiveTVPage(MediaPage parent, RectangleS selectBounds, Velravan.DShowPlayer.TvSettings tuner)
            : base(parent)
        {
            this.tuner = tuner;
            InitializeComponents(selectBounds);
        }

        private void InitializeComponents(RectangleS selectBounds)
        {
            // Black full-page layer at alpha 0; Show fades it to 255, and Update waits for exactly
            // 255 before starting playback.
            background = new HUDImage("white.png");
            background.ConstrainProportions = false;
            background.Color = Velravan.SimpleHUD.ColorS.Black;
            background.Bounds = Bounds;
            background.Alpha = 0;
            background.Anchor = Anchor.All;
            Add(background);

            video = new HUDVideo2("\\\\tv\\0");
            // The tuner object travels with the video element as its Tag.
            video.Tag = tuner;
            video.Bounds = Bounds;
            video.Anchor = Anchor.All;
            video.Alpha = 1;
            video.StateChange += new EventHandler(video_StateChange);
            video.TrackChange += new EventHandler(video_TrackChange);
            Add(video);

            bottomBar = new HUDContainerSimple();
            // The bar starts just below the page (y = Bounds.Height) with its destination 80
            // pixels higher, so it slides into view; Update and Command later move Destination
            // between these two rows to show or hide it.
            bottomBar.Bounds = new RectangleS(0, Bounds.Height, Bounds.Width, 80);
            bottomBar.Destination = new PointS(0, Bounds.Height - 80); ;
            bottomBar.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            bottomBar.Alpha = 255;
            Add(bottomBar);

            bottomBarBackground = new HUDImage("white.png");
            bottomBarBackground.Color = Velravan.SimpleHUD.ColorS.Black;
            bottomBarBackground.Alpha = 127;
            bottomBarBackground.Anchor = Anchor.All;
            bottomBarBackground.ConstrainProportions = false;
            bottomBarBackground.Size = bottomBar.Size;
            bottomBar.Add(bottomBarBackground);

            imgChannel = new HUDImage("pb_livetv_chanbutton64.png");
            imgChannel.Bounds = new RectangleS(30, 8, 64, 64);
            imgChannel.Anchor = Anchor.Left | Anchor.Bottom;
            imgChannel.Alpha = 255;
            bottomBar.Add(imgChannel);

            seekBarContainer = new HUDContainerSimple();
            // Placed 20 px right of the channel button (x = 94 + 20 = 114) and sized to leave 261
            // + 96 px at the right of the bar.
            seekBarContainer.Bounds = new RectangleS(imgChannel.Bounds.Right + 20, 40, bottomBar.Bounds.Width - imgChannel.Bounds.Right - 261 - 96,
                27);
            seekBarContainer.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            seekBarContainer.Alpha = 255;

            seekBar = new HUDContainerSimple();
            seekBar.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            // The fill starts at zero width, inset 2 px inside the frame.
            seekBar.Bounds = new RectangleS(2, 2, 0, 23);
            seekBarContainer.Add(seekBar);

            subSeekbar = new HUDImage("pb_seekbar.png");
            subSeekbar.ConstrainProportions = false;
            subSeekbar.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            subSeekbar.Size = seekBar.Size;
            seekBar.Add(subSeekbar);

            HUDImage indicator = new HUDImage("white.png");
            indicator.Anchor = Anchor.Right | Anchor.Top;
            indicator.Alpha = 153;
            indicator.ConstrainProportions = false;
            // A one-pixel marker at the fill's right edge, anchored right so it follows the fill
            // as it widens.
            indicator.Bounds = new RectangleS(seekBar.Size.Width - 1, 0, 1, subSeekbar.Bounds.Height);
            seekBar.Add(indicator);

            // This and the next three images are one-pixel lines forming the top, bottom, left and
            // right edges of the bar frame.
            indicator = new HUDImage("white.png");
            indicator.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            indicator.ConstrainProportions = false;
            indicator.Bounds = new RectangleS(0, 0, seekBarContainer.Bounds.Width, 1);
            seekBarContainer.Add(indicator);

            indicator = new HUDImage("white.png");
            indicator.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            indicator.ConstrainProportions = false;
            indicator.Bounds = new RectangleS(0, seekBarContainer.Bounds.Height - 1, seekBarContainer.Bounds.Width, 1);
            seekBarContainer.Add(indicator);

            indicator = new HUDImage("white.png");
            indicator.Anchor = Anchor.Left | Anchor.Top;
            indicator.ConstrainProportions = false;
            indicator.Bounds = new RectangleS(0, 1, 1, seekBarContainer.Bounds.Height - 2);
            seekBarContainer.Add(indicator);

            indicator = new HUDImage("white.png");
            indicator.Anchor = Anchor.Right | Anchor.Top;
            indicator.ConstrainProportions = false;
            indicator.Bounds = new RectangleS(seekBarContainer.Bounds.Width - 1, 0, 1, seekBarContainer.Bounds.Height - 2);
            seekBarContainer.Add(indicator);

            labelCurrentFile = new HUDLabel("", "tahoma38b");
            labelCurrentFile.Color = ColorS.White;
            labelCurrentFile.Alignment = Alignment.TopLeft;
            labelCurrentFile.Anchor = Anchor.Horizontal | Anchor.Top;
            // The channel name goes right of the channel button and fills the rest of the bar
            // width.
            labelCurrentFile.Bounds = new RectangleS(imgChannel.Bounds.Right + 10, imgChannel.Bounds.Top, bottomBar.Bounds.Width - imgChannel.Bounds.Right - 10,
                imgChannel.Bounds.Height);
            bottomBar.Add(labelCurrentFile);

            labelPosition = new HUDLabel("00:00", "verdana38b");
            labelPosition.Color = ColorS.White;
            labelPosition.Alignment = Alignment.TopRight;
            labelPosition.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            labelPosition.Bounds = new RectangleS(3, 1, 60, 24);
            seekBarContainer.Add(labelPosition);

            labelDuration = new HUDLabel("", "tahoma38b");
            labelDuration.Color = ColorS.White;
            labelDuration.Anchor = Anchor.Left | Anchor.Bottom;
            labelDuration.Alignment = Alignment.TopCenter;
            // Shares the channel button's bounds, so the channel number is drawn centered over the
            // button image.
            labelDuration.Bounds = imgChannel.Bounds;
            bottomBar.Add(labelDuration);

            clock = new HUDLabel("00:00", "tahoma50b");
            clock.Color = ColorS.White;
            clock.Anchor = Anchor.Right | Anchor.Top;
            clock.Alignment = Alignment.TopCenter;
            // The clock occupies the rightmost 160 pixels of the bar.
            clock.Bounds = new RectangleS(bottomBar.Bounds.Width - 160, 3, 160, 80);
            bottomBar.Add(clock);

            //Stop menu
            stopMenu = new HUDContainerSimple();
            // The stop menu covers the whole page but starts invisible; Play fades it back to 0
            // when closing it.
            stopMenu.Size = Size;
            stopMenu.Alpha = 0;
            stopMenu.Anchor = Anchor.All;
            Add(stopMenu);

            stopMenuBack = new HUDImage("white.png");
            stopMenuBack.ConstrainProportions = false;
            stopMenuBack.Color = Velravan.SimpleHUD.ColorS.Black;
            stopMenuBack.Bounds = Bounds;
            stopMenuBack.Alpha = 127;
            stopMenuBack.Anchor = Anchor.All;
            stopMenu.Add(stopMenuBack);

            imgStopPrev = new HUDImage("pb_previous140.png");
            imgStopPrev.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopPrev);

            imgStopPlay = new HUDImage("pb_play140.png");
            imgStopPlay.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopPlay);

            imgStopStop = new HUDImage("pb_stop140.png");
            imgStopStop.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopStop);

            imgStopNext = new HUDImage("pb_next140.png");
            imgStopNext.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopNext);

            lblStopNext = new HUDLabel("Next episode", "tahoma38b");
            lblStopNext.Size = new SizeS(220, 50);
            lblStopNext.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopNext);

            lblStopPlay = new HUDLabel("Resume episode", "tahoma38b");
            lblStopPlay.Size = new SizeS(220, 50);
            lblStopPlay.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopPlay);

            lblStopPrev = new HUDLabel("Previous episode", "tahoma38b");
            lblStopPrev.Size = new SizeS(320, 50);
            lblStopPrev.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopPrev);

            lblStopStop = new HUDLabel("Return to menu", "tahoma38b");
            lblStopStop.Size = new SizeS(320, 50);
            lblStopStop.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopStop);

            // Hidden until the player reports an Error state, when video_StateChange fades it in.
            lblError = new HUDLabel("There is no Spoon", "tahoma50b");
            lblError.Alignment = Alignment.TopCenter;
            lblError.Bounds = Bounds;
            lblError.Alpha = 0;
            Add(lblError);
        }

        /// <summary>
        /// Shows the 1-based channel number, and the channel name only when the channel list is
        /// non-empty so the index lookup cannot fail on an empty list.
        /// </summary>
        void video_TrackChange(object sender, EventArgs e)
        {
            labelDuration.Text = (video.CurrentChannel + 1).ToString();
            if (video.Channels.Count > 0)
            {
                labelCurrentFile.Text = video.Channels[video.CurrentChannel].name;
            }
        }

        /// <summary>
        /// Counts decimal digits by repeated division by ten, for example 345 becomes 34, 3, then 0
        /// after three passes, giving 3; zero and negative input skip the loop and return 1.
        /// </summary>
        private int GetDigits(int i)
        {
            int digits = 0;
            while (i > 0)
            {
                i /= 10;
                digits++;
            }

            if (digits == 0)
                digits = 1;

            return digits;
        }

        /// <summary>
        /// Lays out the stop menu around the play icon, which is centered horizontally and 175 px
        /// above the vertical middle. Previous and next sit 320 px to its left and right, and stop
        /// sits 70 px below it. Each label is centered under its icon, 10 px lower. On a 1920-wide
        /// page, play is at x = 960 - 70 = 890, previous at 570, next at 1210, and the 220-wide
        /// play label at 890 - (220 - 140) / 2 = 850.
        /// </summary>
        private void SetStopMenuPos()
        {
            imgStopPlay.Location = new PointS(Bounds.Width / 2 - imgStopPlay.Bounds.Width / 2, Bounds.Height / 2 - 175);
            lblStopPlay.Location = new PointS(imgStopPlay.Bounds.Left - (lblStopPlay.Bounds.Width - imgStopPlay.Bounds.Width) / 2,
                imgStopPlay.Bounds.Bottom + 10);

            imgStopPrev.Location = new PointS(imgStopPlay.Bounds.Left - 320, imgStopPlay.Bounds.Top);
            lblStopPrev.Location = new PointS(imgStopPrev.Bounds.Left - ((lblStopPrev.Bounds.Width - imgStopPrev.Bounds.Width) / 2),
                imgStopPrev.Bounds.Bottom + 10);

            imgStopNext.Location = new PointS(imgStopPlay.Bounds.Left + 320, imgStopPlay.Bounds.Top);
            lblStopNext.Location = new PointS(imgStopNext.Bounds.Left - (lblStopNext.Bounds.Width - imgStopNext.Bounds.Width) / 2,
                imgStopNext.Bounds.Bottom + 10);

            imgStopStop.Location = new PointS(imgStopPlay.Bounds.Left, imgStopPlay.Bounds.Bottom + 70);
            lblStopStop.Location = new PointS(imgStopStop.Bounds.Left - (lblStopStop.Bounds.Width - imgStopStop.Bounds.Width) / 2,
                imgStopStop.Bounds.Bottom + 10);
        }

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            // Skips the layout while the stop menu images have not been created yet.
            if (imgStopPlay != null)
                SetStopMenuPos();
            base.ResizeMove(oldRect, newRect);
        }

        /// <summary>
        /// Ignored while a channel change is pending. Error shows the error label, and Playing
        /// marks playback as started and refreshes the channel number and name.
        /// </summary>
        void video_StateChange(object sender, EventArgs e)
        {
            if (!seeking)
            {
                switch (video.State)
                {
                    case Velravan.SimpleHUD.HUDVideo2.PlayerState.NotLoaded:
                    case Velravan.SimpleHUD.HUDVideo2.PlayerState.Paused:
                    case Velravan.SimpleHUD.HUDVideo2.PlayerState.Stopped:
                    default:
                        break;
                    case Velravan.SimpleHUD.HUDVideo2.PlayerState.Error:
                        lblError.Fade(255, 6);
                        break;
                    case Velravan.SimpleHUD.HUDVideo2.PlayerState.Playing:
                        started = true;
                        labelDuration.Text = (video.CurrentChannel + 1).ToString();
                        if (video.Channels.Count > 0)
                        {
                            labelCurrentFile.Text = video.Channels[video.CurrentChannel].name;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Formats as zero-padded mm:ss and prefixes unpadded hours only when there are any, so 1h
        /// 5m 7s gives "1:05:07" and 3m 9s gives "03:09"; days are not shown.
        /// </summary>
        private string FormatTime(TimeSpan ts)
        {
            string time = string.Format("{0}:{1}", ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'));
            if (ts.Hours > 0)
            {
                time = ts.Hours.ToString() + ":" + time;
            }

            return time;
        }

        public override void Update(TimeSpan ts)
        {
            // "t" is the short time pattern of the current culture.
            clock.Text = DateTime.Now.ToString("t");

            if (!stopped && started)
            {
                TimeSpan timeLeft = video.Duration;
                // End detection: within 100 ms of the duration. When the duration is zero this
                // test also passes, but the tick check below keeps it from counting as the end.
                if (timeLeft.TotalMilliseconds - video.Position.TotalMilliseconds < 100)
                {
                    if (video.Duration.Ticks > 0)
                    {
                        // Marks playback as finished and returns early, skipping the start and
                        // timer handling for this frame.
                        stopped = true;
                        base.Update(ts);
                        return;
                    }
                }
            }

            // Playback starts only once the black background has fully faded in (see Show) and the
            // player is ready (stopped or paused) after Load. The started flag keeps this from repeating.
            if ((video.State == HUDVideo2.PlayerState.Paused || video.State == HUDVideo2.PlayerState.Stopped) && background.Alpha == 255 && !started)
            {
                video.Fade(255, 2);
                video.Play();

                stopped = false;
                // Starting the timer here lets the bar, which was placed at its visible row at
                // construction, hide itself 2.5 s after playback begins.
                seekTimeout = DateTime.Now;
            }

            if (seekTimeout != DateTime.MinValue)
            {
                TimeSpan timeElapsed = DateTime.Now.Subtract(seekTimeout);
                if (timeElapsed.TotalMilliseconds > 500)
                {
                    // After 500 ms without a new channel step, the accumulated offset is applied
                    // in one switch.
                    if (seeking)
                    {
                        video.CurrentChannel += seekAmount;
                        seekAmount = 0;
                        seeking = false;
                    }
                    else
                    {
                        // Once 2.5 s have passed since the last action, the bar slides down and
                        // the timer stops until something restarts it.
                        if (DateTime.Now.Subtract(seekTimeout).TotalMilliseconds > 2500)
                        {
                            seekTimeout = DateTime.MinValue;
                            bottomBar.Destination = new PointS(0, Bounds.Height);
                        }
                    }
                }
            }

            base.Update(ts);
        }

        /// <summary>
        /// Loading happens before the 1.5-unit background fade so that the player can reach a ready
        /// state while Update waits for full opacity.
        /// </summary>
        public override void Show()
        {
            video.Load();
            background.Fade(255, 1.5f);

            Alpha = 255;

            base.Show();
        }

        /// <summary>
        /// Adds the offset to any pending one and wraps the target around the channel list. For
        /// example, with 5 channels, current 1 and a pending -3, the target -2 becomes -2 % 5 = -2,
        /// then (5 - 2) % 5 = 3, so seekAmount becomes 2. From current 4 with +1, the target 5
        /// wraps to 0, giving seekAmount -4. The labels preview the target at once, while the
        /// actual switch waits for Update.
        /// </summary>
        public void ChangeChannel(int offset)
        {
            if (showStopMenu)
                return;

            if (!started || video.Channels.Count == 0)
                return;

            seekAmount += offset;

            int channel = video.CurrentChannel + seekAmount;
            if (channel < 0)
            {
                channel %= video.Channels.Count;
                channel = (video.Channels.Count + channel) % video.Channels.Count;
            }
            else if (channel >= video.Channels.Count)
            {
                channel %= video.Channels.Count;
            }

            seekAmount = channel - video.CurrentChannel;

            labelDuration.Text = (video.CurrentChannel + seekAmount + 1).ToString();

            if (video.Channels.Count > 0)
            {
                labelCurrentFile.Text = video.Channels[video.CurrentChannel + seekAmount].name;
            }

            // The bar is raised only when no timer is running. Resetting seekTimeout on every step
            // restarts both the 500 ms commit delay and the 2.5 s hide delay.
            if (seekTimeout == DateTime.MinValue)
                bottomBar.Destination = new PointS(0, Bounds.Height - 80);

            seekTimeout = DateTime.Now;
            seeking = true;
        }

        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Left:
                case HUDCommands.Up:
                case HUDCommands.VolumeDown:
                    ChangeChannel(-1); ;
                    break;
                case HUDCommands.Right:
                case HUDCommands.Down:
                case HUDCommands.VolumeUp:
                    ChangeChannel(1);
                    break;
                // Toggles the bar: shows it and starts the hide timer when none is running,
                // otherwise hides it at once and clears the timer.
                case HUDCommands.BarToggle:
                    if (showStopMenu)
                        return;
                    if (seekTimeout == DateTime.MinValue)
                    {
                        bottomBar.Destination = new PointS(0, Bounds.Height - 80);
                        seekTimeout = DateTime.Now;
                    }
                    else
                    {
                        bottomBar.Destination = new PointS(0, Bounds.Height);
                        seekTimeout = DateTime.MinValue;
                    }

                    break;
                case HUDCommands.Back:
                    StopAndGoBack();
                    break;
                case HUDCommands.Aspect:
                    switch (currentZoom)
                    {
                        default:
                            break;
                        case Zoom.Normal:
                            currentZoom = Zoom.Stretch;
                            video.ConstrainProportions = false;
                            break;
                        case Zoom.Stretch:
                            currentZoom = Zoom.FullscreenToWidescreen;
                            video.ConstrainProportions = false;

                            // Finds the 4:3 rectangle fitted to the page, then scales the video so
                            // that rectangle fills the page width, and centers it vertically so
                            // the top and bottom are cropped. On a 1920x1080 page, a fitted width
                            // of 1440 gives height 1080 * 1920 / 1440 = 1440 and y = -(1440 -
                            // 1080) / 2 = -180.
                            RectangleS orignial = HUDImage.ResizeConstrained(true, new SizeS(4, 3), Bounds.Size);
                            SizeS size = new SizeS(Bounds.Width, (Bounds.Height * Bounds.Width) / orignial.Width);
                            PointS center = new PointS(0, -(size.Height - Bounds.Height) / 2);

                            video.Bounds = new RectangleS(center, size);
                            break;
                        case Zoom.FullscreenToWidescreen:
                            // Back to the page bounds with proportions kept.
                            video.Bounds = Bounds;
                            currentZoom = Zoom.Normal;
                            video.ConstrainProportions = true;
                            break;
                    }
                    break;
                // If the stop menu is open, it is closed first. After a finished stream, playback
                // rewinds to zero and clearing started lets Update's start block run again once
                // the player is paused or stopped.
                case HUDCommands.Play:
                case HUDCommands.VideoZoomIn:
                case HUDCommands.VideoZoomOut:
                    if (showStopMenu)
                    {
                        showStopMenu = false;
                        stopMenu.Fade(0, 6);

                        if (stopped)
                        {
                            video.Seek(TimeSpan.Zero, true);
                            stopped = false;
                            started = false;
                            return;
                        }
                    }

                    // During a pending channel change, Play only flips resumeAfterSeek and leaves
                    // the player alone.
                    if (seeking)
                    {
                        resumeAfterSeek = !resumeAfterSeek;
                    }
                    else if (video.State == Velravan.SimpleHUD.HUDVideo2.PlayerState.Playing)
                    {
                        // Pausing pins the bar visible: clearing seekTimeout stops the timer that
                        // would hide it.
                        video.Pause();

                        bottomBar.Destination = new PointS(0, Bounds.Height - 80);
                        seekTimeout = DateTime.MinValue;
                    }
                    else if (video.State == Velravan.SimpleHUD.HUDVideo2.PlayerState.Paused ||
                        video.State == Velravan.SimpleHUD.HUDVideo2.PlayerState.Stopped)
                    {
                        // Resuming restarts the timer, so the bar hides 2.5 s later.
                        video.Play();
                        seekTimeout = DateTime.Now;
                    }
                    break;
                // These commands are consumed here without any effect.
                case HUDCommands.Select:
                case HUDCommands.Stop:
                case HUDCommands.Pause:
                case HUDCommands.Forward:
                case HUDCommands.Rewind:
                case HUDCommands.Next:
                    break;
                default:
                    // Any other command goes to the parent page, if there is one.
                    if (parent != null)
                        parent.Command(command, tag);
                    break;
            }
        }

        /// <summary>
        /// Hides the stop menu, stops the player and fades this page out before navigating back.
        /// </summary>
        private void StopAndGoBack()
        {
            stopMenu.Alpha = 0;
            video.Stop();
            Fade(0, 2);
            video.Alpha = 0;
            SharpMedia.Back();
        }
    }
}
