using Telbevex.Base.Business;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieItem_ByPlanning_VM
public class PieItem_ByPlanning_VM : PieItemBase_VM
{
	// ******************************************************************** context
    // Converted into public getter instead of field, so it is no longer renamed by obfuscator and no longer list in obfuscation map
    public ActivityPlanning context { get; private set; }

	// ******************************************************************** constructor
	public PieItem_ByPlanning_VM(ActivityPlanning context, int activityCount)
	    :base(activityCount)
	{
		this.context = context;

		// The title and colour are copied from the planning context when the item is built, so
		// later changes to the context do not show.
		title = context.Header;
		colorR = context.colorR;
		colorG = context.colorG;
		colorB = context.colorB;
	}
}
