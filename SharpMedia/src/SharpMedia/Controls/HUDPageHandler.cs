/*
 * Keeps a browser-like history of pages as the container's children, with currentPage as the index
 * of the shown one (-1 before the first Navigate). Navigate drops every page after the current
 * one, then adds and shows the new page so it fills the container. Back closes the shown page and
 * reactivates the one before it.
 */
using Velravan.SimpleHUD;
using System.Drawing;

namespace SharpMedia.Controls
{
    public class HUDPageHandler : HUDContainerSimple
    {
        public HUDPageHandler()
        {
        }

        int currentPage = -1;
        public HUDPage CurrentPage
        {
            get
            {
                if (this.Count == 0)
                    return null;
                else
                    return Get<HUDPage>(currentPage);
            }
        }

        public void Navigate(HUDPage page)
        {
            if (currentPage >= 0)
                Get<HUDPage>(currentPage).Deactivate();

            currentPage++;

            // This drops the forward history. For example, after going back from index 2 to 0,
            // currentPage becomes 1, and the pages at 1 and 2 are removed before the new page is
            // added at index 1.
            while (currentPage < Count)
            {
                Get<HUDPage>(currentPage).Dispose();
                RemoveAt(currentPage);
            }

            Add(page);

            page.Anchor = Anchor.All;
            page.Size = Size;

            page.Show();
        }

        public void Back()
        {
            // The first page has none before it to go back to.
            if (currentPage <= 0)
                return;

            // The closed page stays in the list until the next Navigate removes it.
            Get<HUDPage>(currentPage).Close();

            currentPage--;

            if (currentPage >= 0)
                Get<HUDPage>(currentPage).Activate();
        }
    }
}
