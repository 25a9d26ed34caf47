/*
 * Shows a dimmed overlay with a centred 500 by 250 box where the user edits a search string for
 * one title and submits it to the scraper. The text box starts with the title's name, and an
 * on-screen character picker is bound to it. Command edits the text either by picking characters
 * with Left, Right and Select or through typed keys. Back deletes a character or leaves the page,
 * and Scrape submits the text. ResizeMove re-centres the box whenever the page changes size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Velravan.SimpleHUD;
using Velravan.Media;
using static Velravan.Media.TestData;
using SharpMedia.Controls;

namespace SharpMedia.Pages
{
    public class ScraperSearchPage : MediaPage
    {
        private HUDTextBox          textBox;
        private HUDTextBoxInput     input;
        private HUDImage            box;
        private HUDImage            icon;
        private HUDImage            button;
        private HUDLabel            lblTitle;
        private HUDContainerSimple  boxContainer;

        /// <summary>
        /// Supplies the name used for the heading and the initial search text, and is passed
        /// unchanged to the scraper.
        /// </summary>
        private TitlesRow   title;

        public ScraperSearchPage(HUDPage parent, TitlesRow title)
            : base(parent)
        {
            // Unhandled commands in the default case of Command are forwarded to this parent.
            this.parent = parent;
            this.title = title;

            this.InitializeComponents();
        }

        #region Implemantation
        private void InitializeComponents()
        {
            HUDImage blackback = new HUDImage("white.png");
            blackback.Size = this.Size;
            blackback.Color = ColorS.Black;
            blackback.ConstrainProportions = false;
            // An alpha of 170 out of 255 dims the page behind the box without fully hiding it.
            blackback.Alpha = 170;
            this.Add(blackback);

            boxContainer = new HUDContainerSimple();
            boxContainer.Size = new SizeS(500, 250);
            this.Add(boxContainer);

            box = new HUDImage("box.png");
            box.ConstrainProportions = false;
            box.Size = boxContainer.Size;
            boxContainer.Add(box);

            icon = new HUDImage("web.png");
            icon.Size = new SizeS(64, 64);
            icon.Location = new PointS(20, 20);
            boxContainer.Add(icon);

            lblTitle = new HUDLabel("Scrape " + title["name"], "tahoma30b");
            // With the icon's right edge at 84, the label is 500 - 84 - 10 = 406 wide and starts
            // at x 89, so it ends 5 px inside the box.
            lblTitle.Size = new SizeS(boxContainer.Size.Width - icon.Bounds.Right - 10, 64);
            lblTitle.Location = new PointS(icon.Bounds.Right + 5, icon.Bounds.Top);
            lblTitle.Alignment = Alignment.MiddleLeft;
            boxContainer.Add(lblTitle);

            textBox = new HUDTextBox("white.png", "tahoma30b");
            textBox.Size = new SizeS(300, 32);
            textBox.Location = new PointS(50, 150);
            textBox.Label.Text = title["name"].ToString();
            boxContainer.Add(textBox);

            button = new HUDImage("webbutton.png");
            button.Size = new SizeS(70, 70);
            // The text box's right edge is 350 and its top is 150, so the button lands at (370,
            // 150 + 16 - 32) = (370, 134).
            button.Location = new PointS(textBox.Bounds.Right + 20, textBox.Bounds.Top +
                textBox.Bounds.Height / 2 - 32);
            boxContainer.Add(button);

            // Centres the box on the page, so an 800 by 600 page puts it at (150, 175).
            boxContainer.Location = new PointS(Bounds.Width / 2 - boxContainer.Size.Width / 2,
                Bounds.Height / 2 - boxContainer.Size.Height / 2);

            // The input is created after the text box has its text and position, so its first
            // UpdatePosition measures against the final layout.
            input = new HUDTextBoxInput(textBox);
            boxContainer.Add(input);
            input.UpdatePosition(textBox, false);
        }
        #endregion

        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            base.ResizeMove(oldRect, newRect);

            // boxContainer is null until InitializeComponents has run, so a resize arriving before
            // then only updates the base.
            if (boxContainer != null)
                boxContainer.Location = new PointS(Bounds.Width / 2 - boxContainer.Size.Width / 2,
                    Bounds.Height / 2 - boxContainer.Size.Height / 2);
        }

        public override void Show()
        {
            // Fades to full opacity at step 6. Close fades back to 0 before closing.
            this.Fade(255, 6);
            base.Show();
        }

        public override void Activate()
        {
            this.Fade(255, 6);
            base.Activate();
        }

        public override void Close()
        {
            this.Fade(0, 6);
            base.Close();
        }

        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Left:
                    // Left and Right move the picker's selection by one character.
                    input.SelectedIndex--;
                    break;
                case HUDCommands.Right:
                    input.SelectedIndex++;
                    break;
                case HUDCommands.Back:
                    // On empty text Back leaves the page. Otherwise it removes the last character
                    // and re-measures, so the picker follows the shorter text.
                    if (textBox.Label.Text.Length == 0)
                        SharpMedia.Back();
                    else
                    {
                        textBox.Label.Text = textBox.Label.Text.Remove(textBox.Label.Text.Length - 1);
                        textBox.GetTextWidth();
                        input.UpdatePosition(textBox, true);
                    }
                    break;
                case HUDCommands.Select:
                    // Appends the character currently selected in the picker, then re-measures and
                    // moves the picker to the new end of the text.
                    textBox.Label.Text += input.GetChar();
                    textBox.GetTextWidth();
                    input.UpdatePosition(textBox, true);
                    break;
                case HUDCommands.Scrape:
                    // Whitespace-only text is ignored and the page stays open. Non-empty text is
                    // passed untrimmed, and the page is then closed.
                    if (!string.IsNullOrEmpty(textBox.Label.Text.Trim()))
                    {
                        SharpMedia.ScraperHandler.Scrape(title, textBox.Label.Text);
                        SharpMedia.Back();
                    }
                    break;
                case HUDCommands.Keyboard: //Different keys handled here to increase speed.
                    // tag must hold a boxed char, or this cast throws InvalidCastException.
                    // SelectChar then moves the picker's selection to the typed character.
                    textBox.Label.Text += (char)tag;
                    textBox.GetTextWidth();
                    input.UpdatePosition(textBox, true);
                    input.SelectChar((char)tag);
                    break;
                // These commands are swallowed here, so playback and volume keys never reach the
                // parent while this page handles input.
                case HUDCommands.Up:
                case HUDCommands.Down:
                case HUDCommands.Play:
                case HUDCommands.Pause:
                case HUDCommands.Stop:
                case HUDCommands.Next:
                case HUDCommands.Previous:
                case HUDCommands.Forward:
                case HUDCommands.Rewind:
                case HUDCommands.VolumeUp:
                case HUDCommands.VolumeDown:
                    break;
                default:
                    if (parent != null)
                        parent.Command(command, tag);
                    break;
            }
        }
    }
}
