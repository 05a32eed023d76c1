/*
 * Lays weighted children across a single row. Measure asks for the whole available width and the
 * tallest child's height. Arrange drops children with no positive weight or that are collapsed,
 * splits the remaining width minus the gaps by weight with a minimum per segment, takes any
 * overflow from the widest segments, then places the segments left to right at full height.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown;

    /// <summary>
    /// Lays its children out side by side in one horizontal bar. Each child gets a share of the width in proportion
    /// to its attached **Weight** (default 0), and the **Gap** (default 2) separates neighbouring segments.
    /// Children without a positive weight, or that are collapsed, get no space. Every shown child is at least
    /// <see cref="MinSegmentWidth"/> wide.
    /// </summary>
    public sealed class ProportionalBarPanel : Panel
    {
        /// <summary>
        /// The parent flags make a change to a child's weight re-run this panel's measure and
        /// arrange, not just the child's.
        /// </summary>
        public static readonly DependencyProperty WeightProperty = DependencyProperty.RegisterAttached(
            "Weight", typeof(double), typeof(ProportionalBarPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty GapProperty = DependencyProperty.Register(
            nameof(Gap), typeof(double), typeof(ProportionalBarPanel),
            new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static double GetWeight(DependencyObject d) => (double)d.GetValue(WeightProperty);
        public static void SetWeight(DependencyObject d, double value) => d.SetValue(WeightProperty, value);

        public double Gap
        {
            get => (double)GetValue(GapProperty);
            set => SetValue(GapProperty, value);
        }

        public const double MinSegmentWidth = 2.0;

        protected override Size MeasureOverride(Size availableSize)
        {
            // With an unbounded height the tallest child sets the height; otherwise the panel
            // fills what it is given.
            var desiredHeight = double.IsInfinity(availableSize.Height) ? 0.0 : availableSize.Height;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                desiredHeight = Math.Max(desiredHeight, child.DesiredSize.Height);
            }
            // WPF does not accept an infinite desired size, so an unbounded width is reported as
            // 0.
            return new Size(double.IsInfinity(availableSize.Width) ? 0.0 : availableSize.Width, desiredHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var sized = new List<(UIElement child, double weight)>();
            foreach (UIElement child in InternalChildren)
            {
                double weight = GetWeight(child);
                if (weight > 0.0 && child.Visibility != Visibility.Collapsed)
                {
                    sized.Add((child, weight));
                }
                else
                {
                    // Hidden children are still arranged, to an empty rect, so they take no space.
                    child.Arrange(new Rect(0, 0, 0, 0));
                }
            }
            // This also keeps totalWeight above zero for the division below.
            if (sized.Count == 0) return finalSize;

            double totalGap = Gap * (sized.Count - 1);
            // For example, width 100, Gap 2 and three segments give totalGap 4 and usable 96.
            double usable = Math.Max(0.0, finalSize.Width - totalGap);
            double totalWeight = sized.Sum(v => v.weight);

            // With weights 97, 2 and 1 over usable 96, the raw widths 93.12, 1.92 and 0.96 become
            // 93.12, 2 and 2, which is 1.12 too wide.
            double[] widths = [.. sized.Select(v => Math.Max(MinSegmentWidth, usable * v.weight / totalWeight))];
            double excess = widths.Sum() - usable;
            if (excess > 0.0)
            {
                // Widest first: 93.12 drops to 92 and the row fits. No segment goes below
                // MinSegmentWidth, so the loop ends when the excess is gone or every segment is at
                // the minimum.
                foreach (int i in Enumerable.Range(0, widths.Length).OrderByDescending(i => widths[i]))
                {
                    if (excess <= 0.0) break;
                    double shave = Math.Min(excess, widths[i] - MinSegmentWidth);
                    widths[i] -= shave;
                    excess -= shave;
                }
            }

            double x = 0.0;
            for (int i = 0; i < sized.Count; i++)
            {
                sized[i].child.Arrange(new Rect(x, 0, widths[i], finalSize.Height));
                // The gap after the last segment is never used.
                x += widths[i] + Gap;
            }
            return finalSize;
        }
}
