/*
 * Builds one tile of a title grid out of five stacked children: a transparent selection backdrop,
 * the title's cached poster (tinted red when the title is offline, white otherwise), a 42-pixel
 * scraper badge pinned to the poster's lower-right corner, a hidden "unavailable" label covering
 * the whole tile, and the title name along the bottom. Each frame the backdrop fades toward full
 * opacity while the visible cursor is over the tile and toward zero otherwise. When the poster's
 * source image size changes, the badge is placed again against the newly fitted image rectangle.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;
using SharpMedia.Controls;
using TitlesRow = Velravan.Media.TestData.TitlesRow;
using SharpMedia.Pages;

namespace SharpMedia.Pages
{
	public class GridPageItem : HUDContainerSimple
	{
		private TitlesRow title;
		private HUDImage image;
		private ScraperIcon scraperImage;
		private HUDLabel offlineLabel;
		private HUDLabel titleLabel;
		private HUDImage backSelection;

		public HUDLabel TitleLabel
		{
			get { return titleLabel; }
			set { titleLabel = value; }
		}

		public HUDLabel OfflineLabel
		{
			get { return offlineLabel; }
			set { offlineLabel = value; }
		}

		public ScraperIcon ScraperImage
		{
			get { return scraperImage; }
			set { scraperImage = value; }
		}

		public HUDImage Image
		{
			get { return image; }
			set { image = value; }
		}

		public TitlesRow Title
		{
			get { return title; }
			set { title = value; }
		}

		public HUDImage BackSelection
		{
			get { return backSelection; }
			set { backSelection = value; }
		}

		public GridPageItem(TitlesRow title, SizeS itemSize)
		{
			this.title = title;
			Size = itemSize;

			// Starts at alpha 0 and is raised only by Update, while the mouse hovers the tile.
			backSelection = new HUDImage("bigselection.png");
			backSelection.MovementSpeed = 8f;
			backSelection.ConstrainProportions = false;
			backSelection.Size = Size;
			BackSelection.Anchor = Anchor.Left | Anchor.Top | Anchor.Right | Anchor.Bottom;
			backSelection.Alpha = 0;
			Add(backSelection);



			image = new HUDImage(SharpMedia.ImageCache.TryGetImagePath(title, "film.png"));
			// The poster is inset 5 on each side and 15 from the top, leaving 25 below; a 350x200
			// tile gives a 340x160 image at (5,15) that ends at y 175.
			image.Bounds = new RectangleS(5, 15, itemSize.Width - 10, itemSize.Height - 40);
			image.Anchor = Anchor.Left | Anchor.Top | Anchor.Right | Anchor.Bottom;
			image.Color = Util.IsTitleOffline(title) ? ColorS.Red : ColorS.White;
			image.FadeOnLoad = true;

			image.ImageSizeChanged += new EventHandler(image_ImageSizeChanged);
			Add(image);

			// The poster keeps its proportions, so the badge is placed from the fitted rectangle
			// inside the image bounds rather than from the bounds themselves;
			// image_ImageSizeChanged repeats this calculation.
			RectangleS layout = HUDImage.ResizeConstrained(true, Image.ImageSize.Size, Image.Size);
			scraperImage = new ScraperIcon(title);
			// Offsetting by 42 from the fitted right and bottom edges makes the badge's
			// lower-right corner meet the visible image's lower-right corner.
			scraperImage.Bounds = new RectangleS(image.Bounds.Left + layout.Right - 42, Image.Bounds.Top + layout.Bottom - 42, 42, 42);
			scraperImage.Anchor = Anchor.Bottom | Anchor.Right;
			Add(scraperImage);

			offlineLabel = new HUDLabel(Util.PrintVolumeInfo(title) + "\nIs unavailable!", "tahoma20b");
			offlineLabel.Alignment = Alignment.Center;
			offlineLabel.Bounds = new RectangleS(0, 0, itemSize.Width, itemSize.Height);
			offlineLabel.Alpha = 0;
			offlineLabel.Anchor = Anchor.Left | Anchor.Top | Anchor.Right | Anchor.Bottom;
			Add(offlineLabel);

			titleLabel = new HUDLabel(title.Name, "tahoma28bo");
			// The name label starts 20 above the poster's bottom and runs to the tile's bottom:
			// with a 200-high tile the poster ends at 175, so the label spans y 155 to 200, a
			// height of 45.
			titleLabel.Bounds = new RectangleS(5, image.Bounds.Bottom - 20, itemSize.Width - 10, itemSize.Height - image.Bounds.Bottom + 20);
			titleLabel.Alignment = Alignment.Bottom | Alignment.Center;
			titleLabel.Anchor = Anchor.Left | Anchor.Bottom | Anchor.Right;
			Add(titleLabel);
		}

		public override void Update(TimeSpan ts)
		{
			base.Update(ts);

			// A hidden cursor never highlights a tile, even if the pointer rests over it.
			if (SharpMedia.Engine.IsCursorHidden == false && IsMouseOver)
				BackSelection.Fade(100, 6);
			else
				BackSelection.Fade(0, 6);
		}

		/// <summary>
		/// Keeps the scraper badge on the poster's corner once the actual image size is known.
		/// </summary>
		void image_ImageSizeChanged(object sender, EventArgs e)
		{
			RectangleS layout = HUDImage.ResizeConstrained(true, Image.ImageSize.Size, Image.Size);
			scraperImage.Bounds = new RectangleS(image.Bounds.Left + layout.Right - 42, Image.Bounds.Top + layout.Bottom - 42, 42, 42);
		}
	}
}
