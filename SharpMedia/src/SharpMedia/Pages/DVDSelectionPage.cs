/*
 * Shows a dimmed page with a centered box that lists every CD-ROM drive, plus a highlight image
 * that follows the list selection. A 250 ms trigger keeps relabelling the drives as discs come and
 * go. The trigger is advanced from Update and re-arms itself on each timeout. Show and Activate
 * restart it and Close stops it. Choosing a ready drive leaves this page and navigates to a player
 * for that disc's VIDEO_TS.IFO, while commands the page does not handle are passed to the parent
 * page.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.WebScraper;
using SharpMedia.Controls;
using System.IO;
using Velravan.DShowPlayer;
using System.Drawing;

namespace SharpMedia.Pages
{
    public class DVDSelectionPage : MediaPage
    {
        HUDImage box, icon, button;
        HUDLabel lblTitle,lblPress;
        HUDContainerSimple boxContainer;
        HUDCentering centering;
        HUDAlphaList list;
        HUDImage selection;
        /// <summary>
        /// Polls drive readiness every 250 ms. It is advanced from Update and re-armed in
        /// trigger_TimeOut.
        /// </summary>
        TimedTrigger<string> trigger = new TimedTrigger<string>("", new TimeSpan(0, 0, 0, 0, 250));
        public DVDSelectionPage(HUDPage parent)
            : base(parent)
        {
            this.parent = parent;
            this.Anchor = Anchor.Edges;
            this.InitializeComponents();
        }
        /// <summary>
        /// Preselects the drive whose root path begins with the given drive text, compared
        /// case-insensitively, so "d:" matches a root of "D:\". If nothing matches, the selection
        /// made during initialization stays.
        /// </summary>
        public DVDSelectionPage(HUDPage parent,string drive)
            : base(parent)
        {
            this.parent = parent;
            this.Anchor = Anchor.Edges;
            this.InitializeComponents();
            for (int i = 0; i < list.Count; i++)
            {
                DriveInfo info = list[i].Tag as DriveInfo;
                if (info != null && info.RootDirectory.FullName.ToLower().StartsWith(drive.ToLower()))
                {
                    list.SelectedIndex = i;
                    // Animates the highlight to the matching row, and the return stops the search
                    // at the first match.
                    this.UpdateSelection(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Initialize UI controls
        /// </summary>
        private void InitializeComponents()
        {

            // A white image tinted black at alpha 170 and stretched over the whole page dims
            // whatever is behind it.
            HUDImage backdrop = new HUDImage("white.png");
            backdrop.Size = Size;
            backdrop.Color = ColorS.Black;
            backdrop.ConstrainProportions = false;
            backdrop.Alpha = 170;
            backdrop.Anchor = Anchor.Edges;
            this.Add(backdrop);

            this.boxContainer = new HUDContainerSimple();
            this.boxContainer.Size = new SizeS(500, 400);
            // HUDCentering, anchored to the page edges, keeps the fixed 500x400 box centered as
            // the page is resized.
            this.centering = new HUDCentering(this, boxContainer);
            this.centering.Anchor = Anchor.Edges;
            Add(this.centering);


            box = new HUDImage("box.png");
            box.ConstrainProportions = false;
            box.Size = this.boxContainer.Size;
            this.boxContainer.Add(box);

            icon = new HUDImage("dvd.png");
            icon.Size = new SizeS(64, 64);
            icon.Location = new PointS(20, 20);
            this.boxContainer.Add(icon);

            // Half-transparent black bar that UpdateSelection moves and resizes over the selected
            // row.
            this.selection = new HUDImage("white.png");
            this.selection.Color = ColorS.Black;
            this.selection.Alpha = 127;
            this.selection.ConstrainProportions = false;
            boxContainer.Add(selection);

            list = new HUDAlphaList(new SizeS(460, 22), false);
            // With the icon at 20,20 and 64 pixels tall, the list starts at y 94 and is 400 - 84 -
            // 20 = 296 high, leaving a 20-pixel bottom margin.
            list.Bounds = new RectangleS(20, icon.Bounds.Bottom + 10, 460, boxContainer.Size.Height - icon.Bounds.Bottom - 20);
            this.boxContainer.Add(list);

            // Only CD-ROM drives are listed. Each label keeps its DriveInfo in Tag, which the
            // refresh, the preselection and Select all read back.
            foreach (DriveInfo info in DriveInfo.GetDrives())
            {
                if (info.DriveType == DriveType.CDRom)
                {
                    HUDLabel drive = new HUDLabel(info.Name, "tahoma20b");
                    if (info.IsReady)
                    {
                        drive.Text = drive.Text + " " + info.VolumeLabel;
                    }
                    drive.Color = info.IsReady ? ColorS.White : ColorS.Red;
                    drive.Size = list.ItemSize;
                    drive.CharacterOffset = new PointS(0, -4);
                    drive.Tag = info;

                    list.Add(drive);
                }
            }
            // Places the highlight on the initial selection at once instead of animating it.
            this.UpdateSelection(false);
            lblTitle = new HUDLabel("Select DVD Drive", "tahoma30b");
            lblTitle.Size = new SizeS(boxContainer.Size.Width - icon.Bounds.Right - 10, 64);
            lblTitle.Location = new PointS(icon.Bounds.Right + 5, icon.Bounds.Top);
            lblTitle.Alignment = Alignment.MiddleLeft;
            boxContainer.Add(lblTitle);

            button = new HUDImage("webbutton.png");
            button.Size = new SizeS(70, 70);
            button.Location = new PointS(boxContainer.Size.Width - 100, boxContainer.Size.Height - 100);

            lblPress = new HUDLabel("Press web/ok button to Save", "tahoma20b");
            lblPress.Size = new SizeS(boxContainer.Size.Width - 110, 70);
            lblPress.Location = new PointS(0, button.Bounds.Top);
            lblPress.Alignment = Alignment.MiddleRight;

            this.trigger.TimeOut += new EventHandler(trigger_TimeOut);
            this.trigger.Trigger();
        }

        /// <summary>
        /// Rebuilds each label from the bare drive name on every tick, so the volume label is
        /// appended once rather than piling up. Ready drives are shown in white and others in red.
        /// Re-triggering at the end keeps the poll going until Close stops it.
        /// </summary>
        void trigger_TimeOut(object sender, EventArgs e)
        {
            foreach(HUDLabel label in list)
            {
                label.Color = label.GetTag<DriveInfo>().IsReady ? ColorS.White : ColorS.Red;
                label.Text = label.GetTag<DriveInfo>().Name;
                if (label.GetTag<DriveInfo>().IsReady)
                {
                    label.Text = label.Text + " " + label.GetTag<DriveInfo>().VolumeLabel;
                }
            }
            this.trigger.Trigger();
        }

        #region HUDControl Members
        public override void Show()
        {
            // Fades the page in to full opacity and resumes drive polling.
            Fade(255, 6f);
            this.trigger.Trigger();
            base.Show();
        }
        public override void Activate()
        {
            Fade(255, 6f);
            this.trigger.Trigger();
            base.Activate();
        }
        public override void Close()
        {
            Fade(0, 6f);
            // Stops polling so the closed page no longer refreshes its labels.
            this.trigger.Stop(false);
            base.Close();
        }
        public override void Update(TimeSpan ts)
        {
            // The polling trigger only advances here, so labels refresh only while the page
            // receives updates.
            trigger.Update();
            base.Update(ts);
        }
        #endregion
        public void UpdateSelection(bool animate)
        {
            this.list.MoveItems(animate);
            // The row position is relative to the list, so the list's own location is added to
            // place the highlight in box coordinates.
            this.selection.Destination = list.Location + this.list.Selection.Location;
            selection.DestinationSize = this.list.Selection.Size;
            // Without animation the highlight jumps straight to its target location and size.
            if (!animate)
            {
                selection.Location = selection.Destination;
                selection.Size = (SizeS)selection.DestinationSize;
            }
        }
        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Up:
                    this.list.SelectedIndex--;
                    this.UpdateSelection(true);
                    break;
                case HUDCommands.Down:
                    this.list.SelectedIndex++;
                    this.UpdateSelection(true);
                    break;
                case HUDCommands.Back:
                    SharpMedia.Back();
                    break;
                case HUDCommands.Select:
                    // Select is ignored on an empty list or on a drive without a ready disc, and
                    // the page stays open.
                    if (list.Count == 0 || !list.SelectedControl.GetTag<DriveInfo>().IsReady)
                    {
                        break;
                    }
                    // Leaves this page first. The player is then created with this page's parent
                    // as its parent.
                    SharpMedia.Back();

                    VideoList vlist = new VideoList();
                    // Plays one source named after the volume label, pointing at VIDEO_TS.IFO
                    // inside the VIDEO_TS folder of the drive root, e.g. D:\VIDEO_TS\VIDEO_TS.IFO.
                    vlist.Add(new VideoSource(list.SelectedControl.GetTag<DriveInfo>().VolumeLabel,
                        Path.Combine(list.SelectedControl.GetTag<DriveInfo>().RootDirectory.FullName, "VIDEO_TS", "VIDEO_TS.IFO")));
                    PlayerPage page = new PlayerPage((MediaPage)parent, vlist);
                    SharpMedia.Navigate(page);

                    break;

                // These commands are swallowed here and never reach the parent.
                case HUDCommands.Left:
                case HUDCommands.Right:
                case HUDCommands.PageUp:
                case HUDCommands.PageDown:
                case HUDCommands.Pause:
                case HUDCommands.Play:
                    break;
                // Every other command is forwarded to the parent page when there is one.
                default:
                    if (this.parent != null)
                    {
                        this.parent.Command(command, tag);
                    }
                    break;
            }
        }
    }
}
