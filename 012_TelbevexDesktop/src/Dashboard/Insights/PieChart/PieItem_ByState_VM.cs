using Telbevex.Base;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieItem_ByState_VM
public class PieItem_ByState_VM : PieItemBase_VM
{
    // ******************************************************************** scope
    // Converted into public getter instead of field, so it is no longer renamed by obfuscator and no longer list in obfuscation map
    public ActivityStateForAppScope scope { get; private set; }

    // ******************************************************************** constructor
    public PieItem_ByState_VM(ActivityStateForAppScope scope, int activityCount)
        :base(activityCount)
    {
        this.scope = scope;

        // The short name is used as the title so the slice label stays compact.
        title = scope.short_name;
        colorR = scope.colorR;
        colorG = scope.colorG;
        colorB = scope.colorB;
    }
}
