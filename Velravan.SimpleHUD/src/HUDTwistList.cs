/*
 * Horizontal selector that keeps the chosen item at Offset, lays the following items out to its
 * right and the earlier ones to its left, and shows arrows when more items lie on either side.
 * Items live in an inner container, so the Add, Remove and Count overrides act on that container
 * and leave the two arrows out. A change of selection lays everything out again through MoveItems,
 * either at once or by setting destinations to animate. Update then raises SelectedStoppedMoving
 * once the selected item has arrived.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Velravan.SimpleHUD
{
    [Serializable]
    public class HUDTwistList : HUDContainerSimple
    {
        protected HUDContainerSimple list;

        protected int selectedIndex;
        /// <summary>
        /// Set when an animated move starts and cleared in Update; because it is not serialized, it
        /// is false after deserialization.
        /// </summary>
        [NonSerialized()]
        protected bool moving;

        public float Padding { get; set; }
        public PointS Offset { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }

        public event EventHandler<SelectionEventArgs> SelectedIndexChanged;
        public event EventHandler SelectedStoppedMoving;

        public HUDTwistList()
        {
            Padding = 5;
            LeftMargin = 5;
            RightMargin = 5;

            // Takes the list's size at construction and follows later resizes through its anchors.
            list = new HUDContainerSimple() { Size = this.Size, Anchor = Anchor.Top | Anchor.Bottom | Anchor.Left | Anchor.Right };
            LeftArrow = new HUDImage("back.png");
            RightArrow = new HUDImage("select.png");

            base.Add(list);
            base.Add(LeftArrow);
            base.Add(RightArrow);
        }

        public HUDImage LeftArrow { get; private set; }
        public HUDImage RightArrow { get; private set; }

        public virtual int SelectedIndex
        {
            get { return selectedIndex; }
            // Acts only on a new value, and MoveItems may clamp it, so the event fires only if the
            // final index differs: at index 0, setting -1 is clamped back to 0 and raises nothing.
            set 
            {
                if (selectedIndex != value)
                {
                    int oldIndex = selectedIndex;
                    selectedIndex = value;
                    MoveItems(true); 

                    if (oldIndex != selectedIndex && SelectedIndexChanged != null)
                        SelectedIndexChanged(this, new SelectionEventArgs(oldIndex, true));
                }
            }
        }

        /// <summary>
        /// Unlike the setter, this lays the items out again even for the same index and lets the
        /// caller turn animation off.
        /// </summary>
        public virtual void SetSelectedIndex(int value, bool animate)
        {
            int oldIndex = selectedIndex;
            selectedIndex = value;
            MoveItems(animate);

            if (oldIndex != selectedIndex && SelectedIndexChanged != null)
                SelectedIndexChanged(this, new SelectionEventArgs(oldIndex, animate));
        }

        public T GetSelectedControl<T>() where T : HUDControl
        {
            return (T)list[selectedIndex];
        }

        /// <summary>
        /// Null when the index is out of range, as it is for an empty list.
        /// </summary>
        public HUDControl SelectedControl
        {
            get
            {
                if (selectedIndex >= 0 && selectedIndex < list.Count)
                    return list[selectedIndex];
                else
                    return null;
            }
        }

        public override void  Add(HUDControl item)
        {
            list.Add(item);
        }

        public override void  Clear()
        {
            list.Clear();
        }

        public override T Get<T>(int index)
        {
            return list.Get<T>(index);
        }

        public override bool  Contains(HUDControl item)
        {
            return list.Contains(item);
        }

        public override int Count
        {
            get
            {
                return list.Count;
            }
        }

        public override void  AddRange(params HUDControl[] items)
        {
            list.AddRange(items);
        }

        public override void  AddRange(ICollection<HUDControl> items)
        {
            list.AddRange(items);
        }

        public override bool  Remove(HUDControl item)
        {
            return list.Remove(item);
        }


        /// <summary>
        /// While moving, waits for the selected item to stop and then raises SelectedStoppedMoving
        /// once; if there is no longer a selected item, the flag is only cleared.
        /// </summary>
        public override void Update(TimeSpan ts)
        {
            base.Update(ts);
            if(moving)
            {
                if(SelectedControl == null)
                {
                    moving = false;
                }
                else if (!SelectedControl.IsMoving)
                {
                    moving = false;
                    if (SelectedStoppedMoving != null)
                        SelectedStoppedMoving(this, null);
                }
            }
        }

        /// <summary>
        /// Clamps the index first; for an empty list it ends up at -1.
        /// </summary>
        public virtual void MoveItems(bool animate)
        {
            if (selectedIndex < 0)
                selectedIndex = 0;

            if (selectedIndex >= list.Count)
                selectedIndex = list.Count - 1;

            // Each arrow is as wide as its margin and as tall as the list; the left arrow ends
            // Padding/2 before Offset.
            LeftArrow.Size = new SizeS(LeftMargin, this.Size.Height);
            LeftArrow.Location = new PointS(Offset.X - LeftArrow.Size.Width - Padding / 2, 0);
            // The left arrow is hidden on the first item and shown at half alpha, 127, otherwise.
            if (selectedIndex == 0 || list.Count == 0)
            {
                if (animate)
                    LeftArrow.Fade(0, 6);
                else
                    LeftArrow.Alpha = 0;
            }
            else
            {
                if (animate)
                    LeftArrow.Fade(255 / 2, 6);
                else
                    LeftArrow.Alpha = 255 / 2;
            }

            // Worked example with Offset.X 100, Padding 10, both margins 50, item widths 80, 60
            // and 70, and index 1: item 1 goes to 100 and item 2 to 100+60+10+50 = 220. Going left
            // from 100-50 = 50, item 0 goes to 50-90 = -40. The left arrow sits at 45 and the
            // right arrow at 100+5+60 = 165.
            PointS current = Offset;
            for (int i = selectedIndex; i < list.Count; i++)
            {
                if(animate)
                    list[i].Destination = current;
                else
                    list[i].Location = current;

                current += new PointS(list[i].Size.Width + Padding, 0);
                // The right margin is added only after the selected item, which leaves room for
                // the right arrow.
                if (i == selectedIndex)
                    current += new PointS(RightMargin, 0);
            }
            current = Offset - new PointS(LeftMargin, 0);
            for (int i = selectedIndex - 1; i >= 0; i--)
            {
                current -= new PointS(list[i].Size.Width + Padding, 0);

                if (animate)
                    list[i].Destination = current;
                else
                    list[i].Location = current;
            }

            if (SelectedControl != null)
            {
                // Without animation nothing moves, so the event fires at once; with animation,
                // Update raises it when the move ends.
                if (!animate && SelectedStoppedMoving != null)
                    SelectedStoppedMoving(this, null);
                else
                    moving = true;

                RightArrow.Size = new SizeS(RightMargin, this.Size.Height);
                PointS pos = new PointS(Offset.X + Padding / 2 + SelectedControl.Size.Width, 0);

                if (animate)
                    RightArrow.Destination = pos;
                else
                    RightArrow.Location = pos;

                // The right arrow is hidden on the last item.
                if (selectedIndex == list.Count - 1 || list.Count == 0)
                {
                    if (animate)
                        RightArrow.Fade(0, 6);
                    else
                        RightArrow.Alpha = 0;
                }
                else
                {
                    if (animate)
                        RightArrow.Fade(127, 6);
                    else
                        RightArrow.Alpha = 127;
                }
            }
            else
            {
                // With no selected item, both arrows are hidden at once, without a fade.
                RightArrow.Alpha = LeftArrow.Alpha = 0;
            }
        }
    }
}
