/*
 * Named tuple pairing a TrafficRouterCallInfo with a RespondToAccessRequestResponse so both can be
 * returned as one value.
 */
using Telbevex.Base.Notifications;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_RespondToAccessRequestResponse : System.Tuple<TrafficRouterCallInfo, RespondToAccessRequestResponse>
    {
        public Tuple2_TrafficRouterCallInfo_RespondToAccessRequestResponse(TrafficRouterCallInfo item1, RespondToAccessRequestResponse item2) : base(item1, item2) { }
    }
}
