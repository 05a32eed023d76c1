/*
 * Named tuple pairing a TrafficRouterCallInfo with a list of ActivityTemplate objects, returned as
 * one value.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_List_ActivityTemplate : System.Tuple<TrafficRouterCallInfo, List<ActivityTemplate>>
    {
        public Tuple2_TrafficRouterCallInfo_List_ActivityTemplate(TrafficRouterCallInfo item1, List<ActivityTemplate> item2) : base(item1, item2) { }
    }
}
