using System;
using System.Collections;
using System.Collections.Generic;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// The child list, anchoring, and passing updates and mouse events down to the children.
    /// </summary>
    public partial class HUDContainerSimple : ICollection
    {
        protected List<HUDControl> items = new List<HUDControl>();

        /// <summary>
        /// The list of children under the name the lists use.
        /// </summary>
        protected List<HUDControl> controls
        {
            get { return items; }
        }

        public HUDContainerSimple()
        {
        }

        public HUDControl this[int index]
        {
            get { return items[index]; }
            set
            {
                items[index].Parent = null;
                Adopt(value);
                items[index] = value;
            }
        }

        public virtual int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// A control that has a parent leaves it first.
        /// </summary>
        void Adopt(HUDControl item)
        {
            if (item.Parent != null)
            {
                item.Parent.items.Remove(item);
            }
            item.Parent = this;
        }

        public virtual void Add(HUDControl item)
        {
            Adopt(item);
            items.Add(item);
        }

        public virtual void AddRange(params HUDControl[] items)
        {
            foreach (HUDControl c in items) Add(c);
        }

        public virtual void AddRange(ICollection<HUDControl> items)
        {
            foreach (HUDControl c in new List<HUDControl>(items)) Add(c);
        }

        void IHUDItemContainer<HUDControl>.Add(IEnumerable<HUDControl> bme)
        {
            AddRange(new List<HUDControl>(bme));
        }

        void IHUDItemContainer<HUDControl>.Add(params HUDControl[] items)
        {
            AddRange(items);
        }

        public void Insert(int index, HUDControl item)
        {
            Adopt(item);
            items.Insert(Math.Min(index, items.Count), item);
        }

        public virtual bool Remove(HUDControl item)
        {
            if (!items.Remove(item)) return false;
            item.Parent = null;
            return true;
        }

        void IHUDItemContainer<HUDControl>.Remove(HUDControl item)
        {
            Remove(item);
        }

        public void RemoveAt(int index)
        {
            items[index].Parent = null;
            items.RemoveAt(index);
        }

        public virtual bool Contains(HUDControl item)
        {
            return items.Contains(item);
        }

        public int IndexOf(HUDControl item)
        {
            return items.IndexOf(item);
        }

        public virtual void Clear()
        {
            foreach (HUDControl c in items) c.Parent = null;
            items.Clear();
        }

        /// <summary>
        /// The child at index as T, or null when it is out of range or another type.
        /// </summary>
        public virtual T Get<T>(int index) where T : HUDControl
        {
            if (index < 0 || index >= items.Count) return null;
            return items[index] as T;
        }

        /// <summary>
        /// Later children are drawn over earlier ones.
        /// </summary>
        public virtual void BringToTop(HUDControl item)
        {
            if (items.Remove(item)) items.Add(item);
        }

        public virtual void BringToBottom(HUDControl item)
        {
            if (items.Remove(item)) items.Insert(0, item);
        }

        public virtual void BringToTop(int index)
        {
            BringToTop(items[index]);
        }

        public virtual void BringToBottom(int index)
        {
            BringToBottom(items[index]);
        }

        /// <summary>
        /// Applies the children's anchors to a change of size: a side anchored on both ends
        /// stretches, one anchored only at the far end moves.
        /// </summary>
        public override void ResizeMove(RectangleS oldRect, RectangleS newRect)
        {
            base.ResizeMove(oldRect, newRect);
            float dw = newRect.Width - oldRect.Width, dh = newRect.Height - oldRect.Height;
            if (dw == 0 && dh == 0) return;

            foreach (HUDControl c in items.ToArray())
            {
                Anchor a = c.Anchor;
                RectangleS r = c.Bounds;
                if ((a & Anchor.Right) != 0)
                {
                    if ((a & Anchor.Left) != 0) r.Width += dw; else r.X += dw;
                }
                if ((a & Anchor.Bottom) != 0)
                {
                    if ((a & Anchor.Top) != 0) r.Height += dh; else r.Y += dh;
                }
                if (r != c.Bounds) c.Bounds = r;
            }
        }

        /// <summary>
        /// Every child is updated, the invisible ones too.
        /// </summary>
        public override void Update(TimeSpan ts)
        {
            base.Update(ts);
            foreach (HUDControl c in items.ToArray()) c.Update(ts);
        }

        public override void UpdateMousePosition(PointS p)
        {
            base.UpdateMousePosition(p);
            foreach (HUDControl c in items.ToArray()) c.UpdateMousePosition(p);
        }

        /// <summary>
        /// Invisible and transparent containers, such as pages kept in the history, pass nothing on.
        /// </summary>
        public override void MouseDown(PointS p, MouseButtons b)
        {
            if (!visible || alpha <= 0) return;
            base.MouseDown(p, b);
            foreach (HUDControl c in items.ToArray()) c.MouseDown(p, b);
        }

        public override void MouseUp(PointS p, MouseButtons b)
        {
            if (!visible || alpha <= 0) return;
            base.MouseUp(p, b);
            foreach (HUDControl c in items.ToArray()) c.MouseUp(p, b);
        }

        public override void Dispose()
        {
            foreach (HUDControl c in items.ToArray()) c.Dispose();
            base.Dispose();
        }

        int ICollection.Count
        {
            get { return items.Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return items; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }
    }

    /// <summary>
    /// A page of the interface, shown and left through the page handler.
    /// </summary>
    public class HUDPage : HUDContainerSimple
    {
        public HUDPage()
        {
            alpha = 0;
        }

        /// <summary>
        /// Called once the page has been added by Navigate.
        /// </summary>
        public virtual void Show()
        {
        }

        /// <summary>
        /// Called when the page becomes current again after Back.
        /// </summary>
        public virtual void Activate()
        {
        }

        /// <summary>
        /// Called when another page is navigated to over this one.
        /// </summary>
        public virtual void Deactivate()
        {
        }

        /// <summary>
        /// Called when the user leaves the page with Back.
        /// </summary>
        public virtual void Close()
        {
        }

        public virtual void Command(HUDCommands command, object tag)
        {
        }
    }
}
