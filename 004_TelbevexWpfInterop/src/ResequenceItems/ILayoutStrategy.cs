/*
 * A layout contract. Calculate takes the available space and each item's size, and the other
 * members report the overall size, each item's rectangle, and the index at a point. Table and Rows
 * are the arrangement modes.
 */
using System.Windows;

namespace Telbevex.WpfInterop.ResequenceItems
{
    public enum ArrangeLayoutMode { Table, Rows }

    public interface ILayoutStrategy
    {
        Size ResultSize { get; }
        void Calculate(Size availableSize, Size[] sizes);
        Rect GetPosition(int index);
        int GetIndex(Point position);
    }
}
