/*
 * Builds a pie slice for one pivot node from its description, a colour array and a count.
 */
using Telbevex.Base.ViewModels.Pivot;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieItem_ByPivotValue_VM
public class PieItem_ByPivotValue_VM : PieItemBase_VM
{
	// ******************************************************************** constructor
	public PieItem_ByPivotValue_VM(PivotNode_VM node, byte[] color, int activityCount)
	    :base(activityCount)
	{
		// Titles longer than 30 characters are cut to the first 30, so a 45-character description
		// keeps characters 0 to 29.
		title = node.Description.Length > 30
				? node.Description.Substring(0, 30)
				: node.Description;
		// The colour array must hold at least three bytes, read as red, green and blue.
		colorR = color[0];
		colorG = color[1];
		colorB = color[2];
	}
}
