/*
 * Runs the main menu page: a horizontal list of top-level entries with a vertical sub-list for
 * each entry. The top-level entries are one per title type found in the database, then File
 * Browser and DVD, then Live TV when capture devices exist. Each selection change restarts a 200
 * ms trip trigger, and when it times out the title label and the selected entry's sub-list are
 * placed and faded in. Activate and MediaChanged rebuild the lists through UpdateLists while the
 * engine is held by Engine.Wait and Engine.Resume. Command turns Left/Right into top-level moves,
 * Up/Down into sub-list moves, and Select into navigation to another page chosen by the entry's
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velravan.Media;
using Velravan.SimpleHUD;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
	public class MainMenuPage : MediaPage
	{
		#region Private Members
		private HUDLabel			titleLabel;
		private HUDLabel			typeLabel;
		private HUDLabel			clock;

		private HUDImage			typeSelection;
		private HUDImage			selection;
		private HUDCenterList		list;
		private HUDContainerSimple	listContainer;
		/// <summary>
		/// Holds one MainMenuSubList for each entry of list, in the same order, because the
		/// sub-list at index i belongs to the entry at index i. UpdateLists inserts and removes at
		/// matching indexes, and item_OnMouseUp compares a sub-list's index with
		/// list.SelectedIndex.
		/// </summary>
		private HUDContainerSimple	subLists	= new HUDContainerSimple
													  {
														  Anchor = Anchor.LeftRight | Anchor.Top | Anchor.Bottom
													  };
		private HUDContainerSimple	typeContainer;
		/// <summary>
		/// Used for the top-level item size, the list height, its center offset and its start
		/// index.
		/// </summary>
		private SizeS				itemSize	= new SizeS(160, 160);
		/// <summary>
		/// Trigger is called on every selection change, and Update feeds it elapsed time. Its
		/// TimeOut handler does the title and sub-list layout.
		/// </summary>
		private TripTrigger			selectionTrigger = new TripTrigger(new TimeSpan(0, 0, 0, 0, 200));
		#endregion

		/// <summary>
		/// The order of this array is the order of the type entries in the top-level list.
		/// UpdateLists walks it in this order to line up with the list. Each Type string is matched
		/// against the Type column of the titles.
		/// </summary>
		private MainMenuItem[] typeItems = new MainMenuItem[]
											   {
												   new MainMenuItem(
													   MainMenuItem.MenuAction.ListType,
													   "tvshows.png", "TV-Shows", "glow.png")
														   {
															   Type = "tvshows"
														   },
												   new MainMenuItem(
													   MainMenuItem.MenuAction.ListType,
													   "movies.png", "Movies", "glow.png")
														   {
															   Type = "movies"
														   },
												   new MainMenuItem(
													   MainMenuItem.MenuAction.ListType,
													   "anime.png", "Anime", "glow.png")
														   {
															   Type = "anime"
														   }
											   };

		public MainMenuPage(MediaPage parent)
			: base(parent)
		{
			InitializeComponents();
		}

		public void InitializeComponents()
		{
			#region List Container
			listContainer = new HUDContainerSimple
								{
									Bounds = new RectangleS(0, 0, Bounds.Width, 500),
									Anchor = Anchor.LeftRight | Anchor.Top
								};
			Add(new HUDCentering(this, listContainer));
			#endregion

			#region Type Container
			typeContainer = new HUDContainerSimple();
			typeContainer.Bounds = Bounds;
			typeContainer.Alpha = 0;
			// When the type badge finishes the move started in TypeSelected, its label fades in.
			typeContainer.MovementStopped += (a, b) => typeLabel.Fade(255, 6);
			Add(typeContainer);
			typeLabel = new HUDLabel("", "tahoma23b");
			typeLabel.Bounds = new RectangleS(70, 0, 250, 64);
			typeLabel.Alignment = Alignment.MiddleLeft;
			typeLabel.Alpha = 0;
			typeContainer.Add(typeLabel);
			typeSelection = new HUDImage();
			typeSelection.Alpha = 127;
			typeSelection.OnMouseEnter += (o, args) =>
											  {
												  ((HUDImage) o).Fade(255, 6);
											  };
			typeSelection.OnMouseExit += (o, args) =>
											 {
												 ((HUDImage) o).Fade(127, 6);
											 };
			typeSelection.OnMouseDown += (o, args) =>
											 {
												 SharpMedia.Back();
											 };
			typeContainer.Add(typeSelection);
			#endregion

			#region First list
			// Top-level list; its items are MainMenuItemControl instances, each carrying its own
			// SubList.
			list = new HUDCenterList(itemSize);
			list.Bounds = new RectangleS(0, 0, Bounds.Width, itemSize.Height);
			list.Anchor = Anchor.Top | Anchor.LeftRight;
			listContainer.Add(list);
			// Shifts the centre 1.5 item widths to the left: with 160-pixel items that is -240
			// pixels.
			list.CenterOffset = new PointS(-itemSize.Width*1.5f, 0);
			selectionTrigger.TimeOut += selectionTrigger_TimeOut;
			#endregion

			#region Lower Controls
			titleLabel = new HUDLabel("Muh", "tahoma38b");
			// Placed 10 pixels under the list. The subLists bounds below depend on this label's
			// absolute bottom, so the label must be laid out first.
			titleLabel.Bounds = new RectangleS(0, list.Bounds.Bottom + 10, Bounds.Width, 40);
			titleLabel.Text = "";
			titleLabel.Alpha = 0;
			Add(titleLabel);

			selection = new HUDImage("white.png");
			selection.ConstrainProportions = false;
			selection.Alpha = 127;
			selection.Color = ColorS.Black;
			Add(selection);
			#endregion

			#region Clock
			clock = new HUDLabel("00:00", "tahoma50b");
			clock.Color = ColorS.White;
			clock.Anchor = Anchor.LeftRight | Anchor.Bottom;
			clock.Alignment = Alignment.MiddleRight;
			clock.Bounds = new RectangleS(10, Bounds.Height - 83, Bounds.Width - 20, 80);
			Add(clock);
			#endregion

			GenerateMainMenuItems();
			list.SelectedIndexChanged += list_SelectedIndexChanged;
			list.SetSelectedIndex(0, false);
			// Starts half a screen of items before index 0, truncated to an int; for a 1280-wide
			// page, 1280/160 = 8, and 8/-2 = -4.
			list.SetStartIndex((int) (Bounds.Width/itemSize.Width/-2), false);

			subLists.Bounds = new RectangleS(0, titleLabel.AbsoluteBounds.Bottom, Size.Width,
											 Size.Height - titleLabel.AbsoluteBounds.Bottom);
			Add(subLists);
		}

		private void GenerateMainMenuItems()
		{
			#region Existing Items
			List<MainMenuItem> items = new List<MainMenuItem>();
			// Groups titles by Type only to learn which types have at least one title; the
			// dictionary is keyed by type name.
			var types = (from f in SharpMedia.Database.Data.Titles
						 group f by f.Type
							 into g
							 select new
										{
											Type = g.Key,
											Count = g.Count()
										}
				).ToDictionary(x => x.Type);

			// A type entry is shown only when the database holds a title of that type, so an empty
			// type gets no menu entry.
			for (int i = 0; i < typeItems.Length; i++)
			{
				if (types.ContainsKey(typeItems[i].Type))
					items.Add(typeItems[i]);
			}
			#endregion

			items.Add(new MainMenuItem(
						  MainMenuItem.MenuAction.FileBrowser, "files.png", "File Browser", "glow.png"));
			items.Add(new MainMenuItem(
						  MainMenuItem.MenuAction.DVDs, "dvd.png", "DVD", "glow.png"));
			// Live TV appears only when at least one capture device is present.
			if (Velravan.DShowPlayer.TVPlayer.CaptureDevices.Any())
				items.Add(new MainMenuItem(
							  MainMenuItem.MenuAction.TvDevice, "pb_livetv_chanbutton64.png", "Live TV", "glow.png"));

			foreach (MainMenuItem item in items)
			{
				// Each control gets a fresh sub-list, added to subLists in the same order as list
				// so both indexes stay equal.
				MainMenuItemControl c = new MainMenuItemControl(item, itemSize);
				list.Add(c);
				c.SubList = new MainMenuSubList();
				subLists.Add(c.SubList);
				PopulateList(c.Item, c.SubList.List);
				c.SubList.List.MoveItems(false);
				// Bounds is set directly so the sub-list's selection image starts in place;
				// UpdateLists animates it through Destination instead.
				c.SubList.SelectionImage.Bounds = c.SubList.List.Selection;
			}
		}
		
		/// <summary>
		/// Reconciles the type entries with the current database without rebuilding the fixed
		/// entries. index points at the slot where the current typeItems type belongs. The File
		/// Browser and DVD entries follow the type entries and are never removed here, so
		/// Get(index) stays in range.
		/// </summary>
		private void UpdateLists()
		{
			List<MainMenuItem> items = new List<MainMenuItem>();
			var types = (from f in SharpMedia.Database.Data.Titles
						 group f by f.Type
							 into g
							 select new
										{
											Type = g.Key,
											Count = g.Count()
										}
				).ToDictionary(x => x.Type);

			int index = 0;
			for (int i = 0; i < typeItems.Length; i++)
			{
				if (types.ContainsKey(typeItems[i].Type))
				{
					// A present type whose slot holds a different type was not shown before, so a
					// control and sub-list are inserted at that slot.
					if (list.Get<MainMenuItemControl>(index).Item.Type != typeItems[i].Type)
					{
						  MainMenuItem item = typeItems[i];
						  MainMenuItemControl c = new MainMenuItemControl(item, itemSize);
						  list.Insert(index, c);
						  c.SubList = new MainMenuSubList();
						  subLists.Insert(index, c.SubList);
						  PopulateList(c.Item, c.SubList.List);
						  c.SubList.List.MoveItems(false);
						  c.SubList.SelectionImage.Bounds = c.SubList.List.Selection;

						  // Keeps the same entry selected after the insert; for example, with
						  // selection 2 and an insert at 1 the selection becomes 3.
						  if (list.SelectedIndex >= index)
							  list.SelectedIndex++;
					}
					else
					{
						// A type that is already shown has its sub-list refilled and animated to
						// its new positions.
						PopulateList(list.Get<MainMenuItemControl>(index).Item, list.Get<MainMenuItemControl>(index).SubList.List);
						list.Get<MainMenuItemControl>(index).SubList.List.MoveItems(true);
						list.Get<MainMenuItemControl>(index).SubList.SelectionImage.Destination = list.Get<MainMenuItemControl>(index).SubList.List.Selection.Location;
					}
					
					index++;
				}
				else if (list.Get<MainMenuItemControl>(index).Item.Type == typeItems[i].Type)
				{
					subLists.Remove(list.Get<MainMenuItemControl>(index).SubList);

					// Uses > rather than >=, so when the removed entry itself was selected the
					// index stays and the following entry takes the selection.
					if (list.SelectedIndex > index)
						list.SelectedIndex--;

					list.RemoveAt(index);
				}
			}

			list.MoveItems(true);
			// OldIndex -1 skips the fade-out branch of the handler, and Animate true fades the
			// current selection in.
			list_SelectedIndexChanged(this, new SelectionEventArgs(-1, true));
		}

		

		/// <summary>
		/// Restarts the trip trigger and hides the title until it fires. OldIndex is range-checked
		/// because UpdateLists passes -1 and entries may have been removed. The old entry's child 1
		/// goes back to half alpha and child 0 to zero.
		/// </summary>
		private void list_SelectedIndexChanged(object sender, SelectionEventArgs e)
		{
			selectionTrigger.Trigger();
			titleLabel.Fade(0, 10);

			if(e.OldIndex >= 0 && e.OldIndex < list.Count)
			{
				var oldControl = list.Get<MainMenuItemControl>(e.OldIndex);
				list.Get<HUDContainerSimple>(e.OldIndex)[1].Fade(127, 6);
				list.Get<HUDContainerSimple>(e.OldIndex)[0].Fade(0, 6);
				oldControl.SubList.Fade(0, 10);
			}

			if (e.Animate)
			{
				list.GetSelectedControl<HUDContainerSimple>()[0].Fade(255, 6);
				list.GetSelectedControl<HUDContainerSimple>()[1].Fade(255, 6);
			}
			else
			{
				list.GetSelectedControl<HUDContainerSimple>()[0].Alpha = 255;
				list.GetSelectedControl<HUDContainerSimple>()[1].Alpha = 255;
			}
		}

		#region Trip Trigger
		/// <summary>
		/// Also called directly with null arguments from ResizeMove, MediaChanged and Activate. The
		/// title label starts under the item's current position and moves to the selection
		/// rectangle, 10 pixels above its lower edge.
		/// </summary>
		private void selectionTrigger_TimeOut(object sender, EventArgs e)
		{
			MainMenuItemControl itemControl = list.GetSelectedControl<MainMenuItemControl>();
			titleLabel.Text = itemControl.Item.Name;
			titleLabel.Location = itemControl.Location + list.AbsoluteBounds.Location +
										   new PointS(0, list.Selection.Size.Height - 10);
			titleLabel.Destination = list.Selection.Location + list.AbsoluteBounds.Location  +
									new PointS(0, list.Selection.Size.Height - 10);
			// The title fades in only while this page is current, so a timeout after navigating
			// away does not show it.
			if (SharpMedia.CurrentPage == this)
				titleLabel.Fade(255, 7);

			subLists.Bounds = new RectangleS(0, titleLabel.AbsoluteBounds.Bottom, Size.Width,
											 Size.Height - titleLabel.AbsoluteBounds.Bottom);

			itemControl.SubList.Fade(255, 7);
			// The sub-list slides from the item's X to the selection's X and fills the width to
			// the right of that point.
			itemControl.SubList.Location = new PointS(itemControl.AbsoluteBounds.X, 0);
			itemControl.SubList.Destination = new PointS(list.Selection.Location.X, 0);
			itemControl.SubList.Size = new SizeS(subLists.Bounds.Width - itemControl.SubList.Destination.X,
												 subLists.Size.Height);
		}
		#endregion

		public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
		{
			base.ResizeMove(oldRect, newRect);
			// The null check covers calls that come before InitializeComponents has created the
			// controls.
			if (titleLabel != null)
				selectionTrigger_TimeOut(this, null);
		}

		#region Overrides
		protected override void MediaChanged(TestData obj)
		{
			// The list rebuild runs between Engine.Wait and Engine.Resume; the layout is redone
			// once the rebuild is done.
			SharpMedia.Engine.Wait();
			UpdateLists();
			SharpMedia.Engine.Resume();
			selectionTrigger_TimeOut(this, null);
		}

		public override void Update(TimeSpan ts)
		{
			base.Update(ts);
			selectionTrigger.Update(ts);
			// 24-hour clock, such as 21:05, refreshed on every update.
			clock.Text = DateTime.Now.ToString("HH:mm");
		}

		public override void Command(HUDCommands command, object tag)
		{
			object selected = null;
			switch (command)
			{
				case HUDCommands.Exit: // Shutdown
					SharpMedia.Engine.Close();
					break;
				case HUDCommands.Up: // Previews Option
				case HUDCommands.Down: // Next Option
					// Moves within the selected entry's sub-list; the top-level selection is
					// unchanged.
					HUDMoveList itemList = (list.GetSelectedControl<MainMenuItemControl>()).SubList.List;
					if (command == HUDCommands.Up)
						itemList.SelectedIndex--;
					else
						itemList.SelectedIndex++;
					break;
				case HUDCommands.Left: // Scroll Up
					if (list.Count == 0) return;
					list.SelectedIndex -= 1;
					break;
				case HUDCommands.Right: // Scroll Down
					if (list.Count == 0) return;
					list.SelectedIndex += 1;
					break;

				case HUDCommands.Settings: // Settings
					SharpMedia.Navigate(new HarddiskConfigPage(this));
					break;

				case HUDCommands.Select: // Ok
					// Every case of the inner switch ends at the Resume below, including the early
					// break in the DVD case.
					SharpMedia.Engine.Wait();
					MainMenuItemControl itemControl = list.GetSelectedControl<MainMenuItemControl>();
					switch (itemControl.Item.Action)
					{
						case MainMenuItem.MenuAction.ListType:
							// Nothing happens for a type entry unless SharpMedia.CanUseDatabase is
							// true.
							if (SharpMedia.CanUseDatabase)
							{
								selected = itemControl.SubList.List.SelectedControl.Tag;
								TypeSelected(list.Selection, itemControl.Item.Image, itemControl.Item.Name);
								// The "All ..." entry made by ListTVShows has no Tag, so a null
								// Tag opens the grid of all titles of that type.
								if (selected == null)
								{
									GridTitleSelectionPage titlePage = new GridTitleSelectionPage(this, itemControl.Item.Type);
									SharpMedia.Navigate(titlePage);
								}
								else
								{
									var title = (TestData.TitlesRow) selected;
									// A title with episodes opens the episode page at the earliest
									// unwatched episode, passing the on-screen bounds and size of
									// the selected item's image. A title without episodes opens
									// the movie info page.
									if (title.GetEpisodesRows().Count() > 0)
									{
										var episode = Util.SelectEarliestUnwatchedEpisode(title);
										var selectedControl = itemControl.SubList.List.GetSelectedControl<HUDContainerSimple>()
											.Get<HUDImage>(1);
										var selectedImage = selectedControl;
										EpisodeSelectionPage episodePage =
											new EpisodeSelectionPage(this, title,
																	 selectedImage.AbsoluteBounds,
																	 itemControl.SubList.List.GetSelectedControl<HUDContainerSimple>()
																			 .Get<HUDImage>(1).ImageSize.Size, episode);

										SharpMedia.Navigate(episodePage);
									}
									else
									{
										MovieInfoPage movieInfo = new MovieInfoPage(this, (TestData.TitlesRow) selected);
										SharpMedia.Navigate(movieInfo);
									}
								}
							}
							break;

						case MainMenuItem.MenuAction.FileBrowser:
							{
								// The Tag is a quick-link directory or a drive root, set in
								// PopulateList.
								selected = itemControl.SubList.List.SelectedControl.Tag;
								TypeSelected(list.Selection, itemControl.Item.Image, itemControl.Item.Name);
								if (selected == null)
								{
									FileBrowserPage filePage = new FileBrowserPage(this);
									SharpMedia.Navigate(filePage);
								}
								else
								{
									FileBrowserPage filePage = new FileBrowserPage(this, (string) selected);
									SharpMedia.Navigate(filePage);
								}
							}
							break;
						case MainMenuItem.MenuAction.TvDevice:
							{
								// The Tag is the TvSettings built for the device in PopulateList.
								LiveTVPage liveTV = new LiveTVPage(this, RectangleS.Empty, (Velravan.DShowPlayer.TvSettings) itemControl.SubList.List.SelectedControl.Tag);
								SharpMedia.Navigate(liveTV);
							}
							break;

						case MainMenuItem.MenuAction.DVDs:
							{
								selected = itemControl.SubList.List.SelectedControl.Tag;
								// The "No DVDs Inserted" placeholder has no Tag, so selecting it
								// does nothing.
								if (selected != null)
								{

									string data = (string) selected;
									var drive = new System.IO.DriveInfo(data);
									// A disc taken out since the list was made has no label to
									// read, and nothing is played.
									if (!drive.IsReady)
										break;
									VideoList videoList = new VideoList();
									videoList.Add(new VideoSource(drive.VolumeLabel, data));
									PlayerPage playerPage = new PlayerPage(this, videoList);
									SharpMedia.Navigate(playerPage);
								}
							}
							break;
					}

					SharpMedia.Engine.Resume();
					break;
				default:
					// Commands not handled here are passed on to the parent page, when there is
					// one.
					if(parent != null)
						parent.Command(command, tag);
					break;
			}
		}

		public override void Deactivate()
		{
			listContainer.Fade(0, 6);
			titleLabel.Fade(0, 6);
			subLists.Fade(0, 6);
			clock.Fade(0, 6);
			base.Deactivate();
		}

		public override void Activate()
		{
			listContainer.Fade(255, 6);
			titleLabel.Fade(255, 6);
			subLists.Fade(255, 6);
			clock.Fade(255, 6);
			// The type badge is hidden at once, without a fade, on every return to this page.
			HideTypeSelection();
			SharpMedia.Engine.Wait();
			// The lists are rebuilt only when SharpMedia.UpdateLock is clear, checked while
			// holding UpdateLockObject.
			lock (SharpMedia.UpdateLockObject)
			{
				if (!SharpMedia.UpdateLock)
				{
					UpdateLists();
				}
			}
			selectionTrigger_TimeOut(this, null);
			SharpMedia.Engine.Resume();
			base.Activate();
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Fills one sub-list for a top-level entry according to its action. Every branch except
		/// ListType clears the list first; ListTVShows does its own clearing.
		/// </summary>
		private void PopulateList(MainMenuItem menuItam, HUDMoveList list)
		{
			switch (menuItam.Action)
			{
				case MainMenuItem.MenuAction.ListType:
					ListTVShows(list, menuItam.Type, "All " + menuItam.Name);
					break;

				case MainMenuItem.MenuAction.FileBrowser:
					{
						list.Clear();
						// Quick links come first, each tagged with its directory.
						foreach (var q in SharpMedia.Settings.QuickLinks)
						{
							HUDControl item = new MainMenuSubListItem((HUDCenterList)this.list, list.ItemSize, q.Image, q.Title, q.Subtitle);
							item.OnMouseUp += item_OnMouseUp;
							item.Tag = q.Directory;
							list.Add(item);
						}

						var drives = System.IO.DriveInfo.GetDrives();
						foreach (var d in drives)
						{
							// A network drive is skipped when the online check, given a timeout
							// argument of 1000, fails. Drives that are not ready are skipped too.
							if (d.DriveType == System.IO.DriveType.Network && !Velravan.Utilities.Net.NetworkDrive.IsNetworkDriveOnline(d.RootDirectory.FullName, 1000)) continue;
							if (d.IsReady)
							{
								string image = "harddisk.png";
								// Fixed and network drives keep the hard-disk image; only CD-ROM
								// drives get their own.
								switch (d.DriveType)
								{
									case System.IO.DriveType.Fixed: break;
									case System.IO.DriveType.CDRom: image = "CDROM.png"; break;
									case System.IO.DriveType.Network: image = "harddisk.png"; break;
								}
								HUDControl item = new MainMenuSubListItem((HUDCenterList)this.list, list.ItemSize, image, d.Name, d.VolumeLabel);
								item.OnMouseUp += item_OnMouseUp;
								item.Tag = d.RootDirectory.FullName;
								list.Add(item);
							}
						}
					}
					break;

				case MainMenuItem.MenuAction.TvDevice:
					list.Clear();
					// One entry a capture device, with the tuner settings kept for it in the data
					// folder (data/<device name>.xml) when there are any.
					foreach (var device in Velravan.DShowPlayer.TVPlayer.CaptureDevices)
					{
						string file = System.IO.Path.Combine(SharpMedia.DataDirectory, device.Name + ".xml");
						// Settings saved for the device are loaded when their file exists,
						// otherwise defaults are used; the device and availability are set on
						// either one.
						var tuner = System.IO.File.Exists(file) ? Velravan.Utilities.XmlSettings.loadXml<Velravan.DShowPlayer.TvSettings>(file) : new Velravan.DShowPlayer.TvSettings();
						tuner.Device = device;
						tuner.Available = true;
						HUDControl item = new MainMenuSubListItem((HUDCenterList)this.list, list.ItemSize, "pb_livetv_chanbutton64.png", device.Name, tuner.Channels.Count + " channels");
						item.OnMouseUp += item_OnMouseUp;
						item.Tag = tuner;
						list.Add(item);
					}
					break;

				case MainMenuItem.MenuAction.DVDs:
					{
						list.Clear();
						var dvds = Util.AvailableDVDs();
						if (dvds.Length == 0)
						{
							// The placeholder has no Tag and no mouse handler.
							list.Add(new MainMenuSubListItem((HUDCenterList)this.list, list.ItemSize, "no.png", "No DVDs Inserted", ""));
						}
						else
						{
							for (int i = 0; i < dvds.Length; i++)
							{
								var drive = new System.IO.DriveInfo(dvds[i]);
								HUDControl item = new MainMenuSubListItem((HUDCenterList)this.list, list.ItemSize, "CDROM.png", drive.Name + " " + drive.VolumeLabel, "");
								item.OnMouseUp += item_OnMouseUp;
								item.Tag = dvds[i];
								list.Add(item);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// A left-button release selects the clicked entry on the first click and acts on it on a
		/// second click, like Ok.
		/// </summary>
		private void item_OnMouseUp(object sender, HUDControl.MouseEventArgs e)
		{
			if (e.Button == HUDControl.MouseButtons.Left)
			{
				HUDContainerSimple item = (HUDContainerSimple) sender;
				HUDMoveList hList = (HUDMoveList) item.Parent;
				// The clicked sub-list's index within subLists must equal the top-level selection,
				// so clicks on a sub-list of an unselected entry are ignored.
				int containerIndex = ((HUDContainerSimple)hList.Parent.Parent).IndexOf(hList.Parent);
				if (containerIndex != list.SelectedIndex) return;
				
				int index = hList.IndexOf(item);
				if (index > -1)
				{
					// A second click on the already-selected entry acts like Ok; a first click
					// only selects it.
					if (hList.SelectedIndex == index)
					{
						Command(HUDCommands.Select, null);
					}
					else
					{
						hList.SelectedIndex = index;
					}
				}
			}
		}

		private void ListMovies(HUDMoveList list, string type, string allText)
		{
			int selectIndex = 0;
			// The previous selection is read before Clear so it can be selected again after the
			// refill; the "All" entry has a null Tag.
			TestData.TitlesRow selected = list.SelectedControl == null ? null : (TestData.TitlesRow)list.SelectedControl.Tag;

			list.Clear();
			HUDControl item = new MainMenuSubListItem((HUDCenterList)this.list, list.ItemSize, "folder.png", allText, "");
			item.OnMouseUp += item_OnMouseUp;
			list.Add(item);
			// Lists titles of the type that are not offline, newest DateAdded first, then newest
			// LastModified.
			var lst = from t in SharpMedia.Database.Data.Titles
					  where
						  t.Type == type && !Util.IsTitleOffline(t)
					  orderby
						  t.GetFilesRows().Max(f => f.DateAdded) descending,
						  t.GetFilesRows().Max(f => f.LastModified) descending
					  select t;
			foreach (var title in lst)
			{
				string image = SharpMedia.ImageCache.TryGetImagePath(title, "film.png");
				// The age in whole days, truncated; 30 hours gives 1.25, shown as "Yesterday".
				// Less than a day in the future truncates to 0 ("Today"), and a full day or more
				// in the future leaves the text empty.
				int days = (int)DateTime.Now.Subtract(DateTime.FromFileTime(title.GetFilesRows().Max(f => f.DateAdded))).TotalDays;
				string added = "";
				if (days > -1)
				{
					if (days == 0)
						added = "Today";
					else if (days == 1)
						added = "Yesterday";
					else
						added = days + " days ago";
				}

				item = new MainMenuSubListItem((HUDCenterList)this.list, list.ItemSize, image, title.Name, added);
				item.OnMouseUp += item_OnMouseUp;
				item.Tag = title;
				list.Add(item);
				// Here the earlier selection is matched by reference; ListTVShows matches by Id.
				if (selected != null && selected == title)
				{
					selectIndex = list.Count - 1;
				}
			}
			list.SelectedIndex = selectIndex;
			list.MoveItems(false);
		}

		private void ListTVShows(HUDMoveList list, string type, string allText)
		{
			// The previous selection is read before Clear so it can be selected again; the "All"
			// entry has a null Tag.
			TestData.TitlesRow selected = list.SelectedControl == null ? null : (TestData.TitlesRow) list.SelectedControl.Tag;
			int selectIndex = 0;
			list.Clear();
			var allItem = new MainMenuSubListItem((HUDCenterList) this.list, list.ItemSize, "folder.png", allText, "");
			allItem.OnMouseUp += item_OnMouseUp;
			list.Add(allItem);

			var watchedTitles = from t in SharpMedia.Database.Data.Titles
								where
									t.Type == type &&
									t.GetEpisodesRows().
										Where(
											e => (e.Watched != 1 && e.GetEpisodeFilesRows().Where(ef => SharpMedia.Volumes.IsOnline(ef.FilesRowParent.Volume)).Count() > 0)).
										Count() > 0
								orderby t.GetFilesRows().Max(f=> f.DateAdded) descending, t.GetFilesRows().Max(f=> f.LastModified) descending
								select t;
			// Keeps titles of the type that have at least one online file which either belongs to
			// no episode or belongs to an episode with Watched == 0. They are ordered newest added
			// first.
			var lst = (from t in SharpMedia.Database.Data.Titles
					   where
							t.Type == type &&
							t.GetFilesRows().Where(f =>
													SharpMedia.Volumes.IsOnline(f.Volume) &&
													(f.GetEpisodeFilesRows().Count() == 0 ||
													f.GetEpisodeFilesRows().Any(e => e.EpisodesRow.Watched == 0))).Count() > 0
					   orderby t.GetFilesRows().Max(f => f.DateAdded) descending, t.GetFilesRows().Max(f => f.LastModified) descending
					   select t);

			foreach (var title in lst)
			{
				int days = (int)DateTime.Now.Subtract(DateTime.FromFileTime(title.GetFilesRows().Max(f => f.DateAdded))).TotalDays;
				string added = "";
				if (days > -1)
				{
					if (days == 0)
						added = "Today";
					else if (days == 1)
						added = "Yesterday";
					else
						added = days + " days ago";
				}

				var item = new MainMenuSubListItem((HUDCenterList) this.list, list.ItemSize,
											  SharpMedia.ImageCache.TryGetImagePath(title, "film.png"),
											  title.Name, added);
				item.OnMouseUp += item_OnMouseUp;
				item.Tag = title;
				list.Add(item);
				// The earlier selection is matched by Id; if it is gone, the "All" entry at index
				// 0 is selected.
				if(selected != null && selected.Id == title.Id)
				{
					selectIndex = list.Count - 1;
				}
			}
			list.SelectedIndex = selectIndex;
			list.MoveItems(false);
		}

		/// <summary>
		/// Starts the badge over the top-level selection, in absolute coordinates, and moves it to
		/// (10,10) as a 392×64 bar holding a 64×64 image. The label text comes from the selected
		/// entry and fades in when the movement stops.
		/// </summary>
		private void TypeSelected(RectangleS selectionBounds, string image, string text)
		{
			typeSelection.File			= image;
			typeContainer.Bounds		= list.Selection + list.AbsoluteBounds.Location;
			typeSelection.Size			= typeContainer.Size;

			typeContainer.MovementSpeed = 10;
			typeContainer.Destination	= new PointS(10, 10);
			typeContainer.DestinationSize = new PointS(392, 64);
			typeSelection.DestinationSize = new PointS(64, 64);
			typeContainer.Fade(255, 6);
			typeLabel.Text = list.GetSelectedControl<MainMenuItemControl>().Item.Name;
		}

		private void HideTypeSelection()
		{
			// Alpha is set directly, not faded, so the badge disappears at once.
			typeLabel.Alpha = 0;
			typeContainer.Alpha = 0;
		}
		#endregion
	}
}
