/*
 * Builds a page for one title: the title's picture slides from the position the caller gives into
 * a fixed slot at the top left, then the name, genres and summary labels fade in beside it, and a
 * horizontal season selector sits below. The text comes from the cached scraper result when that
 * result lists genres, otherwise from the title's own description. MediaChanged refreshes the text
 * and picture when the data changes, or leaves the page when the title is deleted. Command turns
 * Left and Right into season changes and hands unknown commands to the parent page.
 */
using System;
using System.Linq;
using Velravan.SimpleHUD;
using Velravan.Media;
using System.Data;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
    class EpisodeSelectionPage2 : MediaPage
    {
        /// <summary>
        /// Holds the picture and the scraper icon and is animated from the caller's image position
        /// to the fixed slot; its MovementStopped handler starts the label fade-in.
        /// </summary>
        HUDContainerSimple imageContainer = new HUDContainerSimple();
        Velravan.Media.TestData.TitlesRow title;
        /// <summary>
        /// Last result read from the scraper cache; null when the title has not been scraped.
        /// </summary>
        Velravan.WebScraper.ScraperResult scrapedInfo;
        HUDLabel show;
        /// <summary>
        /// Stays null when the cached result has no genres at build time, so every use checks it
        /// for null.
        /// </summary>
        HUDLabel genres;
        HUDLabel summary;
        HUDImage titleImage;
        ScraperIcon scraperImage;
        HUDTwistList twistList;

        /// <summary>
        /// Both constructors store the title before building, because InitializeComponents reads
        /// it.
        /// </summary>
        public EpisodeSelectionPage2(MediaPage parent, Velravan.Media.TestData.TitlesRow title , RectangleS imagePos, SizeS imageSize)
            : base(parent)
        {
            this.title = title;
            InitializeComponents(imagePos, imageSize, null);
        }

        public EpisodeSelectionPage2(MediaPage parent, Velravan.Media.TestData.TitlesRow title, RectangleS imagePos, SizeS imageSize, Velravan.Media.TestData.EpisodesRow selectedEpisode)
            : base(parent)
        {
            this.title = title;
            InitializeComponents(imagePos, imageSize, selectedEpisode);
        }

        /// <summary>
        /// Runs when the picture's image size changes, so the icon follows the drawn picture:
        /// ResizeConstrained gives the fitted rectangle inside titleImage, and the 42x42 icon is
        /// placed so its bottom-right corner meets that rectangle's right and bottom edges.
        /// </summary>
        void image_ImageSizeChanged(object sender, EventArgs e)
        {
            var sizes = HUDImage.ResizeConstrained(true, titleImage.ImageSize.Size, titleImage.Size);
            scraperImage.Bounds = new RectangleS(titleImage.Bounds.Left + sizes.Right - 42, titleImage.Bounds.Top + sizes.Bottom - 42, 42, 42);
        }

        private void InitializeComponents(RectangleS imagePos, SizeS imageSize, Velravan.Media.TestData.EpisodesRow selectedEpisode)
        {
            // An empty size becomes 1x1 so the aspect-ratio division below has a nonzero height;
            // the picture is then treated as square.
            if (imageSize == SizeS.Empty)
                imageSize = new SizeS(1,1);

            string titleImagePath = SharpMedia.ImageCache.TryGetImagePath(title, "film.png");

            imageContainer.Bounds = imagePos;
            imageContainer.Destination = new PointS(250, 10);
            // The target is 160 high, with the width kept at the image's aspect ratio: a 100x150
            // image gives 160/150*100, about 107 wide.
            imageContainer.DestinationSize = new PointS(160 / imageSize.Height * imageSize.Width, 160);
            // Once the picture reaches its slot, the labels fade in and the scraper icon is
            // re-placed against the picture's final size; genres is checked because it may not
            // exist.
            imageContainer.MovementStopped += (o, ea) =>
                {
                    show.Fade(255, 6);
                    if (genres != null)
                        genres.Fade(255, 6);
                    summary.Fade(255, 6);

                    var sizes = HUDImage.ResizeConstrained(true, titleImage.ImageSize.Size, titleImage.Size);
                    scraperImage.Bounds = new RectangleS(titleImage.Bounds.Left + sizes.Right - 42, titleImage.Bounds.Top + sizes.Bottom - 42, 42, 42);
                };
            imageContainer.MovementSpeed = 8;
            imageContainer.ScaleSpeed = 8;
            Add(imageContainer);

            // Anchored on all sides so it scales with the container while the container resizes
            // toward DestinationSize.
            titleImage = new HUDImage(titleImagePath);
            titleImage.Size = imageContainer.Size;
            titleImage.Anchor = Anchor.Top | Anchor.Left | Anchor.Bottom | Anchor.Right;
            titleImage.ImageSizeChanged += image_ImageSizeChanged;
            imageContainer.Add(titleImage);

            scraperImage = new ScraperIcon(title);
            // A first place at the container's bottom-right corner; it is corrected against the
            // fitted picture once movement stops or the image size changes.
            scraperImage.Bounds = new RectangleS(imageContainer.Bounds.Right - 40, imageContainer.Bounds.Bottom - 40, 32, 32);
            scraperImage.Alpha = 0;
            imageContainer.Add(scraperImage);

            show = new HUDLabel(title.Name, "tahoma38b");
            // Starts 15 px right of the picture's destination and 5 px below its top, and spans
            // the rest of the page width.
            show.Bounds = new RectangleS(imageContainer.Destination.X + imageContainer.DestinationSize.X + 15, imageContainer.Destination.Y + 5, this.Bounds.Width - imageContainer.Destination.X - imageContainer.DestinationSize.X - 15, 40);
            show.Alpha = 0;
            Add(show);

            summary = new HUDLabel(title.Description, "tahoma14b");
            summary.Anchor = Anchor.Top | Anchor.Left | Anchor.Right;
            summary.Alpha = 0;
            Add(summary);

            // Scraped text replaces the description only when the result lists at least one genre;
            // otherwise the summary keeps the title's description.
            scrapedInfo = SharpMedia.ScraperCache.GetResult(title);
            if (scrapedInfo != null && scrapedInfo.Genres.Count > 0)
            {
                genres = new HUDLabel(string.Join(", ", scrapedInfo.Genres.ToArray()), "tahoma20b");
                // Indented 5 px and raised 5 px into the bottom of the name label.
                genres.Bounds = new RectangleS(show.Bounds.Left + 5, show.Bounds.Bottom - 5, show.Bounds.Width - 5, 25);
                genres.Alpha = 0;
                Add(genres);

                summary.Text = scrapedInfo.Summary;
                // The height fills down to the bottom of the picture's slot (Y 10 + 160 = 170),
                // which is where the season list starts.
                summary.Bounds = new RectangleS(show.Bounds.Left, genres.Bounds.Bottom + 1, show.Bounds.Width - 5,
                    imageContainer.Destination.Y + imageContainer.DestinationSize.Y - genres.Bounds.Bottom - 1);
            }
            else
            {
                // Without genres, the summary takes the genres line's place with a fixed height of
                // 125 px.
                summary.Bounds = new RectangleS(show.Bounds.Left, show.Bounds.Bottom - 5, show.Bounds.Width - 5, 125);
            }

            // Placed at Y 170, just under the picture slot, and spans the page width.
            twistList = new HUDTwistList()
            {
                Location = new PointS(0, 170),
                LeftMargin = 50,
                RightMargin = 50,
                Padding = 10,
                Size = new SizeS(Size.Width, 50),
                Anchor = Anchor.Top | Anchor.Left | Anchor.Right,
                Offset = new PointS(100, 0),
            };
            Add(twistList);

            // Adds six labels, Season 1 to Season 6, each sized to fit its text.
            for (int i = 1; i < 7; i++)
            {
                HUDLabel num = new HUDLabel("Season " + i , "tahoma38b");
                num.Size = num.GetFittedSize(new SizeS(10000000f, 1000000f));
                twistList.Add(num);
            }
            // Lays the seasons out once without animation, with the first season selected and the
            // left arrow hidden.
            twistList.MoveItems(false);
        }

        protected override void MediaChanged(TestData changes)
        {
            // A deleted title leaves the page, since reading a deleted DataRow's fields throws.
            if (title.RowState == DataRowState.Deleted)
            {
                SharpMedia.Back();
            }
            else
            {
                // The scraped info is read again, as a scrape may have ended while the page is open;
                // the genres label is never created after the first build.
                scrapedInfo = SharpMedia.ScraperCache.GetResult(title);
                // Without a genres label, or with no genres in the new result, the summary goes
                // back to the description.
                if (genres != null && scrapedInfo != null && scrapedInfo.Genres.Count > 0)
                {
                    genres.Text = string.Join(", ", scrapedInfo.Genres.ToArray());
                    summary.Text = scrapedInfo.Summary;
                }
                else
                    summary.Text = title.Description;
                // Reloads the picture so that a newly cached image is shown.
                titleImage.File = SharpMedia.ImageCache.TryGetImagePath(title, "film.png");
            }
        }

        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                // Index changes go through the setter, which clamps to the season range and
                // animates the move.
                case HUDCommands.Left:
                    twistList.SelectedIndex--;
                    break;
                case HUDCommands.Right:
                    twistList.SelectedIndex++;
                    break;
                case HUDCommands.Back:
                    SharpMedia.Back();
                    break;
                // Depending on the title's scraper state, this starts a scrape or opens a result
                // or search page.
                case HUDCommands.Scrape:
                    if (title != null)
                    {
                        Util.TryScrape(this, title);
                    }
                    break;
                default:
                    parent.Command(command, tag);
                    break;
            }
        }

        public override void Close()
        {
            // Starts a fade-out before the base Close removes the MediaChanged subscription.
            Fade(0, 6);
            base.Close();
        }

        public override void Deactivate()
        {
        }

        /// <summary>
        /// Show and Activate both fade the page back to full opacity.
        /// </summary>
        public override void Show()
        {
            Fade(255, 6);
        }

        public override void Activate()
        {
            Fade(255, 6);
        }
    }
}
