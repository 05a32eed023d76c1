/*
 * Named tuple pairing a TrafficRouterCallInfo with two PivotNode_VM values in Item2 and Item3.
 */
using Telbevex.Base.ViewModels.Pivot;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_TrafficRouterCallInfo_PivotNode_VM_PivotNode_VM : System.Tuple<TrafficRouterCallInfo, PivotNode_VM, PivotNode_VM>
    {
        public Tuple3_TrafficRouterCallInfo_PivotNode_VM_PivotNode_VM(TrafficRouterCallInfo item1, PivotNode_VM item2, PivotNode_VM item3) : base(item1, item2, item3) { }
    }
}
