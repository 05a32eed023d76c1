/*
 * Named tuple pairing a TrafficRouterCallInfo with an integer value.
 */
namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_int : System.Tuple<TrafficRouterCallInfo, int>
    {
        public Tuple2_TrafficRouterCallInfo_int(TrafficRouterCallInfo item1, int item2) : base(item1, item2) { }
    }
}
