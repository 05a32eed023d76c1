using System;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.WBS.ProofCard
{
	/// <summary>
	/// Lays its children out in a single horizontal strip, equal slots across and bottom-aligned,
	/// so bar height is the only thing that varies between them.
	/// </summary>
	public sealed class SparkBarsPanel : Panel
	{
		/// <summary>Floor on the width of a bar slot.</summary>
		public const double MinBarWidth = 6;
		public const double MaxBarWidth  = 22;

		private double _barWidth;

		protected override Size MeasureOverride(Size availableSize)
		{
			int count = InternalChildren.Count;
			if (count == 0)
			{
				return new Size(0, 0);
			}

			// Divide the space before measuring the children, so each bar is measured against
			// its own slot — otherwise a tall bar could report a height the strip can't use.
			// An unbounded width falls back to the bar maximum rather than letting the bars collide.
			double width = double.IsInfinity(availableSize.Width) ? MaxBarWidth * count : availableSize.Width;
			// Example: 300 wide over 100 bars gives 3, raised to 6, so the strip reports 600 and
			// overflows its space.
			_barWidth = Math.Clamp(width / count, MinBarWidth, MaxBarWidth);

			double desiredHeight = 0;
			var barSize = new Size(_barWidth, availableSize.Height);
			foreach (UIElement child in InternalChildren)
			{
				child.Measure(barSize);
				desiredHeight = Math.Max(desiredHeight, child.DesiredSize.Height);
			}

			// Width is what the slots need, which may exceed the width offered once the floor
			// applies.
			return new Size(_barWidth * count, desiredHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			double x = 0;
			foreach (UIElement child in InternalChildren)
			{
				// Full height of the final slot: bottom alignment falls out of the child filling
				// the rect, with nothing left to Bottom-align inside it.
				child.Arrange(new Rect(x, 0, _barWidth, finalSize.Height));
				x += _barWidth;
			}
			return finalSize;
		}
	}
}
