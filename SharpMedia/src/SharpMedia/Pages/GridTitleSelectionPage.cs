/*
 * Shows every title of one type that has file rows, sorted by name, as GridPageItem tiles in a
 * HUD2dList, with a separate selection frame that slides over the selected tile. Navigation
 * commands move the selection, Select opens an episode page or a movie info page, and commands
 * this page does not handle go to the parent page. Typed characters build a search string in a
 * timed trigger that jumps to the nearest name, and a 200 ms trigger fired on each selection
 * change reveals the unavailable label of an offline title when it times out. Show and the offline
 * toggle rebuild the list, MediaChanged patches it in place, and Update must run each frame to
 * drive both triggers.
 */
using System;
using System.Data;
using System.Linq;
using Velravan.SimpleHUD;
using System.Windows.Forms;
using Velravan.Media;

namespace SharpMedia.Pages
{
	public class GridTitleSelectionPage : MediaPage
	{
		private string currentType;
		/// <summary>
		/// Triggered on every selection change; its TimeOut reveals the selected tile's offline
		/// label.
		/// </summary>
		private TripTrigger selectionTrigger = new TripTrigger(new TimeSpan(0, 0, 0, 0, 200));
		private HUD2dList list;
		private HUDImage selection;
		private HUDImage offlineIcon;
		private HUDLabel offline;

		private HUDLabel lblCount;
		/// <summary>
		/// Holds typed characters in StateVar; FirstTrigger and ReTriggered jump to the matching
		/// name, and TimeOut clears the text after 600 ms.
		/// </summary>
		private TimedTrigger<string> keyTrigger;
		/// <summary>
		/// When false, offline titles are left out of the grid; the LargeValue command flips it.
		/// </summary>
		private bool showOffline = true;
		
		public GridTitleSelectionPage(MediaPage parent, string type)
			: base(parent)
		{
			currentType = type;
			InitializeComponents();
		}

		private void InitializeComponents()
		{
			selection = new HUDImage("bigselection.png");
			selection.MovementPattern = MovementPattern.Exponential;
			selection.MovementSpeed = 12f;
			selection.ConstrainProportions = false;
			selection.Size = new SizeS(400, 200);
			selection.Alpha = 0;
			Add(selection);

			list = new HUD2dList(new SizeS(350, 200));
			// The list starts 100 below the page top, leaving room for the offline toggle at y 80
			// and the count label above it.
			list.Bounds = new RectangleS(7 + 3, 100, Size.Width - 20, Size.Height - 110);
			list.Anchor = Anchor.Top | Anchor.Left | Anchor.Right | Anchor.Bottom;
			Add(list);

			offline = new HUDLabel("Show offline", "tahoma14b");
			offline.Bounds = new RectangleS(34, 80, 170, 16);
			offline.Alignment = Alignment.Right;
			Add(offline);

			offlineIcon = new HUDImage(showOffline ? "yes.png" : "no.png");
			offlineIcon.Bounds = new RectangleS(offline.Bounds.Left - 20, offline.Bounds.Top, 16, 16);
			Add(offlineIcon);

			lblCount = new HUDLabel("", "tahoma30b");
			lblCount.Anchor = Anchor.Top | Anchor.Right;
			lblCount.Alignment = Alignment.TopRight;
			lblCount.Location = new PointS(Bounds.Right - 200, 0);
			// The count label stops 20 short of the list's top edge: 100 - 20 gives a height of
			// 80.
			lblCount.Size = new SizeS(180, list.Bounds.Top - 20);
			Add(lblCount);

			keyTrigger = new TimedTrigger<string>("", new TimeSpan(0, 0, 0, 0, 600));
			keyTrigger.TimeOut += new EventHandler(keyTrigger_TimeOut);
			keyTrigger.FirstTrigger += new EventHandler(keyTrigger_FirstTrigger);
			keyTrigger.ReTriggered += new EventHandler(keyTrigger_ReTriggered);

			selectionTrigger.TimeOut += new EventHandler(selectionTrigger_TimeOut);
			list.SelectedIndexChanged += new EventHandler<SelectionEventArgs>(list_SelectedIndexChanged);
		}

