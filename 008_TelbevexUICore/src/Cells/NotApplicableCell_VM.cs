/*
 * Placeholder cell that holds only a column index, with no attribute or record.
 */
namespace Telbevex.UI.Core.Cells
{
	public class NotApplicableCell_VM : Cell_VM
	{
		public NotApplicableCell_VM(int col)
		{
			Col = col;
		}
	}
}
