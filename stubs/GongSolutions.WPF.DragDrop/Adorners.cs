// Stand-in for gong-wpf-dragdrop (not served here): the adorners drawn over a drop target.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public IDropInfo DropInfo { get; private set; }

        internal void Update(DropInfo dropInfo)
        {
            DropInfo = dropInfo;
            InvalidateVisual();
        }

        protected static readonly Brush Accent = SystemColors.HighlightBrush;
    }

    /// <summary>Frames the item under the pointer, or the whole target when there is none.</summary>
    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement) { }

        protected override void OnRender(DrawingContext dc)
        {
            if (DropInfo is not DropInfo info) return;
            Rect rect = info.TargetRect.IsEmpty ? new Rect(AdornedElement.RenderSize) : info.TargetRect;
            var fill = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.2 };
            dc.DrawRoundedRectangle(fill, new Pen(Accent, 1), rect, 2, 2);
        }
    }

    /// <summary>Draws a line where the dropped item would be inserted.</summary>
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement) { }

        protected override void OnRender(DrawingContext dc)
        {
            if (DropInfo is not DropInfo info) return;
            double width = AdornedElement.RenderSize.Width;
            var pen = new Pen(Accent, 2);
            dc.DrawLine(pen, new Point(0, info.InsertY), new Point(width, info.InsertY));
            // Small end marks make the line easy to see over row borders.
            dc.DrawLine(pen, new Point(0, info.InsertY - 4), new Point(0, info.InsertY + 4));
            dc.DrawLine(pen, new Point(width - 1, info.InsertY - 4), new Point(width - 1, info.InsertY + 4));
        }
    }
}
