/*
 * Lays out child controls in one row or column of fixed-size slots and scrolls that strip so the
 * selected item stays visible. startIndex is the item in the first slot and selectedIndex the
 * highlighted one. The public setters pass through MoveItems, which clamps both indices, computes
 * the selection rectangle and moves each control to its slot, either at once or by giving it a
 * destination to animate toward. Update then watches the selected control and raises
 * SelectedStoppedMoving when it comes to rest.
 */
using System;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Holds a list of items which move and match it's structure.
    /// </summary>
    /// This structure uses a model where only N items are visible at a time, the rest are in the inventory.
    /// Eg Inventory:
    ///  0.. N MM <--visible items
    ///  1.. x NN
    ///  2.. e NN
    ///  3.. x NN
    ///  4.. x NN
    [Serializable]
    public class HUDMoveList : HUDContainerSimple
    {
        /// <summary>
        /// Hides an inherited member of the same name. Offset reads and writes this field, and a
        /// new value takes effect at the next MoveItems.
        /// </summary>
        new PointS listOffset = new PointS();
        protected int startIndex;
        protected int selectedIndex;
        /// <summary>
        /// Offset of the last visible slot rather than a count (see ResizeMove). It is not
        /// serialized, so it is 0 after deserialization until ResizeMove runs, and MoveItems then
        /// keeps the selection in the first slot.
        /// </summary>
        [NonSerialized]protected int itemsShown;
        protected SizeS itemSize;
        protected RectangleS selection;
        protected bool horizontal;

        public PointS Offset
        {
            get
            {
                return listOffset;
            }
            set
            {
                listOffset = value;
            }
        }

        public RectangleS Selection
        {
            get
            {
                return selection;
            }
        }

        public SizeS ItemSize
        {
            get
            {
                return itemSize;
            }
            set
            {
                itemSize = value;
            }
        }

        public bool IsHorizontal
        {
            get
            {
                return horizontal;
            }
        }

        /// <summary>
        /// Creates a HUDMoveList with the specified itemSize.
        /// </summary>
        /// <param name="itemSize">The size of the items in the list.</param>
        /// <param name="horizontal">Whether the items are laid out horizontally.</param>
		public HUDMoveList(SizeS itemSize, bool horizontal):base()
        {
            this.itemSize = itemSize;
            this.horizontal = horizontal;
        }


        public void Add(HUDControl item, bool animate)
        {
            base.Add(item);
            MoveItems(animate);
        }

        public int VisibleItems
        {
            get
            {
                return itemsShown;
            }
        }

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            // Example: height 100 with items 30 high gives 3 - 1 = 2, so slots 0 to 2 hold items
            // startIndex to startIndex + 2.
            itemsShown = (horizontal) ?  (int)(newRect.Width / itemSize.Width) - 1 :  (int)(newRect.Height / itemSize.Height) - 1;

            base.ResizeMove(oldRect, newRect);
        }


        public virtual int StartIndex
        {
            get
            {
                return startIndex;
            }
            set
            {
                if (startIndex != value)
                {
                    startIndex = value;
                    // MoveItems may shift startIndex again to keep the selection in view, so the
                    // value read back can differ from the one set.
                    MoveItems(true);
                }
            }
        }

        public virtual void SetStartIndex(int value, bool animate)
        {
            startIndex = value;
            MoveItems(animate);
        }

        public event EventHandler<SelectionEventArgs> SelectedIndexChanged;

        public virtual int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                if (selectedIndex != value)
                {
                    int oldVal = selectedIndex;
                    selectedIndex = value;

                    MoveItems(true);

                    // Compares against the value after MoveItems clamped it: with 5 items and 4
                    // selected, setting 7 clamps back to 4 and raises no event.
                    if (oldVal != selectedIndex && SelectedIndexChanged != null)
                    {
                        SelectedIndexChanged(this, new SelectionEventArgs(oldVal,  true));
                    }
                }
            }
        }

        public virtual void SetSelectedIndex(int value, bool animate)
        {
            int oldVal = selectedIndex;
            selectedIndex = value;

            MoveItems(animate);

            if (oldVal != selectedIndex && SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, new SelectionEventArgs(oldVal, animate));
            }
        }

        /// <summary>
        /// Raises no SelectedIndexChanged, even when the selection changes.
        /// </summary>
        public virtual void SetIndices(int start, int selected, bool animate)
        {
            startIndex = start;
            selectedIndex = selected;

            MoveItems(animate);
        }

		public T GetSelectedControl<T>() where T : HUDControl
		{
			// Unlike SelectedControl, this does no range check, and the cast throws
			// InvalidCastException if the control is not a T.
			return (T)controls[selectedIndex];
		}
		public HUDControl SelectedControl
		{
			get 
			{
				if (selectedIndex >= 0 && selectedIndex < Count)
				{
					return controls[selectedIndex];
				}
				else{
					return null;
				}

			}
		}
		protected bool moving;
        public event EventHandler SelectedStoppedMoving;
        public override void Update(TimeSpan ts)
        {
            base.Update(ts);

            // An animated MoveItems sets moving; the event fires once, on the first update where
            // the selected control is no longer moving.
            if (moving)
            {
                if (SelectedControl == null)
                {
                    moving = false;
                    return;
                }

                if (!SelectedControl.IsMoving)
                {
                    moving = false;

                    if (SelectedStoppedMoving != null)
                    {
                        SelectedStoppedMoving(this, null);
                    }
                }
            }
        }
		public virtual void MoveItems(bool animate)
		{
			// With no controls, selectedIndex ends at -1 (first 0, then Count - 1), which also
			// pulls startIndex to -1.
			if (selectedIndex < 0) selectedIndex = 0;
			if (selectedIndex >= controls.Count) selectedIndex = controls.Count - 1;

			// Scrolls only as far as needed: with itemsShown 2 and startIndex 0, selecting 4 makes
			// startIndex 2, so item 4 sits in the last slot.
			if (selectedIndex < startIndex) startIndex = selectedIndex;
			if (selectedIndex >= startIndex + itemsShown) startIndex = selectedIndex - itemsShown;

			selection = new RectangleS(
				(horizontal) ? new PointS( (((selectedIndex - startIndex) * itemSize.Width)) + listOffset.X, listOffset.Y) :
				new PointS(listOffset.X, listOffset.Y + (selectedIndex - startIndex) * itemSize.Height)
				, itemSize);
			for (int i = 0; i < controls.Count; ++i)
			{
				// Item i sits (i - startIndex) slots from listOffset, so items before startIndex
				// get negative positions; vertical items 20 high with startIndex 3 put item 5 at
				// listOffset.Y + 40.
				PointS destination = (horizontal) ? 
					new PointS(itemSize.Width * (i - startIndex) + listOffset.X, listOffset.Y) :
					new PointS(listOffset.X, listOffset.Y + itemSize.Height * (i - startIndex));

				if (animate)
				{
					controls[i].Destination = destination;
				}
				else
				{
					controls[i].Location = destination;
				}
			}

            if (SelectedControl != null)
            {
                // An instant move with a listener reports the stop at once and leaves moving
                // unset; otherwise Update reports it later.
                if(!animate && SelectedStoppedMoving != null)
                {
                    SelectedStoppedMoving(this, null);
                    return;
                }
                moving = true;                
            }
		}
    }

    /// <summary>
    /// Carries the index held before the change and whether the change was animated; the
    /// SelectedIndex setter always passes true.
    /// </summary>
    public class SelectionEventArgs : EventArgs
    {
        public int OldIndex { get; set; }
        public bool Animate { get; set; }
        public SelectionEventArgs(int oldIndex, bool animate)
        {
            OldIndex = oldIndex;
            Animate = animate;
        }
    }
}
