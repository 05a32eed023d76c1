using System;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard
{
    // Decorator that reports no height of its own, so it follows the
    // height of the row it sits in: its child is measured and laid out
    // at the height it was last arranged with.
    public sealed class FollowRowHeight : Decorator
    {
        private double _arranged;

        protected override Size MeasureOverride(Size constraint)
        {
            if (Child == null) return new Size(0, 0);
            // Last arranged height, or MinHeight before the first arrange.
            double h = Math.Max(double.IsNaN(MinHeight) ? 0 : MinHeight, _arranged);
            Child.Measure(new Size(constraint.Width, h));
            // A height of zero lets the row size from its other cells, while the width still
            // counts.
            return new Size(Child.DesiredSize.Width, 0);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (Child == null) return arrangeSize;
            // The child is measured again only when the height moves by at least half a pixel, so
            // rounding jitter can't set off a layout loop.
            if (Math.Abs(arrangeSize.Height - _arranged) >= 0.5)
            {
                _arranged = arrangeSize.Height;
                Child.Measure(arrangeSize);
            }
            Child.Arrange(new Rect(arrangeSize));
            return arrangeSize;
        }
    }
}
