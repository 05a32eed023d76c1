/*
 * Pairs a TrafficRouterCallInfo with a nested Tuple2_BoolString, giving three values in two slots.
 */
namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_BoolString : System.Tuple<TrafficRouterCallInfo, Tuple2_BoolString>
    {
        public Tuple2_TrafficRouterCallInfo_BoolString(TrafficRouterCallInfo item1, Tuple2_BoolString item2) : base(item1, item2) { }
    }
}
