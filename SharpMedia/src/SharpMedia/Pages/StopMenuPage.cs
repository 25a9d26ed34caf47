/*
 * A translucent overlay page shown over playback with four large icons: previous, resume/restart,
 * next and return to menu. Each icon has a label centred beneath it. The constructor builds the
 * controls and hides previous or next when the VideoList selection is at the first or last item.
 * Commands move the list selection or raise StopPressed, PlayPressed or FileSwitched, then call
 * SharpMedia.Back to leave the page. The icon layout is recalculated from the page bounds on
 * resize.
 */
using System;
using System.Web;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Pages
{
    public class StopMenuPage : MediaPage
    {
        /// <summary>
        /// When true, playback has reached the end, so the play label offers a restart instead of
        /// resuming.
        /// </summary>
        public bool EndOfTheLine { get; set; }

        public VideoList VideoList { get; set; }

        public event EventHandler StopPressed;
        public event EventHandler PlayPressed;
        public event EventHandler FileSwitched;

        private HUDLabel lblStopPrev;
        private HUDLabel lblStopNext;
        private HUDLabel lblStopPlay;
        private HUDLabel lblStopStop;
        private HUDImage stopMenuBack;
        private HUDImage imgStopNext;
        private HUDImage imgStopPrev;
        private HUDImage imgStopStop;
        private HUDImage imgStopPlay;
        private HUDContainerSimple stopMenu;

        public StopMenuPage(VideoList videoList, bool end, HUDPage parent)
            : base(parent)
        {
            this.VideoList = videoList;
            EndOfTheLine = end;
            stopMenu = new HUDContainerSimple();
            stopMenu.Size = Size;
            stopMenu.Anchor = Anchor.All;
            Add(stopMenu);

            // A stretched white image tinted black at alpha 127 dims the content behind the menu.
            stopMenuBack = new HUDImage("white.png");
            stopMenuBack.ConstrainProportions = false;
            stopMenuBack.Color = ColorS.Black;
            stopMenuBack.Bounds = Bounds;
            stopMenuBack.Alpha = 127;
            stopMenuBack.Anchor = Anchor.All;
            stopMenu.Add(stopMenuBack);

            imgStopPrev = new HUDImage("pb_previous140.png");
            imgStopPrev.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopPrev);

            imgStopPlay = new HUDImage("pb_play140.png");
            imgStopPlay.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopPlay);

            imgStopStop = new HUDImage("pb_stop140.png");
            imgStopStop.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopStop);
            
            imgStopNext = new HUDImage("pb_next140.png");
            imgStopNext.Size = new SizeS(140, 140);
            stopMenu.Add(imgStopNext);

            lblStopNext = new HUDLabel("Next episode", "tahoma38b");
            lblStopNext.Size = new SizeS(220, 50);
            lblStopNext.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopNext);

            lblStopPlay = new HUDLabel("Resume episode", "tahoma38b");
            lblStopPlay.Size = new SizeS(220, 50);
            lblStopPlay.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopPlay);

            lblStopPrev = new HUDLabel("Previous episode", "tahoma38b");
            lblStopPrev.Size = new SizeS(320, 50);
            lblStopPrev.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopPrev);

            lblStopStop = new HUDLabel("Return to menu", "tahoma38b");
            lblStopStop.Size = new SizeS(320, 50);
            lblStopStop.Alignment = Alignment.MiddleCenter;
            stopMenu.Add(lblStopStop);

            SetStopMenuPos();
            // Visibility is decided only here, from the selection at construction time.
            imgStopPrev.Visible = lblStopPrev.Visible = videoList.SelectedIndex > 0;
            imgStopNext.Visible = lblStopNext.Visible = videoList.SelectedIndex < videoList.Count - 1;
            lblStopPrev.Text = "Previous file";
            lblStopNext.Text = "Next file";
            // SelectedItem is read only when end is true, to put the file's name in the restart
            // label.
            lblStopPlay.Text = end ? "Restart " + videoList.SelectedItem.Name : "Resume";
        }

        /// <summary>
        /// Everything is placed relative to the play icon. For a 1280x720 page, play sits at (570,
        /// 185) with its bottom at 325. Previous sits at 250 and next at 890, on the same row, and
        /// stop sits at (570, 395). Each label's offset is half of (label width minus 140) to the
        /// left, which centres it under its icon. For example, the 320-wide previous label starts
        /// at 160, and 160 + 160 = 320, the icon's centre.
        /// </summary>
        private void SetStopMenuPos()
        {
            imgStopPlay.Location = new PointS(Bounds.Width / 2 - 70, Bounds.Height / 2 - 175);

            lblStopPlay.Location = new PointS(imgStopPlay.Bounds.Left - 40,
                imgStopPlay.Bounds.Bottom + 10);

            imgStopPrev.Location = new PointS(imgStopPlay.Bounds.Left - 320,
                imgStopPlay.Bounds.Top);

            lblStopPrev.Location = new PointS(imgStopPrev.Bounds.Left - 90,
                imgStopPrev.Bounds.Bottom + 10);

            imgStopNext.Location = new PointS(imgStopPlay.Bounds.Left + 320,
                imgStopPlay.Bounds.Top);

            lblStopNext.Location = new PointS(imgStopNext.Bounds.Left - 40,
                imgStopNext.Bounds.Bottom + 10);

            imgStopStop.Location = new PointS(imgStopPlay.Bounds.Left,
                imgStopPlay.Bounds.Bottom + 70);

            lblStopStop.Location = new PointS(imgStopStop.Bounds.Left - 90,
                imgStopStop.Bounds.Bottom + 10);
        }

        public override void ResizeMove(Velravan.SimpleHUD.RectangleS oldRect, Velravan.SimpleHUD.RectangleS newRect)
        {
            // imgStopPlay is null until the constructor has created the controls, so a resize
            // arriving earlier skips the layout.
            if (imgStopPlay != null)
            {
                SetStopMenuPos();
            }
            base.ResizeMove(oldRect, newRect);
        }

        public override void Close()
        {
            // The fade starts before the base Close runs.
            Fade(0);
            base.Close();
        }

        public override void Show()
        {
            Fade(255);
            base.Show();
        }

        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Previous:
                    // Previous and Next do nothing at the list ends. When they do move,
                    // FileSwitched fires after the index changes, so handlers see the new
                    // selection.
                    if (VideoList.SelectedIndex > 0)
                    {
                        VideoList.SelectedIndex--;
                        if (FileSwitched != null) FileSwitched(this, EventArgs.Empty);
                        SharpMedia.Back();
                    }
                    break;

                case HUDCommands.Next:
                    if (VideoList.SelectedIndex < VideoList.Count -1)
                    {
                        VideoList.SelectedIndex++;
                        if (FileSwitched != null) FileSwitched(this, EventArgs.Empty);
                        SharpMedia.Back();
                    }
                    break;

                case HUDCommands.Stop:
                    if (StopPressed != null) StopPressed(this, EventArgs.Empty);
                    SharpMedia.Back();
                    break;

                // Play and PlayPause are handled the same way. Commands not listed here are
                // ignored.
                case HUDCommands.Play:
                case HUDCommands.PlayPause:
                    if (PlayPressed != null) PlayPressed(this, EventArgs.Empty);
                    SharpMedia.Back();
                    break;

                // Back returns to the player as it is.
                case HUDCommands.Back:
                    SharpMedia.Back();
                    break;
            }
        }
    }
}
