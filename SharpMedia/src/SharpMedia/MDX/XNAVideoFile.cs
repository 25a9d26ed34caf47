/*
 * Plays a video file for an XNA-drawn HUD element through a FilePlayer opened from the video's
 * SourceUrl, with frames passed to an Allocator2 on the form's graphics device. HUD commands
 * arrive in HandleVideoCommand and are applied to the player. Player events and the per-frame
 * Update push state, position, duration, track lists and picture settings back through
 * video.Updater. Loading runs on a thread-pool worker under a shared lock. Unload disposes the
 * player but, while the HUD video stays open, saves its position and play state so that Restart
 * followed by a new load can resume there.
 */
using System;
using DirectShowLib;
using Velravan.DShowPlayer;
using Velravan.SimpleHUD;
using Velravan.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharpMedia;
using XNAHUDEngine;
using System.Threading;

namespace SharpMedia.MDX
{
    public class XNAVideoFile : XNAVideo
    {
        /// <summary>
        /// This field becomes null after Unload and stays null until Restart creates a new player,
        /// so each entry point checks it.
        /// </summary>
        FilePlayer player;

        /// <summary>
        /// Only the FilePlayer object is built here; opening the file waits for the Load command.
        /// </summary>
        public XNAVideoFile(XNAForm form, HUDVideo2 video)
            : base(form, video)
        {
            player = new FilePlayer(video.SourceUrl);
        }

        /// <summary>
        /// Unload releases the allocator and the player. A still-open HUD video that was paused or
        /// playing also records restart data for LoadVideo.
        /// </summary>
        public override void Unload()
        {
            if (allocator != null)
            {
                allocator.Close();
            }
            // Clearing the allocator makes HandleVideoCommand skip its Wait toggling until
            // LoadVideo creates a new one.
            allocator = null;

            // A player already in the Closed state is neither disposed nor cleared here.
            if (player != null && player.State != PlayerState.Closed)
            {
                // restart when it is loaded, this is caused by this video getting hidden, but for some strange
                // reason still being loaded (probably has something to do with current transparent section). 
                if (!video.Closed)
                {
                    if (player.State == PlayerState.Paused ||
                        player.State == PlayerState.Running)
                    {
                        // Playback resumes after reload only if the video was running; a paused
                        // video comes back paused.
                        resumeAfterRestart = (player.State == PlayerState.Running);
                        restart = true;
                        restartPosition = player.Position;
                    }
                }
                player.Dispose();
                // With player null, HandleVideoCommand returns immediately for every command until
                // Restart.
                player = null;
            }

            // Disposed is set only when the HUD video itself is closed; a hidden but open video
            // stays reusable.
            if (video.Closed)
            {
                Disposed = true;
            }
        }

        /// <summary>
        /// Position and duration are reported on every update, but only while the player is open
        /// and not stopped.
        /// </summary>
        public override void Update()
        {
            // update position
            if (player != null && player.State != PlayerState.Closed && player.State != PlayerState.Stopped)
            {
                video.Updater.SetPosition(player.Position);
                video.Updater.SetDuration(player.Duration);
            }
            base.Update();
        }

        public override void HandleVideoCommand(HUDVideo2.VideoCommands command, params object[] parameters)
        {
            if (player == null)
            {
                return;
            }

            // Wait is set for the length of the command and cleared at the end.
            if (allocator != null)
            {
                allocator.Wait = true;
            }
            switch (command)
            {
                case HUDVideo2.VideoCommands.Load:
                    // Handlers are attached and loading starts only from the Closed state; Load on
                    // an already opened player does nothing.
                    if (player.State == PlayerState.Closed)
                    {
                        player.StateChanged += new EventHandler<PlayerEventArgs>(player_StateChanged);
                        player.LanguageChanged += new EventHandler<LanguageEventArgs>(player_LanguageChanged);
                        player.TrackAmountChanged += new EventHandler(player_TrackAmountChanged);
                        player.SetProcAmp += new EventHandler(player_SetProcAmp);

                        // threaded, because otherwise it freezes the UI
                        ThreadPool.QueueUserWorkItem(
                            delegate(object o) { LoadVideo((XNAVideoFile)o); }, this); 
                    }
                    break;
                case HUDVideo2.VideoCommands.Play:
                    // Play takes effect only from Opened or Paused; it is ignored while running,
                    // closed or stopped.
                    if (player.State == PlayerState.Opened ||
                        player.State == PlayerState.Paused)
                    {
                        player.Play();
                    }
                    break;
                case HUDVideo2.VideoCommands.Pause:
                    player.Pause();
                    break;
                case HUDVideo2.VideoCommands.Unload:
                    Unload();
                    break;
                case HUDVideo2.VideoCommands.Seek:
                    // The parameters must be a TimeSpan target, sent as ticks, followed by a bool;
                    // other types make the casts throw.
                    player.Seek(((TimeSpan)parameters[0]).Ticks, (bool)parameters[1]);
                    break;
                case HUDVideo2.VideoCommands.SetSubtitle:
                    player.Subtitle = (int)parameters[0];
                    break;
                case HUDVideo2.VideoCommands.SetAudiotrack:
                    player.AudioTrack = (int)parameters[0];
                    break;
                case HUDVideo2.VideoCommands.SetProcAmp:
                    // The HUD's current picture values are pushed to the player, the reverse
                    // direction of player_SetProcAmp.
                    player.Brightness = video.Brightness;
                    player.Contrast = video.Contrast;
                    player.Hue = video.Hue;
                    player.Saturation = video.Saturation;
                    break;
            }

            if (allocator != null)
            {
                allocator.Wait = false;
            }
        }

