/*
 * Runs an overlay page that reports volume and database activity. A panel parked past the right
 * edge slides in while volumes scan or disks change, showing one VolumeItem row per online volume.
 * Each Update copies scan messages and import state into the rows and marks rows whose volume went
 * offline. After a one-second delay it slides those rows out and drops them. Disk events refresh
 * the volume list and queue notifications on the job queue; separate members dim the background on
 * lock and show a warning box.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Velravan.Media;
using Velravan.Utilities;
using Velravan.SimpleHUD;
using System.IO;
using Velravan.WebScraper;
using SharpMedia.Controls;
using System.Drawing;
namespace SharpMedia.Pages
{
    public class OverlayPage2 : MediaPage
    {
        /// <summary>
        /// Static, so every OverlayPage2 shares one monitor, and each constructed page adds its own
        /// DiskFound and DiskRemoved handlers to it.
        /// </summary>
        public static DiskMonitor diskMonitor = new DiskMonitor();


        HUDImage background;
        HUDContainerSimple warningBox;
        HUDContainerSimple bottomBox;

        HUDContainerSimple hdBox;
        HUDMoveList hdList;
        object objectLock = new object();

        /// <summary>
        /// The delays are 3 s before the panel hides, 1 s before offline rows are removed, and 1 s
        /// before a lock dims the background.
        /// </summary>
        TripTrigger volumeBoxTrigger = new TripTrigger(new TimeSpan(0, 0, 0, 3));
        TripTrigger removeTrigger = new TripTrigger(new TimeSpan(0, 0, 0, 1));
        TripTrigger lockTrigger = new TripTrigger(new TimeSpan(0, 0, 1));

        public OverlayPage2()
            : base(null)
        {

            diskMonitor.DiskFound += new DeviceChangedEventHandler(diskMonitor_DiskFound);
            diskMonitor.DiskRemoved += new DeviceChangedEventHandler(diskMonitor_DiskRemoved);


            // A full-page black image at alpha 0, anchored on all sides; its alpha is the dim
            // level set by the lock methods.
            background = new HUDImage("white.png") { ConstrainProportions = false, Color = ColorS.Black, Size = Size, Anchor = Anchor.Left | Anchor.Right | Anchor.Top | Anchor.Bottom, Alpha = 0 };

            Add(background);

            bottomBox = new HUDContainerSimple();
            bottomBox.Location = new PointS(0, Size.Height - 128);
            bottomBox.Size = new SizeS(Size.Width, 128);
            bottomBox.Anchor = Anchor.Left | Anchor.Right | Anchor.Bottom;
            Add(bottomBox);

            // The warning box starts invisible and is centred in the 128 px bottom strip;
            // ShowLockedWarning fades it in and InterfaceUnlocked fades it out.
            warningBox = new HUDContainerSimple();
            warningBox.Size = new SizeS(400, 64);
            warningBox.Alpha = 0;

            bottomBox.Add(new HUDCentering(bottomBox, warningBox));

            HUDImage boarder = new HUDImage("selection.png");
            boarder.Size = warningBox.Size;
            boarder.ConstrainProportions = false;
            boarder.Alpha = 255;
            warningBox.Add(boarder);

            HUDImage warningImage = new HUDImage("no.png");
            warningImage.Size = new SizeS(64, 64);
            warningBox.Add(warningImage);

            HUDLabel warningLabel = new HUDLabel("Database is updating, please wait...", "tahoma23b");
            warningLabel.Size = new SizeS(338, 64);
            warningLabel.Location = new PointS(64, 0);
            warningLabel.Alignment = Alignment.MiddleLeft;
            warningBox.Add(warningLabel);

            // The panel is 200 px wide and starts at x = Size.Width, just past the right edge; the
            // volume box trigger moves it between there and Size.Width - 200.
            hdBox = new HUDContainerSimple();
            hdBox.Size = new SizeS(200, Size.Height);
            hdBox.Anchor = Anchor.Right | Anchor.Top | Anchor.Bottom;
            hdBox.Location = new PointS(Size.Width, 0);
            hdBox.MovementSpeed = 10;
            Add(hdBox);

            // The 70 px row height is the step used for every DestinationSize height below.
            hdList = new HUDMoveList(new SizeS(200, 70), false);
            hdList.Size = new SizeS(200, 70);
            hdBox.Add(new HUDCentering(hdBox, hdList));

            volumeBoxTrigger.FirstTrigger += new EventHandler(volumeBoxTrigger_FirstTrigger);
            volumeBoxTrigger.TimeOut += new EventHandler(volumeBoxTrigger_TimeOut);

            lockTrigger.TimeOut += new EventHandler(lockTrigger_TimeOut);
            removeTrigger.TimeOut += new EventHandler(removeTrigger_TimeOut);

            SharpMedia.Volumes.DatabaseUpdateBegun += new EventHandler(volumeScanner_ScanBegun);
            SharpMedia.Volumes.ScanComplete += new EventHandler(volumeScanner_ScanComplete);

            // With a debugger attached no scan starts here; the Update command can still start
            // one.
            if (!Debugger.IsAttached)
                BeginImport();

        }

        /// <summary>
        /// Rows whose volume is still offline leave the list, with i-- so the next row is not
        /// skipped, and are re-added to hdBox. Adding the list's Location keeps each row at the
        /// same spot in hdBox coordinates. The row then moves 200 px right, the panel's width, and
        /// Update drops it once it stops moving.
        /// </summary>
        private void removeTrigger_TimeOut(object sender, EventArgs e)
        {
            volumeBoxTrigger.Trigger();

            for (int i = 0; i < hdList.Count; i++)
            {
                var item = hdList.Get<VolumeItem>(i);

                if (!SharpMedia.Volumes.IsOnline(item.Volume))
                {
                    hdList.RemoveAt(i--);
                    hdBox.Add(item);
                    item.MovementSpeed = 3.1f;
                    item.Location += hdList.Location;
                    item.Destination = item.Location + new PointS(200, 0);

                }
                // A disk plugged back in before this timeout keeps its row and is shown again.
                else if (item.Disconnected)
                    item.Disconnected = false;
            }

            // The remaining rows close up, as after a reconcile in Update.
            hdList.DestinationSize = (PointS)new SizeS(200, 70 * hdList.Count);
            hdList.MoveItems(true);
        }

        void volumeBoxTrigger_TimeOut(object sender, EventArgs e)
        {
            hdBox.Destination = new PointS(Size.Width, 0);

            foreach (VolumeItem i in hdList)
                i.MessageLabel.Fade(0, 6);

        }

        /// <summary>
        /// Slides the panel in and empties each message before fading it in; Update then writes
        /// fresh messages.
        /// </summary>
        void volumeBoxTrigger_FirstTrigger(object sender, EventArgs e)
        {
            hdBox.Destination = new PointS(Size.Width - 200, 0);

            foreach (VolumeItem i in hdList)
            {
                i.MessageLabel.Text = "";
                i.MessageLabel.Fade(255, 6);
            }

        }

        public override void Update(TimeSpan ts)
        {

            volumeBoxTrigger.Update(ts);

            // While volumes are incomplete the panel is triggered on every frame.
            if (!SharpMedia.Volumes.Complete)
                volumeBoxTrigger.Trigger();

            foreach (VolumeItem i in hdList)
            {
                if (!i.Disconnected)
                {
                    if (!SharpMedia.Volumes.Complete)
                        i.MessageLabel.Text = SharpMedia.Volumes.GetMessage(i.Volume);
                    // Importing holds the last state seen, so the icon fades only on a change.
                    // When an import ends, the final message is written once, since the per-frame
                    // copy above stops once Volumes.Complete is true.
                    if (SharpMedia.Volumes.IsImporting(i.Volume))
                    {
                        if (!i.Importing)
                            i.UpdateIcon.Fade(255, 6);
                        i.Importing = true;

                    }
                    else if (!SharpMedia.Volumes.IsImporting(i.Volume) && i.Importing)
                    {
                        i.MessageLabel.Text = SharpMedia.Volumes.GetMessage(i.Volume);
                        i.UpdateIcon.Fade(0, 6);
                        i.Importing = false;
                    }
                }
            }



            base.Update(ts);
            lockTrigger.Update(ts);
            removeTrigger.Update(ts);


            // Reconciles only when the counts differ. For example, with two rows and one volume
            // unplugged, the count is 2 against 1: the row is marked Disconnected and
            // removeTrigger started. The Disconnected check keeps later frames from retriggering
            // it until the row is gone. Online volumes with no matching row get one added.
            if (hdList.Count != SharpMedia.Volumes.OnlineVolumes.Count)
            {
                for (int i = 0; i < hdList.Count; i++)
                {
                    var item = hdList.Get<VolumeItem>(i);
                    if (!item.Disconnected && !SharpMedia.Volumes.IsOnline(item.Volume))
                    {
                        item.Disconnected = true;
                        removeTrigger.Trigger();

                    }
                }

                for (int i = 0; i < SharpMedia.Volumes.OnlineVolumes.Count; i++)
                {
                    bool found = false;
                    foreach (VolumeItem item in hdList)
                        if (item.Volume == SharpMedia.Volumes.OnlineVolumes[i].Volume)
                        {
                            found = true;
                            break;
                        }
                    if (!found)
                    {
                        var volumeItem = new VolumeItem(SharpMedia.Volumes.OnlineVolumes[i].Volume); ;
                        hdList.Add(volumeItem);
                        // The height grows 70 px per row, e.g. 3 rows give 210, and
                        // MoveItems(true) lays the rows out again. The new row is then put 400 px
                        // right of its Destination so it slides in from outside the panel.
                        hdList.DestinationSize = (PointS)new SizeS(200, 70 * hdList.Count);
                        hdList.MoveItems(true);


                        volumeItem.Location = volumeItem.Destination + new PointS(400, 0);

                    }
                }


                // Runs again so the size also fits when rows were only marked disconnected and
                // none were added.
                hdList.DestinationSize = (PointS)new SizeS(200, 70 * hdList.Count);
                hdList.MoveItems(true);
            }

            // hdBox holds the centering wrapper and rows moved out by removeTrigger_TimeOut; only
            // VolumeItems that finished moving are removed, with i-- so the next entry is not
            // skipped.
            for (int i = 0; i < hdBox.Count; i++)
            {
                if (hdBox[i] is VolumeItem)
                    if (!hdBox[i].IsMoving)
                        hdBox.RemoveAt(i--);
            }




        }

        /// <summary>
        /// One 200x70 panel row for a volume name: disk icon, name label, import icon at alpha 0
        /// and message label; its border is 400 px wide.
        /// </summary>
        private class VolumeItem : HUDContainerSimple
        {


            public HUDLabel MessageLabel { get; set; }
            public HUDImage UpdateIcon { get; set; }
            public string Volume { get; private set; }
            HUDImage HDImage;
            public bool Importing { get; set; }

            bool disconnected;
            /// <summary>
            /// Setting true turns the disk icon red and writes "Disconnected..."; setting false
            /// only restores the white icon and leaves the message text as it is.
            /// </summary>
            public bool Disconnected { get { return disconnected; } set { disconnected = value; if (value) { HDImage.Color = ColorS.Red; MessageLabel.Text = "Disconnected..."; } else HDImage.Color = ColorS.White; } }

            public VolumeItem(string volume)
            {
                this.Volume = volume;
                InitializeComponents();
            }

            public void InitializeComponents()
            {
                this.Size = new SizeS(200, 70);
                this.Anchor = Anchor.Right | Anchor.Top;
                MovementSpeed = 5;
                HUDImage boarder = new HUDImage("selection.png");
                boarder.Size = new SizeS(400, 64);
                boarder.Location = new PointS(0f, 2); ;
                Add(boarder);
                HDImage = new HUDImage("harddisk.png");
                HDImage.Size = new SizeS(60, 60);
                HDImage.Location = new PointS(2, 4);
                Add(HDImage);

                HUDLabel volumeLabel = new HUDLabel(this.Volume, "tahoma14b");
                volumeLabel.Bounds = new RectangleS(HDImage.Bounds.Right + 2, HDImage.Bounds.Top + 4, 138, 30);
                volumeLabel.WordBreak = false;

                Add(volumeLabel);

                UpdateIcon = new HUDImage("import.png");
                UpdateIcon.Size = new SizeS(30, 30);
                UpdateIcon.Location = new PointS(32, 34);
                UpdateIcon.Alpha = 0;
                UpdateIcon.FadeOnLoad = false;
                Add(UpdateIcon);
                MessageLabel = new HUDLabel("", "tahoma12b");
                MessageLabel.Bounds = new RectangleS(HDImage.Bounds.Right + 10, HDImage.Bounds.Top + 20, 130, 34);
                MessageLabel.Alpha = 255;
                Add(MessageLabel);





            }
        }

        /// <summary>
        /// Pairs with volumeScanner_ScanBegun: WaitForLock when a database update begins, then
        /// WorkDone followed by Distribute when the scan completes.
        /// </summary>
        void volumeScanner_ScanComplete(object sender, EventArgs e)
        {
            SharpMedia.WorkDone();
            SharpMedia.Volumes.Distribute();
        }

        void volumeScanner_ScanBegun(object sender, EventArgs e)
        {
            SharpMedia.WaitForLock();
        }

        void BeginImport()
        {
            SharpMedia.Volumes.Scan();
        }

        /// <summary>
        /// Looks for a media root on the new drive, passing 2 as the second argument, and starts a
        /// full Volumes.Scan only if one is found.
        /// </summary>
        void BeginImport(DriveInfo volume)
        {

            string root = SharpMedia.Volumes.FindMediaRoot(volume.RootDirectory.FullName, 2);
            if (root != null)
            {


                SharpMedia.Volumes.Scan();
            }

        }

        /// <summary>
        /// RefreshVolumes runs inside the handler, while the media notification and panel trigger
        /// are queued on JobQueue.
        /// </summary>
        void diskMonitor_DiskRemoved(object sender, DriveInfo volume)
        {
            SharpMedia.Volumes.RefreshVolumes();
            SharpMedia.JobQueue.Enqueue(SharpMedia.NotifyMediaChanges);
            SharpMedia.JobQueue.Enqueue(volumeBoxTrigger.Trigger);
        }

        /// <summary>
        /// The import check runs through Util.RunAsync with the found drive; the queued jobs are
        /// the panel trigger, then the media notification.
        /// </summary>
        void diskMonitor_DiskFound(object sender, DriveInfo volume)
        {
            SharpMedia.Volumes.RefreshVolumes();



            Util.RunAsync(BeginImport, volume);
            SharpMedia.JobQueue.Enqueue(volumeBoxTrigger.Trigger);
            SharpMedia.JobQueue.Enqueue(SharpMedia.NotifyMediaChanges);


        }

        protected override void MediaChanged(TestData obj)
        {
            base.MediaChanged(obj);
        }


        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Update:
                    BeginImport();
                    break;
                case HUDCommands.SwitchWindowedMode:
                    // WindowedFullScreen becomes BorderlessWindow, and any other mode, FullScreen
                    // included, becomes WindowedFullScreen.
                    SharpMedia.Engine.Windowed = SharpMedia.Engine.Windowed == WindowMode.WindowedFullScreen ? WindowMode.BorderlessWindow : WindowMode.WindowedFullScreen;
                    break;
                case HUDCommands.SwitchFullscreenMode:
                    // Any mode other than FullScreen becomes FullScreen, and FullScreen becomes
                    // BorderlessWindow.
                    SharpMedia.Engine.Windowed = SharpMedia.Engine.Windowed != WindowMode.FullScreen ? WindowMode.FullScreen : WindowMode.BorderlessWindow;
                    break;
            }
        }

        /// <summary>
        /// Starts the one-second lock delay; lockTrigger_TimeOut then fades the background to 127,
        /// while InterfaceUnlocked stops the trigger and fades the background and warning back to
        /// 0.
        /// </summary>
        public void InterfaceLocked()
        {
            lockTrigger.Trigger();
        }

        void lockTrigger_TimeOut(object sender, EventArgs e)
        {
            background.Fade(127, 2);
        }

        public void InterfaceUnlocked()
        {
            lockTrigger.Stop(false);
            warningBox.Fade(0, 2);

            background.Fade(0, 2);

        }

        public void ShowLockedWarning()
        {
            warningBox.Fade(255, 2);
        }
    }

}
