/*
 * Drives DVD playback for a HUD video through a DVDPlayer and mirrors the player's state,
 * position, chapters and language tracks into the HUD updater. HUD commands arrive in
 * HandleVideoCommand under loadLock, so Unload cannot dispose the player halfway through one. The
 * Load command builds an allocator, subscribes the player events, loads the disc and reads its
 * bookmark. Stop saves the bookmark and queues Unload, and Restart later builds a fresh player and
 * asks the HUD video to load again. From then on player events feed the HUD, and a disc eject or
 * error closes the video.
 */
using System;
using System.Collections.Generic;
using Velravan.DShowPlayer;
using System.Windows.Forms;
using Velravan.SimpleHUD;
using DirectShowLib.Dvd;
using System.Threading;
using DirectShowLib;

namespace SharpMedia.MDX
{
    /// <summary>
    /// DVD playback: adds menu navigation, chapters, bookmarks per disc volume label, and closes
    /// the video on eject or disc error.
    /// </summary>
    public class MDXVideoDVD : MDXVideo
    {
        /// <summary>
        /// Null after Unload until Restart builds a new one; HandleVideoCommand and Update check it
        /// for null before use.
        /// </summary>
        private DVDPlayer player;
        /// <summary>
        /// Serialises Unload against command handling so the player is not disposed in the middle
        /// of a command.
        /// </summary>
        private object loadLock = new object();

        /// <summary>
        /// The player only gets its source here; the disc is loaded when a Load command arrives.
        /// </summary>
        public MDXVideoDVD(MDXForm form, HUDVideo2 video) : base(form, video)
        {
            player = new DVDPlayer(video.SourceUrl);
        }

        /// <summary>
        /// Returns null between Unload and Restart.
        /// </summary>
        public override Player Player
        {
            get { return player; }
        }

        public override void Restart()
        {
            // A live player makes this a no-op, so repeated calls do not build a second player.
            if (player == null)
            {
                player = new DVDPlayer(video.SourceUrl);
                video.Load();
            }
        }

        public override void Unload()
        {
        	lock(loadLock)
        	{
				// Once disposed, a repeated Unload does nothing.
				if(Disposed) return;
				// Closing and clearing the allocator makes the Wait toggles in the command and
				// async handlers do nothing until the next Load builds another one.
				if(this.allocator != null)
					this.allocator.Close();
				allocator = null;
				if(player != null)
				{
					// Restart state is only recorded while the HUD video stays open; a closed
					// video is being torn down for good.
					if(!video.Closed)
					{
						if(player.State == PlayerState.Paused || player.State == PlayerState.Playing || player.State == PlayerState.Menu)
						{
							// All three states listed resume, so resumeAfterRestart is always true
							// here. No position is saved; the DVD bookmark carries the position
							// instead.
							resumeAfterRestart = player.State == PlayerState.Paused || player.State == PlayerState.Playing || player.State == PlayerState.Menu;
							// The next Load command clears this flag.
							restart = true;
						}
					}
					player.Dispose();
				}
				// With the field null, HandleVideoCommand returns at once and Restart is allowed
				// to build a new player.
				player = null;
				// Unloading for a restart leaves Disposed false, so the object can be loaded
				// again.
				if(video.Closed)
					Disposed = true;
        	}
        }

