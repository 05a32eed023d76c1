/*
 * Planning pie built from PlanningCounts, with one slice per planning and count pair, in
 * collection order. Refresh_LoadItems returns the summed count, for example 4 and 7 give 11. When
 * the collection is null it adds no slices and returns 0.
 */
using Telbevex.Base.Business;
using System;
using System.Collections.ObjectModel;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** Pie_ByPlanning_VM
public class Pie_ByPlanning_VM : PieBase_VM
{
	// ******************************************************************** PlanningCounts
	public ObservableCollection<Tuple<ActivityPlanning, int>> PlanningCounts { get; set; }

	// ******************************************************************** Refresh_LoadItems
	protected override int Refresh_LoadItems()
	{
		int totalActivityCount = 0;

		if(PlanningCounts != null)
		{
			foreach(var tuple in PlanningCounts)
			{
				Items.Add(new PieItem_ByPlanning_VM(context: tuple.Item1, activityCount: tuple.Item2));
				totalActivityCount += tuple.Item2;
			}
		}

		return totalActivityCount;
	}
}
