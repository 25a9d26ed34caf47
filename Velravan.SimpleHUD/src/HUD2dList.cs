/*
 * Arranges child controls in a grid of equal tiles that scrolls by whole rows and tracks one
 * selected item. Every change to the selection, the scroll row, the bounds or the contents goes
 * through MoveItems. MoveItems recomputes tiles per row, clamps the selected index and scrolls the
 * start row so the selected row stays visible. It then places each item at once or sets it as the
 * item's animation target. The row and column selectors turn a move into a new index, and
 * SelectedIndexChanged is raised with the previous index only when the index actually changes.
 */
using System;
using System.Drawing;
using Velravan.SimpleHUD;

namespace Velravan.SimpleHUD
{
    public class HUD2dList : HUDContainerSimple
    {
        private float percentStretch = .5f;
        /// <summary>
        /// minItemSize gives the tile height and the nominal width used to count tiles per row;
        /// currentItemSize is the tile actually laid out, recomputed by MoveItems.
        /// </summary>
        private SizeS minItemSize = new SizeS(140,140), currentItemSize;
        int startRow;
        int selectedIndex;
        int currentRow;
        /// <summary>
        /// Number of whole tile rows that fit in the bounds, used to keep the selected row on
        /// screen.
        /// </summary>
        int rowAmount;
        int itemsPerRow;
        public event EventHandler<SelectionEventArgs> SelectedIndexChanged;

        public HUD2dList(SizeS itemSize)
        {
            minItemSize = itemSize;
        }

        public SizeS ItemSize
        {
            get { return minItemSize; }
            set { minItemSize = value; }
        }

        /// <summary>
        /// The layout is redone after the base class applies the new bounds, because tiles per row
        /// and tile width depend on the width.
        /// </summary>
        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            base.ResizeMove(oldRect, newRect);
            MoveItems(true);
        }

        public int StartRow
        {
            get { return startRow; }
            set
            {
                if (startRow != value)
                {
                    int oldIndex = selectedIndex;
                    startRow = value;

                    // MoveItems may pull startRow back so that the selected row stays visible, so
                    // scrolling never moves the selection; the event fires only if the layout
                    // clamped the index.
                    MoveItems(true);

                    if (oldIndex != selectedIndex && SelectedIndexChanged !=null)
                        SelectedIndexChanged(this, new SelectionEventArgs(oldIndex, true));
                }
            }
        }