        public override void HandleVideoCommand(Velravan.SimpleHUD.HUDVideo2.VideoCommands command, object[] parameters)
        {
            lock (loadLock)
            {
            // After Unload there is no player to command until a restart builds one.
            if (player == null) return;
            // Wait stays raised while the command runs and is lowered after the switch.
            if (allocator != null) allocator.Wait = true;
            switch (command)
            {
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.Load:
                    // The return skips resetting allocator.Wait at the end, but no allocator
                    // exists at this point anyway.
                    if (player == null || player.State == PlayerState.Disposed) return;
                    // Each Load gets its own allocator, which Unload closes.
                    allocator = new Allocator2(form, this);
                    player.StateChanged += player_StateChanged;
                    player.LanguageChanged += new EventHandler<LanguageEventArgs>(player_LanguageChanged);
                    player.TrackAmountChanged += new EventHandler(player_TrackAmountChanged);
                    player.TrackChanged += new EventHandler(player_TrackChanged);
                    player.AfterSendAsync += new EventHandler(player_AfterSendAsync);
                    player.BeforeSendAsync += new EventHandler(player_BeforeSendAsync);
                    player.DiskEjected += new EventHandler(player_DiskEjected);
                    player.DiskError += new EventHandler(player_DiskError);
                    // The handlers are attached before Load, so events the player raises while
                    // loading already reach the HUD.
                    player.Load(form, allocator);
                    // Bookmarks are keyed by the disc's volume label, taken from the drive root in
                    // SourceUrl.
                    player.LoadBookmark(new System.IO.DriveInfo(video.SourceUrl).VolumeLabel);
                    // Nothing is seeked here; the flag is only cleared.
                    if (restart)
                    {
                        restart = false;
                    }
                    // The duration is pushed once the disc is loaded so the HUD can size its
                    // timeline.
                    video.Updater.SetDuration(player.Duration);
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.MenuUp:
                    // Menu moves are relative to the highlighted button, not absolute button
                    // numbers.
                    player.MenuMove(DirectShowLib.Dvd.DvdRelativeButton.Upper);
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.MenuDown:
                    player.MenuMove(DirectShowLib.Dvd.DvdRelativeButton.Lower);
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.MenuLeft:
                    player.MenuMove(DirectShowLib.Dvd.DvdRelativeButton.Left);
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.MenuRight:
                    player.MenuMove(DirectShowLib.Dvd.DvdRelativeButton.Right);
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.MenuSelect:
                    player.MenuSelect();
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.Stop:
                    // A failed bookmark save must not stop the close.
                    try
                    {
	                    // This uses the same volume-label key as Load, so a bookmark saved on Stop
	                    // is found when the same disc is loaded again.
	                    player.SaveBookmark(new System.IO.DriveInfo(video.SourceUrl).VolumeLabel);
                    }
                    catch { }
                    // Unload is queued because it takes loadLock, which this thread already holds.
                    // The work waits until the lock is released.
                    ThreadPool.QueueUserWorkItem(new WaitCallback((o) => { Unload(); }));
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.TitleMenu:
                // TitleMenu and RootMenu both go to the root menu.
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.RootMenu:
                    player.RootMenu();
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.SetChapter:
                    // A non-int parameter throws InvalidCastException. Example with current
                    // chapter 5 of 12: 6 calls NextChapter, 4 calls PreviousChapter, 9 calls
                    // SetChapter(9), and 13 or 0 do nothing.
                    int chapter = (int)parameters[0];
                    // Moving to an adjacent chapter uses Next or Previous; any other in-range
                    // chapter number jumps directly, and an out-of-range number is ignored.
                    if (chapter == player.CurrentChapter + 1) player.NextChapter();
                    else if (chapter == player.CurrentChapter - 1) player.PreviousChapter();
                    else if (chapter >= 1 && chapter <= player.Chapters) player.SetChapter(chapter);
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.Seek:
                    // The TimeSpan is passed to the player as ticks, and the bool is passed
                    // through unchanged.
                    player.Seek(((TimeSpan)parameters[0]).Ticks, (bool)parameters[1]);
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.Pause:
                    player.Pause();
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.Play:
                    // Only a paused DVD resumes here; other states keep their own flow, such as
                    // menus.
                    if (player.State == PlayerState.Paused)
                        player.Play();
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.ChangeSubtitle:
                    // The int is used as the player's subtitle id, not as an index into the HUD
                    // list.
                    player.Subtitle = (int)parameters[0];
                    break;
                case Velravan.SimpleHUD.HUDVideo2.VideoCommands.ChangeAudioTrack:
                    player.AudioTrack = (int)parameters[0];
                    break;
            }
            // Load's early return is the only path that skips this reset.
            if (allocator != null) allocator.Wait = false;
            }
        }
        private void player_DiskError(object sender, EventArgs e)
        {
            // Once the video reports Closed, Unload sets Disposed instead of arranging a restart.
            video.Close();
        }
        private void player_DiskEjected(object sender, EventArgs e)
        {
            video.Close();
        }
        /// <summary>
        /// Brackets the player's asynchronous DVD commands so frame presentation pauses while they
        /// run.
        /// </summary>
        private void player_BeforeSendAsync(object sender, EventArgs e)
        {
            if (allocator != null) allocator.Wait = true;
        }
        /// <summary>
        /// Lowers the Wait that BeforeSendAsync raised, so presentation resumes when the command
        /// finishes.
        /// </summary>
        private void player_AfterSendAsync(object sender, EventArgs e)
        {
            if (allocator != null) allocator.Wait = false;
        }
        private void player_StateChanged(object sender, PlayerEventArgs e)
        {
            // Loaded shows as Stopped and Disposed as NotLoaded. Any state not listed leaves the
            // HUD state unchanged.
            switch (e.NewState)
            {
                case PlayerState.NotLoaded:
                    video.Updater.SetState(HUDVideo2.PlayerState.NotLoaded);
                    break;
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
                case PlayerState.Menu:
                    video.Updater.SetState(HUDVideo2.PlayerState.Menu);
                    break;
            }
            // A disposed player is not queried for duration or position.
            if (e.NewState != PlayerState.Disposed)
            {
                video.Updater.SetDuration(player.Duration);
                video.Updater.SetPosition(player.Position);
            }
        }

