using System;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.WBS.ProofCard
{
	/// <summary>
	/// Lays out a grid of square evidence blocks — 50 columns wide, wrapping downwards.
	/// The block count fixes the height, so the panel reports a real desired size: it reserves
	/// the space the wrapped grid occupies and lets the cell centre it, no scroll viewer needed.
	/// </summary>
	public sealed class EvidenceBlocksPanel : Panel
	{
		public const int Columns = 50;
		public const double Gap = 2;
		public const double MinBlock = 7;
		public const double MaxBlock = 16;

		private double _slot;
		private double _block;

		protected override Size MeasureOverride(Size availableSize)
		{
			int count = InternalChildren.Count;
			if (count == 0)
			{
				return new Size(0, 0);
			}

			// Square blocks sized to fit the available width, kept within floor and cap.
			// Unbounded width falls back to 800 pixels.
			double width = double.IsInfinity(availableSize.Width) ? 800 : availableSize.Width;
			// Example: 800 wide gives 800 / 50 - 2 = 14; 300 wide gives 4, raised to the floor of
			// 7.
			_block = Math.Clamp((width / Columns) - Gap, MinBlock, MaxBlock);
			_slot = _block + Gap;

			Size blockSize = new Size(_block, _block);
			foreach (UIElement child in InternalChildren)
			{
				child.Measure(blockSize);
			}

			// Pad the grid to a whole number of rows, as ArrangeOverride does.
			int rows = (int)Math.Ceiling(count / (double)Columns);

			// Height of the grid as laid out: full rows of blocks joined by gaps. The last row
			// carries no trailing gap, so the tile is as tall as the blocks it actually holds —
			// which is what lets the cell centre the strip on the surface.
			double measuredWidth = _slot * Columns - Gap;
			// Example: 120 blocks of 14 need 3 rows, 16 * 3 - 2 = 46 high, and 16 * 50 - 2 = 798
			// wide.
			double measuredHeight = rows > 0 ? _slot * rows - Gap : 0;
			return new Size(Math.Max(0, measuredWidth), Math.Max(0, measuredHeight));
		}

		/// <summary>
		/// Relies on _slot and _block set by the last measure pass; the panel keeps no other state.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			int index = 0;
			foreach (UIElement child in InternalChildren)
			{
				// Fills row by row, left to right, with 50 blocks to a row.
				int row = index / Columns;
				int column = index % Columns;
				child.Arrange(new Rect(column * _slot, row * _slot, _block, _block));
				index++;
			}
			return finalSize;
		}
	}
}