        /// <summary>
        /// Works like StartRow but skips the equality check and lets the caller choose between
        /// animating items and snapping them into place.
        /// </summary>
        public void SetStartRow(int value,bool animate)
        {
            int oldIndex = selectedIndex;
            startRow = value;

            MoveItems(animate);

            if (oldIndex != selectedIndex && SelectedIndexChanged != null)
                SelectedIndexChanged(this, new SelectionEventArgs(oldIndex, true));
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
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

        public T GetSelectedControl<T>() where T : HUDControl
        {
            // Returns null when nothing is selected, including the -1 that MoveItems leaves on an
            // empty list; the cast throws if the item is not a T.
            if (selectedIndex >= controls.Count || selectedIndex < 0)
                return null;

            return (T)(this.controls[selectedIndex]);
        }

        public HUDControl SelectedControl
        {
            get { return controls[selectedIndex]; }
        }

        public void Add(HUDControl item, bool animate)
        {
            this.Add(item);
            
            MoveItems(animate);
        }

        //////////SELECTION////////
        public int SelectedRow
        {
            get { return currentRow; }
            set
            {
                if (currentRow != value && itemsPerRow > 0)
                {
                    // Keeps the column: with 4 per row, moving from index 5 to row 2 gives
                    // 2*4+1=9.
                    int realindex =
                        (value) * itemsPerRow + (selectedIndex % itemsPerRow);
                    
                    if (realindex < 0)
                        return;

                    // Refuses to go past the end only when already on the last row; from an
                    // earlier row, index 7 of 10 items moved to row 2 gives 11, which is accepted
                    // and clamped to 9 by MoveItems.
                    if (currentRow == (Count - 1) / itemsPerRow && realindex >= Count)
                         return;

                    int id = selectedIndex;
                    selectedIndex =realindex;
                  
                    MoveItems(true);

                    if (id != selectedIndex && SelectedIndexChanged != null)
                        SelectedIndexChanged(this, new SelectionEventArgs(id, true));
                }
                
            }
        }

        public int SelectedColumn
        {
            get
            {
                if (itemsPerRow <= 0)
                    return -1;

                return (selectedIndex % itemsPerRow); 
            }
            set
            {
                if (itemsPerRow == 0)
                    return;

                if (selectedIndex % itemsPerRow != value && value < itemsPerRow && value >= 0)
                {
                    int oldIndex = selectedIndex;

                    selectedIndex = value % itemsPerRow + currentRow * itemsPerRow;
                    // With 4 per row and 10 items, column 3 on row 2 gives 11, so the selection
                    // falls back to index 7 on the row above.
                    if (selectedIndex >= Count && currentRow > 0)
                        selectedIndex = value % itemsPerRow + (currentRow - 1) * itemsPerRow;

                    MoveItems(true);

                    if (oldIndex != selectedIndex && 
                        SelectedIndexChanged != null)
                        SelectedIndexChanged(this, new SelectionEventArgs(oldIndex, true));
                }
            }
        }

        public void  SetSelectedIndex(int value, bool animate)
        {
            int oldIndex = selectedIndex;
            selectedIndex = value;
            MoveItems(animate);

            if (oldIndex != selectedIndex &&
                SelectedIndexChanged != null)
                SelectedIndexChanged(this, new SelectionEventArgs(oldIndex, true));
        }

        /// <summary>
        /// Rectangle of the selected tile relative to the visible area: with 125x140 tiles, 4 per
        /// row, index 6 and startRow 1, it sits at (250, 0).
        /// </summary>
        public RectangleS Selection
        {
            get
            {
                if (itemsPerRow <= 0)
                    return RectangleS.Empty;

                return new RectangleS(new PointS(
                    ((selectedIndex % itemsPerRow)) * (currentItemSize.Width),
                    ((currentRow - startRow)) * (currentItemSize.Height)), currentItemSize);
            }
        }

        public void MoveItems(bool animate)
        {
            // Width 500 with 140-wide items gives Math.Round(3.57)=4 per row, each tile then 125
            // wide; bounds under half an item width give zero and leave the layout untouched.
            itemsPerRow = (int)Math.Round(Bounds.Width / minItemSize.Width);

            if (itemsPerRow == 0)
                return;

            currentItemSize = minItemSize;

            currentItemSize = new SizeS(Bounds.Width / itemsPerRow, currentItemSize.Height);

            if (selectedIndex < 0)
                selectedIndex = 0;

            // On an empty list this leaves selectedIndex at -1 and currentRow at 0.
            if (selectedIndex >= Count)
                selectedIndex = Count - 1;

            currentRow = selectedIndex / itemsPerRow;

            rowAmount = (int)(Bounds.Height / currentItemSize.Height);

            // Scrolls up to the selected row, or down so it becomes the last visible row: with 3
            // visible rows, row 5 and startRow 1 give startRow 3.
            if (startRow > currentRow)
                startRow = currentRow;

            if (rowAmount - 1 < currentRow - startRow)
                startRow = currentRow - rowAmount + 1;

            // Starting startRow tiles above the top pushes the earlier rows out of view.
            PointS location = new PointS(0, currentItemSize.Height * (float)(-startRow));
            float maxRowHeight = 0;
            int colCount = 0;

            for (int i = 0; i < Count; i++)
            {
                HUDControl item = this[i];

                // Rows are a tile high, as the start row's offset above assumes; an item's own
                // height may still be animating.
                if (maxRowHeight < currentItemSize.Height)
                    maxRowHeight = currentItemSize.Height;

                SizeS newSize = currentItemSize;

                PointS newLocation;

                if (location.X + currentItemSize.Width <= Bounds.Width)
                {
                    newLocation = new PointS(location.X, location.Y);

                    location.X += currentItemSize.Width;
                    colCount++;
                }
                else
                {
                    newSize = new SizeS(currentItemSize.Width,currentItemSize.Height);
                    newLocation = new PointS(location.X, location.Y);


                    location.X = 0;
                    location.Y += maxRowHeight;
                    maxRowHeight = 0;


                    // When the row already holds items, the same item is retried at the start of
                    // the next row; an item that does not fit an empty row keeps the position
                    // taken before the wrap.
                    if (colCount != 0)
                    {
                        colCount = 0;
                        i--;
                        continue;
                    }
                }

                // Animated layout only sets the targets that items move toward; otherwise items
                // jump straight to their place.
                if (animate)
                {
                    item.Destination = newLocation;
                    item.DestinationSize = (PointS)newSize;
                }
                else
                {
                    item.Location = newLocation;
                    item.Size = newSize;
                }
            }
        }
    }
}