        public override void Update()
        {
            // Polled on each Update, but only while a disc is loaded. base.Update runs either way.
            if (player != null && player.State != PlayerState.NotLoaded && player.State != PlayerState.Disposed)
            {
                video.Updater.SetPosition(player.Position);
                video.Updater.SetDuration(player.Duration);
            }
            base.Update();
        }

        /// <summary>
        /// Refreshes only the active angle, tracks, chapter and title, not the lists themselves.
        /// </summary>
        private void player_TrackChanged(object sender, EventArgs e)
        {
            video.Updater.SetActiveAngle(player.CurrentAngle);
            video.Updater.SetActiveAudiotrack(player.AudioTrack);
            video.Updater.SetActiveSubtitle(player.Subtitle);
            video.Updater.SetCurrentChapter(player.CurrentChapter);
            video.Updater.SetCurrentTitle(player.CurrentTitle);
        }
        private void player_TrackAmountChanged(object sender, EventArgs e)
        {
            HUDVideo2.TrackIdentifier tid;
            // The one list is filled with subtitles, cleared, and then refilled with audio tracks.
            List<HUDVideo2.TrackIdentifier> tids = new List<HUDVideo2.TrackIdentifier>();
            foreach (KeyValuePair<int, string> sub in player.Subtitles)
            {
                tid = new HUDVideo2.TrackIdentifier();
                tid.id = sub.Key;
                tid.name = sub.Value;
                tids.Add(tid);
            }
            video.Updater.SetSubtitles(tids);
            tids.Clear();
            video.Updater.SetActiveSubtitle(player.Subtitle);
            foreach (KeyValuePair<int, string> track in player.AudioTracks)
            {
                tid = new HUDVideo2.TrackIdentifier();
                tid.id = track.Key;
                tid.name = track.Value;
                tids.Add(tid);
            }
            video.Updater.SetAudiotracks(tids);
            video.Updater.SetActiveAudiotrack(player.AudioTrack);
            // Chapter count and current chapter are refreshed here too, since the chapter set can
            // change with the title.
            video.Updater.SetChapterCount(player.Chapters);
            video.Updater.SetCurrentChapter(player.CurrentChapter);
        }

        private void player_LanguageChanged(object sender, LanguageEventArgs e)
        {
            if (video.Audiotracks.Count > 0)
            {
                // The bounds checks come before indexing. Example: ActiveAudiotrack 3 with two
                // tracks is out of range, so e.AudioTrack is pushed without reading the list.
                if (video.ActiveAudiotrack < 0 || video.ActiveAudiotrack >= video.Audiotracks.Count || video.Audiotracks[video.ActiveAudiotrack].id != e.AudioTrack)
                    video.Updater.SetActiveAudiotrack(e.AudioTrack);
            }
            // A subtitle id of -1 is never pushed, so the HUD keeps its current subtitle
            // selection.
            if (video.Subtitles.Count > 0 && e.Subtitle != -1)
            {
                // As with audio, the HUD entry at the active index is compared by id, and the
                // update is only pushed when it differs or the index is out of range.
                if (video.ActiveSubtitle < 0 || video.ActiveSubtitle >= video.Subtitles.Count || video.Subtitles[video.ActiveSubtitle].id != e.Subtitle)
                    video.Updater.SetActiveSubtitle(e.Subtitle);
            }
        }
    }
}
