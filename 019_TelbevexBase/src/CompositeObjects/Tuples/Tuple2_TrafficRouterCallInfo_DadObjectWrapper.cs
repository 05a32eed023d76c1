/*
 * Named tuple pairing a TrafficRouterCallInfo with a DadObjectWrapper in one value.
 */
using System;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_DadObjectWrapper : System.Tuple<TrafficRouterCallInfo, DadObjectWrapper>
    {
        public Tuple2_TrafficRouterCallInfo_DadObjectWrapper(TrafficRouterCallInfo item1, DadObjectWrapper item2) : base(item1, item2) { }
    }
}
