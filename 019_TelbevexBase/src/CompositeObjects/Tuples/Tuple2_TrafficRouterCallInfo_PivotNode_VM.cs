/*
 * Named tuple pairing a TrafficRouterCallInfo with one PivotNode_VM so both travel as one value.
 */
using Telbevex.Base.PivotData;
using Telbevex.Base.ViewModels.Pivot;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_PivotNode_VM : System.Tuple<TrafficRouterCallInfo, PivotNode_VM>
    {
        public Tuple2_TrafficRouterCallInfo_PivotNode_VM(TrafficRouterCallInfo item1, PivotNode_VM item2) : base(item1, item2) { }
    }
}
