/*
 * Builds an options overlay for video playback. It has a top strip of 70×70 icons in a centered
 * list with a title label, and below it a panel area that shows the controls of the selected
 * entry. Each entry is a ContextBarItem: AddItem puts its icon container into ctxList and its
 * Control, wrapped in a HUDCentering, into contextControls at the same index, and Remove deletes
 * both at that index, so the two lists stay parallel. A selection change fades out the old glow
 * and panel, calls Deselect and Selected, and restarts a 200 ms trip trigger; when that trigger
 * times out, the title, glow and panel fade back in. Up, Down, OkPressed and Update are passed on
 * to the entries.
 */
using System;
using System.Linq;
using System.Drawing;

using Velravan.SimpleHUD;
using Velravan.WebScraper;

namespace SharpMedia.Controls
{
    public class HUDVideoOptions : HUDContainerSimple
    {
        /// <summary>
        /// Held only for callers; nothing in this class reads it.
        /// </summary>
        private HUDVideo2 video;
        private HUDContainerSimple ctxContainer;
        private HUDContainerSimple ctxCentering;
        private HUDCenterList ctxList;
        private HUDLabel ctxSelectionLabel;

        public HUDVideo2 Video
        {
            get
            {
                return video;
            } 
            set
            {
                video = value;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return ctxList.SelectedIndex;
            }
            set
            {
                ctxList.SelectedIndex = value;
            }
        }
        /// <summary>
        /// Reads the ContextBarItem stored as the Tag of the selected icon container;
        /// trigger_TimeOut uses it to find the panel to reveal.
        /// </summary>
        public ContextBarItem SelectedItem
        {
            get
            {
                return ctxList.SelectedControl.GetTag<ContextBarItem>();
            }
        }
        /// <summary>
        /// Up, Down and OkPressed do nothing when no icon is selected; otherwise they forward the
        /// key to the selected entry, which decides what changes.
        /// </summary>
        public void Up()
        {
            if (ctxList.SelectedControl != null)
                ((ContextBarItem)ctxList.SelectedControl.Tag).Up();

        }
        public void Down()
        {
            if (ctxList.SelectedControl != null)
                ((ContextBarItem)ctxList.SelectedControl.Tag).Down();

        }
        public void OkPressed()
        {
            if (ctxList.SelectedControl != null)
                ((ContextBarItem)ctxList.SelectedControl.Tag).Ok();
        }

        /// <summary>
        /// Holds one HUDCentering per entry, in the same order as ctxList; Remove and the selection
        /// handler rely on the indices matching.
        /// </summary>
        private HUDContainerSimple contextControls = new HUDContainerSimple();
        /// <summary>
        /// Delays revealing the selected entry's title and panel by 200 ms after a selection
        /// change; it advances only through the trigger.Update call in Update.
        /// </summary>
        private TripTrigger trigger = new TripTrigger(new TimeSpan(0, 0, 0, 0, 200));

        public HUDVideoOptions(HUDVideo2 video)
        {
            this.video = video;

            InitializeComponents();
        }

