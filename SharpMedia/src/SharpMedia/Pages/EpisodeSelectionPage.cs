/*
 * Shows one title's episodes and loose files as a grid of columns, with one column per season plus
 * an "Extras" column for files linked to no episode, and starts playback of the chosen item.
 * InitializeComponents builds the fixed controls, then ListEpisodes fills `list` with columns of
 * EpisodeItem and `seasonList` with one heading per column, in the same order. UpdateSelection
 * runs after every move and on every frame. It keeps all columns on the same row and scroll offset
 * as `vScroller.List`, the longest column, and moves the page highlight. Commands move through the
 * grid, cycle the three filter flags, toggle volume labels, mark episodes watched and build a
 * VideoList for PlayerPage. The filter flags, the pad widths maxSeason and maxEpisode, and
 * lastWatched (used to spot a quick second press) are state shared by the listing and command
 * code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velravan.SimpleHUD;
using Velravan.Media;
using Velravan.WebScraper;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
    class EpisodeSelectionPage : MediaPage
    {
        /// <summary>
        /// One 64-pixel row in a column. It is built either from an episode row (HasEpisode is
        /// true) or from a file row with no linked episode, and shows a title line, a number line,
        /// a volumes line, a disk icon and a watched tick.
        /// </summary>
        class EpisodeItem : HUDContainerSimple
        {

            bool offline;
            /// <summary>
            /// The setter uses `icon`, so it only works after InitializeControls has run. An
            /// episode with no linked files always shows no.png in white. Any other item shows
            /// harddisk.png, tinted red when offline and white when online.
            /// </summary>
            public bool Offline
            {
                get
                {
                    return offline;
                }
                set
                {
                    offline = value;
                    if (HasEpisode)
                    {
                        if (Episode.GetEpisodeFilesRows().Count() > 0)
                        {
                            icon.File = "harddisk.png";
                            icon.Color = offline ? ColorS.Red : ColorS.White;
                        }
                        else
                        {
                            icon.File = "no.png";
                            icon.Color = ColorS.White;
                        }
                    }
                    else
                    {
                        icon.File = "harddisk.png";
                        icon.Color = offline ? ColorS.Red : ColorS.White;
                    }
                }
            }

            bool disks;
            /// <summary>
            /// The setter reads `offline`, so Offline must be set first, as both constructors do.
            /// </summary>
            public bool ShowVolumes
            {
                get
                {
                    return disks;
                }
                set
                {
                    disks = value;
                    if (HasEpisode)
                    {
                        // && binds tighter than ||, so this reads (offline && has files) || disks.
                        // Example: offline, volumes not requested, two linked files gives 255, so
                        // an offline episode always shows where its files live. An episode without
                        // files shows its empty label only on request.
                        volumesLabel.Fade((byte)((offline && Episode.GetEpisodeFilesRows().Count() > 0 || disks) ? 255 : 0), 6f);
                    }
                    else
                    {
                        // A loose file always has a volume, so it shows the label whenever it is
                        // offline or volumes are requested.
                        volumesLabel.Fade((byte)((offline || disks) ? 255 : 0), 6f);
                    }
                }
            }

            bool watched;
            public bool Watched
            {
                get
                {
                    return watched;
                }
                set
                {
                    watched = value;
                    // The constructor writes the field directly instead, because watchedIcon does
                    // not exist yet at that point.
                    watchedIcon.Fade(watched ? (byte)255 : (byte)0, 6f);
                }
            }

            public TestData.EpisodesRow Episode { get; set; }
            public TestData.FilesRow File { get; set; }

            public bool HasEpisode
            {
                get { return Episode != null; }
            }

            bool selected;
            SizeS itemSize;
            HUDLabel titleLabel, numberLabel, volumesLabel;
            HUDImage icon;
            HUDImage selection;
            HUDImage watchedIcon;

            /// <summary>
            /// Pad widths for the season and episode numbers, passed in by the page so that every
            /// row in the title lines up.
            /// </summary>
            int maxSeason, maxEpisode;

            /// <summary>
            /// Item for a file with no linked episode. File must be set before InitializeControls,
            /// which reads File.Path and File.Volume for the labels.
            /// </summary>
            public EpisodeItem(SizeS itemSize, bool selected, bool disks, TestData.FilesRow file)
            {
                this.selected = selected;
                this.itemSize = itemSize;
                this.File = file;
                InitializeControls();
                this.Offline = !SharpMedia.Volumes.IsOnline(file.Volume);
                this.ShowVolumes = disks;
            }

            /// <summary>
            /// Item for an episode row. Pad widths and `watched` are stored before
            /// InitializeControls because it reads them.
            /// </summary>
            public EpisodeItem(SizeS itemSize, bool selected, bool disks, TestData.EpisodesRow episode, int maxSeason, int maxEpisode)
            {
                this.selected = selected;
                this.itemSize = itemSize;
                this.Episode = episode;
                this.maxEpisode = maxEpisode;
                this.maxSeason = maxSeason;

                this.watched = episode.Watched == 1;

                InitializeControls();
                // Offline and ShowVolumes come after InitializeControls because their setters use
                // `icon` and `volumesLabel`, and ShowVolumes comes last because it reads
                // `offline`.
                this.Offline = Util.IsEpisodeOffline(episode);
                this.ShowVolumes = disks;
            }

            void InitializeControls()
            {
                string titleText, numberText;
                string volumesText = "";
                if(!HasEpisode)
                {
                    titleText = "Unknown Title";
                    // A loose file shows its file name where an episode shows its number, and its
                    // single volume on the volumes line.
                    numberText = Path.GetFileName(File.Path);
                    volumesText = File.Volume;
                }
                else
                {
                    if (Episode.Season == 0)
                    {
                        // Season 0 is shown without a season. Example: episode 7 with maxEpisode 2
                        // gives "Episode 07".
                        numberText = String.Format("Episode {0}", Episode.Episode.ToString().PadLeft(maxEpisode, '0'));
                    }
                    else
                    {
                        // Season is padded with spaces and episode with zeros. Example: season 3,
                        // episode 7, maxSeason 2, maxEpisode 2 gives " 3x07".
                        numberText = String.Format("{0}x{1}", Episode.Season.ToString().PadLeft(maxSeason, ' '), Episode.Episode.ToString().PadLeft(maxEpisode, '0'));
                    }

                    if (String.IsNullOrEmpty(Episode.Name))
                    {
                        titleText = "Unknown Title";
                    }
                    else
                    {
                        titleText = Episode.Name;
                    }

                    // volumesText stays empty for an episode with no linked files.
                    if (Episode.GetEpisodeFilesRows().Count() > 0)
                    {
                        volumesText = String.Join(", ", Util.GetEpisodeVolumes(Episode));
                    }
                }

                this.Size = itemSize;

                selection = new HUDImage("selection.png");
                selection.MovementSpeed = 8;
                selection.Size = new SizeS(400, 64);
                // Only the starting alpha; Update then fades this per-item highlight toward the
                // hover state on every frame.
                selection.Alpha = selected ? 255 : 0;
                Add(selection);

                titleLabel = new HUDLabel(titleText, "tahoma20b");
                // Text starts 66 pixels in, just right of the 64-pixel icon drawn at the item's
                // left edge.
                titleLabel.Bounds = new RectangleS(66, 7, itemSize.Width - 66, 22);
                titleLabel.Alignment = Alignment.MiddleLeft;
                titleLabel.WordBreak = false;
                titleLabel.CharacterOffset = new PointS(0, -2);
                Add(titleLabel);

                numberLabel = new HUDLabel(numberText, "tahoma23b");
                numberLabel.Bounds = new RectangleS(70, 29, itemSize.Width - 70, 23);
                numberLabel.Alignment = Alignment.MiddleLeft;
                numberLabel.WordBreak = false;
                numberLabel.CharacterOffset = new PointS(0, -5);
                Add(numberLabel);

                volumesLabel = new HUDLabel(volumesText, "tahoma12b");
                volumesLabel.Bounds = new RectangleS(66, 48, itemSize.Width - 70, 15);
                volumesLabel.Alignment = Alignment.MiddleLeft;
                volumesLabel.WordBreak = false;
                volumesLabel.CharacterOffset = new PointS(0, -5);
                // Starts hidden; the ShowVolumes setter called by the constructor decides whether
                // it fades in.
                volumesLabel.Alpha = 0;
                Add(volumesLabel);

                icon = new HUDImage("harddisk.png");
                icon.Size = new SizeS(64, 64);
                icon.FadeOnLoad = false;
                Add(icon);

                watchedIcon = new HUDImage("yes.png");
                // The tick sits in the lower-right quarter of the 64x64 disk icon.
                watchedIcon.Location = new SizeS(32, 32);
                watchedIcon.Size = new SizeS(32, 32);
                watchedIcon.Alpha = watched ? 255 : 0;
                Add(watchedIcon);
            }

            /// <summary>
            /// Hover highlight: each frame it fades toward 200 while a visible cursor is over the
            /// item and toward 0 otherwise. This is separate from the page-level `selection` image
            /// that marks the keyboard selection.
            /// </summary>
            public override void Update(TimeSpan ts)
            {
                base.Update(ts);

                if (!SharpMedia.Engine.IsCursorHidden && IsMouseOver)
                {
                    selection.Fade(200, 6);
                }
                else
                {
                    selection.Fade(0, 6);
                }
            }
        }

        TestData.TitlesRow title;

        HUDLabel show, genres, summary, unavailable, offline, watched;
        HUDImage unavailableIcon, offlineIcon, watchedIcon;
        ScraperIcon scraperImage;

        /// <summary>
        /// `list` holds one HUDMoveList column per group, and `seasonList` holds one heading per
        /// column. They are filled in the same order, so index i in one matches index i in the
        /// other, and UpdateSelection copies list's indices onto seasonList.
        /// </summary>
        HUDMoveList list, seasonList;
        /// <summary>
        /// Page-level highlight that UpdateSelection moves onto the selected cell.
        /// </summary>
        HUDImage selection;
        HUDContainerSimple imageContainer = new HUDContainerSimple();
        HUDImage titleImage;
        /// <summary>
        /// The scroller whose List is the longest column (set at the end of ListEpisodes). That
        /// list's selected and start indices are the reference row that every column copies.
        /// </summary>
        HUDListScroller vScroller;

        ScraperResult scrapedInfo;
        PlayerPage playerPage;

        /// <summary>
        /// Filter flags that ListEpisodes applies and the ChangeState command cycles; showDisks is
        /// pushed into each item's ShowVolumes.
        /// </summary>
        bool showOffline = true;
        bool showUnavailable = true;
        bool showWatched = true;
        bool showDisks = false;

        /// <summary>
        /// Time of the last single watched toggle. SetWatched treats a press within 500 ms of it as
        /// a request to mark every earlier episode. MinValue means no recent toggle.
        /// </summary>
        DateTime lastWatched = DateTime.MinValue;

        int maxEpisode;
        int maxSeason;

        /// <summary>
        /// Both constructors share InitializeComponents; this one passes no episode, so the initial
        /// selection stays where UpdateSelection leaves it.
        /// </summary>
        public EpisodeSelectionPage(MediaPage parent, TestData.TitlesRow title, RectangleS imagePos, SizeS imageSize)
            : base(parent)
        {
            this.title = title;
            InitializeComponents(imagePos, imageSize, null);
        }

        public EpisodeSelectionPage(MediaPage parent, TestData.TitlesRow title, RectangleS imagePos, SizeS imageSize, TestData.EpisodesRow selectedEpisode)
            : base(parent)
        {
            this.title = title;
            InitializeComponents(imagePos, imageSize, selectedEpisode);
        }

        /// <summary>
        /// ResizeConstrained gives the area the picture really covers inside titleImage's box, so
        /// the 42-pixel scraper icon is placed on the picture's bottom-right corner rather than on
        /// empty margin. The MovementStopped handler repeats this once the image has moved.
        /// </summary>
        void image_ImageSizeChanged(object sender, EventArgs e)
        {
            RectangleS size = HUDImage.ResizeConstrained(true, titleImage.ImageSize.Size, titleImage.Size);
            scraperImage.Bounds = new RectangleS(titleImage.Bounds.Left + size.Right - 42, titleImage.Bounds.Top + size.Bottom - 42, 42, 42);
        }

        void InitializeComponents(RectangleS imagePos, SizeS imageSize, TestData.EpisodesRow selectedEpisode)
        {
            if (imageSize == SizeS.Empty)
            {
                imageSize = new SizeS(1, 1);
            }

            selection = new HUDImage("selection.png");
            selection.MovementSpeed = 8;
            selection.Size = new SizeS(400, 64);
            Add(selection);

            list = new HUDMoveList(new SizeS(400, 64), true);
            list.Bounds = new RectangleS(25, 200, Size.Width - 25, Size.Height - 200);
            list.Anchor = Anchor.All;
            Add(list);

            seasonList = new HUDMoveList(new SizeS(400, 64), true);
            // The 25-pixel strip directly above `list`, with the same left edge and width, so each
            // heading sits over its column.
            seasonList.Bounds = new RectangleS(list.Bounds.Left, list.Bounds.Top - 25, list.Size.Width, 25);
            seasonList.Anchor = Anchor.Left | Anchor.Top | Anchor.Right;
            Add(seasonList);

            // Horizontal scroller for the columns, placed along the bottom edge of the page.
            HUDListScroller hScroller = new HUDListScroller(list);
            hScroller.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            hScroller.Size = new SizeS(list.Size.Width - 25, 25);
            hScroller.Location = new PointS(list.Bounds.Left, Size.Height - 25);
            vScroller = hScroller;
            Add(vScroller);

            // Starts with an empty placeholder list; ListEpisodes replaces it with the longest
            // column.
            vScroller = new HUDListScroller(new HUDMoveList(SizeS.Empty, false));
            vScroller.Anchor = Anchor.Top | Anchor.Bottom | Anchor.Right;
            vScroller.Size = new SizeS(25, list.Size.Height - 25);
            vScroller.Location = new PointS(Size.Width - 25, list.Bounds.Top);
            Add(vScroller);

            // film.png is the fallback image name passed when the cache has no image for the
            // title.
            string imagePath = SharpMedia.ImageCache.TryGetImagePath(title, "film.png");

            imageContainer.Bounds = imagePos;
            imageContainer.Destination = new PointS(250, 10);
            // The image animates from imagePos to a box 160 pixels high at (250, 10), with a width
            // scaled by the imageSize aspect ratio.
            imageContainer.DestinationSize = new PointS(160 / imageSize.Height * imageSize.Width, 160);
            // Text labels start transparent and fade in only once the image has finished moving.
            // genres is null when no scraped genres exist, hence the check.
            imageContainer.MovementStopped += delegate(object o, EventArgs ea)
            {
                show.Fade((byte)255, 6f);

                if (genres != null)
                {
                    genres.Fade((byte)255, 6f);
                }

                summary.Fade((byte)255, 6f);

                RectangleS size = HUDImage.ResizeConstrained(true, titleImage.ImageSize.Size, titleImage.Size);
                scraperImage.Bounds = new RectangleS(titleImage.Bounds.Left + size.Right - 42, titleImage.Bounds.Top + size.Bottom - 42, 42, 42);
            };
            imageContainer.MovementSpeed = 8;
            imageContainer.ScaleSpeed = 8;
            Add(imageContainer);

            // titleImage fills the container and grows with it through Anchor.All while the
            // container scales.
            titleImage = new HUDImage(imagePath);
            titleImage.Size = imageContainer.Size;
            titleImage.Anchor = Anchor.All;
            titleImage.ImageSizeChanged += image_ImageSizeChanged;
            imageContainer.Add(titleImage);

            scraperImage = new ScraperIcon(title);
            scraperImage.Bounds = new RectangleS(imageContainer.Bounds.Right - 40, imageContainer.Bounds.Bottom - 40, 32, 32);
            scraperImage.Alpha = 0;
            imageContainer.Add(scraperImage);

            show = new HUDLabel(title.Name, "tahoma38b");
            // The name label starts 15 pixels right of the image's final box and spans the rest of
            // the page width, 40 pixels high.
            show.Bounds = new RectangleS(imageContainer.Destination.X + imageContainer.DestinationSize.X + 15, imageContainer.Destination.Y + 5, Bounds.Width - imageContainer.Destination.X - imageContainer.DestinationSize.X - 15, 40);
            show.Alpha = 0;
            Add(show);

            summary = new HUDLabel(title.Description, "tahoma14b");
            summary.Anchor = Anchor.Left | Anchor.Right | Anchor.Top;
            summary.Alpha = 0;
            Add(summary);

            // With scraped genres, a genres line goes under the name and the scraped summary
            // replaces the title description. Otherwise the description stays and gets a fixed
            // 125-pixel height.
            scrapedInfo = SharpMedia.ScraperCache.GetResult(title);
            if (scrapedInfo != null && scrapedInfo.Genres.Count > 0)
            {
                genres = new HUDLabel(String.Join(", ", scrapedInfo.Genres.ToArray()), "tahoma20b");
                genres.Bounds = new RectangleS(show.Bounds.Left + 5, show.Bounds.Bottom - 5, show.Bounds.Width - 5, 25);
                genres.Alpha = 0;
                Add(genres);

                summary.Text = scrapedInfo.Summary;
                // Height is chosen so the summary ends at the image's bottom edge, Destination.Y
                // plus DestinationSize.Y, which is 10 + 160 = 170.
                summary.Bounds = new RectangleS(show.Bounds.Left, genres.Bounds.Bottom + 1, show.Bounds.Width - 5, (imageContainer.Destination.Y + imageContainer.DestinationSize.Y) - genres.Bounds.Bottom - 1);
            }
            else
            {
                summary.Bounds = new RectangleS(show.Bounds.Left, show.Bounds.Bottom - 5, show.Bounds.Width - 5, 125);
            }

            // Filter labels stack at x = 34, each 16 pixels high with a 5-pixel gap (y = 80, 101,
            // 122). Each has a 16-pixel yes/no icon 20 pixels to its left that mirrors its flag.
            unavailable = new HUDLabel("Show unavailable", "tahoma14b");
            unavailable.Bounds = new RectangleS(34, 80, 170, 16);
            unavailable.Alignment = Alignment.MiddleRight;
            Add(unavailable);

            unavailableIcon = new HUDImage(showUnavailable ? "yes.png" : "no.png");
            unavailableIcon.Bounds = new RectangleS(unavailable.Bounds.Left - 20, unavailable.Bounds.Top, 16, 16);
            Add(unavailableIcon);

            offline = new HUDLabel("Show offline", "tahoma14b");
            offline.Bounds = new RectangleS(unavailable.Bounds.Left, unavailable.Bounds.Bottom + 5, unavailable.Bounds.Width, 16);
            offline.Alignment = Alignment.MiddleRight;
            Add(offline);

            offlineIcon = new HUDImage(showOffline ? "yes.png" : "no.png");
            offlineIcon.Bounds = new RectangleS(offline.Bounds.Left - 20, offline.Bounds.Top, 16, 16);
            Add(offlineIcon);

            watched = new HUDLabel("Show watched", "tahoma14b");
            watched.Bounds = new RectangleS(offline.Bounds.Left, offline.Bounds.Bottom + 5, offline.Bounds.Width, 16);
            watched.Alignment = Alignment.MiddleRight;
            Add(watched);

            watchedIcon = new HUDImage(showWatched ? "yes.png" : "no.png");
            watchedIcon.Bounds = new RectangleS(watched.Bounds.Left - 20, watched.Bounds.Top, 16, 16);
            Add(watchedIcon);

            // While SharpMedia.UpdateLock is set the lists are not filled, so `list` stays empty
            // and the else branch below hides the highlight.
            lock (SharpMedia.UpdateLockObject)
            {
                if (!SharpMedia.UpdateLock)
                {
                    ListEpisodes();
                }
            }

            list.MoveItems(false);

            // With a requested episode, Select moves to that episode or to the nearest visible one
            // before it.
            if (list.Count > 0)
            {
                UpdateSelection(false);
                selection.Fade(255, 6f);

                if (selectedEpisode != null)
                {
                    Select(selectedEpisode, true);
                }
            } else {
                selection.Fade(0, 6f);
            }
        }

        /// <summary>
        /// Rebuilds the page after a data change. A deleted title leaves the page. Otherwise the
        /// texts and image are refreshed, and the selected item and its column's scroll offset are
        /// remembered. After ListEpisodes rebuilds every control, the same episode or file is
        /// selected again by its data row and the offset is restored.
        /// </summary>
        protected override void MediaChanged(TestData changes)
        {
            if (title.RowState == System.Data.DataRowState.Deleted)
            {
                SharpMedia.Back();
                return;
            }

            // Uses the scraper result fetched at construction; it is not fetched again here.
            if (genres != null && scrapedInfo != null && scrapedInfo.Genres.Count > 0)
            {
                genres.Text = String.Join(", ", scrapedInfo.Genres.ToArray());
            }

            summary.Text = title.Description;
            titleImage.File = SharpMedia.ImageCache.TryGetImagePath(title, "film.png");

            EpisodeItem selectedItem = SelectedEpisode();
            HUDMoveList column = null;
            int startIndex = 0;
            if(selectedItem != null)
            {
                // The item's Parent is its column HUDMoveList, whose StartIndex is the scroll
                // offset to restore.
                column = (HUDMoveList)selectedItem.Parent;
                startIndex = column.StartIndex;
            }

            ListEpisodes();
            seasonList.MoveItems(false);
            list.MoveItems(false);

            if(selectedItem != null)
            {
                // selectedItem is a control from before the rebuild, but Select only reads its
                // Episode or File row, so it finds the matching new item.
                Select(selectedItem, false);
                list.GetSelectedControl<HUDMoveList>().SetStartIndex(startIndex, false);
            }

            UpdateSelection(false);
        }

        /// <summary>
        /// Returns null when the column or the row is past the end of the grid.
        /// </summary>
        EpisodeItem GetItem(int column, int row)
        {
            if(column < list.Count && row < list.Get<HUDMoveList>(column).Count)
            {
                return list.Get<HUDMoveList>(column).Get<EpisodeItem>(row);
            }
            return null;
        }

        /// <summary>
        /// Adds a heading and an empty column together so `seasonList` and `list` indices stay
        /// paired.
        /// </summary>
        HUDMoveList AddColumn(string title)
        {
            HUDLabel heading = new HUDLabel(title, "tahoma23b");
            heading.Size = seasonList.ItemSize;
            heading.Alignment = Alignment.BottomLeft;
            heading.WordBreak = false;
            seasonList.Add(heading);

            HUDMoveList col = new HUDMoveList(new SizeS(list.ItemSize.Width, 64), false);
            col.Size = new SizeS(list.ItemSize.Width, list.Bounds.Height);
            col.Anchor = Anchor.Top | Anchor.Left | Anchor.Bottom;
            list.Add(col);

            return col;
        }

        /// <summary>
        /// Rebuilds both lists from scratch. An Extras column comes first when unlinked files
        /// exist, holding only those files and ordered by path. Then comes one column per season in
        /// ascending season order, with episodes in episode order. The filter flags decide which
        /// items are created.
        /// </summary>
        void ListEpisodes()
        {
            list.Clear();
            seasonList.Clear();

            var episodes = from e in title.GetEpisodesRows() orderby e.Season, e.Episode select e;
            // Files linked to an episode appear through that episode's item, so only files with no
            // link go to Extras.
            var files = from f in title.GetFilesRows() where f.GetEpisodeFilesRows().Count() == 0 orderby f.Path select f;

            // When the title has no episodes the pad widths keep their previous values.
            if (episodes.Count() > 0)
            {
                // CountDigits of the largest episode and season numbers gives the pad widths
                // passed to every EpisodeItem.
                maxEpisode = Util.CountDigits(episodes.Max(e => e.Episode));
                maxSeason = Util.CountDigits(episodes.Max(e => e.Season));
            }

            HUDMoveList column = null;
            if (files.Count() > 0)
            {
                HUDLabel heading = new HUDLabel("Extras", "tahoma23b");
                heading.Size = seasonList.ItemSize;
                heading.Alignment = Alignment.BottomLeft;
                heading.WordBreak = false;
                seasonList.Add(heading);

                column = new HUDMoveList(new SizeS(list.ItemSize.Width, 64), false);
                column.Size = new SizeS(list.ItemSize.Width, list.Bounds.Height);
                column.Anchor = Anchor.Top | Anchor.Left | Anchor.Bottom;
                list.Add(column);
            }

            foreach (TestData.FilesRow file in files)
            {
                // Extras are filtered only by the offline flag; the unavailable and watched
                // filters do not apply to loose files.
                bool offline = !SharpMedia.Volumes.IsOnline(file.Volume);

                if (!offline || showOffline)
                {
                    // column is non-null here: this loop only runs when files exist, and then the
                    // Extras column was created above.
                    EpisodeItem item = new EpisodeItem(column.ItemSize, false, showDisks, file);
                    item.OnMouseDown += item_OnMouseUp;
                    column.Add(item);
                }
            }

            // -1 matches no real season, so the first kept episode always opens a new column,
            // season 0 included.
            int season = -1;
            foreach (TestData.EpisodesRow episode in episodes)
            {
                // An episode with no linked files counts as unavailable.
                bool offline = Util.IsEpisodeOffline(episode),
                    unavailable = episode.GetEpisodeFilesRows().Length == 0;

                // An episode must pass all three filters. Example: with showOffline false, an
                // episode that IsEpisodeOffline reports as offline is dropped even when it is
                // unwatched.
                if ((!unavailable || showUnavailable) && (!offline || showOffline) && (episode.Watched != 1 || showWatched))
                {
                    if (episode.Season != season)
                    {
                        season = episode.Season;

                        if (column != null)
                        {
                            // Lays out the finished column before a new one replaces it in
                            // `column`.
                            column.MoveItems(false);
                        }
                        column = new HUDMoveList(new SizeS(list.ItemSize.Width, 64), false);
                        column.Size = new SizeS(list.ItemSize.Width, list.Bounds.Height);
                        column.Anchor = Anchor.Top | Anchor.Left | Anchor.Bottom;
                        list.Add(column);

                        // Season 0 is headed "Episodes"; other seasons are headed "Season N".
                        HUDLabel heading = new HUDLabel(season != 0 ? "Season " + season : "Episodes", "tahoma23b");
                        heading.Size = seasonList.ItemSize;
                        heading.Alignment = Alignment.BottomLeft;
                        heading.WordBreak = false;
                        seasonList.Add(heading);
                    }

                    EpisodeItem item = new EpisodeItem(column.ItemSize, false, showDisks, episode, maxSeason, maxEpisode);
                    item.OnMouseDown += item_OnMouseUp;
                    column.Add(item);
                }
            }

            // The scroller follows the column with the most items; OrderByDescending is stable, so
            // the first such column wins a tie. With no columns FirstOrDefault gives null.
            vScroller.List = (HUDMoveList)list.OrderByDescending(x => ((HUDMoveList)x).Count).FirstOrDefault();
        }

        /// <summary>
        /// A press on an item that is not selected selects it. A press on the already selected item
        /// plays it through the Select command.
        /// </summary>
        void item_OnMouseUp(object sender, HUDControl.MouseEventArgs e)
        {
            EpisodeItem item = (EpisodeItem)sender;
            if (item != SelectedEpisode())
            {
                Select(item, true);
            } else {
                Command(HUDCommands.Select, null);
            }
        }

        /// <summary>
        /// The current cell is the column at list.SelectedIndex and the row at that column's
        /// SelectedIndex. Returns null when there are no columns or the column index is out of
        /// range.
        /// </summary>
        EpisodeItem SelectedEpisode()
        {
            if (list.Count == 0 || list.SelectedIndex < 0)
            {
                return null;
            }
            

            if(list.SelectedIndex < list.Count)
            {
                return (EpisodeItem)((HUDMoveList)list[list.SelectedIndex])[((HUDMoveList)list[list.SelectedIndex]).SelectedIndex];
            }
            else
            {
                return null;
            }
        }

        void Select(EpisodeItem item, bool animate)
        {
            if(item.HasEpisode)
            {
                Select(item.Episode, animate);
            } else {
                Select(item.File, animate);
            }
        }

        /// <summary>
        /// Scans every cell in order and keeps the last episode item whose (season, episode) is at
        /// or before the target. A target hidden by the filters therefore lands on the nearest
        /// earlier visible episode. Example: target 2x05 is hidden and 2x04 is shown, so 2x04 is
        /// picked. If nothing matches, column 0 row 0 is used.
        /// </summary>
        void Select(TestData.EpisodesRow episode, bool animate)
        {
            int colToSelect = 0, rowToSelect = 0;
            for (int i = 0; i < list.Count; i++)
            {
                HUDMoveList col = (HUDMoveList)list[i];
                for (int j = 0; j < col.Count; j++)
                {
                    EpisodeItem item = (EpisodeItem)col[j];
                    if (item.HasEpisode && (item.Episode.Season < episode.Season || (item.Episode.Season == episode.Season && item.Episode.Episode <= episode.Episode)))
                    {
                        colToSelect = i;
                        rowToSelect = j;
                    }
                }
            }

            list.SetSelectedIndex(colToSelect, animate);
            // The row goes to vScroller.List; UpdateSelection then copies it to the selected
            // column and from there to every column.
            vScroller.List.SetSelectedIndex(rowToSelect, animate);
            UpdateSelection(animate);
        }

        /// <summary>
        /// Matches either an episode item linked to the file or the Extras item for it. The last
        /// match in scan order wins, and column 0 row 0 is used when nothing matches.
        /// </summary>
        void Select(TestData.FilesRow file, bool animate)
        {
            int colToSelect = 0, rowToSelect = 0;
            for (int i = 0; i < list.Count; i++)
            {
                HUDMoveList col = (HUDMoveList)list[i];
                for (int j = 0; j < col.Count; j++)
                {
                    EpisodeItem item = (EpisodeItem)col[j];
                    if (item.HasEpisode)
                    {
                        TestData.EpisodeFilesRow[] efs = item.Episode.GetEpisodeFilesRows();
                        TestData.FilesRow fr = efs.Where(f => f.FilesRowParent == file).Select(f => f.FilesRowParent).FirstOrDefault();
                        if (fr != null)
                        {
                            colToSelect = i;
                            rowToSelect = j;
                        }
                    } else if(item.File == file) {
                        colToSelect = i;
                        rowToSelect = j;
                    }
                }
            }

            list.SetSelectedIndex(colToSelect, animate);
            vScroller.List.SetSelectedIndex(rowToSelect, animate);
            UpdateSelection(animate);
        }

        /// <summary>
        /// Keeps the grid consistent: every column gets the selected column's row and start index,
        /// seasonList follows list's indices, and the highlight moves onto the cell. Returns at
        /// once when there are no columns, since every later step indexes into list.
        /// </summary>
        void UpdateSelection(bool animate)
        {
            if (list.Count == 0)
            {
                return;
            }

            HUDMoveList col = (HUDMoveList)list[list.SelectedIndex];
            
            // While the vertical scroller is dragged, its list's indices lead. If the selected
            // column does not take them, the selection steps one column at a time toward the
            // scroller's column until a column does, or until it reaches that column.
            if(vScroller.IsDragging && col != vScroller.List)
            {
                if(col.SelectedIndex != vScroller.List.SelectedIndex || col.StartIndex != vScroller.List.StartIndex)
                {
                    // dir is +1 or -1 toward the scroller's column, so each step of the loop moves
                    // closer to it.
                    int dir = Math.Sign(list.IndexOf(vScroller.List) - list.IndexOf(col));
                    while(col != vScroller.List && (col.StartIndex != vScroller.List.StartIndex || col.SelectedIndex != vScroller.List.SelectedIndex))
                    {
                        col.SetIndices(vScroller.List.StartIndex, vScroller.List.SelectedIndex, true);
                        if (col.SelectedIndex != vScroller.List.SelectedIndex || col.StartIndex != vScroller.List.StartIndex)
                        {
                            list.SelectedIndex += dir;
                            col = (HUDMoveList)list[list.SelectedIndex];
                        }
                    }
                }
            }

            // Outside a drag the row follows vScroller.List, which the Up, Down, PageUp and
            // PageDown commands change.
            if (!vScroller.IsDragging && vScroller.List.SelectedIndex != col.SelectedIndex)
            {
                col.SelectedIndex = vScroller.List.SelectedIndex;
            }

            seasonList.SetIndices(list.StartIndex, list.SelectedIndex, animate);
            foreach (HUDMoveList cols in list)
            {
                cols.SetSelectedIndex(((HUDMoveList)list[list.SelectedIndex]).SelectedIndex, animate);
                cols.SetStartIndex(((HUDMoveList)list[list.SelectedIndex]).StartIndex, animate);
            }
            
            // When animated only Destination changes and the highlight glides there. Otherwise
            // Location is set as well, so it jumps at once.
            if (animate)
            {
                selection.Destination = new PointS(list.Bounds.Left + list.Selection.Left, list.Bounds.Top + list[list.SelectedIndex].Bounds.Top +
                    ((HUDMoveList)list[list.SelectedIndex]).Selection.Top);
            }
            else
            {
                selection.Destination = selection.Location = new PointS(list.Bounds.Left + list.Selection.Left, list.Bounds.Top + list[list.SelectedIndex].Bounds.Top +
                    ((HUDMoveList)list[list.SelectedIndex]).Selection.Top);
            }
        }

        public override void Update(TimeSpan ts)
        {
            base.Update(ts);

            // Re-syncing each frame lets scroller drags and list changes show up without a
            // command.
            if (list != null)
            {
                UpdateSelection(true);
            }
        }

        /// <summary>
        /// Navigation moves the row through vScroller.List and the column through list, moving
        /// seasonList along with it. Each navigation case returns at once when there are no
        /// columns.
        /// </summary>
        public override void Command(Velravan.SimpleHUD.HUDCommands command, object tag)
        {
            EpisodeItem item = SelectedEpisode();

            switch(command)
            {
                case HUDCommands.Up:
                    if (list.Count == 0)
                    {
                        return;
                    }
                    vScroller.List.SelectedIndex--;
                    UpdateSelection(true);
                    return;

                case HUDCommands.Down:
                    if (list.Count == 0)
                    {
                        return;
                    }
                    vScroller.List.SelectedIndex++;
                    UpdateSelection(true);
                    return;

                case HUDCommands.Left:
                    if (list.Count == 0)
                    {
                        return;
                    }
                    list.SelectedIndex--;
                    seasonList.SelectedIndex--;
                    UpdateSelection(true);
                    return;

                case HUDCommands.Right:
                    if (list.Count == 0)
                    {
                        return;
                    }
                    list.SelectedIndex++;
                    seasonList.SelectedIndex++;
                    UpdateSelection(true);
                    return;

                case HUDCommands.PageUp:
                    if (list.Count == 0)
                    {
                        return;
                    }
                    // A page step moves 10 rows; UpdateSelection then spreads the new row to every
                    // column.
                    vScroller.List.SelectedIndex -= 10;
                    UpdateSelection(true);
                    return;

                case HUDCommands.PageDown:
                    if (list.Count == 0)
                    {
                        return;
                    }
                    vScroller.List.SelectedIndex += 10;
                    UpdateSelection(true);
                    return;
                
                // Playback is refused when nothing is selected or the selected item is offline.
                case HUDCommands.Select:
                    if (item == null)
                    {
                        return;
                    }
                    if (item.HasEpisode && Util.IsEpisodeOffline(item.Episode))
                    {
                        return;
                    }
                    if (!item.HasEpisode && !SharpMedia.Volumes.IsOnline(item.File.Volume))
                    {
                        return;
                    }

                    SharpMedia.Engine.Wait();
                    VideoList vl = new VideoList();
                    // The playlist holds every file of the title on an online volume. Files are
                    // ordered by their lowest linked season, then lowest linked episode, then
                    // path. Unlinked files sort as season 0, episode 0, so they come before the
                    // seasons.
                    IEnumerable<TestData.FilesRow> files = from f in title.GetFilesRows() where SharpMedia.Volumes.IsOnline(f.Volume) orderby f.GetEpisodeFilesRows().Count() > 0 ? f.GetEpisodeFilesRows().Min(x => x.EpisodesRow.Season) : 0, f.GetEpisodeFilesRows().Count() > 0 ? f.GetEpisodeFilesRows().Min(x => x.EpisodesRow.Episode) : 0, f.Path select f;
                    foreach (TestData.FilesRow file in files)
                    {
                        TestData.EpisodeFilesRow[] episodes = file.GetEpisodeFilesRows();
                        if (episodes.Length == 0)
                        {
                            // A loose file is labelled "Title: filename".
                            vl.Add(new VideoSource(file.TitlesRow.Name + ": " + Path.GetFileName(file.Path), Util.GetDBFilePath(file)));
                        } else
                        {
                            string episodeName = (String.IsNullOrEmpty(episodes.First().EpisodesRow.Name) ? "Unknown Title" : episodes.First().EpisodesRow.Name);

                            int season = episodes.First().EpisodesRow.Season;
                            int episodeMax = episodes.Max(x => x.EpisodesRow.Episode), episodeMin = episodes.Min(x => x.EpisodesRow.Episode);
                            
                            // A file linked to several episodes gets a range. Example: episodes 3
                            // and 4 with maxEpisode 2 give "03-04", so the label reads "Title -
                            // 1x03-04: Name". Here the season is not padded, and the name comes
                            // from the first linked episode.
                            string episode = episodeMax == episodeMin ? episodeMin.ToString().PadLeft(maxEpisode, '0') :
                                episodeMin.ToString().PadLeft(maxEpisode, '0') + "-" + episodeMax.ToString().PadLeft(maxEpisode, '0');
                            
                            String number;
                            if(season == 0)
                            {
                                number = String.Format("Episode {0}", episode);
                            } else {
                                number = String.Format("{0}x{1}", season, episode);
                            }

                            vl.Add(new VideoSource(file.TitlesRow.Name + " - " + number + ": " + episodeName, Util.GetDBFilePath(file)));
                        }

                        // The playlist starts at the file belonging to the selected item. For an
                        // episode with several files, the last one in playlist order wins.
                        if ((item.HasEpisode && item.Episode.GetEpisodeFilesRows().Any(x => x.FilesRowParent == file)) || (!item.HasEpisode && file == item.File))
                        {
                            vl.SelectedIndex = vl.Count - 1;
                        }
                    }

                    // FadingStopped lets this page restore its own alpha once the player page
                    // finishes fading.
                    playerPage = new PlayerPage(this, vl);
                    playerPage.FadingStopped += playerPage_FadingStopped;
                    SharpMedia.Navigate(playerPage);
                    SharpMedia.Engine.Resume();

                    return;

                case HUDCommands.Back:
                    SharpMedia.Back();
                    return;

                // Cycles the filters: all shown, then unavailable hidden, then offline hidden too,
                // then watched hidden too, then all shown again. After each step the list is
                // rebuilt and the items counted. Stepping goes on while the result is empty or has
                // the same count as before, so a press gives a visible change where one exists.
                case HUDCommands.ChangeState:
                    if (list.Count == 0)
                    {
                        return;
                    }
                    lock (SharpMedia.UpdateLockObject)
                    {
                        if (SharpMedia.UpdateLock)
                        {
                            return;
                        }

                        int old = -1;
                        int t = 0, count = 0;
                        foreach (HUDMoveList l in list)
                        {
                            count += l.Count;
                        }

                        old = count;

                        // t caps the loop at four steps, one full turn of the cycle. Example: 10
                        // items; hiding unavailable leaves 10, so it steps on; hiding offline
                        // leaves 7, so it stops.
                        while ((count == 0 || count == old) && t++ < 4)
                        {
                            old = count;

                            if (showUnavailable && showOffline && showWatched)
                            {
                                showUnavailable = false;
                            }
                            else if (!showUnavailable && showOffline && showWatched)
                            {
                                showOffline = false;
                            }
                            else if (!showUnavailable && !showOffline && showWatched)
                            {
                                showWatched = false;
                            }
                            else if (!showUnavailable && !showOffline && !showWatched)
                            {
                                showUnavailable = showWatched = showOffline = true;
                            }

                            SharpMedia.Engine.Wait();
                            ListEpisodes();
                            SharpMedia.Engine.Resume();

                            count = 0;
                            foreach (HUDMoveList l in list)
                            {
                                count += l.Count;
                            }
                        }

                        // Icons are set once after the loop, so they show the flags that were
                        // finally kept.
                        unavailableIcon.File = showUnavailable ? "yes.png" : "no.png";
                        offlineIcon.File = showOffline ? "yes.png" : "no.png";
                        watchedIcon.File = showWatched ? "yes.png" : "no.png";

                        // Items were rebuilt, so the previous item's episode or file row is used
                        // to find the matching new cell.
                        Select(item, false);
                    }
                    return;

                case HUDCommands.Rename:
                    // The Rename command is used here to toggle watched state.
                    SetWatched();
                    return;

                // Flips showDisks and pushes it to every existing item; items built later get the
                // flag through ListEpisodes.
                case HUDCommands.ChangeProgramState:
                    showDisks = !showDisks;
                    for (int i = 0; i < list.Count; i++)
                    {
                        for (int j = 0; j < list.Get<HUDContainerSimple>(i).Count; j++)
                        {
                            EpisodeItem episodeItem = list.Get<HUDContainerSimple>(i).Get<EpisodeItem>(j);
                            if (showDisks)
                            {
                                episodeItem.ShowVolumes = true;
                            }
                            else
                            {
                                episodeItem.ShowVolumes = false;
                            }
                        }
                    }
                    return;

                case HUDCommands.Scrape:
                    if (title != null)
                    {
                        Util.TryScrape(this, title);
                    }
                    return;

                default:
                    // Commands this page does not handle go to the parent page.
                    parent.Command(command, tag);
                    return;
            }
        }

        /// <summary>
        /// Once the player page has faded out to alpha 0, this page becomes fully visible again.
        /// </summary>
        void playerPage_FadingStopped(object sender, EventArgs e)
        {
            if (playerPage.Alpha == 0)
            {
                base.Alpha = 255;
            } else {
                alpha = 0;
            }
        }

        /// <summary>
        /// A press more than 500 ms after the last single toggle flips only the selected episode. A
        /// quicker second press sets every episode up to and including it to that episode's current
        /// watched value, the value the first press just gave it. Example: 2x03 unwatched; one
        /// press marks it watched, and a second press within 0.5 s marks every earlier episode
        /// watched too.
        /// </summary>
        void SetWatched()
        {
            TimeSpan ts = DateTime.Now.Subtract(lastWatched);
            
            if (SelectedEpisode() == null || !SelectedEpisode().HasEpisode)
            {
                return;
            }
            TestData.EpisodesRow episode = SelectedEpisode().Episode;
            // lastWatched is set only when ToggleWatched runs on the background task, and reset by
            // ToggleAllWatched, so a third quick press starts again with a single toggle.
            if(ts.TotalMilliseconds > 500)
            {
                Util.RunAsync<TestData.EpisodesRow>(ToggleWatched, episode);
            } else {
                Util.RunAsync<TestData.EpisodesRow>(ToggleAllWatched, episode);
            }
        }

        void ToggleWatched(TestData.EpisodesRow episode) {
            // The row edit sits between WaitForLock and WorkDone. Watched is stored as 1 for
            // watched and 0 otherwise.
            SharpMedia.WaitForLock();
            episode.Watched = (episode.Watched == 0) ? 1 : 0;
            lastWatched = DateTime.Now;
            SharpMedia.WorkDone();
        }

        void ToggleAllWatched(TestData.EpisodesRow episode)
        {
            SharpMedia.WaitForLock();
            // Covers all episode rows of the title up to the given (season, episode), including
            // ones hidden by the filters.
            var episodes = (from e in episode.TitlesRow.GetEpisodesRows() where e.Season < episode.Season || (e.Season == episode.Season && e.Episode <= episode.Episode) select e);
            foreach(TestData.EpisodesRow pisode in episodes)
            {
                pisode.Watched = episode.Watched;
            }
            lastWatched = DateTime.MinValue;
            SharpMedia.WorkDone();
        }


        public override void Close()
        {
            // Starts the fade-out before the base Close runs.
            this.Fade((byte)0, 6);
            base.Close();
        }

        public override void Deactivate()
        {
            
        }

        public override void Show()
        {
            this.Fade((byte)255, 6f);
        }

        /// <summary>
        /// On return from the player, the file that was playing when playback ended is selected, so
        /// the grid follows what was watched.
        /// </summary>
        public override void Activate()
        {
            this.Fade((byte)255, 6f);
            if (playerPage != null)
            {
                TestData.FilesRow fr = Util.GetDBFileFromPath(playerPage.PlaybackList.SelectedItem.File);
                if (fr != null)
                {
                    Select(fr, true);
                }
            }
        }
    }
}
