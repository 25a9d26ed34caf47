/*
 * Lists video sources with a selected position that wraps around. Setting index 4 on a 3-item list
 * selects index 1, and any set on an empty list stores -1.
 */
using System.Collections.Generic;
using Velravan.Utilities;
using Velravan.SimpleHUD;

namespace SharpMedia
{
    public class VideoList : List<VideoSource>
    {
        protected int selectedIndex;
        public int SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }
            set
            {
                if (this.Count == 0)
                {
                    this.selectedIndex = -1;
                    return;
                }
                this.selectedIndex = value % this.Count;
            }
        }
        public VideoSource SelectedItem { get { return this[this.SelectedIndex]; } }
    }
}