		/// <summary>
		/// Also called directly by UpdateSelection, so it runs even when the index has not changed;
		/// it hides the old tile's offline label and sends the frame to the selected tile's
		/// rectangle, shifted from list to page coordinates.
		/// </summary>
		private void list_SelectedIndexChanged(object sender, SelectionEventArgs e)
		{
			selectionTrigger.Trigger();

			if (list.Count > 0)
			{
				list.Get<GridPageItem>(e.OldIndex).OfflineLabel.Fade(0, 6f);
				RectangleS r = new RectangleS(new PointS(list.Bounds.Left + list.Selection.Left, list.Bounds.Top + list.Selection.Top), list.Selection.Size);
				selection.Destination = r.Location;
				selection.DestinationSize = (PointS)r.Size;
				selection.Fade(255, 6f);

				// When animate is false the frame snaps straight to its target size, position and
				// full opacity.
				if (!e.Animate)
				{
					selection.Size = (SizeS)selection.DestinationSize;
					selection.Location = selection.Destination;
					selection.Alpha = 255;
				}

				// The position is one-based: the first of 12 tiles reads "1 of 12".
				lblCount.Text = (list.SelectedIndex + 1) + " of " + list.Count;
			}
			else
			{
				lblCount.Text = "No items found";
				selection.Alpha = 0;
			}
		}

		private void selectionTrigger_TimeOut(object sender, EventArgs e)
		{
			// Nothing to reveal when no tile is selected by the time the delay ends.
			if (list.GetSelectedControl<GridPageItem>() == null)
				return;

			if (Util.IsTitleOffline(SelectedTitle()))
			{
				list.GetSelectedControl<GridPageItem>().OfflineLabel.Fade(255, 6);
			}
		}

		private void keyTrigger_ReTriggered(object sender, EventArgs e)
		{
			SelectByString(keyTrigger.StateVar);
		}

		private void keyTrigger_FirstTrigger(object sender, EventArgs e)
		{
			SelectByString(keyTrigger.StateVar);
		}

		private void keyTrigger_TimeOut(object sender, EventArgs e)
		{
			// Clearing the buffer after 600 ms without typing starts a new search on the next key.
			keyTrigger.Reset("");
		}

		public override void Update(TimeSpan ts)
		{
			base.Update(ts);
			keyTrigger.Update();
			selectionTrigger.Update(ts);
		}

		/// <summary>
		/// Advances past every tile whose name sorts at or before s and stops at the first later
		/// name; typing "Ba" over "Alien", "Batman", "Cars" stops at "Batman", since "Ba" sorts
		/// before "Batman".
		/// </summary>
		public void SelectByString(string s)
		{
			if (s.Length == 0) return;
			int closestIndex = 0;
			while (closestIndex < list.Count && s.CompareTo(list.Get<GridPageItem>(closestIndex).Title.Name) > -1)
				closestIndex++;
			
			// If s sorts after every name, the selection stays where it is.
			if (closestIndex == list.Count)
				return;

			// If the stop tile's first letter comes after the typed first letter, it steps back
			// one: "Bz" stops at "Cars", and because 'b' precedes 'c' the selection moves back to
			// "Batman".
			if (s.ToLower()[0].CompareTo(list.Get<GridPageItem>(closestIndex).Title.Name.ToLower()[0]) < 0 && closestIndex > 0)
			{
				closestIndex--;
			}

			list.SelectedIndex = closestIndex;
			UpdateSelection(true);
		}

