using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// HUD item that can cantain other control.
    /// </summary>
    public interface IHUDItemContainer<T> : IEnumerable<T> where T : HUDControl
    {
        /// <summary>
        /// Get amount of GraphicsItems in the container.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Add item to the container. The item must not already be in a container.
        /// </summary>
        void Add(T bd);
        /// <summary>
        /// Add items to the container. The items must not already be in a container.
        /// </summary>
        void Add(IEnumerable<T> bme);
        /// <summary>
        /// Add items to the container. The items must not already be in a container.
        /// </summary>
        void Add(params T[] items);
        /// <summary>
        /// Insert item at a specific index. The item must not already be in a container.
        /// </summary>
        void Insert(int index, T item);
        /// <summary>
        /// Remove item from the container.
        /// </summary>
        void Remove(T item);
        /// <summary>
        /// Remove item at the given index.
        /// </summary>
        void RemoveAt(int index);
        /// <summary>
        /// Bring it to the top of layers of the container.
        /// </summary>
        void BringToTop(T item);
        /// <summary>
        /// Bring it to the bottom of layers of the container.
        /// </summary>
        void BringToBottom(T item);
        /// <summary>
        /// Bring it to the top of layers of the container.
        /// </summary>
        void BringToTop(int index);
        /// <summary>
        /// Bring it to the bottom of layers of the container.
        /// </summary>
        void BringToBottom(int index);
        /// <summary>
        /// Remove all items.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// Simple control container class. Supports movement, scaling and basic anchoring.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class HUDContainerSimple : HUDControl, IHUDItemContainer<HUDControl>
    {
        /// <summary>
        /// Both enumerators read the same items list, so painting and typed enumeration see the
        /// same order.
        /// </summary>
        [Browsable(false)]
        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        [Browsable(false)]
        IEnumerator<HUDControl> IEnumerable<HUDControl>.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
