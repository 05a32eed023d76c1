/*
 * Pie with one slice per pivot node. Each slice's count is summed from the node's state counts,
 * and its colour is chosen by the dashboards view model. Refresh_LoadItems returns the total of
 * all slice counts; a null node list adds no slices and returns 0.
 */
using Telbevex.Base.ViewModels.Pivot;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** Pie_ByPivotValues_VM
public class Pie_ByPivotValues_VM : PieBase_VM
{
	// ******************************************************************** pivotNodes
	public List<PivotNode_VM> pivotNodes { get; set; }

	// ******************************************************************** allDashboards_VM
	protected AllDashboards_VM allDashboards_VM { get; private set; }

	// ******************************************************************** constructor

	public Pie_ByPivotValues_VM(AllDashboards_VM allDashboards_VM)
	{
		this.allDashboards_VM = allDashboards_VM;
	}

	// ******************************************************************** Refresh_LoadItems
	protected override int Refresh_LoadItems()
	{
		int totalActivityCount = 0;

		if(pivotNodes != null)
		{
			foreach(PivotNode_VM pivotNode_vm in pivotNodes)
			{
				// Example: StateCount values 3, 0 and 5 give a slice count of 8.
				int activityCount = pivotNode_vm.StateCount.Sum();
				// The colour lookup goes through the AllDashboards_VM given to the constructor,
				// which must not be null when nodes are present.
				byte[] nodeColors = allDashboards_VM.GetHexColorForValue(pivotNode_vm);
				Items.Add(new PieItem_ByPivotValue_VM(node: pivotNode_vm, color: nodeColors, activityCount: activityCount));
				totalActivityCount += activityCount;
			}
		}

		return totalActivityCount;
	}
}
