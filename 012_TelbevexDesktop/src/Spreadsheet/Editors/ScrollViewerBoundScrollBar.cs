using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
    /// <summary>
    /// One visible scroll bar that drives several ScrollViewers whose own bars are hidden (the
    /// grid's header, column dividers and cells), along its Orientation. The first viewer sets the
    /// range; moving the bar, or scrolling any viewer, brings all of them to the same offset.
    /// </summary>
    public class ScrollViewerBoundScrollBar : ScrollBar
    {
        public List<ScrollViewer> BoundScrollViewers { get; set; }

        bool syncing;

        public ScrollViewerBoundScrollBar()
        {
            SmallChange = 16;
            ValueChanged += (s, e) => ScrollAllTo(Value);
        }

        /// <summary>
        /// Hooks the viewers in BoundScrollViewers; called once after the list is filled.
        /// </summary>
        public void UpdateBindings()
        {
            if (BoundScrollViewers == null) return;
            foreach (var sv in BoundScrollViewers)
                sv.ScrollChanged += (s, e) => Follow((ScrollViewer)s);
            if (BoundScrollViewers.Count > 0) Follow(BoundScrollViewers[0]);
        }

        void Follow(ScrollViewer sv)
        {
            if (syncing) return;
            bool vertical = Orientation == Orientation.Vertical;
            // The range comes from the first viewer, which holds the full content.
            var first = BoundScrollViewers[0];
            Maximum = vertical ? first.ScrollableHeight : first.ScrollableWidth;
            ViewportSize = vertical ? first.ViewportHeight : first.ViewportWidth;
            LargeChange = System.Math.Max(1, ViewportSize);
            Value = vertical ? sv.VerticalOffset : sv.HorizontalOffset;
            ScrollAllTo(Value);
        }

        void ScrollAllTo(double offset)
        {
            if (syncing || BoundScrollViewers == null) return;
            syncing = true;
            try
            {
                foreach (var sv in BoundScrollViewers)
                {
                    if (Orientation == Orientation.Vertical) sv.ScrollToVerticalOffset(offset);
                    else sv.ScrollToHorizontalOffset(offset);
                }
            }
            finally { syncing = false; }
        }
    }
}
