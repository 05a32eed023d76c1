/*
 * Calculate takes the available space and item sizes, and the other members then map between
 * items, rectangles and points.
 */
using System.Windows;

namespace Telbevex.WpfInterop.ResequenceItems
{
    public interface ILayoutStrategy
    {
        Size ResultSize { get; }
        void Calculate(Size availableSize, Size[] sizes);
        Rect GetPosition(int index);

        int GetIndex(Point position);
    }
}
