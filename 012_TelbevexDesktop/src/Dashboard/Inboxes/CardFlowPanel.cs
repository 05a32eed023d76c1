/*
 * Lays out the non-collapsed children in rows of equal-width cells, left to right and top to
 * bottom, for use inside a vertically scrolling host. Measure and arrange each get the column
 * count and cell width from StatusTabLayoutRules, using the available width, MinItemWidth and Gap.
 * They then walk the visible children in slices of that many per row. A row's height is the
 * tallest desired height among its children. Arrange reuses the desired sizes left by measure, so
 * it depends on measure having run first. Collapsed children are measured and arranged at zero
 * size.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.ViewModels.Dashboard;

namespace Telbevex.Desktop.Dashboard.Inboxes;

// ******************************************************************************** CardFlowPanel
public sealed class CardFlowPanel : Panel
{
	// ******************************************************************** MinItemWidth
	public double MinItemWidth { get => (double)GetValue(MinItemWidthProperty); set => SetValue(MinItemWidthProperty, value); }
	/// <summary>
	/// Registered with AffectsMeasure, like Gap, so changing either one re-runs layout; the default
	/// minimum cell width is 380.
	/// </summary>
	public static readonly DependencyProperty MinItemWidthProperty = DependencyProperty.Register(
		nameof(MinItemWidth), typeof(double), typeof(CardFlowPanel),
		new FrameworkPropertyMetadata(380.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

	// ******************************************************************** Gap
	public double Gap { get => (double)GetValue(GapProperty); set => SetValue(GapProperty, value); }
	public static readonly DependencyProperty GapProperty = DependencyProperty.Register(
		nameof(Gap), typeof(double), typeof(CardFlowPanel),
		new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

	// ******************************************************************** Visible
	private List<UIElement> Visible()
	{
		// Keeps child order and skips null entries and collapsed children; children that are only
		// Hidden stay in the list, so they still take a cell.
		var visible = new List<UIElement>(InternalChildren.Count);
		foreach (UIElement child in InternalChildren)
			if (child != null && child.Visibility != Visibility.Collapsed)
				visible.Add(child);
		return visible;
	}

	// ******************************************************************** MeasureOverride
	protected override Size MeasureOverride(Size availableSize)
	{
		foreach (UIElement child in InternalChildren)
			if (child != null && child.Visibility == Visibility.Collapsed)
				child.Measure(new Size(0, 0));

		List<UIElement> visible = Visible();
		if (visible.Count == 0) return new Size(0, 0);

		// Unconstrained width: measure each child and stack them, so the panel fits its content.
		if (double.IsInfinity(availableSize.Width))
		{
			// Example: heights 100, 50 and 70 with Gap 10 give 220 + 2 × 10 = 240, and the
			// reported width is that of the widest child.
			double maxWidth = 0, totalHeight = 0;
			foreach (UIElement child in visible)
			{
				child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				maxWidth = System.Math.Max(maxWidth, child.DesiredSize.Width);
				totalHeight += child.DesiredSize.Height;
			}
			return new Size(maxWidth, totalHeight + Gap * (visible.Count - 1));
		}

		int cols = StatusTabLayoutRules.Columns(availableSize.Width, MinItemWidth, Gap);
		double cardWidth = StatusTabLayoutRules.ItemWidth(availableSize.Width, cols, Gap);
		double totalH = 0;

		for (int start = 0; start < visible.Count; start += cols)
		{
			int end = System.Math.Min(start + cols, visible.Count);
			double rowHeight = 0;
			for (int i = start; i < end; i++)
			{
				// Each card is measured at the cell width with unbounded height, so its desired
				// height is its natural height at that width.
				visible[i].Measure(new Size(cardWidth, double.PositiveInfinity));
				if (visible[i].DesiredSize.Height > rowHeight) rowHeight = visible[i].DesiredSize.Height;
			}
			// Gap is added only between rows: rows of 120 and 80 with Gap 10 total 210.
			totalH += rowHeight + (start > 0 ? Gap : 0);
		}

		// Vertical is NEVER constrained: it must report the TRUE content height so the host
		// ScrollViewer scrolls.
		// Returning (availableSize.Width, totalH): the real widths/heights the layout consumes.
		return new Size(System.Math.Max(0, availableSize.Width), totalH);
	}

	// ******************************************************************** ArrangeOverride
	protected override Size ArrangeOverride(Size finalSize)
	{
		foreach (UIElement child in InternalChildren)
			if (child != null && child.Visibility == Visibility.Collapsed)
				child.Arrange(new Rect(0, 0, 0, 0));

		List<UIElement> visible = Visible();
		if (visible.Count == 0) return finalSize;

		int cols = StatusTabLayoutRules.Columns(finalSize.Width, MinItemWidth, Gap);
		double cardWidth = StatusTabLayoutRules.ItemWidth(finalSize.Width, cols, Gap);

		double y = 0;
		for (int start = 0; start < visible.Count; start += cols)
		{
			int end = System.Math.Min(start + cols, visible.Count);
			double rowHeight = 0;
			for (int i = start; i < end; i++)
				if (visible[i].DesiredSize.Height > rowHeight) rowHeight = visible[i].DesiredSize.Height;

			for (int i = start; i < end; i++)
			{
				// Column index times cell width plus gap: with cardWidth 380 and Gap 10, the third
				// card in a row starts at x = 780.
				double x = (i - start) * (cardWidth + Gap);
				// Every card in a row is given the row's full height, so shorter cards line up
				// with the tallest one.
				visible[i].Arrange(new Rect(x, y, cardWidth, rowHeight));
			}
			y += rowHeight + Gap;
		}
		return finalSize;
	}
}
