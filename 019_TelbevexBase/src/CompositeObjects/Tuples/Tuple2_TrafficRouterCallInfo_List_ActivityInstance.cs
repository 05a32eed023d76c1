/*
 * Named tuple pairing a TrafficRouterCallInfo with a list of ActivityInstance objects, returned as
 * one value.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_List_ActivityInstance : System.Tuple<TrafficRouterCallInfo, List<ActivityInstance>>
    {
        public Tuple2_TrafficRouterCallInfo_List_ActivityInstance(TrafficRouterCallInfo item1, List<ActivityInstance> item2) : base(item1, item2) { }
    }
}
