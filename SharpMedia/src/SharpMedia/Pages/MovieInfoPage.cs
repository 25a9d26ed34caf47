/*
 * Shows the details of one title: a poster, the name with its year, a rating, a scrollable pane of
 * scraped information, and a bottom bar with play and web-scrape controls. The constructor reads
 * the cached scrape result and builds the controls, and MediaChanged refreshes them and rebuilds
 * the pane content when the data changes. MakeScrollableInfo stacks labels top to bottom using
 * yOffset, and Update then measures the wrapped summary and cast text to grow the content height.
 * Command plays files, scrolls the content container and forwards other commands, while
 * SetScraperIcon and the FadingStopped handler drive a pulsing web icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using Velravan.SimpleHUD;
using Velravan.WebScraper;
using Velravan.Media;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
	public class MovieInfoPage : MediaPage
	{
		HUDImage titleImage;
		HUDImage imgRating;
		HUDImage playButton;
		HUDLabel lblTitle;
		HUDLabel lblRating;
		HUDLabel lblPlay;
		HUDLabel lblWeb;
		ScraperIcon scraperImage;
		TestData.TitlesRow title;
		ScraperResult scrapedInfo;
		HUDContainerSimple options;
		HUDContainerSimple scrollablePane;
		HUDLabel summary;
		HUDLabel cast;
		HUDLabel castTitle;
		/// <summary>
		/// Running vertical position used while stacking labels; it is not advanced past the
		/// summary or cast, so afterwards it holds the top of the summary row, which Update adds to
		/// the measured summary height.
		/// </summary>
		float yOffset = 0;
		/// <summary>
		/// Vertical offset of the content container: 0 at the top, going negative, and never below
		/// -(content height - pane height) when scrolling up.
		/// </summary>
		float scrolledAmount = 0;
		
		public TestData.TitlesRow Title
		{
			get { return title; }
			set { title = value; }
		}
		
		/// <summary>
		/// The cached scrape result may be null, and every later reader checks for that; it must be
		/// loaded before InitializeComponents because the layout depends on it.
		/// </summary>
		public MovieInfoPage(HUDPage parent, TestData.TitlesRow title) : base(parent)
		{
			this.title = title;
			scrapedInfo = SharpMedia.ScraperCache.GetResult(title);
			InitializeComponents();
		}
		public override void Show()
		{
			Fade(255, 6);
			base.Show();
		}
		public override void Close()
		{
			Fade(0, 6);
			base.Close();
		}
		//Call this from base on changes
		protected override void MediaChanged(TestData changes)
		{
			//If title no longer exists
			if (((System.Data.DataRow)title).RowState == System.Data.DataRowState.Deleted)
			{
				SharpMedia.Back();
				return;
			}
			scrapedInfo = SharpMedia.ScraperCache.GetResult(title);
			titleImage.File = SharpMedia.ImageCache.TryGetImagePath(title, "film.png");
			string title_name = title.Name;
			// The year is added only when there is a scrape with a positive year, e.g. "Alien"
			// becomes "Alien (1979)".
			if(scrapedInfo != null && scrapedInfo.Year > 0)
				title_name += " (" + scrapedInfo.Year + ")";
			lblTitle.Text = title_name;
			// The star and label are shown only for a nonzero rating; a rating of 7.5 is shown as
			// "7.5/10".
			imgRating.Visible = scrapedInfo != null && scrapedInfo.Rating != 0;
			lblRating.Text = scrapedInfo != null && scrapedInfo.Rating != 0 ? scrapedInfo.Rating + "/10" : "";
			lblRating.Visible = scrapedInfo != null && scrapedInfo.Rating != 0;
			// The pane is rebuilt from scratch, so it holds only one child, the content container
			// that the scroll commands move; the old summary and cast go with it.
			summary = cast = castTitle = null;
			scrollablePane.Clear();
			// MakeScrollableInfo sets summary, cast and castTitle again when those sections exist,
			// so Update measures the new labels.
			scrollablePane.Add(MakeScrollableInfo());
		}
		public override void Deactivate()
		{
			Fade(0, 1);
			base.Deactivate();
		}
		public override void Activate()
		{
			Fade(255, 10);
			base.Activate();
		}
		/// <summary>
		/// The order matters: the poster and title are placed first because the rating, the pane
		/// and the options bar take their positions from their bounds, and scrollablePane must be
		/// assigned before MakeScrollableInfo reads its size.
		/// </summary>
		void InitializeComponents()
		{
			titleImage = new HUDImage(SharpMedia.ImageCache.TryGetImagePath(title, "film.png"));
			// The poster is 300x400 at y=80, 20 px in from the right edge; on a 1280-wide page it
			// starts at x=960.
			titleImage.Bounds = new RectangleS(Bounds.Width - 320, 80, 300, 400);
			titleImage.Anchor = Anchor.Top | Anchor.Right;
			Add(titleImage);
			
			string title_name = title.Name;
			if(scrapedInfo != null && scrapedInfo.Year > 0)
				title_name += " (" + scrapedInfo.Year + ")";
			lblTitle = new HUDLabel(title_name, "tahoma50b");
			lblTitle.Bounds = new RectangleS(170, 10, Bounds.Width - 370, 55);
			lblTitle.Anchor = Anchor.Left | Anchor.Top | Anchor.Right;
			Add(lblTitle);
			
			imgRating = new HUDImage("ratingstar.png");
			imgRating.Bounds = new RectangleS(Bounds.Right - 60, lblTitle.Bounds.Top + 2, 53, 53);
			imgRating.Anchor = Anchor.Top | Anchor.Right;
			imgRating.Visible = scrapedInfo != null && scrapedInfo.Rating != 0;
			Add(imgRating);
			lblRating = new HUDLabel(scrapedInfo != null && scrapedInfo.Rating != 0 ? scrapedInfo.Rating + "/10" : "", "tahoma50b");
			// The label is right-aligned in a 175 px box that ends at Right-65, leaving a 5 px gap
			// before the star at Right-60.
			lblRating.Bounds = new RectangleS(Bounds.Right - 240, lblTitle.Bounds.Top, 175, 55);
			lblRating.Anchor = Anchor.Top | Anchor.Right;
			lblRating.Alignment = Alignment.TopRight;
			lblRating.Visible = scrapedInfo != null && scrapedInfo.Rating != 0;
			Add(lblRating);
			
			scrollablePane = new HUDContainerSimple();
			// The pane runs from x=170 to 10 px left of the poster and leaves 110 px below it for
			// the 80 px options bar; with height 720 and the title bottom at 65, it spans y=85 to
			// 630.
			scrollablePane.Bounds = new RectangleS(170,
			                                       lblTitle.Bounds.Bottom + 20,
			                                       titleImage.Bounds.Left - 180,
			                                       Bounds.Height - lblTitle.Bounds.Bottom - 110);
			scrollablePane.Anchor = Anchor.Left | Anchor.Right | Anchor.Top | Anchor.Bottom;
			scrollablePane.Add(MakeScrollableInfo());
			Add(scrollablePane);
			
			options = new HUDContainerSimple();
			Add(options);
			playButton = new HUDImage("pb_play140.png");
			options.Add(playButton);
			lblPlay = new HUDLabel("Start movie", "tahoma30b");
			lblPlay.Alignment = Alignment.MiddleLeft;
			options.Add(lblPlay);
			
			lblWeb = new HUDLabel("Check web for info", "tahoma30b");
			lblWeb.Alignment = Alignment.MiddleLeft;
			options.Add(lblWeb);
			
			scraperImage = new ScraperIcon(title, "webbutton.png");
			// The web icon starts fully transparent; its FadingStopped handler makes the pulse
			// while a scrape runs.
			scraperImage.Alpha = 0;
			scraperImage.Anchor = Anchor.Top | Anchor.Right;
			scraperImage.FadingStopped += w_FadingStopped;
			options.Add(scraperImage);
			AdjustOptions();
		}
		/// <summary>
		/// Resets yOffset and builds a fresh content container. Without a scrape it holds a single
		/// label that fills the pane; otherwise each section is a bold header at x=0 with its value
		/// at x=30 below it, or at x=100 on the same row.
		/// </summary>
		HUDContainerSimple MakeScrollableInfo()
		{
			yOffset = 0;
			List<string> names = new List<string>();
			HUDContainerSimple ret = new HUDContainerSimple();
			ret.Anchor = Anchor.Left | Anchor.Top | Anchor.Right;
			if(scrapedInfo == null)
			{
				// Falls back to the title's stored description, or to a fixed message when that is
				// empty.
				HUDLabel lbl = new HUDLabel(!string.IsNullOrEmpty(title.Description) ? title.Description : "No information available", "tahoma20b");
				ret.Size = scrollablePane.Size;
				lbl.Size = ret.Size;
				ret.Add(lbl);
				return ret;
			}
			if(scrapedInfo.Genres.Count > 0)
			{
				ret.Add(new HUDLabel("Genres:", "tahoma23b") {
				        Bounds = new RectangleS(0, yOffset, scrollablePane.Size.Width, 25),
				        WordBreak = false
				        });yOffset += 25;
				ret.Add(new HUDLabel(string.Join(", ", scrapedInfo.Genres.ToArray()), "tahoma20b") {
				        Bounds = new RectangleS(30, yOffset, scrollablePane.Size.Width - 30, 25),
				        WordBreak = false
				        });yOffset += 25;
			}
			// The names list is shared by the director and writer sections and cleared after each
			// one is used.
			foreach(Person p in scrapedInfo.People.FindAll(GetDirectors))
				names.Add(p.Name);
			if(names.Count > 0)
			{
				ret.Add(new HUDLabel(names.Count > 1 ? "Directors: " : "Director: ", "tahoma23b") {
				        Bounds = new RectangleS(0, yOffset, scrollablePane.Size.Width, 25),
				        WordBreak = false
				        });yOffset += 25;
				ret.Add(new HUDLabel(string.Join(", ", names.ToArray()), "tahoma20b") {
				        Bounds = new RectangleS(30, yOffset, scrollablePane.Size.Width - 30, 25),
				        WordBreak = false
				        });yOffset += 25;
				names.Clear();
			}
			foreach(Person p in scrapedInfo.People.FindAll(GetWriters))
				names.Add(p.Name);
			if(names.Count > 0)
			{
				ret.Add(new HUDLabel(names.Count > 1 ? "Writers: " : "Writer: ", "tahoma23b") {
				        Bounds = new RectangleS(0, yOffset, scrollablePane.Size.Width, 28),
				        WordBreak = false
				        });yOffset += 28;
				ret.Add(new HUDLabel(string.Join(", ", names.ToArray()), "tahoma20b") {
				        Bounds = new RectangleS(30, yOffset, scrollablePane.Size.Width - 30, 25),
				        WordBreak = false
				        });yOffset += 25;
				names.Clear();
			}
			// Runtime and tagline put the header and value on one row, so yOffset advances only
			// once, by 28; a runtime of 1:57:30 is shown as "117 minutes" because the int cast
			// truncates.
			if(scrapedInfo.Runtime != TimeSpan.Zero)
			{
				ret.Add(new HUDLabel("Runtime:", "tahoma23b") {
				        Bounds = new RectangleS(0, yOffset, scrollablePane.Size.Width, 28),
				        WordBreak = false
				        });
				ret.Add(new HUDLabel((int)scrapedInfo.Runtime.TotalMinutes + " minutes", "tahoma20b") {
				        Bounds = new RectangleS(100, yOffset, scrollablePane.Size.Width - 100, 28),
				        Alignment = Alignment.MiddleLeft,
				        WordBreak = false
				        });yOffset += 28;
			}
			if(!string.IsNullOrEmpty(scrapedInfo.TagLine))
			{
				ret.Add(new HUDLabel("Tagline:", "tahoma23b") {
				        Bounds = new RectangleS(0, yOffset, scrollablePane.Size.Width, 28),
				        WordBreak = false
				        });
				ret.Add(new HUDLabel(scrapedInfo.TagLine, "tahoma20b") {
				        Bounds = new RectangleS(100, yOffset, scrollablePane.Size.Width - 100, 28),
				        Alignment = Alignment.MiddleLeft,
				        WordBreak = false
				        });yOffset += 28;
			}
			if(!string.IsNullOrEmpty(scrapedInfo.Summary))
			{
				ret.Add(new HUDLabel("Plot Outline:", "tahoma23b") {
				        Bounds = new RectangleS(0, yOffset, scrollablePane.Size.Width, 28),
				        WordBreak = false
				        });yOffset += 28;
				// The summary starts 25 px high with word wrap on; its real height is set later by
				// Update.
				summary = new HUDLabel(scrapedInfo.Summary, "tahoma20b") {
					Bounds = new RectangleS(30, yOffset, scrollablePane.Size.Width - 30, 25),
					WordBreak = true
				};
				ret.Add(summary);
			}
			string tempString = GetActorList();
			if(!string.IsNullOrEmpty(tempString))
			{
				castTitle = new HUDLabel("Cast:", "tahoma23b") {
					Bounds = new RectangleS(0, yOffset, scrollablePane.Size.Width, 28),
					WordBreak = false
				};
				ret.Add(castTitle);
				// The cast is placed 28 px under the current yOffset for now; Update moves it and
				// its title below the measured summary.
				cast = new HUDLabel(tempString, "tahoma14b") {
					Bounds = new RectangleS(30, yOffset + 28, scrollablePane.Size.Width - 30, 25)
				};
				ret.Add(cast);
			}
			// This height covers only the rows above the summary; Update adds the summary and cast
			// heights.
			ret.Size = new SizeS(scrollablePane.Size.Width, yOffset);
			return ret;
		}
		
		/// <summary>
		/// Runs every frame. Once the summary has a nonempty SourceRectangle, it lays the text out
		/// again to find its wrapped height, resizes the summary, and sets the container height to
		/// yOffset plus that height.
		/// </summary>
		public override void Update(TimeSpan ts)
		{
			base.Update(ts);
			//Measure text size
			if(summary != null && summary.SourceRectangle != RectangleS.Empty)
			{
				float summaryBottomMost = 0;
				HUDFont f = HUDFont.GetFont(summary.Font);
				PointS off = summary.CharacterOffset;
				SizeS size = summary.Size;
				// A 100000 px high box lets the layout place every line, so the largest glyph
				// bottom gives the full text height.
				foreach(HUDFont.DrawInfo d in f.TextBox2(new RectangleS(off, new SizeS(size.Width, 100000)), summary.Color, summary.Alignment, summary.WordBreak, summary.Text))
				{
					summaryBottomMost = Math.Max(summaryBottomMost, d.Destination.Bottom);
				}
				summary.Size = new SizeS(summary.Parent.Size.Width - 30, summaryBottomMost);
				summary.Parent.Size = new SizeS(summary.Parent.Size.Width, yOffset + summary.Bounds.Height);
				
				if(cast != null && cast.SourceRectangle != RectangleS.Empty)
				{
					summaryBottomMost = 0;
					f = HUDFont.GetFont(cast.Font);
					off = cast.CharacterOffset;
					size = cast.Size;
					foreach(HUDFont.DrawInfo d in f.TextBox2(new RectangleS(off, new SizeS(size.Width, 100000)), cast.Color, cast.Alignment, cast.WordBreak, cast.Text))
					{
						summaryBottomMost = Math.Max(summaryBottomMost, d.Destination.Bottom);
					}
					cast.Size = new SizeS(cast.Parent.Size.Width - 30, summaryBottomMost);
					// The cast title goes 2 px under the summary and the cast list right under it;
					// the container then grows by the distance from the summary bottom to the cast
					// bottom.
					castTitle.Location = new PointS(0, summary.Bounds.Bottom + 2);
					cast.Location = new PointS(30, castTitle.Bounds.Bottom);
					summary.Parent.Size = summary.Parent.Size +
						new SizeS(0, cast.Bounds.Bottom - summary.Bounds.Bottom);
				}
			}
		}
		
		/// <summary>
		/// Builds the same sections as plain text, separated by blank lines; without a scrape it
		/// returns the row's description column.
		/// </summary>
		string TitleInfoString()
		{
			if(scrapedInfo == null)
				return title["description"].ToString();
			List<string> names = new List<string>();
			List<string> sections = new List<string>();
			if(scrapedInfo.Genres.Count > 0)
				sections.Add("Genres: " + string.Join(", ", scrapedInfo.Genres.ToArray()));
			foreach(Person p in scrapedInfo.People.FindAll(GetDirectors))
				names.Add(p.Name);
			if(names.Count > 0)
				sections.Add((names.Count > 1 ? "Directors: " : "Director: ") + string.Join(", ", names.ToArray()));
			names.Clear();
			foreach(Person p in scrapedInfo.People.FindAll(GetWriters))
				names.Add(p.Name);
			if(names.Count > 0)
				sections.Add((names.Count > 1 ? "Writers: " : "Writer: ") + string.Join(", ", names.ToArray()));
			if(scrapedInfo.Runtime != TimeSpan.Zero)
				sections.Add("Runtime: " + (int)scrapedInfo.Runtime.TotalMinutes + " minutes");
			if(!string.IsNullOrEmpty(scrapedInfo.TagLine))
				sections.Add("Tagline: \n" + scrapedInfo.TagLine);
			if(!string.IsNullOrEmpty(scrapedInfo.Summary))
				sections.Add("Plot Outline: \n" + scrapedInfo.Summary);
			return string.Join("\n\n", sections.ToArray());
		}
		
		/// <summary>
		/// Lays out the 80 px bar along the page bottom, from the title's left edge to the poster's
		/// left edge, with play at the left and the web icon centred; with a bar 600 wide the icon
		/// sits at x=265. It returns early while options is still unset.
		/// </summary>
		void AdjustOptions()
		{
			if(options == null)
				return;
			options.Bounds = new RectangleS(
				lblTitle.Bounds.Left,
				Bounds.Height - 80,
				titleImage.Bounds.Left - lblTitle.Bounds.Left,
				80);
			playButton.Bounds = new RectangleS(
				0,
				5,
				70,
				70);
			scraperImage.Bounds = new RectangleS(
				options.Bounds.Width / 2 - 35, 5, 70, 70);
			lblPlay.Bounds = new RectangleS(
				playButton.Bounds.Right + 4,
				playButton.Bounds.Top,
				options.Bounds.Width / 2,
				playButton.Bounds.Height);
			lblWeb.Bounds = new RectangleS(
				scraperImage.Bounds.Right + 4,
				scraperImage.Bounds.Top,
				options.Bounds.Width / 2,
				scraperImage.Bounds.Height);
		}
		public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
		{
			base.ResizeMove(oldRect, newRect);
			// The bar's children are positioned by hand, so they are recomputed after every
			// resize.
			AdjustOptions();
		}
		/// <summary>
		/// A non-null Tag marks the icon as pulsing for w_FadingStopped, and a null Tag ends the
		/// pulse chain.
		/// </summary>
		public void PulseWebIcon(bool toggle)
		{
			scraperImage.Tag = toggle ? (object)true : null;
			scraperImage.Fade(toggle ? (byte)255 : (byte)0, 2);
		}
		/// <summary>
		/// Maps the scrape status to an icon file and label text. Each status other than None and
		/// InProgress stops the pulse, then fades the icon back to fully opaque.
		/// </summary>
		public void SetScraperIcon(ScraperHandler.ScraperStatus status)
		{
			switch (status) {
				case ScraperHandler.ScraperStatus.None:
					scraperImage.Fade(255, 2);
					scraperImage.File = "webbutton.png";
					lblWeb.Text = "Check web for info";
					break;
				case ScraperHandler.ScraperStatus.InProgress:
					scraperImage.File = "web.png";
					// Resetting alpha to 0 makes the pulse start from transparent.
					scraperImage.Alpha = 0;
					PulseWebIcon(true);
					scraperImage.Fade(255, 2);
					lblWeb.Text = "Scrape in progress...";
					break;
				case ScraperHandler.ScraperStatus.MultipleResults:
					scraperImage.File = "important.png";
					PulseWebIcon(false);
					scraperImage.Fade(255, 2);
					lblWeb.Text = "Multiple results found";
					break;
				case ScraperHandler.ScraperStatus.Error:
					scraperImage.File = "error.png";
					PulseWebIcon(false);
					scraperImage.Fade(255, 2);
					lblWeb.Text = "Scrape Failed!";
					break;
				case ScraperHandler.ScraperStatus.Done:
					scraperImage.File = "yes.png";
					PulseWebIcon(false);
					scraperImage.Fade(255, 2);
					scraperImage.File = "webbutton.png";
					lblWeb.Text = "Check web for info";
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// While Tag is set, each finished fade starts the opposite one, 255 to 100 and 100 to 255,
		/// so the icon keeps pulsing until PulseWebIcon(false) clears the Tag.
		/// </summary>
		void w_FadingStopped(object sender, EventArgs e)
		{
			if(scraperImage.Tag != null)
			{
				if(scraperImage.Alpha == 255)
					scraperImage.Fade(100, 1);
				else
					scraperImage.Fade(255, 1);
			}
		}
		string GetChacaterList()
		{
			if(scrapedInfo == null) return "";
			string ret = "";
			foreach (Person p in scrapedInfo.People)
			{
				if(p.Job == "Actor")
					ret += "...    " + p.Role + "\n";
			}
			return ret;
		}
		/// <summary>
		/// Gives one "Name ... Role" line per Actor; an empty result, with no scrape or no actors,
		/// leaves out the whole cast section.
		/// </summary>
		string GetActorList()
		{
			if(scrapedInfo == null) return "";
			string ret = "";
			foreach (Person p in scrapedInfo.People)
			{
				if(p.Job == "Actor")
					ret += p.Name + " ... " + p.Role + "\n";
			}
			return ret;
		}
		/// <summary>
		/// Predicates for List.FindAll; Job must match exactly, with the same case.
		/// </summary>
		public bool GetWriters(Person p)
		{
			return p.Job == "Writer";
		}
		public bool GetActors(Person p)
		{
			return p.Job == "Actor";
		}
		public bool GetDirectors(Person p)
		{
			return p.Job == "Director";
		}
		public override void Command(HUDCommands command, object tag)
		{
			switch (command) {
				case HUDCommands.Back:
					SharpMedia.Back();
					return;
				case HUDCommands.Scrape:
					// A scrape is started only when there is a title row.
					if(title == null) break;
					Util.TryScrape(this, title);
					break;
				case HUDCommands.Select:
				case HUDCommands.Play:
					// Only files on online volumes are used, sorted by path so that multi-part
					// titles play in order; the first file alone decides the file type.
					TestData.FilesRow[] files = title.GetFilesRows()
						//Filter out offline volumes
						.Where(f => SharpMedia.Volumes.IsOnline(f.Volume))
						.OrderBy(f => f.Path)
						.ToArray();
					if(files.Count() == 0) return;
					switch (MediaUtil.GetFiletype(files.First().Path)) {
						case MediaUtil.FileType.Application:
							break;
						case MediaUtil.FileType.Video:
							VideoList srcs = new VideoList();
							for(int i = 0; i < files.Count(); i++)
							{
								// With several parts each source is named like "(1/2): Name"; a
								// single file uses just the name.
								srcs.Add(new VideoSource(
									(files.Count() > 1 ? "("+(i + 1)+"/"+files.Count()+"): " : "") + title.Name,
									Util.GetDBFilePath(files.ElementAt(i))));
							}
							SharpMedia.Navigate(new PlayerPage(this, srcs){
							                   	StopBetweenParts = false
							                   });
							break;
						case MediaUtil.FileType.Iso:
							// The ISO is mounted first, then a DVD selection page opens on the
							// configured mount drive.
							string file_name = Util.GetDBFilePath(files.First());
							Util.MountImage(file_name);
							DVDSelectionPage dvd = new DVDSelectionPage(
								this, SharpMedia.Settings.MountDrive);
							SharpMedia.Navigate(dvd);
							break;
						default:
							break;
					}
					break;
				case HUDCommands.Up:
					// Nothing scrolls while the content is shorter than the pane. Otherwise each
					// press moves the content up 50 px, clamped so its bottom meets the pane
					// bottom: with content 800 px high and a pane 545 px high, the limit is -255.
					if(scrollablePane.Count == 0) break;
					if(scrollablePane[0].Size.Height < scrollablePane.Size.Height)
						return;
					scrolledAmount -= 50;
					if(scrolledAmount < -(scrollablePane[0].Size.Height -
					                      scrollablePane.Size.Height))
						scrolledAmount = -(scrollablePane[0].Size.Height -
					                      scrollablePane.Size.Height);
					scrollablePane[0].Destination = new PointS(0, scrolledAmount);
					break;
				case HUDCommands.Down:
					if(scrollablePane.Count == 0) break;
					// Down moves the content back 50 px per press and stops at 0, the top.
					scrolledAmount += 50;
					if(scrolledAmount > 0)
						scrolledAmount = 0;
					scrollablePane[0].Destination = new PointS(0, scrolledAmount);
					break;
				// These playback commands are ignored on this page.
				case HUDCommands.Stop:
				case HUDCommands.Pause:
				case HUDCommands.Forward:
				case HUDCommands.Rewind:
					break;
				default:
					// Any other command is passed to the parent page, if there is one.
					if(parent != null)
						parent.Command(command, tag);
					break;
			}
		}
	}
}
