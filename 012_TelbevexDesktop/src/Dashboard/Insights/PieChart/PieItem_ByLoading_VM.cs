/*
 * Gray placeholder slice titled "Loading..."; it passes an activity count of 1 to the base, so the
 * slice has a nonzero count.
 */
using System.Windows.Media;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieItem_ByLoading_VM
public class PieItem_ByLoading_VM : PieItemBase_VM
{
	// ******************************************************************** constructor
	public PieItem_ByLoading_VM()
		:base(1)
	{
		title = "Loading...";
		colorR = Colors.Gray.R;
		colorG = Colors.Gray.G;
		colorB = Colors.Gray.B;
	}
}
