using System.Collections.Generic;
using Activity = Telbevex.Base.Objects.ActivityInstance;
using Activities = System.Collections.Generic.Dictionary<int, Telbevex.Base.Objects.ActivityInstance>;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieItemBase_VM
public abstract class PieItemBase_VM
{
	// ******************************************************************** title
	public string title { get; protected set; }

	// ******************************************************************** colorR
	public byte colorR { get; protected set; }

	// ******************************************************************** colorG
	public byte colorG { get; protected set; }

	// ******************************************************************** colorB
	public byte colorB { get; protected set; }

	// ******************************************************************** activityCount
	public int activityCount { get; private set; }

	// ******************************************************************** accuratePercentValue
	public double accuratePercentValue { get; set; }

	// ******************************************************************** roundedPercentValue -- set by Refresh after rounding, while preserving
	// total 100%. roundDifference is the difference between the accurate value and the rounded value
	public int roundedPercentValue { get; set; }

	// ******************************************************************** roundDifference -- set by Refresh after rounding, while preserving
	public double roundDifference { get; set; }

	// ******************************************************************** constructor
	public PieItemBase_VM(int activityCount)
	{
		// The activity count is fixed at construction. The percentage and rounding fields are
		// filled in later by Refresh.
		this.activityCount = activityCount;
	}
}