		/// <summary>
		/// Reconciles the grid with the database without a full rebuild: first removes or restyles
		/// existing tiles, then inserts missing titles in name order.
		/// </summary>
		protected override void MediaChanged(TestData changes)
		{
			for (int i = 0; i < list.Count; i++)
			{
				GridPageItem item = list.Get<GridPageItem>(i);

				if (item.Title.RowState == System.Data.DataRowState.Deleted || item.Title.RowState == System.Data.DataRowState.Detached || item.Title.GetFilesRows().Length == 0)
				{
					// This title has been removed, try and delete it
					list.RemoveAt(i--);
				}
				else
				{
					if (Util.IsTitleOffline(item.Title))
					{
						if (showOffline == false)
						{
							// Decrementing i makes the loop look again at the tile that slid into
							// this slot.
							list.RemoveAt(i--);
							continue;
						}

						item.Image.Color = ColorS.Red;
						item.OfflineLabel.Text = Util.PrintVolumeInfo(item.Title) + "\nIs unavailable!";
					}
					else
					{
						item.Image.Color = ColorS.White;
						item.OfflineLabel.Fade((byte)0, 6f);
					}
					// Resolves the poster path again, with film.png as the fallback.
					item.Image.File = SharpMedia.ImageCache.TryGetImagePath(item.Title, "film.png");
				}
			}

			int index = 0;
			// A deleted row can still be in the table until changes are accepted, and reading its
			// columns would throw; titles without files are left out, as in ListItems.
			foreach (TestData.TitlesRow title in SharpMedia.Database.Data.Titles.Where(t => t.RowState != System.Data.DataRowState.Deleted && t.Type == currentType && t.GetFilesRows().Length > 0).OrderBy(t => t.Name))
			{
				// Both the query and the list are in name order, so index only moves forward and
				// each InsertTitle resumes where the previous one stopped.
				if (!Util.IsTitleOffline(title) || showOffline)
					index = InsertTitle(index, title);
			}

			list.MoveItems(true);
			UpdateSelection(true);
		}

		/// <summary>
		/// Scans forward from i over tiles whose names sort at or before the title's; if the same
		/// row is already shown it returns that index, otherwise it inserts a new tile before the
		/// first later name and returns that position.
		/// </summary>
		private int InsertTitle(int i, TestData.TitlesRow title)
		{
			while (i < list.Count && title.Name.CompareTo(list.Get<GridPageItem>(i).Title.Name) > -1)
			{
				if (list.Get<GridPageItem>(i).Title == title)
					return i;
				i++;
			}

			GridPageItem item = new GridPageItem(title, list.ItemSize);
			item.OnMouseUp += new EventHandler<HUDControl.MouseEventArgs>(item_OnMouseUp);
			list.Insert(i, item);
			return i;
		}

		void item_OnMouseUp(object sender, HUDControl.MouseEventArgs e)
		{
			// A click on the selected tile opens it; a click on any other tile only moves the
			// selection there.
			int index = list.IndexOf((HUDControl)sender);
			if (index > -1)
			{
				if (list.SelectedIndex == index)
				{
					Command(HUDCommands.Select, null);
				}
				else
					list.SelectedIndex = index;
			}
		}

		/// <summary>
		/// Rebuilds every tile from the database and restores the previous selection by comparing
		/// title label text.
		/// </summary>
		private void ListItems()
		{
			string item = null;
			
			OrderedEnumerableRowCollection<TestData.TitlesRow> titles = SharpMedia.Database.Data.Titles.Where(t => t.Type == currentType && t.GetFilesRows().Length > 0).OrderBy(t => t.Name);
			GridPageItem selectedItem = list.GetSelectedControl<GridPageItem>();
			if (selectedItem != null)
			{
				item = selectedItem.TitleLabel.Text;
			}

			list.Clear();
			
			foreach (TestData.TitlesRow title in titles)
			{
				if (!showOffline && Util.IsTitleOffline(title))
					continue;

				GridPageItem titleItem = new GridPageItem(title, list.ItemSize);
				titleItem.OnMouseUp += new EventHandler<HUDControl.MouseEventArgs>(item_OnMouseUp);

				list.Add(titleItem);
			}

			list.MoveItems(false);

			// Selects the last tile whose text sorts at or before the old text and stops on an
			// exact match; if old "Cars" has gone from "Alien", "Batman", "Dune", the selection
			// lands on "Batman".
			if (item != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					int c = list.Get<GridPageItem>(i).TitleLabel.Text.CompareTo(item);
					if (c < 1)
					{
						list.SelectedIndex = i;
						if (c == 0) break;
					}
				}

				UpdateSelection(true);
			}
			else
			{
				UpdateSelection(false);
			}
		}

