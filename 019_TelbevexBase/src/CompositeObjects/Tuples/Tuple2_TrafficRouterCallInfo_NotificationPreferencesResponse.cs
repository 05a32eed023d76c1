/*
 * Named tuple pairing a TrafficRouterCallInfo with a NotificationPreferencesResponse so both can
 * be returned as one value.
 */
using Telbevex.Base.Notifications;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_NotificationPreferencesResponse : System.Tuple<TrafficRouterCallInfo, NotificationPreferencesResponse>
    {
        public Tuple2_TrafficRouterCallInfo_NotificationPreferencesResponse(TrafficRouterCallInfo item1, NotificationPreferencesResponse item2) : base(item1, item2) { }
    }
}
