// Stand-in for gong-wpf-dragdrop (not served here): the drop-target contract, written from this project's callers.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Decides what a drag over an element may do, and carries out the drop.</summary>
    public interface IDropTarget
    {
        /// <summary>Sets <see cref="IDropInfo.Effects"/> (and optionally an adorner) for the drag at this position.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>A drag started by <see cref="DragDrop.IsDragSourceProperty"/>.</summary>
    public interface IDragInfo
    {
        /// <summary>The element the drag started from.</summary>
        UIElement VisualSource { get; }
    }

    public interface IDropInfo
    {
        /// <summary>The dragged item, or the list of selected items when several travel together.</summary>
        object Data { get; }

        /// <summary>The drag, when it started at a drag source of this library; otherwise null.</summary>
        IDragInfo DragInfo { get; }

        /// <summary>The element the drop target property is set on.</summary>
        UIElement VisualTarget { get; }

        /// <summary>The item under the pointer, when the target is an items control.</summary>
        object TargetItem { get; }

        /// <summary>The index an item dropped here would take, counted before the dragged item is removed.</summary>
        int InsertIndex { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>The adorner type to show, one of <see cref="DropTargetAdorners"/>, or null for none.</summary>
        Type DropTargetAdorner { get; set; }
    }

    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(DropTargetHighlightAdorner);
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }
}
