/*
 * Lays out its children in rows through a layout strategy, in the order of each child's attached
 * Order value, and lets the user reorder them by dragging. The strategy works out all positions
 * during measure, and arrange then places the i-th ordered child at position i. A drag runs from
 * the press, through the moves, to the release. The three handlers share the dragged child and the
 * flags between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.WpfInterop.ResequenceItems
{
    /// <summary>
    /// Panel that shows its children in the order of the attached Order value and lets the user
    /// drag a child to a new place. A child added without an order gets the next free one.
    /// </summary>
    public class ArrangePanel : Panel
    {
        /// <summary>
        /// The default of -1 means the child has no order yet. Changing the value re-measures and
        /// re-arranges the parent panel, so each drag step shows at once.
        /// </summary>
        public static readonly DependencyProperty OrderProperty =
            DependencyProperty.RegisterAttached("Order", typeof(int), typeof(ArrangePanel),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static int GetOrder(DependencyObject obj) => (int)obj.GetValue(OrderProperty);
        public static void SetOrder(DependencyObject obj, int value) => obj.SetValue(OrderProperty, value);

        /// <summary>Raised when a drag has moved a child to another place.</summary>
        public event EventHandler OrderChanged;

        private readonly ILayoutStrategy _strategy = new RowsLayoutStrategy();
        private UIElement _dragged;
        private Point _dragStart;
        private bool _isDragging;
        private bool _moved;

        /// <summary>
        /// Children with a negative order sort last, and OrderBy is stable, so ties keep their
        /// Children order. Example: orders 2, -1, 0 give the sequence third child, first child,
        /// second child.
        /// </summary>
        private List<UIElement> Ordered() =>
            Children.Cast<UIElement>().OrderBy(c => GetOrder(c) < 0 ? int.MaxValue : GetOrder(c)).ToList();

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // A new child gets one more than the highest order among the others, and children
            // still at -1 count as -1. With no other children, DefaultIfEmpty gives -1, so the
            // first child gets 0. A child added with an order keeps that order.
            if (visualAdded is UIElement added && GetOrder(added) < 0)
                SetOrder(added, Children.Cast<UIElement>().Where(c => c != added).Select(GetOrder).DefaultIfEmpty(-1).Max() + 1);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var ordered = Ordered();
            // The height is unbounded so each child reports its full height, while the width stays
            // bounded by the panel.
            var childAvailable = new Size(availableSize.Width, double.PositiveInfinity);
            foreach (var child in ordered)
                child.Measure(childAvailable);
            _strategy.Calculate(availableSize, ordered.Select(c => c.DesiredSize).ToArray());
            return _strategy.ResultSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var ordered = Ordered();
            for (int i = 0; i < ordered.Count; i++)
                ordered[i].Arrange(_strategy.GetPosition(i));
            return finalSize;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // The dragged child is the direct child that is, or contains, the pressed element. A
            // press on the panel background leaves it null, and no drag follows.
            _dragged = Children.Cast<UIElement>().FirstOrDefault(c => c == e.OriginalSource || (e.OriginalSource is DependencyObject d && c.IsAncestorOf(d)));
            _dragStart = e.GetPosition(this);
            _isDragging = false;
            _moved = false;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragged == null || e.LeftButton != MouseButtonState.Pressed) return;
            Point p = e.GetPosition(this);
            if (!_isDragging)
            {
                // Small movements stay clicks, so buttons inside the rows keep working.
                if (Math.Abs(p.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(p.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                _isDragging = true;
                CaptureMouse();
            }

            var ordered = Ordered();
            int from = ordered.IndexOf(_dragged);
            int to = _strategy.GetIndex(p);
            // Nothing changes if the dragged child is no longer among the children, or if the
            // pointer's index is its current one. Example: with A, B, C, D, dragging index 0 to
            // index 2 gives B, C, A, D, renumbered 0 to 3.
            if (from < 0 || to == from) return;
            ordered.RemoveAt(from);
            ordered.Insert(to, _dragged);
            for (int i = 0; i < ordered.Count; i++) SetOrder(ordered[i], i);
            _moved = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (_isDragging) ReleaseMouseCapture();
            // The flag is copied before the reset, so OrderChanged handlers already see a cleared
            // drag state.
            bool moved = _moved;
            _dragged = null;
            _isDragging = false;
            _moved = false;
            if (moved) OrderChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
