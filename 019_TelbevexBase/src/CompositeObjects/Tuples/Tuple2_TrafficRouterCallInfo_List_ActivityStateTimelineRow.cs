/*
 * Named tuple pairing a TrafficRouterCallInfo with a list of ActivityStateTimelineRow entries so
 * both are returned as one value.
 */
using System.Collections.Generic;
using Telbevex.Base.DataResults;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_List_ActivityStateTimelineRow : System.Tuple<TrafficRouterCallInfo, List<ActivityStateTimelineRow>>
    {
        public Tuple2_TrafficRouterCallInfo_List_ActivityStateTimelineRow(TrafficRouterCallInfo item1, List<ActivityStateTimelineRow> item2) : base(item1, item2) { }
    }
}
