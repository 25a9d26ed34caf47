/*
 * Modal page showing the web scraper's results for one title row, inside a 500×400 box centred
 * over a dark backdrop. Each result becomes a label tagged with its ScraperResult. Up and Down
 * move the selection and animate a translucent black bar to it. Select hands the chosen result to
 * ScraperHandler.ScrapeInfo and leaves the page. Commands the page does not handle go to the
 * parent page.
 */
using Velravan.SimpleHUD;
using Velravan.Media;
using Velravan.WebScraper;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
    /// <summary>
    /// Scraper result page
    /// </summary>
    public class ScraperResultPage : MediaPage
    {
        HUDImage box;
        HUDImage icon;
        HUDImage button;
        HUDLabel lblTitle;
        HUDLabel lblPress;
        HUDContainerSimple boxContainer;
        HUDCentering centering;
        HUDAlphaList list;
        HUDImage selection;
        TestData.TitlesRow title;

        /// <summary>
        /// Creates a new instance of <see cref="ScraperResultPage"/>.
        /// </summary>
        /// <param name="parent">Parent page.</param>
        /// <param name="title">Row to scrape.</param>
        public ScraperResultPage(HUDPage parent, TestData.TitlesRow title)
            : base(parent)
        {
            // Kept for the default branch of Command, which passes unhandled commands on.
            this.parent = parent;
            this.title = title;
            Anchor = Anchor.All;
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            HUDImage background = new HUDImage("white.png");
            background.Size = Size;
            background.Color = ColorS.Black;
            background.ConstrainProportions = false;
            background.Alpha = 170;
            background.Anchor = Anchor.All;
            Add(background);

            boxContainer = new HUDContainerSimple();
            boxContainer.Size = new SizeS(500, 400);
            centering = new HUDCentering(this, boxContainer);
            centering.Anchor = Anchor.All;
            Add(centering);

            box = new HUDImage("box.png");
            box.ConstrainProportions = false;
            box.Size = boxContainer.Size;
            boxContainer.Add(box);

            icon = new HUDImage("web.png");
            icon.Size = new SizeS(64, 64);
            icon.Location = new PointS(20, 20);
            boxContainer.Add(icon);

            selection = new HUDImage("white.png");
            selection.Color = ColorS.Black;
            selection.Alpha = 127;
            selection.ConstrainProportions = false;
            boxContainer.Add(selection);

            list = new HUDAlphaList(new SizeS(460, 22), false);
            // The list starts 10 px below the icon, at y = 84 + 10 = 94. Its height 400 - 84 - 20
            // = 296 leaves the same margin at the bottom of the box.
            list.Bounds = new RectangleS(20, icon.Bounds.Bottom + 10, 460, 400 - icon.Bounds.Bottom - 20);

            boxContainer.Add(list);

            // Results are read once, here. The tag lets Select recover the chosen result from its
            // label.
            foreach (ScraperResult res in SharpMedia.ScraperHandler.Get(title).Results)
            {
                HUDLabel item = new HUDLabel(res.Title, "tahoma20b");
                item.Size = list.ItemSize;
                item.CharacterOffset = new PointS(0, -4);
                item.Tag = res;
                list.Add(item);
            }
            // Snaps the selection bar onto the first item before the page is drawn.
            UpdateSelection(false);
            lblTitle = new HUDLabel("Results for " + title["name"], "tahoma30b");
            // Fills the width right of the icon: 500 - 84 - 10 = 406 px, starting at x = 89.
            lblTitle.Size = new SizeS(boxContainer.Size.Width - icon.Bounds.Right - 10, 64);
            lblTitle.Location = new PointS(icon.Bounds.Right + 5, icon.Bounds.Top);
            lblTitle.Alignment = Alignment.MiddleLeft;

            boxContainer.Add(lblTitle);

            button = new HUDImage("webbutton.png");
            button.Size = new SizeS(70, 70);
            // Places the button 100 px in from the box's right and bottom edges, at (400, 300).
            button.Location = new PointS(boxContainer.Size.Width - 100, boxContainer.Size.Height - 100);

            lblPress = new HUDLabel("Press web/ok button to Save", "tahoma20b");
            // The 390 px width stops the prompt 10 px short of the button's left edge at x = 400.
            lblPress.Size = new SizeS(boxContainer.Size.Width - 110, 70);
            lblPress.Location = new PointS(0, button.Bounds.Top);
            lblPress.Alignment = Alignment.BottomRight;
            boxContainer.Add(button);
            boxContainer.Add(lblPress);

        }

        /// <summary>
        /// Shows the page.
        /// </summary>
        public override void Show()
        {
            Fade(255, 6);
            base.Show();
        }

        /// <summary>
        /// Activates the page.
        /// </summary>
        public override void Activate()
        {
            Fade(255, 6);
            base.Activate();
        }

        /// <summary>
        /// Close the page.
        /// </summary>
        public override void Close()
        {
            Fade(0, 6);
            base.Close();
        }

        /// <summary>
        /// Updates the selection.
        /// </summary>
        /// <param name="animate">Whether the selection moves animated.</param>
        public void UpdateSelection(bool animate)
        {
            list.MoveItems(animate);
            // selection and list share boxContainer as parent, so the list-relative row position
            // plus the list's location gives the bar's position.
            selection.Destination = list.Location + list.Selection.Location;
            selection.DestinationSize = list.Selection.Size;
            // Without animation, position and size are copied at once instead of being reached
            // over later updates.
            if (!animate)
            {
                selection.Location = selection.Destination;
                selection.Size = (SizeS)selection.DestinationSize;
            }

        }


        /// <summary>
        /// Handles media commands.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="tag">Command data.</param>
        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Down:
                    list.SelectedIndex++;
                    UpdateSelection(true);
                    break;
                case HUDCommands.Up:
                    list.SelectedIndex--;
                    UpdateSelection(true);
                    break;
                case HUDCommands.Back:
                    SharpMedia.Back();
                    break;
                case HUDCommands.Select:
                    // Applies the selected result, then leaves the page. With an empty result list
                    // there is no selected control, and the page is only left.
                    if (list.SelectedControl != null)
                        SharpMedia.ScraperHandler.ScrapeInfo(title, list.SelectedControl.GetTag<ScraperResult>());
                    SharpMedia.Back();
                    break;
                default:
                    // Commands this page does not handle go to the page that opened it, if there
                    // is one.
                    if (parent != null)
                        parent.Command(command, tag);
                    break;
            }
        }
    }
}
