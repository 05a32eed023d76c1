/*
 * Measure works out the column count from MaxColumns, the available width, SingleColumn and
 * ColumnCap, and publishes it as ShownColumns. It also sets StackLabels on the panel itself for
 * its cells to inherit, reads each child's Span flag, groups child indices into lines, and
 * measures every line to record its height. Arrange places the children from the lines, span
 * flags, line heights and column count that the last measure stored, so it relies on measure
 * having run first. LinesFor applies the same rules to a section view model without needing a
 * panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telbevex.UI.Core.ActivityDetails.Data;
using Telbevex.Base.ViewModels.Data;

namespace Telbevex.Desktop.ActivityDetails.ActivityData
{
    // COLUMN FLOW PANEL. Lays the data grid's cells out in lines of up to the shown column count;
    // a span cell takes a line alone. The rules live in the testable SectionLayoutRules; this panel
    // runs them against its measured width and child flags.
    public class ColumnFlowPanel : Panel
    {
        /// <summary>
        /// Passed as the first input of ColumnsToShow; any change re-runs measure.
        /// </summary>
        public static readonly DependencyProperty MaxColumnsProperty =
            DependencyProperty.Register("MaxColumns", typeof(int), typeof(ColumnFlowPanel),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Passed as the third input of ColumnsToShow, the same slot LinesFor fills with the
        /// section's row sign-off flag.
        /// </summary>
        public static readonly DependencyProperty SingleColumnProperty =
            DependencyProperty.Register("SingleColumn", typeof(bool), typeof(ColumnFlowPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Cap passed to ColumnsToShow, three by default; changing it re-measures the panel.
        /// </summary>
        public static readonly DependencyProperty ColumnCapProperty =
            DependencyProperty.Register("ColumnCap", typeof(int), typeof(ColumnFlowPanel),
                new FrameworkPropertyMetadata(3, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Horizontal space between columns, 28 by default; a negative value is treated as zero in
        /// both measure and arrange.
        /// </summary>
        public static readonly DependencyProperty ColumnGapProperty =
            DependencyProperty.Register("ColumnGap", typeof(double), typeof(ColumnFlowPanel),
                new FrameworkPropertyMetadata(28.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        // Stacking is decided here and inherited by every cell.
        public static readonly DependencyProperty StackLabelsProperty =
            DependencyProperty.RegisterAttached("StackLabels", typeof(bool), typeof(ColumnFlowPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Set on a child; changing it re-measures the parent panel, so the child's line assignment
        /// is rebuilt.
        /// </summary>
        public static readonly DependencyProperty SpanProperty =
            DependencyProperty.RegisterAttached("Span", typeof(bool), typeof(ColumnFlowPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static bool GetStackLabels(DependencyObject d) => (bool)d.GetValue(StackLabelsProperty);

        public static void SetStackLabels(DependencyObject d, bool value) => d.SetValue(StackLabelsProperty, value);

        public static bool GetSpan(DependencyObject d) => (bool)d.GetValue(SpanProperty);

        public static void SetSpan(DependencyObject d, bool value) => d.SetValue(SpanProperty, value);

        public int MaxColumns
        {
            get => (int)GetValue(MaxColumnsProperty);
            set => SetValue(MaxColumnsProperty, value);
        }

        public bool SingleColumn
        {
            get => (bool)GetValue(SingleColumnProperty);
            set => SetValue(SingleColumnProperty, value);
        }

        public int ColumnCap
        {
            get => (int)GetValue(ColumnCapProperty);
            set => SetValue(ColumnCapProperty, value);
        }

        public double ColumnGap
        {
            get => (double)GetValue(ColumnGapProperty);
            set => SetValue(ColumnGapProperty, value);
        }

        /// <summary>
        /// Only this class holds the key and only measure writes the value, so outside code can
        /// read it but not set it; it reads 1 until the first measure.
        /// </summary>
        private static readonly DependencyPropertyKey ShownColumnsPropertyKey =
            DependencyProperty.RegisterReadOnly("ShownColumns", typeof(int), typeof(ColumnFlowPanel),
                new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty ShownColumnsProperty = ShownColumnsPropertyKey.DependencyProperty;

        /// <summary>The column count the panel laid the section out in on its last measure.</summary>
        public int ShownColumns
        {
            get => (int)GetValue(ShownColumnsProperty);
            private set => SetValue(ShownColumnsPropertyKey, value);
        }

        /// <summary>
        /// Measure fills these and arrange reads them; the indices refer to InternalChildren as
        /// they were at measure time.
        /// </summary>
        private List<List<int>> lines = new List<List<int>>();
        private List<bool> spans = new List<bool>();
        private double[] lineHeights = System.Array.Empty<double>();
        /// <summary>
        /// Column count from the last measure, which arrange uses to work out the column width.
        /// </summary>
        private int shown = 1;

        /// <summary>The layout lines for a section at the given width and column cap: the column
        /// count the width affords, then the line assembly, span cells taking a line alone.</summary>
        public static List<List<int>> LinesFor(PaginatedDataSection_VM section, double width, int cap)
        {
            // An infinite width is passed as 0, as in MeasureOverride, so both paths give the
            // rules the same input for an unconstrained layout.
            var cols = SectionLayoutRules.ColumnsToShow(section.Columns,
                double.IsInfinity(width) ? 0 : width, section.HasRowSignoffs, cap);
            return SectionLayoutRules.Lines(section.RowSpans(), cols);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var width = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
            shown = SectionLayoutRules.ColumnsToShow(MaxColumns, width, SingleColumn, ColumnCap);
            if (ShownColumns != shown) ShownColumns = shown;
            var stack = SectionLayoutRules.StacksLabels(width);
            // Set on the panel itself; because the property inherits, every cell below sees the
            // same value without being set one by one.
            if (GetStackLabels(this) != stack) SetStackLabels(this, stack);

            // spans[i] is the flag of InternalChildren[i], so each line can hold plain child
            // indices.
            spans = new List<bool>(InternalChildren.Count);
            foreach (UIElement child in InternalChildren) spans.Add(GetSpan(child));
            lines = SectionLayoutRules.Lines(spans, shown);

            var gap = System.Math.Max(0.0, ColumnGap);
            // Example: width 600, gap 28 and three columns give (600 - 56) / 3 ≈ 181.3 per column;
            // at width 0 every cell measures unbounded.
            var perColumn = width > 0 ? System.Math.Max(0.0, (width - (gap * (shown - 1))) / shown) : double.PositiveInfinity;
            var unbounded = width > 0 ? width : double.PositiveInfinity;

            lineHeights = new double[lines.Count];
            double height = 0, contentWidth = 0;
            for (int li = 0; li < lines.Count; li++)
            {
                double lineHeight = 0;
                // Only a one-cell line whose cell is flagged as a span counts as a span line; a
                // lone ordinary cell keeps the column width.
                var spanLine = lines[li].Count == 1 && spans[lines[li][0]];
                foreach (var ci in lines[li])
                {
                    // A span takes its whole line and measures at the full width; column cells
                    // measure at the column width, so text wraps inside its own column.
                    InternalChildren[ci].Measure(new Size(spanLine ? unbounded : perColumn, double.PositiveInfinity));
                    lineHeight = System.Math.Max(lineHeight, InternalChildren[ci].DesiredSize.Height);
                    // Tracks the widest single child, not a line's summed width; it is used only
                    // when the width is zero.
                    contentWidth = System.Math.Max(contentWidth, InternalChildren[ci].DesiredSize.Width);
                }
                lineHeights[li] = lineHeight;
                height += lineHeight;
            }

            // A finite width is claimed whole, otherwise the widest child's width; the height is
            // the sum of the line heights.
            return new Size(width > 0 ? width : contentWidth, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var gap = System.Math.Max(0.0, ColumnGap);
            // The column width is recomputed from the final width, which may differ from the
            // measured one, but the lines and column count are not.
            var perColumn = System.Math.Max(0.0, (finalSize.Width - (gap * (shown - 1))) / shown);
            double y = 0;
            for (int li = 0; li < lines.Count; li++)
            {
                var line = lines[li];
                var spanLine = line.Count == 1 && spans[line[0]];
                for (int i = 0; i < line.Count; i++)
                {
                    // With 181.3 per column and a gap of 28, the cells start at 0, 209.3 and
                    // 418.7.
                    var x = spanLine ? 0 : i * (perColumn + gap);
                    InternalChildren[line[i]].Arrange(new Rect(x, y,
                        spanLine ? finalSize.Width : perColumn, lineHeights[li]));
                }
                y += lineHeights[li];
            }
            return finalSize;
        }
    }
}
