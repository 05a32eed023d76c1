/*
 * Named tuple pairing a TrafficRouterCallInfo with a list of Tier1 nodes, which may include Tier
 * subclasses.
 */
using System.Collections.Generic;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_List_Tier1 : System.Tuple<TrafficRouterCallInfo, List<Tier1>>
    {
        public Tuple2_TrafficRouterCallInfo_List_Tier1(TrafficRouterCallInfo item1, List<Tier1> item2) : base(item1, item2) { }
    }
}
