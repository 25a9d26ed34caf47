/*
 * Shows a vertical character picker placed by the text width of a text box. It lists a–z then 0–9
 * as labels in a HUDMoveList, five rows tall, with the selected character in the middle row drawn
 * black. The layout depends on the text box font's line height, so if the font is not loaded yet,
 * the control is hidden and the alphabet is built later in Update. UpdatePosition sets the item
 * size before AddAlphabet runs, because each label copies that size.
 */
using System;
using System.Drawing;

using Velravan.SimpleHUD;

namespace SharpMedia.Controls
{
    public class HUDTextBoxInput : HUDContainerSimple
    {
        /// <summary>
        /// Set when construction found the font unloaded; Update clears it once the font loads and
        /// the deferred setup is done.
        /// </summary>
        bool fontNotLoaded = false;
        HUDFont font;

        private HUDTextBox textbox;

        private HUDMoveList moveList;

        public HUDTextBoxInput(HUDTextBox textbox)
        {
            this.textbox = textbox;

            font = HUDFont.GetFont(textbox.Label.Font);

            HUDImage bg = new HUDImage("white.png");
            bg.Size = Size;
            bg.ConstrainProportions = false;
            bg.Color = ColorS.Green;
            bg.Alpha = 127;
            bg.Anchor = Velravan.SimpleHUD.Anchor.Allround;

            moveList = new HUDMoveList(new SizeS(font.LineHeight * 2, font.LineHeight), false);
            moveList.Size = Size;
            moveList.Anchor = Velravan.SimpleHUD.Anchor.Allround;

            moveList.StartIndex = moveList.SelectedIndex - 2;

            Add(moveList);

            if (!font.IsLoaded)
            {
                fontNotLoaded = true;
                visible = false;
            }
            else
            {
                // Called before AddAlphabet so moveList.ItemSize already holds the line-height
                // size the labels copy, and again after index 0 is selected.
                UpdatePosition(textbox, false);
                AddAlphabet();
                SelectedIndex = 0;
                UpdatePosition(textbox, false);
            }
        }

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            base.ResizeMove(oldRect, newRect);

            // Reassigning the index reapplies the highlight colors and the StartIndex offset after
            // the size changes.
            SelectedIndex = SelectedIndex;
        }

        /// <summary>
        /// Returns the first character of the selected label's text, which is the single character
        /// the label was created with.
        /// </summary>
        public char GetChar()
        {
            return moveList.GetSelectedControl<HUDLabel>().Text[0];
        }

        /// <summary>
        /// Uses an exact text comparison. Only lowercase letters and digits are listed, so any
        /// other character, uppercase included, leaves the selection unchanged.
        /// </summary>
        public void SelectChar(char c)
        {
            for(int i = 0; i < moveList.Count; i++)
            {
                HUDLabel hl = (HUDLabel)moveList[i];
                if (hl.Text == c.ToString())
                {
                    SelectedIndex = i;
                    return;
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                return moveList.SelectedIndex;
            }
            // Does nothing while the list is empty. The previous label turns white before the new
            // one turns black. StartIndex is set two below the selection, so the selection is the
            // third of the five rows; for example, index 4 ('e') shows 'c' to 'g'.
            set
            {
                if (moveList.Count == 0)
                    return;
                
                if (moveList.SelectedIndex < 0)
                    moveList.SelectedIndex = 0;
                HUDLabel hlold = moveList.Get<HUDLabel>(moveList.SelectedIndex);
                if (hlold != null)
                    hlold.Color = ColorS.White;
                moveList.SelectedIndex = value;
                moveList.StartIndex = moveList.SelectedIndex - 2;
                HUDLabel hl = moveList.Get<HUDLabel>(moveList.SelectedIndex);
                if(hl != null)
                    hl.Color = ColorS.Black;
            }
        }        

        public override void Update(TimeSpan ts)
        {
            // Deferred half of construction: runs once, on the first frame the font reports
            // loaded.
            if (fontNotLoaded && font.IsLoaded)
            {
                UpdatePosition(textbox, false);
                this.visible = true;
                fontNotLoaded = false;
                AddAlphabet();
                SelectedIndex = 0;
                moveList.MoveItems(false);
            }

            base.Update(ts);
        }

        /// <summary>
        /// Adds 36 labels: indices 0–25 hold 'a'–'z' and 26–35 hold '0'–'9'. Each is sized to the
        /// current ItemSize and uses the text box's character offset.
        /// </summary>
        void AddAlphabet()
        {
            char chstart = 'a';
            char chend = 'z';

            for (char c = chstart; c <= chend; c++)
            {
                HUDLabel hl = new HUDLabel(c.ToString(), font.Name);
                hl.Size = moveList.ItemSize;
                hl.CharacterOffset = textbox.Label.CharacterOffset;
                hl.Alignment = Velravan.SimpleHUD.Alignment.MiddleCenter;
                moveList.Add(hl);
            }
            chstart = '0';
            chend = '9';

            for (char c = chstart; c <= chend; c++)
            {
                HUDLabel hl = new HUDLabel(c.ToString(), font.Name);
                hl.Size = moveList.ItemSize;
                hl.CharacterOffset = textbox.Label.CharacterOffset;
                hl.Alignment = Velravan.SimpleHUD.Alignment.MiddleCenter;
                moveList.Add(hl);
            }
        }

        /// <summary>
        /// The picker is 2 line heights wide and 5 tall, placed by the box's text width and
        /// vertically centered on the box. For example, line height 20 and a box from y 100 to 140
        /// give a height of 100 and y = 140 − 20 − 50 + PadUp = 70 + PadUp. With animate false,
        /// Size and Location jump straight to the destination.
        /// </summary>
        public void UpdatePosition(HUDTextBox textbox, bool animate)
        {
            moveList.ItemSize = new SizeS(font.LineHeight * 2, font.LineHeight);

            DestinationSize = new SizeS(font.LineHeight * 2, font.LineHeight * 5);
            Destination = new PointS(textbox.Bounds.Left + textbox.GetTextWidth() - (font.LineHeight / 2) - font.PadLeft,
                                     textbox.Bounds.Bottom - (textbox.Bounds.Height / 2) - (DestinationSize.Y / 2) + font.PadUp);
            if (!animate)
            {
                this.Size = DestinationSize;
                this.Location = Destination;
            }
        }
    }
}
