/*
 * Named tuple pairing a TrafficRouterCallInfo with a Sim_ChatCompletionResponse so both can be
 * returned as one value.
 */
using Telbevex.Base.DataResults.Intelligence.Simulation;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_Sim_ChatCompletionResponse : System.Tuple<TrafficRouterCallInfo, Sim_ChatCompletionResponse>
    {
        public Tuple2_TrafficRouterCallInfo_Sim_ChatCompletionResponse(TrafficRouterCallInfo item1, Sim_ChatCompletionResponse item2) : base(item1, item2) { }
    }
}
