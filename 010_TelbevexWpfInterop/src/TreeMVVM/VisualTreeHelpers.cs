/*
 * Static helpers that walk the WPF visual tree through VisualTreeHelper, either upward to the
 * nearest ancestor of a given type or downward over all descendants.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.WpfInterop.TreeMVVM
{
   public static class VisualTreeHelpers
   {
        /// <summary>
        /// Returns startObject itself if it matches. Matching is by exact runtime type, so
        /// subclasses do not match; null comes back when the root is passed without a match.
        /// </summary>
        public static DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, System.Type type)
        {
            //Walk the visual tree to get the parent(ItemsControl) 
            //of this control
            DependencyObject parent = startObject;
            while (parent != null)
            {
                if (parent.GetType() == type)
                {
                    break;
                }
                else
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }
            return parent;
        }

        /// <summary>
        /// Lazy depth-first pre-order walk: each matching child is yielded before its own
        /// descendants, depObj itself is never yielded, and a null depObj yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the parent, so child itself is never returned; matches subclasses through the
        /// as cast and returns null once the root is passed.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) 
          where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            //Is this the source control type ?
            if (parent == null)
                return null;
            T item = parent as T;
            if (item != null)
                return item;
            else
                return FindParent<T>(parent);

        }
    }
}
