// Stand-in for gong-wpf-dragdrop (not served here): what a drag carries and where it would drop.
using System;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo : IDragInfo
    {
        internal DragInfo(UIElement visualSource, object data, Point startPosition)
        {
            VisualSource = visualSource;
            Data = data;
            StartPosition = startPosition;
        }

        public UIElement VisualSource { get; }
        public object Data { get; }
        internal Point StartPosition { get; }
    }

    public class DropInfo : IDropInfo
    {
        internal DropInfo(UIElement target, DragEventArgs e)
        {
            VisualTarget = target;
            var drag = e.Data.GetDataPresent(DragDrop.DataFormat) ? e.Data.GetData(DragDrop.DataFormat) as DragInfo : null;
            DragInfo = drag;
            if (drag != null)
                Data = drag.Data;
            else
            {
                // A drag from elsewhere carries its data under its own format.
                string[] formats = e.Data.GetFormats();
                Data = formats.Length > 0 ? e.Data.GetData(formats[0]) : null;
            }

            if (target is not ItemsControl items)
                return;

            Point position = e.GetPosition(target);
            UIElement container = items.GetItemContainerAt(e.OriginalSource as DependencyObject);
            if (container != null)
            {
                int index = items.ItemContainerGenerator.IndexFromContainer(container);
                TargetItem = items.ItemContainerGenerator.ItemFromContainer(container);
                TargetRect = container.TransformToAncestor(target).TransformBounds(new Rect(container.RenderSize));
                // The lower half of an item inserts after it, the upper half before it.
                bool after = position.Y > TargetRect.Top + TargetRect.Height / 2;
                InsertIndex = after ? index + 1 : index;
                InsertY = after ? TargetRect.Bottom : TargetRect.Top;
            }
            else
            {
                // Below the last item: the drop appends.
                InsertIndex = items.Items.Count;
                if (items.ItemContainerGenerator.ContainerFromIndex(items.Items.Count - 1) is UIElement last && last.IsDescendantOf(target))
                    InsertY = last.TransformToAncestor(target).TransformBounds(new Rect(last.RenderSize)).Bottom;
            }
        }

        public object Data { get; }
        public IDragInfo DragInfo { get; }
        public UIElement VisualTarget { get; }
        public object TargetItem { get; }
        public int InsertIndex { get; }
        public DragDropEffects Effects { get; set; } = DragDropEffects.None;
        public Type DropTargetAdorner { get; set; }

        /// <summary>The bounds of the item under the pointer in the target's coordinates; empty when there is none.</summary>
        internal Rect TargetRect { get; } = Rect.Empty;

        /// <summary>Where an insertion line is drawn, in the target's coordinates.</summary>
        internal double InsertY { get; }
    }
}
