/*
 * Base for context bar items that offer a vertical list of choices. The constructor builds a
 * 210-pixel-wide container with a half-transparent black background, a green highlight bar and a
 * HUDMoveList, and makes that container the item's Control. Up and Down change the selected index
 * and animate the highlight to the new row through UpdateList. Subclasses fill the list and call
 * UpdateList(false) to place the highlight at once.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public abstract class ListContextBarItem : ContextBarItem {
        private HUDImage listSelection;
        protected HUDMoveList list;

        public ListContextBarItem(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {

            HUDContainerSimple container = new HUDContainerSimple();
            container.Size = new SizeS(210, 100);
            container.Alpha = 0;

            HUDImage background = new HUDImage("white.png");
            background.Size = container.Size;
            background.Color = ColorS.Black;
            background.Alpha = 127;
            background.ConstrainProportions = false;
            // Anchored on all sides so the background grows when subclasses change the container
            // height.
            background.Anchor = Anchor.Left | Anchor.Right | Anchor.Top | Anchor.Bottom;
            container.Add(background);

            listSelection = new HUDImage("white.png");
            // The highlight is one 30-pixel row high, the same as the list's item size.
            listSelection.Size = new SizeS(210, 30);
            listSelection.ConstrainProportions = false;
            listSelection.Color = ColorS.Green;
            listSelection.Alpha = 127;
            container.Add(listSelection);

            list = new HUDMoveList(new SizeS(210, 30), false);
            list.Bounds = new RectangleS(0, 0, 280, 100);
            list.Anchor = Anchor.Left | Anchor.Right | Anchor.Top | Anchor.Bottom;
            container.Add(list);

            Control = container;
        }

        public override void Deselect() {
        }

        public override void Selected() {
        }

        public override void Up() {
            // Nothing here keeps the index at the first or last row; that is left to HUDMoveList.
            list.SelectedIndex--;
            UpdateList(true);
        }

        public override void Down() {
            list.SelectedIndex++;
            UpdateList(true);
        }

        protected void UpdateList(bool animate) {
            list.MoveItems(animate);
            // Selection is relative to the list, so the list's offset is added to reach container
            // coordinates; these are the animation targets.
            listSelection.Destination = list.Selection.Location + list.Location;
            listSelection.DestinationSize = list.Selection.Size;
            // Without animation, location and size are also set directly so the highlight appears
            // on the row at once.
            if (!animate) {
                listSelection.Location = list.Selection.Location + list.Location;
                listSelection.Size = list.Selection.Size;
            }
        }
    }
}
