/*
 * Runs a file-based DirectShow player behind a HUD video. Commands from the HUD come in through
 * HandleVideoCommand and are applied to the FilePlayer, while player events (state, language,
 * track list, colour controls) are passed back through video.Updater. Loading runs on a
 * thread-pool thread in LoadVideo, guarded by a static lock so loads never overlap across
 * instances, and it creates the Allocator2 the player renders into. Unload disposes the player
 * and, if the video is still open and was paused or playing, saves the position and play state in
 * the restart fields. Restart then builds a fresh player, and LoadVideo replays that saved state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Velravan.DShowPlayer;
using Velravan.SimpleHUD;
using System.Threading;
using DirectShowLib;

namespace SharpMedia.MDX
{
    public class MDXVideoFile : MDXVideo
    {
        /// <summary>
        /// Null after Unload until Restart creates a new one; Update, HandleVideoCommand and
        /// LoadVideo check for null before using it.
        /// </summary>
        private FilePlayer player;

        /// <summary>
        /// Only builds the player from the source URL; nothing is loaded until a Load command
        /// arrives.
        /// </summary>
        public MDXVideoFile(MDXForm form, HUDVideo2 video) : base(form, video)
        {
            player = new FilePlayer(video.SourceUrl);
        }

        public override void Unload()
        {
            // The allocator is closed and cleared before the player is disposed, and LoadVideo
            // creates a new one on the next load.
            if (this.allocator != null)
                this.allocator.Close();
            allocator = null;
            if (this.player != null && player.State != PlayerState.NotLoaded)
            {
                // Restart state is recorded only while the video is not closed; a stopped or
                // merely loaded player leaves restart unchanged.
                if (!video.Closed)
                {
                    if (player.State == PlayerState.Paused || player.State == PlayerState.Playing)
                    {
                        // For example, stopping while playing at 1:30 stores a 90 s
                        // restartPosition and resumeAfterRestart = true, so the next LoadVideo
                        // seeks to 1:30 and plays.
                        resumeAfterRestart = player.State == PlayerState.Playing;
                        restart = true;
                        restartPosition = player.Position;
                    }
                }
                player.Dispose();
                player = null;
            }
            // Once the video itself is closed, this object is marked Disposed rather than kept for
            // a restart.
            if (video.Closed)
            {
                Disposed = true;
            }
        }

        public override void Update()
        {
            // Position and duration are pushed to the HUD on every Update, but only while a player
            // is loaded and not disposed.
            if (player != null && player.State != PlayerState.NotLoaded && player.State != PlayerState.Disposed)
            {
                video.Updater.SetPosition(player.Position);
                video.Updater.SetDuration(player.Duration);
            }
            base.Update();
        }

        public override void HandleVideoCommand(HUDVideo2.VideoCommands command, object[] parameters)
        {
            if (player == null) return;
            // Wait is raised for the whole command and lowered afterwards, so the allocator sees
            // the player changes as one step.
            if (allocator != null) allocator.Wait = true;
            switch (command)
            {
                case HUDVideo2.VideoCommands.Load:
                    // Event handlers are attached here rather than in the constructor, so each
                    // player created by Restart is subscribed once when its Load command runs.
                    if (player.State == PlayerState.NotLoaded)
                    {
                        player.StateChanged += new EventHandler<PlayerEventArgs>(player_StateChanged);
                        player.LanguageChanged += new EventHandler<LanguageEventArgs>(player_LanguageChanged);
                        player.TrackAmountChanged += new EventHandler(player_TrackAmountChanged);
                        player.SetProcAmp += new EventHandler(player_SetProcAmp);
                        // Loading is queued on the thread pool with this instance as the state
                        // object, so the caller returns before the file has opened.
                        ThreadPool.QueueUserWorkItem(new WaitCallback((o) => { LoadVideo((MDXVideoFile)o); }), this);
                    }
                    break;
                case HUDVideo2.VideoCommands.Play:
                    // Play is ignored unless the player is loaded or paused, for example while the
                    // thread-pool load is still running.
                    if (player.State == PlayerState.Loaded || player.State == PlayerState.Paused)
                    {
                        player.Play();
                    }
                    break;
                case HUDVideo2.VideoCommands.Pause:
                    player.Pause();
                    break;
                case HUDVideo2.VideoCommands.Stop:
                    // Stop disposes the player, so later commands return at the null check until
                    // Restart creates a new one.
                    Unload();
                    break;
                case HUDVideo2.VideoCommands.Seek:
                    // Expects a TimeSpan and a bool; a 90 s TimeSpan is passed on as 900,000,000
                    // ticks.
                    player.Seek(((TimeSpan)parameters[0]).Ticks, (bool)parameters[1]);
                    break;
                case HUDVideo2.VideoCommands.ChangeSubtitle:
                    player.Subtitle = (int)parameters[0];
                    break;
                case HUDVideo2.VideoCommands.ChangeAudioTrack:
                    player.AudioTrack = (int)parameters[0];
                    break;
                case HUDVideo2.VideoCommands.SetProcAmp:
                    // Copies the HUD's four colour values into the player.
                    player.Brightness = video.Brightness;
                    player.Contrast = video.Contrast;
                    player.Hue = video.Hue;
                    player.Saturation = video.Saturation;
                    // The allocator applies colours only when the player reports that a change is
                    // pending.
                    if (player.NeedColorUpdate) player.AllocatorDoColorUpdate();
                    break;
            }
            if (allocator != null) allocator.Wait = false;
        }

        /// <summary>
        /// Sends the player's current colour values, with their step, maximum and minimum, and the
        /// supported-control flags to the HUD.
        /// </summary>
        void player_SetProcAmp(object sender, EventArgs e)
        {
            video.Updater.SetProcAmp(
                ConvertProcAmpCaps(player.ProcAmpCaps),
                player.Brightness, player.StepBrightness,
                player.MaxBrightness, player.MinBrightness,
                player.Contrast, player.StepContrast,
                player.MaxContrast, player.MinContrast,
                player.Saturation, player.StepSaturation,
                player.MaxSaturation, player.MinSaturation,
                player.Hue, player.StepHue,
                player.MaxHue, player.MinHue
                );
        }

        /// <summary>
        /// Runs on a thread-pool thread; the lock keeps loads from different videos from
        /// overlapping.
        /// </summary>
        private static void LoadVideo(MDXVideoFile cont)
        {
            lock (videoLoadLock)
            {
                try
                {
                    // The player may have been unloaded or disposed between queuing and this
                    // point, in which case nothing is loaded.
                    if (cont.Player != null && cont.Player.State != PlayerState.Disposed)
                    {
                        cont.allocator = new Allocator2(cont.form, cont);
                        cont.Player.Load(cont.form, cont.allocator);
                        // Restores the state saved by Unload: play, seek to the stored position,
                        // pause, then play again only if it had been playing.
                        if (cont.restart)
                        {
                            cont.player.Play();
                            cont.player.Seek(cont.restartPosition.Ticks, true);
                            cont.player.Pause();
                            if (cont.resumeAfterRestart)
                                cont.player.Play();
                            cont.restart = false;
                        }
                        // Duration and colour controls are only known after Load, so the HUD is
                        // updated here.
                        cont.video.Updater.SetDuration(cont.Player.Duration);
                        cont.video.Updater.SetProcAmp(
                            ConvertProcAmpCaps(cont.Player.ProcAmpCaps),
                            cont.Player.Brightness, cont.Player.StepBrightness,
                            cont.Player.MaxBrightness, cont.Player.MinBrightness,
                            cont.Player.Contrast, cont.Player.StepContrast,
                            cont.Player.MaxContrast, cont.Player.MinContrast,
                            cont.Player.Saturation, cont.Player.StepSaturation,
                            cont.Player.MaxSaturation, cont.Player.MinSaturation,
                            cont.Player.Hue, cont.Player.StepHue,
                            cont.Player.MaxHue, cont.Player.MinHue
                            );
                    }
                }
                catch
                {
                    // Any failure while loading tears the player down and shows the error state in
                    // the HUD.
                    cont.Unload();
                    cont.video.Updater.SetState(HUDVideo2.PlayerState.Error);
                }
            }
        }

        /// <summary>
        /// Maps flags one by one between the two enum types; only Brightness, Contrast, Hue and
        /// Saturation carry over, so Brightness|Hue becomes Brightness|Hue and any other bit is
        /// dropped.
        /// </summary>
        private static Player.ProcAmp ConvertProcAmpCaps(HUDVideo2.ProcAmp procamp)
        {
            Player.ProcAmp flags = Player.ProcAmp.None;
            if ((procamp & HUDVideo2.ProcAmp.Brightness) == HUDVideo2.ProcAmp.Brightness)
                flags |= Player.ProcAmp.Brightness;
            if ((procamp & HUDVideo2.ProcAmp.Contrast) == HUDVideo2.ProcAmp.Contrast)
                flags |= Player.ProcAmp.Contrast;
            if ((procamp & HUDVideo2.ProcAmp.Hue) == HUDVideo2.ProcAmp.Hue)
                flags |= Player.ProcAmp.Hue;
            if ((procamp & HUDVideo2.ProcAmp.Saturation) == HUDVideo2.ProcAmp.Saturation)
                flags |= Player.ProcAmp.Saturation;
            return flags;
        }

        /// <summary>
        /// Reverse mapping with the same four flags.
        /// </summary>
        private static HUDVideo2.ProcAmp ConvertProcAmpCaps(Player.ProcAmp procamp)
        {
            HUDVideo2.ProcAmp flags = HUDVideo2.ProcAmp.None;
            if ((procamp & Player.ProcAmp.Brightness) == Player.ProcAmp.Brightness)
                flags |= HUDVideo2.ProcAmp.Brightness;
            if ((procamp & Player.ProcAmp.Contrast) == Player.ProcAmp.Contrast)
                flags |= HUDVideo2.ProcAmp.Contrast;
            if ((procamp & Player.ProcAmp.Hue) == Player.ProcAmp.Hue)
                flags |= HUDVideo2.ProcAmp.Hue;
            if ((procamp & Player.ProcAmp.Saturation) == Player.ProcAmp.Saturation)
                flags |= HUDVideo2.ProcAmp.Saturation;
            return flags;
        }

        /// <summary>
        /// Rebuilds the HUD's subtitle and audio-track lists from the player's id-to-name pairs,
        /// then sets the active entry of each.
        /// </summary>
        private void player_TrackAmountChanged(object sender, EventArgs e)
        {
            HUDVideo2.TrackIdentifier tid;
            List<HUDVideo2.TrackIdentifier> tids = new List<HUDVideo2.TrackIdentifier>();
            foreach (var track in player.Subtitles)
            {
                tid = new HUDVideo2.TrackIdentifier();
                tid.id = track.Key;
                tid.name = track.Value;
                tids.Add(tid);
            }
            video.Updater.SetSubtitles(tids);
            // The same list object is cleared and filled again for the audio tracks.
            tids.Clear();
            video.Updater.SetActiveSubtitle(player.Subtitle);
            foreach (var track in player.AudioTracks)
            {
                tid = new HUDVideo2.TrackIdentifier();
                tid.id = track.Key;
                tid.name = track.Value;
                tids.Add(tid);
            }
            video.Updater.SetAudiotracks(tids);
            video.Updater.SetActiveAudiotrack(player.AudioTrack);
        }

        /// <summary>
        /// Updates the active track only when the lists are not empty and the HUD's active index is
        /// out of range or points to an entry whose id differs from the event's.
        /// </summary>
        private void player_LanguageChanged(object sender, LanguageEventArgs e)
        {
            // For example, active index 1 with Audiotracks[1].id equal to 3 and e.AudioTrack equal
            // to 3 leaves the HUD unchanged.
            if (video.Audiotracks.Count > 0 && (video.ActiveAudiotrack < 0 || video.ActiveAudiotrack >= video.Audiotracks.Count || video.Audiotracks[video.ActiveAudiotrack].id != e.AudioTrack))
                video.Updater.SetActiveAudiotrack(e.AudioTrack);
            if (video.Subtitles.Count > 0 && (video.ActiveSubtitle < 0 || video.ActiveSubtitle >= video.Subtitles.Count || video.Subtitles[video.ActiveSubtitle].id != e.Subtitle))
                video.Updater.SetActiveSubtitle(e.Subtitle);
        }

        /// <summary>
        /// Translates player states into HUD states.
        /// </summary>
        private void player_StateChanged(object sender, PlayerEventArgs e)
        {
            switch (e.NewState)
            {
                case PlayerState.NotLoaded:
                    video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
                    break;
                // A loaded but not yet playing player is shown as stopped.
                case PlayerState.Loaded:
                    video.Updater.SetState(HUDVideo2.PlayerState.Stopped);
                    break;
                case PlayerState.Paused:
                    video.Updater.SetState(HUDVideo2.PlayerState.Paused);
                    break;
                case PlayerState.Playing:
                    video.Updater.SetState(HUDVideo2.PlayerState.Playing);
                    break;
                case PlayerState.Disposed:
                    video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
                    break;
            }
            // Duration and position are not read once the player is disposed.
            if (e.NewState != PlayerState.Disposed)
            {
                video.Updater.SetDuration(player.Duration);
                video.Updater.SetPosition(player.Position);
            }
        }

        /// <summary>
        /// Null after Unload until Restart runs.
        /// </summary>
        public override Player Player
        {
            get { return player; }
        }
        /// <summary>
        /// Does nothing while a player exists; otherwise creates a fresh player and asks the video
        /// to load again, and LoadVideo uses the restart fields saved by Unload.
        /// </summary>
        public override void Restart()
        {
            if(player == null)
            {
                player = new FilePlayer(video.SourceUrl);
                video.Load();
            }
        }
    }
}
