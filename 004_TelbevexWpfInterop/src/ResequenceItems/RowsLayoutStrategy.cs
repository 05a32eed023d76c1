/*
 * Lays items out as stacked full-width rows, each as tall as its measured height. Calculate caches
 * the row heights and the width. GetPosition and GetIndex read that cache, so Calculate must run
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telbevex.WpfInterop.ResequenceItems
{
    public class RowsLayoutStrategy : ILayoutStrategy
    {
        readonly List<double> _rowHeights = new List<double>();
        double _width;
        public Size ResultSize
        {
            get
            {
                return _rowHeights.Any()
                    ? new Size(_width, _rowHeights.Sum())
                    : new Size(0, 0);
            }
        }

        public void Calculate(Size availableSize, Size[] measures)
        {
            _rowHeights.Clear();

            // When the width is unbounded or NaN, the widest measure is used, e.g. widths 40 and
            // 60 give 60, and no measures give 0.
            _width = double.IsInfinity(availableSize.Width) || double.IsNaN(availableSize.Width) ? (measures.Length > 0 ? measures.Max(m => m.Width) : 0) : availableSize.Width;

            foreach (var measure in measures)
                _rowHeights.Add(measure.Height);
        }

        public Rect GetPosition(int index)
        {
            if (index < 0 || index >= _rowHeights.Count)
                return new Rect(0, 0, _width, 0);

            var top = 0.0;
            // The top is the sum of earlier heights, e.g. heights 20, 30, 25 put index 2 at top
            // 50.
            for (var i = 0; i < index; i++)
                top += _rowHeights[i];

            return new Rect(new Point(0, top), new Size(_width, _rowHeights[index]));
        }

        /// <summary>
        /// Finds the row whose band holds Y. Heights 20 and 30 give bands ending at 20 and 50, so
        /// Y=45 gives 1. A negative Y gives 0, and a Y past the end gives the last row.
        /// </summary>
        public int GetIndex(Point position)
        {
            if (_rowHeights.Count == 0) return 0;

            double ttop = 0.0;
            for (var i = 0; i < _rowHeights.Count; i++)
            {
                ttop += _rowHeights[i];
                if (position.Y < ttop)
                    return i;
            }

            return _rowHeights.Count - 1;
        }
    }
}