        /// <summary>
        /// Looks for the entry among the Tags of the icon containers; returns false for an entry
        /// that was never added or was already removed.
        /// </summary>
        public bool Contains(ContextBarItem item)
        {
            foreach (HUDControl c in ctxList)
            {
                if (c.Tag == item)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the icon and the panel at the same index so ctxList and contextControls stay
        /// aligned; only the first match is removed, and an absent entry leaves both lists
        /// untouched.
        /// </summary>
        public void Remove(ContextBarItem item)
        {
            for (int i = 0; i < ctxList.Count; i++)
            {
                if (ctxList[i].Tag == item)
                {
                    ctxList.RemoveAt(i);
                    contextControls.RemoveAt(i);
                    return;
                }
            }
        }

        private void InitializeComponents()
        {
            ctxContainer = new HUDContainerSimple();
            // The strip is 110 tall: the label covers 0–50, the icon list covers 35–105, and
            // contextControls starts right below at 110.
            ctxContainer.Bounds = new RectangleS(0, 0, Bounds.Width, 110);
            
            ctxContainer.Anchor = Velravan.SimpleHUD.Anchor.Bottom | Velravan.SimpleHUD.Anchor.Left | Velravan.SimpleHUD.Anchor.Right;
            ctxContainer.Alpha = 255;

            ctxCentering = new HUDCentering(this, ctxContainer);
            ctxCentering.Bounds = new RectangleS(0, 0, Bounds.Width, 110);
            ctxCentering.Anchor = Anchor.TopLeftAndRight;

            Add(ctxCentering);

            contextControls.Bounds = new RectangleS(0, 110, Bounds.Width, Bounds.Height - 110);
            contextControls.Anchor = Anchor.TopLeftAndRight;
            Add(contextControls);

            // Half-transparent black backdrop (alpha 127 of 255) stretched to the strip size;
            // ConstrainProportions is off so the image can take the strip's shape.
            HUDImage bg = new HUDImage("white.png");
            bg.Color = ColorS.Black;
            bg.Alpha = 127;
            bg.Anchor = Velravan.SimpleHUD.Anchor.Allround;
            bg.ConstrainProportions = false;

            bg.Size = ctxContainer.Size;

            ctxContainer.Add(bg);

            ctxList = new HUDCenterList(new SizeS(70, 70));

            ctxList.Bounds = new RectangleS(0, 35, ctxContainer.Bounds.Width, 70);
            ctxList.Anchor = Velravan.SimpleHUD.Anchor.TopLeftAndRight;
            ctxContainer.Add(ctxList);

            ctxList.SelectedIndexChanged += new EventHandler<SelectionEventArgs>(ctxList_SelectedIndexChanged);

            // The list is still empty here; AddItem selects index 0 again once the first entry
            // exists.
            ctxList.SelectedIndex = 0;
            ctxList.MoveItems(false);

            ctxSelectionLabel = new HUDLabel("", "tahoma30b");
            ctxSelectionLabel.Bounds = new RectangleS(0, 0, ctxContainer.Bounds.Width, 50);
            ctxSelectionLabel.Alignment = Velravan.SimpleHUD.Alignment.TopCenter;
            ctxSelectionLabel.Anchor = Velravan.SimpleHUD.Anchor.Bottom | Velravan.SimpleHUD.Anchor.Left | Velravan.SimpleHUD.Anchor.Right;
            ctxContainer.Add(ctxSelectionLabel);

            trigger.TimeOut += new EventHandler(trigger_TimeOut);
        }

        /// <summary>
        /// Runs once the selection has settled. The icon image (child 1 of its container) carries
        /// the entry title in its Tag, the glow (child 0) fades in, and contextControls is resized
        /// to the height of the selected panel before the label reappears.
        /// </summary>
        void trigger_TimeOut(object sender, EventArgs e)
        {
            ctxSelectionLabel.Text = (string)ctxList.GetSelectedControl<HUDContainerSimple>().Get<HUDImage>(1).Tag;
            ctxList.GetSelectedControl<HUDContainerSimple>().Get<HUDImage>(0).Fade(255, 6);
            SelectedItem.Control.Fade(255, 6);
            contextControls.Size = new SizeS(contextControls.Size.Width, SelectedItem.Control.Size.Height);
            ctxSelectionLabel.Fade(255, 6);
        }

        /// <summary>
        /// The old index is range-checked because it may be -1 or beyond the current count; only a
        /// valid old entry is deselected and has its glow and panel faded to 0. Calling
        /// trigger.Trigger here is what defers the reveal to trigger_TimeOut, and the label stays
        /// faded out until then.
        /// </summary>
        void ctxList_SelectedIndexChanged(object sender, SelectionEventArgs e)
        {
            if (e.OldIndex > -1 && e.OldIndex < ctxList.Count)
            {
                ((ContextBarItem)ctxList[e.OldIndex].Tag).Deselect();
                ctxList.Get<HUDContainerSimple>(e.OldIndex).Get<HUDImage>(0).Fade(0, 6);
                contextControls.Get<HUDCentering>(e.OldIndex)[0].Fade(0, 6);
            }
            trigger.Trigger();

            ContextBarItem cbiNew = (ContextBarItem)ctxList.SelectedControl.Tag;
            cbiNew.Selected();

            ctxSelectionLabel.Fade(0, 6);
        }

        /// <summary>
        /// Each entry gets a 70×70 container. Child 0 is the glow image, at alpha 0 until selected.
        /// Child 1 is the 64×64 icon inset by 3 (3+64+3 = 70), with the title in its Tag.
        /// trigger_TimeOut and the selection handler depend on these child positions.
        /// </summary>
        public void AddItem(ContextBarItem item)
        {            
            HUDContainerSimple container = new HUDContainerSimple();
            container.Size = new SizeS(70, 70);
            container.Tag = item;
            ctxList.Add(container);

            HUDImage glow = new HUDImage("glow.png");
            glow.Size = new SizeS(70, 70);
            glow.Alpha = 0;
            container.Add(glow);

            HUDImage img = new HUDImage(item.Image);
            img.Size = new SizeS(64, 64);
            img.Location = new PointS(3, 3);
            img.Tag = item.Title;
            container.Add(img);

            // The panel wrapper lands at the same index as the icon container; it copies the
            // current size of contextControls and then follows it through the Allround anchor.
            contextControls.Add(new HUDCentering(contextControls, item.Control) { Size = contextControls.Size, Anchor = Anchor.Allround});
            // The first entry added is selected explicitly; later additions leave the current
            // selection as it is.
            if (ctxList.Count == 1)
                ctxList.SelectedIndex = 0;
            ctxList.MoveItems(false);
        }

        /// <summary>
        /// Advances the trip trigger so trigger_TimeOut can fire, then lets each entry in list
        /// order do its per-frame work.
        /// </summary>
        public override void Update(TimeSpan ts)
        {
            base.Update(ts);            
            trigger.Update(ts);
            foreach (HUDControl ctrl in ctxList)
            {
                ((ContextBarItem)ctrl.Tag).Update(ts);
            }            
        }
    }

    /// <summary>
    /// Base for one entry of the options strip. Title and Image feed the icon and label, Control is
    /// the panel shown below the strip, and the abstract methods receive selection changes and the
    /// Up, Down and Ok keys from HUDVideoOptions.
    /// </summary>
    public abstract class ContextBarItem
    {
        private string title;
        private string image;
        private HUDVideoOptions options;

        /// <summary>
        /// Needs to be set before the entry reaches HUDVideoOptions.AddItem, which wraps it in a
        /// HUDCentering and later fades it.
        /// </summary>
        public HUDControl Control
        {
            get;
            set;
        }
        public abstract void Deselect();
        public abstract void Selected();
        public abstract void Ok();
        public abstract void Up();
        public abstract void Down();
        /// <summary>
        /// VideoContextPage calls Reapply on an entry that is already in the strip instead of
        /// adding it again.
        /// </summary>
        public abstract void Reapply();

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        public string Image
        {
            get
            {
                return image;
            }
            set {
                image = value;
            }
        }
        public HUDVideoOptions Options
        {
            get
            {
                return options;
            }
            set
            {
                options = value;
            }
        }
        /// <summary>
        /// Called every frame by HUDVideoOptions.Update for each entry in the strip; does nothing
        /// unless overridden.
        /// </summary>
        public virtual void Update(TimeSpan ts)
        {

        }
        public ContextBarItem(HUDVideoOptions options, string title, string image)
        {
            this.title = title;
            this.image = image;
            this.options = options;
        }
    }
    /// <summary>
    /// Builds a 105×200 panel with a vertical bar, a large value label and max/min labels;
    /// subclasses supply the key handling and Reapply.
    /// </summary>
    public abstract class SliderContextBarItem : ContextBarItem
    {       
        protected float value;
        protected HUDLabel sldLblValue;
        protected HUDLabel sldLblMaxValue;
        protected HUDLabel sldLblMinValue;

        protected HUDVertBar sldBar;

        /// <summary>
        /// Only stores the number; nothing in this class updates sldBar or the labels from it.
        /// </summary>
        public float Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public SliderContextBarItem(HUDVideoOptions options, string title, string image) : base(options, title, image)
        {

            HUDContainerSimple control = new HUDContainerSimple();
            control.Size = new SizeS(105, 200);
            // Starts invisible; HUDVideoOptions fades it in once this entry has stayed selected
            // until the trip trigger times out.
            control.Alpha = 0;

            HUDImage bg = new HUDImage("white.png");
            bg.Size = control.Size;
            bg.Color = ColorS.Black;
            bg.Alpha = 127;
            bg.ConstrainProportions = false;
            control.Add(bg);

            sldLblValue = new HUDLabel("-100", "verdana22b2");
            sldLblValue.Size = new SizeS(100, 200);
            sldLblValue.Location = new PointS(40, 0);
            sldLblValue.Alignment = Velravan.SimpleHUD.Alignment.MiddleLeft;
            control.Add(sldLblValue);


            // The max label sits at the top (y 0) and the min label at the bottom (y 180 of 200),
            // both 20 tall, to the right of the bar, which spans x 10–37.
            sldLblMaxValue = new HUDLabel("100", "tahoma14b");
            sldLblMaxValue.Size = new SizeS(100, 20);
            sldLblMaxValue.Location = new PointS(40, 0);
            sldLblMaxValue.Alignment = Velravan.SimpleHUD.Alignment.MiddleLeft;
            control.Add(sldLblMaxValue);
            
            sldLblMinValue = new HUDLabel("-100", "tahoma14b");
            sldLblMinValue.Size = new SizeS(100, 20);
            sldLblMinValue.Location = new PointS(40, 180);
            sldLblMinValue.Alignment = Velravan.SimpleHUD.Alignment.MiddleLeft;
            control.Add(sldLblMinValue);

            sldBar = new HUDVertBar();
            sldBar.Size = new SizeS(27, 180);
            sldBar.Location = new PointS(10, 10);
            sldBar.Value = 50;
            control.Add(sldBar);

            Control = control;
        }

        /// <summary>
        /// Slider entries take no action of their own on selection changes; HUDVideoOptions already
        /// handles the fades.
        /// </summary>
        public override void Deselect()
        {
           
        }
        public override void Selected()
        {
            
        }
    }
}
