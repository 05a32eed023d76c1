/*
 * Named tuple pairing a TrafficRouterCallInfo with a single Obj in one value.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_Obj : System.Tuple<TrafficRouterCallInfo, Obj>
    {
        public Tuple2_TrafficRouterCallInfo_Obj(TrafficRouterCallInfo item1, Obj item2) : base(item1, item2) { }
    }
}
