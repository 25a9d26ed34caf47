/*
 * Page listing each distinct volume that appears among the database's file rows, with its disk
 * icon white when the volume is online and red otherwise. Up and Down move the list's selected
 * index and glide a highlight image to the new row. Select deletes every file row on the chosen
 * volume and then drops titles that no longer have files, while holding the database lock. The
 * list is rebuilt on construction and on media changes, but only while SharpMedia.UpdateLock is
 * clear.
 */
using System.Linq;
using Velravan.SimpleHUD;
using Velravan.Media;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
    public class HarddiskConfigPage : MediaPage
    {
        public HarddiskConfigPage(HUDPage parent)
            : base(parent)
        {
            // Half-transparent black layer covering the whole page behind the box.
            this.Add(new HUDImage("white.png") { Alpha = 160, Anchor = Anchor.All, Bounds = Bounds, ConstrainProportions = false, Color = ColorS.Black });
            list = new HUDMoveList(new SizeS(400, 70), false);
            list.Size = new SizeS(400, 560);
            this.Add(new HUDCentering(this, new HUDImage("box.png") { ConstrainProportions = false, Size = new SizeS(440, 600) }));


            selection = new HUDImage("selection.png") { Size = new SizeS(400, 64) };

            

            Add(selection);
            Add(new HUDCentering(this, list));
            

            // The list is filled only while no update holds UpdateLock, so the page can open
            // empty.
            lock (SharpMedia.UpdateLockObject)
            {
                if (!SharpMedia.UpdateLock)
                {
                    FillList();
                }
            }
            // Location is set directly so the highlight starts on the selected row without
            // gliding.
            selection.Location = (list.Selection + list.AbsoluteBounds.Location).Location;
        }

        public void FillList()
        {
            list.Clear();
            // Distinct yields one entry per volume, however many files it holds.
            var dist = SharpMedia.Database.Data.Files.Select(f => f.Volume).Distinct();
            foreach (string v in dist)
            {
                HarddiskItem item = new HarddiskItem() { Volume = v };
                list.Add(item);
                item.Icon.Color = SharpMedia.Volumes.IsOnline(item.Volume) ? ColorS.White : ColorS.Red;
            }



            // Items are placed without animation, and the highlight is snapped to the selected row
            // again.
            list.MoveItems(false);
            selection.Location = (list.Selection + list.AbsoluteBounds.Location).Location;
        }

        HUDMoveList list;
        HUDImage selection;
        public class HarddiskItem : HUDContainerSimple
        {
            public string Volume
            {
                get { return label.Text; }
                set
                {
                    label.Text = value;
                }
            }

            HUDLabel label;
            public HUDImage Icon { get; private set; }

            public HarddiskItem()
            {
                Bounds = new RectangleS(0, 0, 400, 70);
                // Text starts at x = 70, right of the 64 px icon at x = 0.
                Add(label = new HUDLabel("", "tahoma23b") { Bounds = new RectangleS(70, 3, 360, 64), Alignment = Alignment.MiddleLeft });
                Add(Icon = new HUDImage("harddisk.png") { Bounds = new RectangleS(0, 3, 64, 64) });
            }
        }

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            base.ResizeMove(oldRect, newRect);

            // selection stays null until the constructor reaches its assignment, so a resize
            // before that only skips this step.
            if (selection != null)
                selection.Location = (list.Selection + list.AbsoluteBounds.Location).Location;
        }

        protected override void MediaChanged(TestData changes)
        {
            lock (SharpMedia.UpdateLockObject)
            {
                if (!SharpMedia.UpdateLock)
                {
                    FillList();
                }
            }
        }

        public override void Show()
        {
            this.Fade(255, 6);
        }

        public override void Close()
        {
            this.Fade(0, 6);
            base.Close();
        }

        public override void Command(HUDCommands command, object tag)
        {

            switch (command)
            {
                case HUDCommands.Down:
                    // The selection only gets a Destination, so it moves over several updates
                    // rather than jumping.
                    list.SelectedIndex++;
                    // Screen position is the row's offset inside the list plus the list's absolute
                    // location.
                    selection.Destination = list.Selection.Location + list.AbsoluteBounds.Location;
                    break;
                case HUDCommands.Up:
                    list.SelectedIndex--;
                    selection.Destination = list.Selection.Location + list.AbsoluteBounds.Location;
                    break;
                case HUDCommands.Back:
                    SharpMedia.Back();
                    break;
                case HUDCommands.Select:
                    {
                        // WaitForLock and WorkDone bracket the deletion.
                        SharpMedia.WaitForLock();
                        lock (SharpMedia.Database.Data.LockObject)
                        {
                            // ToList gathers the matching rows first, so deleting them does not
                            // alter the sequence being looped over.
                            var shows = SharpMedia.Database.Data.Files.Where<TestData.FilesRow>((TestData.FilesRow f) => { return f.Volume == list.GetSelectedControl<HarddiskConfigPage.HarddiskItem>().Volume; }).ToList();
                            foreach (TestData.FilesRow show in shows)
                            {
                                show.Delete();
                            }
                            // Titles left without any file row are removed here, after their files
                            // are gone.
                            Velravan.Media.VolumeScanner.RemoveUnusedTitles(SharpMedia.Database.Data);

                        }

                        SharpMedia.WorkDone();

                        break;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
