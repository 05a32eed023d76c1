/*
 * Named tuple pairing a TrafficRouterCallInfo with a TeamOptions object in one value.
 */
using Telbevex.Base.Business;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_TeamOptions : System.Tuple<TrafficRouterCallInfo, TeamOptions>
    {
        public Tuple2_TrafficRouterCallInfo_TeamOptions(TrafficRouterCallInfo item1, TeamOptions item2) : base(item1, item2) { }
    }
}
