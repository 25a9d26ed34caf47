/*
 * Full-screen playback page for a VideoList. It stacks a black backdrop, the video control as
 * child 1 and a bottom bar that slides in and out under a TimedTrigger. The video loads once the
 * page's fade-in completes, and the first Stopped state after that starts playback. Playing time
 * is totalled between state changes, and the matching episodes are marked watched when more than
 * half the duration was played. At end of file the page either advances the list or opens the stop
 * menu. Sources ending in .ifo get a separate command path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velravan.SimpleHUD;
using static Velravan.Media.TestData;

namespace SharpMedia.Pages
{
	public class PlayerPage : MediaPage
	{
		/// <summary>
		/// FirstTrigger slides the bar up into view. TimeOut, three seconds later, moves it back
		/// below the bottom edge.
		/// </summary>
		TimedTrigger<string> bottomBarTimer;
		HUDVideo2 video;
		StopMenuPage smp;
		VideoContextPage contextPage;

		HUDContainerSimple ctnBottom;
		HUDImageBox imgPlayerState;
		Controls.HUDTimeBar seekBar;
		HUDLabel labelDuration;
		HUDLabel labelCurrentFile;
		HUDLabel clock;

		/// <summary>
		/// Set in tb_SeekBegun from whether the video was playing. It decides whether tb_SeekEnded
		/// resumes play. PlayPause during a seek flips it.
		/// </summary>
		bool resumeAfterSeek;

		public VideoList PlaybackList { get; private set; }

		/// <summary>
		/// Set on the first Stopped state so auto-play happens once per file. SwitchFile resets it.
		/// </summary>
		bool playbackStarted;
		/// <summary>
		/// Keeps EndOfFile to a single call per file. SwitchFile resets it.
		/// </summary>
		bool playbackStopped;

		/// <summary>
		/// Up and Down change the pending seek by one minute, Left and Right by 15 seconds.
		/// </summary>
		TimeSpan jumpAmount = new TimeSpan(0, 1, 0);
		TimeSpan seekAmount = new TimeSpan(0, 0, 15);

		/// <summary>
		/// Wall-clock time spent in Playing. A lastPlay of MinValue means no interval is open.
		/// </summary>
		TimeSpan watchedAmount = TimeSpan.Zero;
		DateTime lastPlay = DateTime.MinValue;

		public bool StopBetweenParts
		{
			get { return contextPage.StopBetweenParts; }
			set { contextPage.StopBetweenParts = value; }
		}

		public bool CurrentFileIsDVD
		{
			// DVD playback is recognised only by the .ifo extension. Seeking, end detection,
			// watched tracking and command handling all branch on this.
			get { return video.SourceUrl.ToLower().EndsWith(".ifo"); }
		}

		public PlayerPage(MediaPage parent, VideoList list)
			: base(parent)
		{
			PlaybackList = list;
			this.Anchor = Anchor.All;

			if (list.Count == 0)
				throw new Exception("Playback list was empty!");

			// Order matters: SwitchFile replaces this[1], so the video must stay the second child.
			// ctnBottom starts at y = Bounds.Height, just below the visible area.
			this.AddRange(
				new HUDControl[] { 
					new HUDImage("white.png") { 
						Bounds = this.Bounds,
						Anchor = Anchor.All,
						ConstrainProportions = false, 
						Color = ColorS.Black 
					}, 
					
					video = new HUDVideo2(list.SelectedItem.File) { 
						Bounds = this.Bounds, 
						Anchor = Anchor.All, 
						Alpha = 1,
						Tag = true
					},

					ctnBottom = new HUDContainerSimple()
					{
						Bounds = new RectangleS(0, Bounds.Height, Bounds.Width, 80),
						Anchor = Anchor.Right | Anchor.Bottom | Anchor.Left
					}});

			video.StateChange += new EventHandler(video_StateChange);
			video.TrackChange += new EventHandler(video_TrackChange);

			ctnBottom.AddRange(
				new HUDControl[] { 
					new HUDImage("white.png") { 
						Color = ColorS.Black,
						Alpha = 127,
						Anchor = Anchor.All,
						Size = ctnBottom.Size,
						ConstrainProportions = false },
					imgPlayerState = new HUDImageBox { DefaultImage = "pb_stop64.png", Bounds = new RectangleS(30, 8, 64, 64), Anchor = Anchor.Left | Anchor.Bottom },
					seekBar = new Controls.HUDTimeBar()
					{
						Bounds = new RectangleS(imgPlayerState.Bounds.Right + 20, 40, ctnBottom.Bounds.Width - imgPlayerState.Bounds.Right - 357, 27),
						Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom,
						Alpha = 255
					}
					});

			labelCurrentFile = new HUDLabel(list.SelectedItem.Name, "tahoma20b");
			labelCurrentFile.Color = ColorS.White;
			labelCurrentFile.Alignment = Alignment.TopLeft;
			labelCurrentFile.Anchor = Anchor.Top | Anchor.Left | Anchor.Right;
			labelCurrentFile.Bounds = new RectangleS(seekBar.Bounds.Left, 6, ctnBottom.Bounds.Width - seekBar.Bounds.Left, 30);
			ctnBottom.Add(labelCurrentFile);

			labelDuration = new HUDLabel("", "verdana22b");
			labelDuration.Color = ColorS.White;
			labelDuration.Anchor = Anchor.Top | Anchor.Right;
			labelDuration.Alignment = Alignment.MiddleLeft;
			labelDuration.Bounds = new RectangleS(seekBar.Bounds.Right + 5, seekBar.Bounds.Top, 93, seekBar.Bounds.Height);
			ctnBottom.Add(labelDuration);

			clock = new HUDLabel("00:00", "tahoma50b");
			clock.Color = ColorS.White;
			clock.Anchor = Anchor.Top | Anchor.Right;
			clock.Alignment = Alignment.MiddleRight;
			clock.Bounds = new RectangleS(ctnBottom.Bounds.Width - 160, 3, 160, 80);
			ctnBottom.Add(clock);

			seekBar.SeekBegun += new EventHandler(tb_SeekBegun);
			seekBar.SeekEnded += new EventHandler(tb_SeekEnded);

			bottomBarTimer = new TimedTrigger<string>(null, new TimeSpan(0, 0, 3));
			bottomBarTimer.FirstTrigger += (a, b) =>
				{
					ctnBottom.Destination = new PointS(0, base.Bounds.Height - 80);
					ctnBottom.DestinationSize = new SizeS(base.Bounds.Width, 80);
				};
			bottomBarTimer.TimeOut += (a,b) =>
				{
					ctnBottom.Destination = new PointS(0, base.Bounds.Height);
					ctnBottom.DestinationSize = new SizeS(base.Bounds.Width, 80);
				};

			contextPage = new VideoContextPage(this, this.video);

			// The video is loaded only once the page has fully faded in, at alpha 255.
			FadingStopped += new EventHandler(PlayerPage_FadingStopped);
		}

		void PlayerPage_FadingStopped(object sender, EventArgs e)
		{
			if (alpha == 255)
				video.Load();
		}

		void video_TrackChange(object sender, EventArgs e)
		{
			contextPage.UpdateItems();
		}

		void video_StateChange(object sender, EventArgs e)
		{
			// SwitchFile never detaches handlers from the replaced video, so events from an older
			// video object are dropped here.
			if (sender != video)
				return;

			// State changes caused by the seek's own pause are ignored. The rewind or forward icon
			// stays, and the watched interval already closed by tb_SeekBegun is left alone.
			if (seekBar.IsSeeking)
				return;

			// Example: play at 10:00, pause at 10:05, and watchedAmount grows by five minutes.
			if (video.State == HUDVideo2.PlayerState.Playing)
			{
				lastPlay = DateTime.Now;
			}
			else
			{
				if (lastPlay != DateTime.MinValue)
					watchedAmount += DateTime.Now - lastPlay;
				lastPlay = DateTime.MinValue;
			}

			switch (video.State)
			{
				case HUDVideo2.PlayerState.Done:
					imgPlayerState.CurrentImage = "pb_stop64.png";
					break;
				case HUDVideo2.PlayerState.Stopped:
					imgPlayerState.CurrentImage = "pb_stop64.png";
					// The first Stopped state after Load starts playback automatically and
					// refreshes the context menu items through the job queue.
					if (!playbackStarted)
					{
						video.Play();
						playbackStarted = true;
						SharpMedia.JobQueue.Enqueue(contextPage.UpdateItems);
					}
					break;
				case HUDVideo2.PlayerState.Playing:
					imgPlayerState.CurrentImage = "pb_play64.png";
					break;
				case HUDVideo2.PlayerState.Paused:
					imgPlayerState.CurrentImage = "pb_pause64.png";
					break;
				case HUDVideo2.PlayerState.Menu:
					imgPlayerState.CurrentImage = "pb_pause64.png";
					break;
			}

			SharpMedia.Engine.StayOnTop = video.State == HUDVideo2.PlayerState.Playing;
		}
		
		void tb_SeekEnded(object sender, EventArgs e)
		{
			TimeSpan amount = seekBar.SeekAmount;
			// Keeps a seek from landing on the very end. Example: with duration 60:00, position
			// 50:00 and amount +10:00, the remainder is 0, so a non-DVD amount becomes 9:59.5 (a
			// DVD's becomes 9:58).
			if (video.Duration - seekBar.Position - amount < new TimeSpan(0, 0, 0, 1))
				amount -= CurrentFileIsDVD ? new TimeSpan(0, 0, 0, 2) : new TimeSpan(0, 0, 0, 0, 500);

			video.Seek(amount, false);

			// For non-DVD files, play resumes if it was playing before the seek. Otherwise
			// video_StateChange is rerun by hand to restore the state icon.
			if (!CurrentFileIsDVD)
			{
				if (resumeAfterSeek)
					video.Play();
				else video_StateChange(video, null);
			}
		}

		void tb_SeekBegun(object sender, EventArgs e)
		{
			resumeAfterSeek = video.State == HUDVideo2.PlayerState.Playing;

			// DVDs are not paused for a seek, and tb_SeekEnded does not resume them.
			if (!CurrentFileIsDVD)
				video.Pause();

			// Closes the current watched interval, because time spent seeking does not count.
			if (lastPlay != DateTime.MinValue)
				watchedAmount += DateTime.Now - lastPlay;
			lastPlay = DateTime.MinValue;
		}

		public override void Update(TimeSpan ts)
		{
			clock.Text = DateTime.Now.ToString("t");
			bottomBarTimer.Update();

			// A video closed elsewhere sends the page back, but only while this page is the
			// current one.
			if (video.Closed && SharpMedia.CurrentPage == this)
				SharpMedia.Back();

			// Non-DVD end of file: within 100 ms of a known, non-zero duration. The early return
			// skips the seek bar refresh for this frame.
			if (!CurrentFileIsDVD && !playbackStopped && playbackStarted)
				if (video.Duration.TotalMilliseconds - video.Position.TotalMilliseconds < 100 && video.Duration.Ticks > 0)
				{
					playbackStopped = true;
					EndOfFile();
					base.Update(ts);
					return;
				}

			if (!seekBar.IsSeeking && video.State == HUDVideo2.PlayerState.Playing)
			{
				seekBar.Duration = video.Duration;
				seekBar.Position = video.Position;
				labelDuration.Text = FormatTime(video.Duration);
			}
			else if (seekBar.IsSeeking)
				imgPlayerState.CurrentImage = seekBar.SeekAmount.TotalMilliseconds < 0 ? "pb_rewind64.png" : "pb_fastforward64.png";

			base.Update(ts);
		}

		void EndOfFile()
		{
			// Example: at index 1 of a 3-item list, the page moves on to index 2. At index 2, 3 <
			// 3 fails, so the stop menu opens in end mode.
			if (!StopBetweenParts && PlaybackList.SelectedIndex + 1 < PlaybackList.Count)
			{
				PlaybackList.SelectedIndex++;
				SwitchFile();
			}
			else
			{
				video.Pause();
				ShowStopMenu(true);
			}
		}

		void SetWatched()
		{
			if (CurrentFileIsDVD)
				return;

			if (lastPlay != DateTime.MinValue)
				watchedAmount += DateTime.Now - lastPlay;
			lastPlay = DateTime.MinValue;

			// Example: a 44-minute file needs more than 22 minutes of playing time before its
			// episodes are saved as watched, on a background task.
			if (watchedAmount.Ticks > video.Duration.Ticks / 2)
				Util.RunAsync<IEnumerable<EpisodesRow>>(SaveWatched, Util.GetEpisodeFromPath(video.SourceUrl));

			// Reset so the next file starts counting from zero.
			watchedAmount = TimeSpan.Zero;
		}

		void SaveWatched(IEnumerable<EpisodesRow> episodes)
		{
			if (episodes == null)
				return;

			// Runs off the UI thread through Util.RunAsync. The database lock is taken between
			// WaitForLock and WorkDone.
			SharpMedia.WaitForLock();

			lock (SharpMedia.Database.Data.LockObject)
				foreach (var episode in episodes)
					episode.Watched = 1;
			
			SharpMedia.WorkDone();
		}

		void SwitchFile()
		{
			// The outgoing file's watched time is settled first, while video still refers to it.
			SetWatched();

			video.Close();
			video.Stop();

			HUDVideo2 newVideo = new HUDVideo2(PlaybackList.SelectedItem.File);
			newVideo.Bounds = video.Bounds;
			newVideo.Anchor = Anchor.All;
			newVideo.StateChange += new EventHandler(video_StateChange);
			newVideo.TrackChange += new EventHandler(video_TrackChange);

			// The new video takes the old one's slot and bounds. The flags are reset so that its
			// first Stopped state auto-plays it.
			this[1] = newVideo;

			video = newVideo;
			contextPage.Video = video;

			playbackStarted = false;
			playbackStopped = false;

			video.Load();

			bottomBarTimer.Stop(true);
			contextPage.UpdateItems();
			
			labelCurrentFile.Text = PlaybackList.SelectedItem.Name;
		}

		string FormatTime(TimeSpan ts)
		{
			// Minutes are always padded to two digits, and hours are added only when non-zero.
			// Example: 0:04:07 gives "04:07", and 1:05:03 gives "1:05:03".
			string str = string.Format("{0}:{1}", ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'));
			if (ts.Hours > 0)
				str = ts.Hours.ToString() + ":" + str;
			return str;
		}

		public override void Close()
		{
			this.Fade(0, 2);

			// SetWatched reads video.Duration and video.SourceUrl, so it is called before the
			// video is closed.
			SetWatched();

			video.Close();
			SharpMedia.Engine.StayOnTop = false;
			base.Close();
		}

		public override void Show()
		{
			this.Fade(255, 2);
			video.Fade(255, 2);
		}
		
		/// <summary>
		/// In Playing or Paused, the arrow keys build up a pending seek and the chapter keys step
		/// chapters. In the DVD Menu state, the arrows and Select drive the disc menu instead.
		/// Options, TitleMenu, Stop and Back are handled after that, whatever the state.
		/// </summary>
		public void DVDCommand(HUDCommands command, object tag)
		{
			switch (video.State)
			{
				case HUDVideo2.PlayerState.Playing:
				case HUDVideo2.PlayerState.Paused:
					switch (command)
					{
						case HUDCommands.Up:
							bottomBarTimer.Trigger();
							seekBar.SeekAmount -= jumpAmount;
							break;
						case HUDCommands.Down:
							bottomBarTimer.Trigger();
							seekBar.SeekAmount += jumpAmount;
							break;
						case HUDCommands.Left:
						case HUDCommands.Rewind:
							bottomBarTimer.Trigger();
							seekBar.SeekAmount -= seekAmount;
							break;
						case HUDCommands.Right:
						case HUDCommands.Forward:
							bottomBarTimer.Trigger();
							seekBar.SeekAmount += seekAmount;
							break;
						case HUDCommands.ChapterPrev:
							video.CurrentChapter--;
							bottomBarTimer.Trigger();
							break;
						case HUDCommands.ChapterNext:
							video.CurrentChapter++;
							bottomBarTimer.Trigger();
							break;
						case HUDCommands.Select:
							// Select toggles the bottom bar: hidden through Stop(true) when it is
							// showing, otherwise shown.
							if (bottomBarTimer.Triggered)
								bottomBarTimer.Stop(true);
							else bottomBarTimer.Trigger();
							break;
						case HUDCommands.PlayPause:
							if (video.State == HUDVideo2.PlayerState.Playing)
							{
								video.Pause();
								bottomBarTimer.Trigger();
								bottomBarTimer.Stop(false);
							}
							else if (video.State == HUDVideo2.PlayerState.Paused)
							{
								video.Play();
								bottomBarTimer.Trigger();
							}
							break;
					}
					break;
				case HUDVideo2.PlayerState.Menu:
					switch (command)
					{
						case HUDCommands.Up:
							video.MenuMoveUp();
							break;
						case HUDCommands.Down:
							video.MenuMoveDown();
							break;
						case HUDCommands.Left:
							video.MenuMoveLeft();
							break;
						case HUDCommands.Right:
							video.MenuMoveRight();
							break;
						case HUDCommands.Select:
							video.MenuSelect();
							break;
					}
					break;
			}

			switch (command)
			{
				case HUDCommands.Options:
					contextPage.UpdateItems();

					// The context page opens only when it has at least one option.
					if (contextPage.VOptions.Count > 0)
						SharpMedia.Navigate(contextPage);

					break;
				case HUDCommands.TitleMenu:
					video.TitleMenu();
					break;
				case HUDCommands.Stop:
					video.Pause();
					ShowStopMenu(false);
					break;
				case HUDCommands.Back:
					video.Close();
					SharpMedia.Back();
					break;
			}
		}

		public override void Command(HUDCommands command, object tag)
		{
			// DVD sources never reach the file handling below.
			if (CurrentFileIsDVD)
			{
				DVDCommand(command, tag);
				return;
			}

			switch (command)
			{
				case HUDCommands.Up:
				case HUDCommands.ChapterPrev:
					bottomBarTimer.Trigger();
					seekBar.SeekAmount -= jumpAmount;
					break;
				case HUDCommands.ChapterNext:
				case HUDCommands.Down:
					seekBar.SeekAmount += jumpAmount;
					bottomBarTimer.Trigger();
					break;
				case HUDCommands.Left:
				case HUDCommands.Rewind:
					seekBar.SeekAmount -= seekAmount;
					bottomBarTimer.Trigger();
					break;
				case HUDCommands.Right:
				case HUDCommands.Forward:
					bottomBarTimer.Trigger();
					seekBar.SeekAmount += seekAmount;
					break;
				case HUDCommands.Select:
					if (bottomBarTimer.Triggered)
						bottomBarTimer.Stop(true);
					else bottomBarTimer.Trigger();
					break;
				case HUDCommands.Previous:
				case HUDCommands.Next:
					// Previous and Next go to the parent page, except after playback has reached
					// Done.
					if (video.State != HUDVideo2.PlayerState.Done && parent != null)
						parent.Command(command, tag);
					break;
				case HUDCommands.Options:
					contextPage.UpdateItems();

					if (contextPage.VOptions.Count > 0)
						SharpMedia.Navigate(contextPage);

					break;
				case HUDCommands.PlayPause:
					// During a seek, PlayPause does not touch the video. It only changes whether
					// play resumes when the seek ends.
					if (seekBar.IsSeeking)
					{
						resumeAfterSeek = !resumeAfterSeek;
					}
					else if (video.State == HUDVideo2.PlayerState.Playing)
					{
						video.Pause();
						bottomBarTimer.Trigger();
						bottomBarTimer.Stop(false);
					}
					else if (video.State == HUDVideo2.PlayerState.Paused || video.State == HUDVideo2.PlayerState.Stopped)
					{
						video.Play();
						bottomBarTimer.Trigger();
					}
					break;
				case HUDCommands.Stop:
					video.Pause();
					ShowStopMenu(false);
					break;
				case HUDCommands.Back:
					// Back is ignored once the video is Done.
					if (video.State != HUDVideo2.PlayerState.Done)
					{
						video.Close();
						SharpMedia.Back();
					}
					break;
			}
		}

		void ShowStopMenu(bool end)
		{
			// A new StopMenuPage is built on each call, but navigation is deferred to the job
			// queue and skipped if a stop menu is already the current page.
			smp = new StopMenuPage(PlaybackList, end, this);
			smp.FileSwitched += new EventHandler((a, b) => { SwitchFile(); });
			smp.StopPressed += new EventHandler(smp_StopPressed);
			smp.PlayPressed += new EventHandler(smp_PlayPressed);
			SharpMedia.JobQueue.Enqueue(() =>
				{
					if (!(SharpMedia.CurrentPage is StopMenuPage))
						SharpMedia.Navigate(smp);
				});
		}

		void smp_PlayPressed(object sender, EventArgs e)
		{
			// In end mode the video is rewound to the start before playing.
			if (((StopMenuPage)sender).EndOfTheLine)
				video.Seek(TimeSpan.Zero, true);
			video.Play();
		}

		void smp_StopPressed(object sender, EventArgs e)
		{
			video.Close();
			SharpMedia.Back();
		}
	}
}