        void player_SetProcAmp(object sender, EventArgs e)
        {
            // The supported-control flags are reported, then the value, step, maximum and minimum
            // for each of the four picture controls.
            video.Updater.SetProcAmp(ConvertProcAmpCaps(player.ProcAmpCaps),
                player.Brightness, player.StepBrightness, player.MaxBrightness, player.MinBrightness,
                player.Contrast, player.StepContrast, player.MaxContrast, player.MinContrast,
                player.Saturation, player.StepSaturation, player.MaxSaturation, player.MinSaturation,
                player.Hue, player.StepHue, player.MaxHue, player.MinHue);
        }

        private static void LoadVideo(XNAVideoFile cont)
        {
            // videoLoadLock is taken inside a static method, so loads of all instances are
            // serialized one at a time.
            lock (videoLoadLock)
            {
                try
                {
                    // The load is skipped if the video was unloaded or stopped while this work
                    // item waited in the queue or on the lock.
                    if (cont.Player == null || cont.Player.State == PlayerState.Stopped)
                    {
                        return;
                    }

                    cont.allocator = new Allocator2(cont.form.GraphicsDevice, cont);
                    cont.Player.Load(cont.form, cont.allocator);

                    if (cont.restart)
                    {
                        // The player is started, seeked to the saved position and paused, so it
                        // lands paused at that spot; it is started again only if it was running
                        // before Unload.
                        cont.player.Play();
                        cont.player.Seek(cont.restartPosition.Ticks, true);
                        cont.player.Pause();

                        if (cont.resumeAfterRestart)
                        {
                            cont.player.Play();
                        }

                        // Clearing the flag makes a later fresh load start from the beginning
                        // instead of the old position.
                        cont.restart = false;
                    }

                    // update media info
                    cont.video.Updater.SetDuration(cont.Player.Duration);
                    cont.video.Updater.SetProcAmp(ConvertProcAmpCaps(cont.Player.ProcAmpCaps),
                        cont.Player.Brightness, cont.Player.StepBrightness, cont.Player.MaxBrightness, cont.Player.MinBrightness,
                        cont.Player.Contrast, cont.Player.StepContrast, cont.Player.MaxContrast, cont.Player.MinContrast,
                        cont.Player.Saturation, cont.Player.StepSaturation, cont.Player.MaxSaturation, cont.Player.MinSaturation,
                        cont.Player.Hue, cont.Player.StepHue, cont.Player.MaxHue, cont.Player.MinHue);                    
                }
                catch
                {
                    // Any failure during loading unloads the video and marks the HUD state as
                    // Error instead of letting the exception escape the worker thread.
                    cont.Unload();
                    cont.video.Updater.SetState(HUDVideo2.PlayerState.Error);
                }
            }
        }

