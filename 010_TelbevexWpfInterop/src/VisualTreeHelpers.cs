using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.WpfInterop
{
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Includes startObject itself and needs an exact type match, so subclasses do not count;
        /// returns null if none is found.
        /// </summary>
        public static DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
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
        /// Find all decendendant child controls of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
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
        /// Recursively find a parent of a given type by walking up the visual tree
        /// Eg. Window wnd = FindParent<Window>(item as DependencyObject);
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // we've reached the end of the tree
            if (parentObject == null) return null;

            if (parentObject is T)
            {
                return (T)parentObject;
            }
            else
            {
                // use recursion to proceed with next level
                return FindParent<T>(parentObject);
            }
        }
    }
}
