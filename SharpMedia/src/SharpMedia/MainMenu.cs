/*
 * Builds main-menu tiles and sub-list rows for the HUD from menu entries that XmlSerializer can
 * read and write. MainMenuItemControl turns one MainMenuItem into a tile: a hidden selection image
 * plus a half-transparent icon. The icon's mouse handlers fade it and select the tile in the
 * HUDMoveList two levels up. MainMenuSubList pairs a HUDAlphaList with a black selection image
 * that follows the selected row. Its MainMenuSubListItem rows light up under the mouse only while
 * their sub-list is the one selected in the outer list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Velravan.Media;
using Velravan.SimpleHUD;
using SharpMedia;
using SharpMedia.Pages;
using System.Xml.Serialization;
namespace SharpMedia
{
    /// <summary>
    /// Plain data for one menu entry; the public parameterless constructor and read/write
    /// properties are what XmlSerializer needs to fill it.
    /// </summary>
    [XmlRoot]
    public class MainMenuItem
    {
        private string name;
        private string image;
        private string selectImage;
        private MenuAction action;




        public string Image
        {
            get { return image; }
            set { image = value; }
        }

        public string SelectedImage
        {
            get { return selectImage; }
            set { selectImage = value; }
        }
        public MenuAction Action
        {
            get { return action; }
            set { action = value; }
        }



        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Type { get; set; }

        public MainMenuItem()
        {

        }

        public MainMenuItem(MenuAction action, string image, string name, string selectImage)
        {
            this.action = action;
            this.image = image;
            this.name = name;
            this.selectImage = selectImage;


        }

        /// <summary>
        /// The values are explicit, so 1 and 2 name no member; XmlSerializer writes member names,
        /// not these numbers.
        /// </summary>
        public enum MenuAction
        {


            ListType = 0,
            FileBrowser = 3, DVDs = 4, TvDevice = 5,
            Newest = 6,


        }
    }



    /// <summary>
    /// The icon's handlers cast the icon's grandparent to HUDMoveList, so the tile has to sit
    /// directly inside such a list.
    /// </summary>
    class MainMenuItemControl : HUDContainerSimple
    {
        public MainMenuItem Item { get; set; }
        public MainMenuSubList SubList { get; set; }

        public MainMenuItemControl(MainMenuItem item, SizeS itemSize)
        {
            Item = item;

            Bounds = new RectangleS(PointS.Empty, itemSize);


            HUDImage selectionImage = new HUDImage(item.SelectedImage);
            selectionImage.MovementSpeed = 8f;

            selectionImage.Size = itemSize;
            selectionImage.Alpha = 0;
            selectionImage.FadeOnLoad = true;
            this.Add(selectionImage);
            HUDImage img = new HUDImage(item.Image);
            img.Bounds = new RectangleS(10, 10, 140, 140);
            img.FadeOnLoad = true;
            // The icon rests at 127, half of the 255 it fades to under the mouse; on exit it drops
            // back to 127 unless this tile is the list's selected control.
            img.Alpha = 127;
            img.OnMouseEnter += new EventHandler<HUDControl.MouseEventArgs>(img_OnMouseEnter);
            img.OnMouseExit += new EventHandler<HUDControl.MouseEventArgs>(img_OnMouseExit);
            img.OnMouseDown += new EventHandler<HUDControl.MouseEventArgs>(cont_OnMouseUp);
            Add(img);
            




        }

        /// <summary>
        /// Despite the name this is wired to mouse down, and only the left button selects the
        /// tile.
        /// </summary>
        void cont_OnMouseUp(object sender, HUDControl.MouseEventArgs e)
        {
            HUDImage img = (HUDImage)sender;
            if (e.Button == HUDControl.MouseButtons.Left)
            {
                // img.Parent is this tile and img.Parent.Parent the list holding it; a negative
                // index leaves the selection unchanged.
                int index = ((HUDMoveList)img.Parent.Parent).IndexOf(img.Parent);
                if (index >= 0)
                    ((HUDMoveList)img.Parent.Parent).SelectedIndex = index;
            }
        }

        void img_OnMouseExit(object sender, HUDControl.MouseEventArgs e)
        {
            HUDImage img = (HUDImage)sender;
            // A tile with no grandparent has no list selection to compare with, so the fade is
            // skipped.
            if (img.Parent.Parent == null)
                return;
            if (img.Parent == ((HUDMoveList)img.Parent.Parent).SelectedControl)
                img.Fade(255, 6);
            else img.Fade(127, 6);
        }

        void img_OnMouseEnter(object sender, HUDControl.MouseEventArgs e)
        {
            HUDImage img = (HUDImage)sender;
            img.Fade(255, 6);
        }
    }

    /// <summary>
    /// A sub-list row: a selection image starting at alpha 0, a 90x90 picture inset 3 px and two
    /// labels. The list argument is the outer HUDMoveList whose SelectedIndex decides whether the
    /// row may show its highlight.
    /// </summary>
    class MainMenuSubListItem : HUDContainerSimple
    {



        public MainMenuSubListItem(HUDMoveList list, SizeS itemSize, string img, string name, string days)
        {
            this.list = list;
            Location = new PointS(0, 0);
            Size = itemSize;
            selection = new HUDImage("selection96.png");
            selection.Size = itemSize;
            selection.ConstrainProportions = false;
            selection.Alpha = 0;
            Add(selection);


            HUDImage image = new HUDImage(img);
            image.Location = new PointS(3, 3);
            image.Size = new SizeS(90, 90);
            image.FadeOnLoad = true;
            Add(image);




            HUDLabel nameLabel = new HUDLabel(name, "tahoma25b");
            // The width is the row width minus the 98 px picture column, e.g. 302 px in a 400 px
            // row.
            nameLabel.Bounds = new RectangleS(98, 25, itemSize.Width - 98, 40);
            nameLabel.Alignment = Alignment.VCenter;
            nameLabel.WordBreak = false;

            Add(nameLabel);

            HUDLabel daysLabel = new HUDLabel(days, "tahoma14b");
            daysLabel.Bounds = new RectangleS(110, 50, itemSize.Width - 102, 20);
            daysLabel.Alignment = Alignment.VCenter;
            daysLabel.WordBreak = false;
            Add(daysLabel);


        }
        HUDMoveList list;
        HUDImage selection;
        public override void Update(TimeSpan ts)
        {
            base.Update(ts);

            // A hidden cursor or a mouse outside the row clears the highlight, so the else branch
            // runs only with a visible cursor over the row.
            if (SharpMedia.Engine.IsCursorHidden || !IsMouseOver)
            {
                selection.Fade(0, 6);
            }
            else if (!SharpMedia.Engine.IsCursorHidden && IsMouseOver)
            {

                // This local shadows the field: it is the list directly holding the row. Its
                // parent's index in its own container is compared with the outer list's
                // SelectedIndex, and only a match fades the highlight to 100, so rows of an
                // unselected sub-list never light up.
                HUDMoveList list = (HUDMoveList)Parent;
                if (((HUDContainerSimple)((HUDControl)list.Parent).Parent).IndexOf((HUDControl)list.Parent) != this.list.SelectedIndex)
                {
                    selection.Fade(0, 6);
                }
                else selection.Fade(100, 6);


            }
        }

    }

    class MainMenuSubList : HUDContainerSimple
    {
        public HUDAlphaList List { get; private set; }

        public HUDImage SelectionImage { get; private set; }

        public MainMenuSubList()
        {
            Alpha = 0;


            SelectionImage = new HUDImage("selection96.png");
            SelectionImage.ConstrainProportions = false;
            SelectionImage.Color = ColorS.Black;
            Add(SelectionImage);
            List = new HUDAlphaList(new SizeS(400, 96), false);
            List.Anchor = Anchor.Right | Anchor.Top | Anchor.Bottom | Anchor.Left;
            Add(List);


            // Each selection change points the black selection image's Destination at the new
            // row's Location, so the highlight follows the selection.
            List.SelectedIndexChanged += new EventHandler<SelectionEventArgs>((sender, args) => SelectionImage.Destination = ((HUDMoveList)sender).Selection.Location);
        }
    }
}
