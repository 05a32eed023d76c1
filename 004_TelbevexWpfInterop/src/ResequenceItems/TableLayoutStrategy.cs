using System;
using System.Linq;
using System.Windows;

namespace Telbevex.WpfInterop.ResequenceItems
{
    /// <summary>
    /// Lays items out left to right in equal cells the size of the largest item, wrapping to a new
    /// row when the available width is used up.
    /// </summary>
    public class TableLayoutStrategy : ILayoutStrategy
    {
        private int _count;
        private int _columns = 1;
        private Size _cell;

        public Size ResultSize
        {
            get
            {
                if (_count == 0) return new Size(0, 0);
                int rows = (_count + _columns - 1) / _columns;
                return new Size(Math.Min(_count, _columns) * _cell.Width, rows * _cell.Height);
            }
        }

        public void Calculate(Size availableSize, Size[] sizes)
        {
            _count = sizes.Length;
            _cell = _count == 0 ? new Size(0, 0) : new Size(sizes.Max(s => s.Width), sizes.Max(s => s.Height));
            // An unbounded width, or cells wider than the space, give one column.
            _columns = double.IsInfinity(availableSize.Width) || _cell.Width <= 0
                ? Math.Max(1, _count)
                : Math.Max(1, (int)(availableSize.Width / _cell.Width));
        }

        public Rect GetPosition(int index)
        {
            if (index < 0 || index >= _count) return new Rect(0, 0, _cell.Width, 0);
            return new Rect(new Point(index % _columns * _cell.Width, index / _columns * _cell.Height), _cell);
        }

        /// <summary>
        /// Points outside the table are clamped to the nearest cell; an empty layout gives 0.
        /// </summary>
        public int GetIndex(Point position)
        {
            if (_count == 0 || _cell.Width <= 0 || _cell.Height <= 0) return 0;
            int col = Math.Clamp((int)(position.X / _cell.Width), 0, _columns - 1);
            int row = Math.Max(0, (int)(position.Y / _cell.Height));
            return Math.Clamp(row * _columns + col, 0, _count - 1);
        }
    }
}
