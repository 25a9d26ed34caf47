/*
 * Base for media pages: each one fills the engine's current screen size, is anchored to all edges,
 * keeps its parent page and listens to SharpMedia.MediaChanged until Close removes the handler, so
 * overrides of Close must call the base.
 */
using Velravan.SimpleHUD;

namespace SharpMedia.Pages
{
    public abstract class MediaPage : HUDPage
    {
        protected HUDPage parent;

        public MediaPage(HUDPage parent)
        {
            this.parent = parent;
            Bounds = new RectangleS(PointS.Empty, new SizeS(SharpMedia.Engine.CurrentSize.Width, SharpMedia.Engine.CurrentSize.Height));
            Anchor = Anchor.Top | Anchor.Bottom | Anchor.Left | Anchor.Right;
            SharpMedia.MediaChanged += MediaChanged;
        }

        /// <summary>
        /// Does nothing by default; pages override it to refresh their content when the media data
        /// changes.
        /// </summary>
        protected virtual void MediaChanged(Velravan.Media.TestData obj)
        {
        }

        public override void Close()
        {
            SharpMedia.MediaChanged -= MediaChanged;
            base.Close();
        }
    }
}
