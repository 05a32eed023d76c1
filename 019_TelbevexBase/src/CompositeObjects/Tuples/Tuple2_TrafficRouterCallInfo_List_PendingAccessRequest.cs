/*
 * Named tuple pairing a TrafficRouterCallInfo with a list of PendingAccessRequest entries so both
 * are returned as one value.
 */
using System.Collections.Generic;
using Telbevex.Base.Notifications;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_List_PendingAccessRequest : System.Tuple<TrafficRouterCallInfo, List<PendingAccessRequest>>
    {
        public Tuple2_TrafficRouterCallInfo_List_PendingAccessRequest(TrafficRouterCallInfo item1, List<PendingAccessRequest> item2) : base(item1, item2) { }
    }
}
