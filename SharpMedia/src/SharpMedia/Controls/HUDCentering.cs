/*
 * A container sized to its parent that keeps one child centered inside it. It recenters the child
 * when it is itself resized or moved, and also when Update sees that the child's size has changed.
 */
using System;
using Velravan.SimpleHUD;

namespace SharpMedia.Controls {
    public class HUDCentering : HUDContainerSimple {
        private HUDControl item;
        /// <summary>
        /// The last child size seen; Update compares it against the current size to notice a
        /// resize.
        /// </summary>
        private SizeS itemSize;

        public HUDCentering(HUDControl parent, HUDControl item) {
            this.item = item;
            this.itemSize = item.Size;
            Size = parent.Size;
            // Anchored on all sides so it follows the parent's size.
            Anchor = Anchor.Left | Anchor.Right | Anchor.Top | Anchor.Bottom;
            Add(item);
        }

        public override void Update(TimeSpan ts) {
            base.Update(ts);
            if (itemSize != item.Size) {
                // Centers by halving the free space, for example width 400 with a 100-wide child
                // puts x at 150.
                item.Location = new PointS((Bounds.Width - item.Size.Width) / 2, (Bounds.Height - item.Bounds.Height) / 2);
                itemSize = item.Size;
            }
        }

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect) {
            base.ResizeMove(oldRect, newRect);
            item.Location = new PointS((Bounds.Width - item.Size.Width) / 2, (Bounds.Height - item.Bounds.Height) / 2);
        }
    }
}
