/*
 * A two-row Yes/No list tied to the Enabled property. Selected highlights Yes when Enabled is true
 * and No otherwise. Up and Down move the highlight and then read Enabled from the bool stored in
 * the selected row's Tag. Ok and Reapply do nothing, so Enabled is this item's only output.
 */
using System;
using Velravan.SimpleHUD;
using Velravan.Media;

namespace SharpMedia.Controls {
    public class YesNoSelector : ListContextBarItem {
        public bool Enabled { get; set; }

        public YesNoSelector(HUDVideoOptions options, String title, String image)
            : base(options, title, image) {

            list.Clear();
            // Two rows of 30 pixels make the box 60 high.
            Control.Size = new SizeS(Control.Size.Width, list.ItemSize.Height * 2);

            //ok
            HUDContainerSimple ok = new HUDContainerSimple();
            ok.Size = list.ItemSize;
            // Yes must stay at index 0 and No at index 1, because Selected maps true to 0 and
            // false to 1.
            ok.Tag = true;
            list.Add(ok);
            HUDLabel lblOk = new HUDLabel("Yes", "tahoma23b");
            lblOk.Size = list.ItemSize;
            ok.Add(lblOk);

            //cancel
            HUDContainerSimple cancel = new HUDContainerSimple();
            cancel.Size = list.ItemSize;
            cancel.Tag = false;
            list.Add(cancel);
            HUDLabel lblCancel = new HUDLabel("No", "tahoma23b");
            lblCancel.Size = list.ItemSize;
            cancel.Add(lblCancel);
        }

        public override void Selected() {
            base.Selected();
            list.SelectedIndex = Enabled ? 0 : 1;
            UpdateList(false);
        }

        public override void Up() {
            base.Up();
            // Reads the new row's Tag after the move; the cast needs every row's Tag to be a bool.
            Enabled = (bool)list.SelectedControl.Tag;
        }

        public override void Down() {
            base.Down();
            Enabled = (bool)list.SelectedControl.Tag;
        }

        public override void Ok() {

        }

        public override void Reapply() {
            
        }
    }
}
