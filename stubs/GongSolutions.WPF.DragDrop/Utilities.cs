// Stand-in for gong-wpf-dragdrop (not served here): visual-tree helpers the drag and drop handling uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
        /// <summary>The item container of <paramref name="items"/> that holds <paramref name="element"/>, or null.</summary>
        public static UIElement GetItemContainerAt(this ItemsControl items, DependencyObject element)
            => element == null ? null : ItemsControl.ContainerFromElement(items, element) as UIElement;

        /// <summary>Whether the element or one of its visual or logical parents is a <typeparamref name="T"/>.</summary>
        public static bool IsInside<T>(this DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject d = element; d != null; d = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is T)
                    return true;
            return false;
        }
    }
}