        /// <summary>
        /// The flags are mapped one by one by name, so the two enums' numeric values need not match
        /// and unknown bits are dropped. For example, Brightness|Hue becomes Brightness|Hue in the
        /// other enum.
        /// </summary>
        private static Player.ProcAmp ConvertProcAmpCaps(HUDVideo2.ProcAmp procamp)
        {
            Player.ProcAmp prcmp = 0;
            if ((procamp & HUDVideo2.ProcAmp.Brightness) == HUDVideo2.ProcAmp.Brightness)
                prcmp |= Player.ProcAmp.Brightness;
            if ((procamp & HUDVideo2.ProcAmp.Contrast) == HUDVideo2.ProcAmp.Contrast)
                prcmp |= Player.ProcAmp.Contrast;
            if ((procamp & HUDVideo2.ProcAmp.Hue) == HUDVideo2.ProcAmp.Hue)
                prcmp |= Player.ProcAmp.Hue;
            if ((procamp & HUDVideo2.ProcAmp.Saturation) == HUDVideo2.ProcAmp.Saturation)
                prcmp |= Player.ProcAmp.Saturation;
            return prcmp;
        }
        /// <summary>
        /// Same mapping in the opposite direction, from player flags to HUD flags.
        /// </summary>
        private static HUDVideo2.ProcAmp ConvertProcAmpCaps(Player.ProcAmp procamp)
        {
            HUDVideo2.ProcAmp prcmp = 0;
            if ((procamp & Player.ProcAmp.Brightness) == Player.ProcAmp.Brightness)
                prcmp |= HUDVideo2.ProcAmp.Brightness;
            if ((procamp & Player.ProcAmp.Contrast) == Player.ProcAmp.Contrast)
                prcmp |= HUDVideo2.ProcAmp.Contrast;
            if ((procamp & Player.ProcAmp.Hue) == Player.ProcAmp.Hue)
                prcmp |= HUDVideo2.ProcAmp.Hue;
            if ((procamp & Player.ProcAmp.Saturation) == Player.ProcAmp.Saturation)
                prcmp |= HUDVideo2.ProcAmp.Saturation;
            return prcmp;
        }

        void player_TrackAmountChanged(object sender, EventArgs e)
        {
            // One list is filled with subtitles, sent, then cleared and refilled with audio
            // tracks.
            var lst = new System.Collections.Generic.List<HUDVideo2.TrackIdentifier>();
            foreach (var x in player.Subtitles)
            {
                HUDVideo2.TrackIdentifier track;
                // Each dictionary entry becomes a track whose id is the key and whose name is the
                // value.
                track.id = x.Key;
                track.name = x.Value;
                lst.Add(track);
            }
            video.Updater.SetSubtitles(lst);
            lst.Clear();
            video.Updater.SetActiveSubtitle(player.Subtitle);

            foreach (var x in player.AudioTracks)
            {
                HUDVideo2.TrackIdentifier track;
                track.id = x.Key;
                track.name = x.Value;
                lst.Add(track);
            }
            video.Updater.SetAudiotracks(lst);
            video.Updater.SetActiveAudiotrack(player.AudioTrack);
        }

        void player_LanguageChanged(object sender, LanguageEventArgs e)
        {
            // ActiveAudiotrack is an index into Audiotracks whose entry is compared with the track
            // id; the active track is set when the index is out of range or the id differs, and
            // empty lists are skipped.
            if (video.Audiotracks.Count > 0 && (video.ActiveAudiotrack < 0 || video.ActiveAudiotrack >= video.Audiotracks.Count || video.Audiotracks[video.ActiveAudiotrack].id != e.AudioTrack))
            {
                video.Updater.SetActiveAudiotrack(e.AudioTrack);
            }
            if (video.Subtitles.Count > 0 && (video.ActiveSubtitle < 0 || video.ActiveSubtitle >= video.Subtitles.Count || video.Subtitles[video.ActiveSubtitle].id != e.Subtitle))
            {
                video.Updater.SetActiveSubtitle(e.Subtitle);
            }
        }

        /// <summary>
        /// Player states are translated to HUD states; Closed and Stopped both show as NotLoaded.
        /// </summary>
        void player_StateChanged(object sender, PlayerEventArgs e)
        {
            switch (e.NewState)
            {
                case PlayerState.Closed:
                    video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
                    break;
                case PlayerState.Opened:
                    video.Updater.SetState(HUDVideo2.PlayerState.Opened);
                    break;
                case PlayerState.Paused:
                    video.Updater.SetState(HUDVideo2.PlayerState.Paused);
                    break;
                case PlayerState.Running:
                    video.Updater.SetState(HUDVideo2.PlayerState.Playing);
                    break;
                case PlayerState.Stopped:
                    video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
                    break;
            }
            // Duration and position are refreshed for every new state except Stopped.
            if (e.NewState != PlayerState.Stopped)
            {
                video.Updater.SetDuration(player.Duration);
                video.Updater.SetPosition(player.Position);
            }
        }

        public override Player Player
        {
            get
            {
                return player;
            }
        }

        /// <summary>
        /// Restart acts only after Unload has cleared the player: it builds a new FilePlayer and
        /// reloads the HUD video, and LoadVideo then uses any saved restart data.
        /// </summary>
        public override void Restart()
        {
            if (player == null)
            {
                player = new FilePlayer(video.SourceUrl);
                video.Load();
            }
        }
    }
}
