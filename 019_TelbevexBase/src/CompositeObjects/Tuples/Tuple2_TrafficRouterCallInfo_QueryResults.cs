/*
 * Named tuple pairing a TrafficRouterCallInfo with a QueryResults object as one value.
 */
using Telbevex.Base.DataResults.SpreadsheetQuery;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_QueryResults: System.Tuple<TrafficRouterCallInfo, QueryResults>
    {
        public Tuple2_TrafficRouterCallInfo_QueryResults(TrafficRouterCallInfo item1, QueryResults item2) : base(item1, item2) { }
    }
}
