/*
 * Named tuple pairing a TrafficRouterCallInfo with a CIA_TableExtractionResponse, so both can be
 * handed back as one value.
 */
using Telbevex.Base.DataResults.Intelligence;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_CIA_TableExtractionResponse : System.Tuple<TrafficRouterCallInfo, CIA_TableExtractionResponse>
    {
        public Tuple2_TrafficRouterCallInfo_CIA_TableExtractionResponse(TrafficRouterCallInfo item1, CIA_TableExtractionResponse item2) : base(item1, item2) { }
    }
}
