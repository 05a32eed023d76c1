/*
 * State pie with one slice per ActivityStateForAppScope, each sized by its itemCount and added in
 * ascending index order.
 */
using Telbevex.Base;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** Pie_ByStates_VM
public class Pie_ByStates_VM : PieBase_VM
{
	// ******************************************************************** stateCounts
	public List<ActivityStateForAppScope> stateCounts { get; set; }

	// ******************************************************************** Refresh_LoadItems
	protected override int Refresh_LoadItems()
	{
		int totalActivityCount = 0;

		// reorder state counts for correct pie order
		stateCounts = stateCounts?.OrderBy(x => x.index).ToList();

		// Add each state count
		if(stateCounts != null)
		{
			// stateCounts has already been replaced by a copy sorted on index, so the property
			// keeps that order after refresh. A null list stays null and yields no slices and a
			// total of 0.
			foreach(ActivityStateForAppScope scope in stateCounts)
			{
				Items.Add(new PieItem_ByState_VM(scope: scope, activityCount: scope.itemCount));
				totalActivityCount += scope.itemCount;
			}
		}

		return totalActivityCount;
	}
}
