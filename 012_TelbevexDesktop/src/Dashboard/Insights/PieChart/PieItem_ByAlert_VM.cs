using System.Collections.Generic;
using Activity = Telbevex.Base.Objects.ActivityInstance;
using Activities = System.Collections.Generic.Dictionary<int, Telbevex.Base.Objects.ActivityInstance>;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieItem_ByAlert_VM
public class PieItem_ByAlert_VM : PieItemBase_VM
{
    // ******************************************************************** alert
    // Converted into public getter instead of field, so it is no longer renamed by obfuscator and no longer list in obfuscation map
	public ActivityAlert alert { get; private set; }

	// ******************************************************************** constructor
	public PieItem_ByAlert_VM(ActivityAlert alert, int activityCount)
	    :base(activityCount)
	{
		this.alert = alert;

		// The slice title and colour come from the alert, so slices of the same alert look the
		// same in every chart.
		title = alert.Header;
		colorR = alert.colorR;
		colorG = alert.colorG;
		colorB = alert.colorB;
	}
}
