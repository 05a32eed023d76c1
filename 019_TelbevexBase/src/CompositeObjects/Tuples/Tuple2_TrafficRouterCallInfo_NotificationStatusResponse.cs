/*
 * Named tuple pairing a TrafficRouterCallInfo with a NotificationStatusResponse so both are
 * returned as one value.
 */
using Telbevex.Base.Notifications;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_NotificationStatusResponse : System.Tuple<TrafficRouterCallInfo, NotificationStatusResponse>
    {
        public Tuple2_TrafficRouterCallInfo_NotificationStatusResponse(TrafficRouterCallInfo item1, NotificationStatusResponse item2) : base(item1, item2) { }
    }
}
