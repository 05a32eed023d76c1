// Stand-in for gong-wpf-dragdrop (not served here): attached properties that start drags from items and raise IDropTarget calls.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using GongSolutions.Wpf.DragDrop.Utilities;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>The data format a drag of this library travels under.</summary>
        internal const string DataFormat = "GongSolutions.Wpf.DragDrop";

        static DragInfo _pending;
        static DropTargetAdorner _adorner;

        // ------------------------------------------------------------------ attached properties

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            element.PreviewMouseLeftButtonUp -= SourceMouseUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += SourceMouseDown;
                element.PreviewMouseMove += SourceMouseMove;
                element.PreviewMouseLeftButtonUp += SourceMouseUp;
            }
        }

        static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            element.PreviewDragEnter -= TargetDragOver;
            element.PreviewDragOver -= TargetDragOver;
            element.PreviewDragLeave -= TargetDragLeave;
            element.PreviewDrop -= TargetDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += TargetDragOver;
                element.PreviewDragOver += TargetDragOver;
                element.PreviewDragLeave += TargetDragLeave;
                element.PreviewDrop += TargetDrop;
            }
        }

        // ------------------------------------------------------------------ drag source

        static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            _pending = null;
            var source = (UIElement)sender;
            var hit = e.OriginalSource as DependencyObject;
            // A press on a button, a text box or a scroll bar is left to that control.
            if (hit == null || hit.IsInside<System.Windows.Controls.Primitives.ButtonBase>()
                || hit.IsInside<System.Windows.Controls.Primitives.TextBoxBase>()
                || hit.IsInside<System.Windows.Controls.Primitives.ScrollBar>())
                return;

            object data;
            if (source is ItemsControl items)
            {
                UIElement container = items.GetItemContainerAt(hit);
                if (container == null) return;
                object item = items.ItemContainerGenerator.ItemFromContainer(container);
                // A selected item dragged with others selected takes them all along.
                data = items is ListBox list && list.SelectedItems.Count > 1 && list.SelectedItems.Contains(item)
                    ? list.SelectedItems.Cast<object>().ToList()
                    : item;
            }
            else
            {
                data = (source as FrameworkElement)?.DataContext;
            }
            _pending = new DragInfo(source, data, e.GetPosition(source));
        }

        static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            DragInfo drag = _pending;
            if (drag == null || !ReferenceEquals(drag.VisualSource, sender))
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _pending = null;
                return;
            }
            Vector moved = e.GetPosition(drag.VisualSource) - drag.StartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _pending = null;
            var dataObject = new DataObject(DataFormat, drag);
            System.Windows.DragDrop.DoDragDrop(drag.VisualSource, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
        }

        static void SourceMouseUp(object sender, MouseButtonEventArgs e) => _pending = null;

        // ------------------------------------------------------------------ drop target

        static void TargetDragOver(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var dropInfo = new DropInfo(target, e);
            // With no DropHandler set, this stub leaves Effects at None, so the target refuses
            // every drag and shows no adorner. gong-wpf-dragdrop instead falls back to its default
            // drop handler, which accepts the drag and inserts or moves items in the target's
            // list.
            IDropTarget handler = GetDropHandler(target);
            handler?.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            ShowAdorner(target, dropInfo.Effects == DragDropEffects.None ? null : dropInfo);
            e.Handled = true;
        }

        static void TargetDragLeave(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            // Leaving a child for another inside the target is no leave of the target.
            Point p = e.GetPosition(target);
            if (p.X < 0 || p.Y < 0 || p.X >= target.RenderSize.Width || p.Y >= target.RenderSize.Height)
                ShowAdorner(target, null);
            e.Handled = true;
        }

        static void TargetDrop(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            ShowAdorner(target, null);
            var dropInfo = new DropInfo(target, e);
            // Likewise, without a DropHandler this stub drops nothing, while gong-wpf-dragdrop
            // lets its default drop handler carry out the insert or move.
            IDropTarget handler = GetDropHandler(target);
            handler?.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>Shows the adorner the drop info asks for over the target, or removes it when there is none.</summary>
        static void ShowAdorner(UIElement target, DropInfo dropInfo)
        {
            Type wanted = dropInfo?.DropTargetAdorner;
            if (_adorner != null && (wanted == null || _adorner.GetType() != wanted || !ReferenceEquals(_adorner.AdornedElement, target)))
            {
                System.Windows.Documents.AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
                _adorner = null;
            }
            if (wanted == null)
                return;
            if (_adorner == null)
            {
                var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(target);
                if (layer == null)
                    return;
                _adorner = (DropTargetAdorner)Activator.CreateInstance(wanted, target);
                layer.Add(_adorner);
            }
            _adorner.Update(dropInfo);
        }
    }
}
