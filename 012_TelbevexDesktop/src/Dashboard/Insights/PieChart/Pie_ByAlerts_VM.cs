/*
 * Alerts pie whose slices come from FlagCounts, one per alert and count pair, which the caller
 * sets before refreshing. Refresh_LoadItems adds the slices in list order and returns the summed
 * count. A null list adds nothing and returns 0.
 */
using Telbevex.Base.Business;
using System.Collections.Generic;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** Pie_ByAlerts_VM
public class Pie_ByAlerts_VM : PieBase_VM
{
	// ******************************************************************** FlagCounts
	public List<System.Tuple<ActivityAlert, int>> FlagCounts { get; set; }

	// ******************************************************************** Refresh_LoadItems
	protected override int Refresh_LoadItems()
	{
		int totalActivityCount = 0;

		if(FlagCounts != null)
		{
			foreach(var tuple in FlagCounts)
			{
				Items.Add(new PieItem_ByAlert_VM(alert: tuple.Item1, activityCount: tuple.Item2));
				totalActivityCount += tuple.Item2;
			}
		}

		return totalActivityCount;
	}
}
