/*
 * Named tuple pairing a TrafficRouterCallInfo with a CIA_PageInterpretationResponse, so both can
 * be handed back as one value.
 */
using Telbevex.Base.DataResults.Intelligence;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_CIA_PageInterpretationResponse : System.Tuple<TrafficRouterCallInfo, CIA_PageInterpretationResponse>
    {
        public Tuple2_TrafficRouterCallInfo_CIA_PageInterpretationResponse(TrafficRouterCallInfo item1, CIA_PageInterpretationResponse item2) : base(item1, item2) { }
    }
}