		private void UpdateSelection(bool animate)
		{
			list_SelectedIndexChanged(this, new SelectionEventArgs(list.SelectedIndex, animate));
		}

		public override void Activate()
		{
			Fade(255, 6);

			base.Activate();
		}

		public override void Show()
		{
			lock (SharpMedia.UpdateLockObject)
			{
				// The rebuild is skipped while SharpMedia.UpdateLock is set, which is checked
				// under UpdateLockObject.
				if (!SharpMedia.UpdateLock)
					ListItems();
			}

			Fade(255, 6);

			base.Show();
		}

		public override void Close()
		{
			Fade(0, 6);

			base.Close();
		}

		public override void Deactivate()
		{
			Fade(0, 6);
			base.Deactivate();
		}

		public TestData.TitlesRow SelectedTitle()
		{
			// Returns null when the list is empty or nothing is selected.
			if (list.Count == 0 || list.SelectedIndex < 0)
				return null;

			return list.GetSelectedControl<GridPageItem>().Title;
		}

		public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
		{
			base.ResizeMove(oldRect, newRect);

			if (list != null)
			{
				UpdateSelection(true);
			}
		}

		public override void Command(HUDCommands command, object tag)
		{
			// Read before the switch, so Select and Scrape act on the tile that was selected when
			// the command arrived.
			TestData.TitlesRow title = SelectedTitle();

			switch (command)
			{
				case HUDCommands.Up:
					list.SelectedRow--;
					break;
				case HUDCommands.Down:
					list.SelectedRow++;
					break;
				case HUDCommands.Left:
					list.SelectedColumn--;
					break;
				case HUDCommands.Right:
					list.SelectedColumn++;
					break;
				case HUDCommands.PageUp:
					list.SelectedRow -= 10;
					break;
				case HUDCommands.PageDown:
					list.SelectedRow += 10;
					break;
				case HUDCommands.Back:
					// Back, LargeValue and Scrape are ignored while keyTrigger.Triggered is set.
					if (keyTrigger.Triggered) return;
					
					SharpMedia.Back();
					break;
				case HUDCommands.LargeValue:
					if (keyTrigger.Triggered) return;

					showOffline = !showOffline;
					offlineIcon.File = showOffline ? "yes.png" : "no.png";

					if (SharpMedia.CanUseDatabase)
						ListItems();
					break;
				case HUDCommands.Scrape:
					if (title == null)
						return;

					if (keyTrigger.Triggered) return;

					Util.TryScrape(this, SelectedTitle());
					break;
				case HUDCommands.Select:
					if (title == null)
						return;

					if (!SharpMedia.CanUseDatabase)
						return;

					// The poster's page rectangle is its image bounds offset by the tile's and the
					// list's locations; it is passed to the episode page together with the
					// poster's source size.
					RectangleS imgRect = list.GetSelectedControl<GridPageItem>().Image.Bounds;
					RectangleS r = new RectangleS(imgRect.Location + list.SelectedControl.Bounds.Location + list.Bounds.Location, list.GetSelectedControl<GridPageItem>().Image.Bounds.Size);
					
					TestData.EpisodesRow[] eps = title.GetEpisodesRows();
					// Titles with episode rows open an episode page; other titles open the movie
					// info page, and this page fades out.
					if (eps.Length > 0)
					{
						EpisodeSelectionPage page = new EpisodeSelectionPage(this, title, r, list.GetSelectedControl<GridPageItem>().Image.ImageSize.Size, null);
						SharpMedia.Navigate(page);
					}
					else
					{
						MovieInfoPage page = new MovieInfoPage(this, title);
						SharpMedia.Navigate(page);
						Fade(0, 6f);
					}
					break;
				case HUDCommands.Keyboard:
					// Leading spaces are dropped; tag must be a boxed char, or the unboxing cast
					// throws.
					if (keyTrigger.StateVar.Trim() == "" && (char)tag == ' ') return;

					keyTrigger.StateVar += (char)tag;
					break;
				default:
					// Commands not handled here go to the parent page, if there is one.
					if (parent != null)
						parent.Command(command, tag);
					break;
			}
		}
	}
}
