/*
 * Named tuple pairing a TrafficRouterCallInfo with a DeviceRegistrationResponse so both are
 * returned as one value.
 */
using Telbevex.Base.Notifications;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_DeviceRegistrationResponse : System.Tuple<TrafficRouterCallInfo, DeviceRegistrationResponse>
    {
        public Tuple2_TrafficRouterCallInfo_DeviceRegistrationResponse(TrafficRouterCallInfo item1, DeviceRegistrationResponse item2) : base(item1, item2) { }
    }
}
