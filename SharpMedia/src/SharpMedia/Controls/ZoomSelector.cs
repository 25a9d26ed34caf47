/*
 * Offers three video framing modes and applies each one as soon as the highlight lands on it. Up
 * and Down read the Zoom value from the selected row's Tag, store it in currentZoom and pass it to
 * SetZoom. SetZoom sets the video's Bounds and ConstrainProportions from Options.Bounds. Selected
 * only places the highlight and does not match it to the current mode. Reapply runs SetZoom again
 * with the stored mode.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class ZoomSelector : ListContextBarItem {
        /// <summary>
        /// Starts as Normal, the enum's first member, until a move changes it.
        /// </summary>
        private Zoom currentZoom;

        public ZoomSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {

            list.Clear();
            // Three rows of 30 pixels make the box 90 high.
            Control.Size = new SizeS(Control.Size.Width, list.ItemSize.Height * 3);

            //ok
            HUDContainerSimple ok = new HUDContainerSimple();
            ok.Size = list.ItemSize;
            // Each row's Tag holds the Zoom value that Up and Down cast back.
            ok.Tag = Zoom.Normal;
            list.Add(ok);
            HUDLabel lblOk = new HUDLabel("No Zoom", "tahoma23b");
            lblOk.Size = list.ItemSize;
            ok.Add(lblOk);

            //ok zoom 2
            ok = new HUDContainerSimple();
            ok.Size = list.ItemSize;
            ok.Tag = Zoom.Stretch;
            list.Add(ok);
            lblOk = new HUDLabel("Stretch", "tahoma23b");
            lblOk.Size = list.ItemSize;
            ok.Add(lblOk);

            //ok zoom 3
            ok = new HUDContainerSimple();
            ok.Size = list.ItemSize;
            ok.Tag = Zoom.FullscreenToWidescreen;
            list.Add(ok);
            lblOk = new HUDLabel("Zoom 16:9", "tahoma23b");
            lblOk.Size = list.ItemSize;
            ok.Add(lblOk);
        }

        public override void Selected() {
            base.Selected();
            UpdateList(false);
        }

        public override void Up() {
            base.Up();
            currentZoom = (Zoom)list.SelectedControl.Tag;
            SetZoom(currentZoom);
        }

        public override void Down() {
            base.Down();
            currentZoom = (Zoom)list.SelectedControl.Tag;
            SetZoom(currentZoom);
        }

        private void SetZoom(Zoom z) {
            switch (z) {
                case Zoom.Normal:
                    // Fills the area while keeping the picture's proportions.
                    Options.Video.Bounds = Options.Bounds;
                    Options.Video.ConstrainProportions = true;
                    break;
                case Zoom.Stretch:
                    // Stretches the video over the whole area with no regard to proportions.
                    Options.Video.ConstrainProportions = false;
                    Options.Video.Bounds = Options.Bounds;
                    break;
                case Zoom.FullscreenToWidescreen:
                    Options.Video.ConstrainProportions = false;
                    // newSize.Width is the width used for a 4:3 frame inside the current bounds.
                    RectangleS newSize = HUDImage.ResizeConstrained(true, new SizeS(4, 3), Options.Bounds.Size);
                    // Multiplies before dividing to keep integer precision; if newSize.Width were
                    // 960 on 1280x720 bounds, the video would become 1280x960.
                    SizeS newVideoSize = new SizeS(Options.Bounds.Width, Options.Bounds.Height * Options.Bounds.Width / newSize.Width);
                    // A negative y spreads the extra height evenly above and below; in that
                    // example it is -(960-720)/2, which is -120.
                    PointS newVideoPoint = new PointS(0, -(newVideoSize.Height - Options.Bounds.Height) / 2);
                    Options.Video.Bounds = new RectangleS(newVideoPoint, newVideoSize);
                    break;
            }
        }

        public override void Ok() {

        }

        public override void Reapply() {
            // Re-applies the last mode chosen with Up or Down.
            SetZoom(currentZoom);
        }

        /// <summary>
        /// Used only as row Tags and in SetZoom.
        /// </summary>
        private enum Zoom {
            Normal,
            Stretch,
            FullscreenToWidescreen,
        }
    }
}
