/*
 * Static visual tree searches. GetDependencyObjectFromVisualTree walks up from the start object,
 * including it, and matches the exact runtime type only. FindParent walks up from the first parent
 * and matches T or any subclass. FindVisualChildren lazily yields every descendant of type T,
 * depth-first, each node before its own children.
 */
namespace Telbevex.WpfInterop
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Media;

  public static class VisualTreeHelpers
  {
    public static DependencyObject GetDependencyObjectFromVisualTree(
      DependencyObject startObject, Type type)
    {
      DependencyObject dependencyObject = startObject;
      while (dependencyObject != null)
      {
        // Exact comparison: a subclass of the requested type is not matched.
        if (dependencyObject.GetType() == type)
          return dependencyObject;
        dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
      }
      return null;
    }

    public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
      if (depObj != null)
      {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); ++i)
        {
          DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
          if (child != null && child is T)
            yield return (T)child;

          foreach (T childOfChild in VisualTreeHelpers.FindVisualChildren<T>(child))
            yield return childOfChild;
        }
      }
    }

    public static T FindParent<T>(DependencyObject child) where T : DependencyObject
    {
      DependencyObject parent = VisualTreeHelper.GetParent(child);
      if (parent == null)
        return default(T);
      return parent is T objT ? objT : VisualTreeHelpers.FindParent<T>(parent);
    }
  }
}
