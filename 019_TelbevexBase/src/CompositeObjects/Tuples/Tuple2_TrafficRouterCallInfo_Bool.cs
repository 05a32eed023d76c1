/*
 * Named tuple pairing a TrafficRouterCallInfo with a boolean result.
 */
namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_Bool : System.Tuple<TrafficRouterCallInfo, bool>
    {
        public Tuple2_TrafficRouterCallInfo_Bool(TrafficRouterCallInfo item1, bool item2) : base(item1, item2) { }
    }
}
