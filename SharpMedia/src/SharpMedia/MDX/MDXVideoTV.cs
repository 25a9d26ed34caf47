/*
 * Plays TV through a TVPlayer built from the TvSettings carried in the HUD video's Tag, and
 * reports state, channels and tracks back through video.Updater. A Load command hooks the player's
 * events and queues LoadVideo on the thread pool, which creates the allocator, loads the player,
 * sets the tuner input and publishes the channel list. Unload, also run for Stop, records restart
 * flags, then disposes the player and allocator under videoLoadLock. Restart builds a new player
 * and calls video.Load so loading can begin again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Velravan.SimpleHUD;
using Velravan.DShowPlayer;

namespace SharpMedia.MDX
{
    public class MDXVideoTV : MDXVideo
    {
        TVPlayer player;

        TvSettings settings;

        public MDXVideoTV(MDXForm form, HUDVideo2 video)
            : base(form, video)
        {
            // Tag must hold a TvSettings; any other type makes this cast throw
            // InvalidCastException.
            settings = (TvSettings)video.Tag;
            video.Tag = null;
            player = new TVPlayer(settings);
        }

        public override void Unload()
        {
            lock (videoLoadLock)
            {
                // An unloaded player is not disposed, but the allocator below is disposed in
                // either case.
                if (player != null && player.State != PlayerState.NotLoaded)
                {
                    // A paused player counts for restart only while the HUD video is still open; a
                    // playing one always does, so closed and paused gives no restart.
                    if ((!video.Closed && player.State == PlayerState.Paused) || player.State == PlayerState.Playing)
                    {
                        resumeAfterRestart = player.State == PlayerState.Playing;
                        restart = true;
                        restartPosition = player.Position;
                    }

                    player.Dispose();
                    player = null;
                }

                if (allocator != null)
                    allocator.Dispose();
                allocator = null;

                // Disposed is set only when the HUD video is closed; otherwise the instance can be
                // brought back through Restart.
                if (video.Closed)
                    Disposed = true;
            }
        }

        public override void HandleVideoCommand(HUDVideo2.VideoCommands command, object[] parameters)
        {
            // After Unload the player is null, so every command, SetChannel included, is dropped
            // until Restart.
            if (player == null)
                return;

            switch (command)
            {
                case HUDVideo2.VideoCommands.Load:
                    {
                        // Load acts only on a NotLoaded player; handlers are attached here, before
                        // the pool thread changes its state.
                        if (player.State == PlayerState.NotLoaded)
                        {
                            player.StateChanged += new EventHandler<PlayerEventArgs>(player_StateChanged);
                            player.LanguageChanged += new EventHandler<LanguageEventArgs>(player_LanguageChanged);
                            player.TrackAmountChanged += new EventHandler(player_TrackAmountChanged);

                            // The instance goes in as the work item's state and is cast back, so
                            // loading runs off the calling thread.
                            ThreadPool.QueueUserWorkItem((o) =>
                            {
                                LoadVideo((MDXVideoTV)o);
                            }, this);
                        }
                    }
                    break;

                case HUDVideo2.VideoCommands.Play:
                    if (player.State == PlayerState.Loaded || player.State == PlayerState.Paused) player.Play();
                    break;

                case HUDVideo2.VideoCommands.Stop:
                    this.Unload();
                    break;
                case HUDVideo2.VideoCommands.SetChannel:
                    // parameters[0] must be a boxed int or the unboxing throws; the player is
                    // tuned before the HUD is told.
                    this.player.SetChannel((int)parameters[0]);
                    this.video.Updater.SetCurrentChannel((int)parameters[0]);
                    break;
            }
        }

        private static void LoadVideo(MDXVideoTV cont)
        {
            // Sharing the lock with Unload keeps the player and allocator from being disposed in
            // the middle of a load.
            lock (videoLoadLock)
            try
            {
                // Returns quietly, with no error state, if the player was unloaded or disposed
                // after queuing or the device is not available.
                if (cont.Player == null || cont.Player.State == PlayerState.Disposed || !cont.form.DeviceAvailable())
                    return;

                // The allocator exists before Load because the player is given it to render into.
                cont.allocator = new Allocator2(cont.form, cont);

                cont.Player.Load(cont.form, cont.allocator);

                // Channels are published only after a successful load, and the first one is tuned
                // when the list is not empty.
                if (cont.player.State == PlayerState.Loaded)
                {
                    cont.player.SetInputType(0, cont.settings.TunerInput);
                    List<HUDVideo2.TrackIdentifier> channels = new List<HUDVideo2.TrackIdentifier>();
                    foreach(ChannelInfo ci in cont.settings.Channels)
                    {
                        HUDVideo2.TrackIdentifier ti = new HUDVideo2.TrackIdentifier();
                        ti.id = ci.Channel;
                        ti.name = ci.Name;
                        channels.Add(ti);
                    }
                    cont.video.Updater.SetChannels(channels);
                    if (channels.Count > 0)
                        cont.player.SetChannel(channels[0].id);
                }

                // A player that ends up disposed after Load is shown in the HUD as an error.
                if (cont.player.State == PlayerState.Disposed)
                {
                    cont.video.Updater.SetState(HUDVideo2.PlayerState.Error);
                }

                // The flags come from Unload and are cleared here so a later load starts normally.
                if (cont.restart)
                {
                    cont.player.Play();

                    if (cont.resumeAfterRestart)
                    {
                        cont.player.Play();
                    }
                    cont.restart = false;
                }

                cont.video.Updater.SetDuration(cont.Player.Duration);
            }
            catch
            {
                // It runs on the pool, where an exception would end the program.
                cont.video.Updater.SetState(HUDVideo2.PlayerState.Error);
            }
        }

        public override Velravan.DShowPlayer.Player Player { get { return this.player; } }

        /// <summary>
        /// Acts only after Unload has cleared the player; a live player is left untouched.
        /// </summary>
        public override void Restart()
        {
            if (player == null)
            {
                player = new TVPlayer(settings);
                this.video.Load();
            }
        }

        void player_TrackAmountChanged(object sender, EventArgs e)
        {
            // One list serves both track kinds; it is cleared after the subtitles so their entries
            // do not reach the audio track list.
            List<HUDVideo2.TrackIdentifier> t = new List<HUDVideo2.TrackIdentifier>();
            foreach (KeyValuePair<int, string> kvp in player.Subtitles)
            {
                HUDVideo2.TrackIdentifier ti = new HUDVideo2.TrackIdentifier();
                ti.id = kvp.Key;
                ti.name = kvp.Value;
                t.Add(ti);
            }
            video.Updater.SetSubtitles(t);
            t.Clear();

            video.Updater.SetActiveSubtitle(player.Subtitle);


            foreach (KeyValuePair<int, string> kvp in player.AudioTracks)
            {
                HUDVideo2.TrackIdentifier ti = new HUDVideo2.TrackIdentifier();
                ti.id = kvp.Key;
                ti.name = kvp.Value;
                t.Add(ti);
            }
            video.Updater.SetAudiotracks(t);

            video.Updater.SetActiveAudiotrack(player.AudioTrack);
        }

        void player_LanguageChanged(object sender, LanguageEventArgs e)
        {
            // The Active values are positions in the HUD lists while the event carries ids; with
            // ids [3,5], active position 0 and e.AudioTrack 5, 3 differs from 5 so the update is
            // sent, while an id that already matches sends nothing.
            if (video.Audiotracks.Count > 0 && (video.ActiveAudiotrack < 0 || video.ActiveAudiotrack >= video.Audiotracks.Count || video.Audiotracks[video.ActiveAudiotrack].id != e.AudioTrack))
            {
                video.Updater.SetActiveAudiotrack(e.AudioTrack);
            }
            if (video.Subtitles.Count > 0 && (video.ActiveSubtitle < 0 || video.ActiveSubtitle >= video.Subtitles.Count || video.Subtitles[video.ActiveSubtitle].id != e.Subtitle))
            {
                video.Updater.SetActiveSubtitle(e.Subtitle);
            }
            return;
        }

        void player_StateChanged(object sender, PlayerEventArgs e)
        {
            switch (e.NewState)
            {
                // Both an uninitialized and a disposed player show as not loaded in the HUD.
                case global::Velravan.DShowPlayer.PlayerState.NotLoaded:
                    video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
                    break;
                case global::Velravan.DShowPlayer.PlayerState.Loaded:
                    // A loaded but not yet playing player is shown as Stopped.
                    video.Updater.SetState(HUDVideo2.PlayerState.Stopped);
                    break;
                case global::Velravan.DShowPlayer.PlayerState.Playing:
                    video.Updater.SetState(HUDVideo2.PlayerState.Playing);
                    break;
                case global::Velravan.DShowPlayer.PlayerState.Paused:
                    video.Updater.SetState(HUDVideo2.PlayerState.Paused);
                    break;
                case global::Velravan.DShowPlayer.PlayerState.Disposed:
                    video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
                    break;
                default:
                    break;
            }
        }
    }
}
