/*
 * Horizontal list that keeps the selected item in the middle of its width. Whenever the selection
 * or the size changes, StartIndex is set to the selected index minus half the number of whole
 * items that fit. ResizeMove also recomputes the pixel offset.
 */
using Velravan.SimpleHUD;

namespace SharpMedia.Controls
{
    public class HUDCenterList : HUDAlphaList
    {
        public HUDCenterList(SizeS itemSize) : base(itemSize, true)
        {
            // With five 100 px items across, this gives -2, so item 0 lands in the middle slot.
            SetStartIndex((int)(Bounds.Width / itemSize.Width / -2), false);
        }

        public PointS CenterOffset { get; set; }

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            base.ResizeMove(oldRect, newRect);
            // Any leftover width is split evenly, and an even item count adds a half-item shift,
            // plus CenterOffset. Width 400 with 100 px items gives 0 + (-50).
            Offset = new PointS(newRect.Width % itemSize.Width / 2 + itemSize.Width / 2 * ((int)(newRect.Width / itemSize.Width) % 2 == 0 ? -1 : 0), 0) + CenterOffset;
            SetStartIndex((int)(newRect.Width / itemSize.Width / -2) + SelectedIndex);
        }
        public override int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                if (selectedIndex != value)
                {
                    SetSelectedIndex(value);
                    StartIndex = (int)(Bounds.Width / itemSize.Width / -2) + SelectedIndex;
                }
            }
        }
    }
}
