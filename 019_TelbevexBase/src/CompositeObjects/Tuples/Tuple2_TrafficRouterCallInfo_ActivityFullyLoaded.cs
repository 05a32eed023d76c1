/*
 * Named tuple pairing a TrafficRouterCallInfo with an ActivityFullyLoaded object so that both can
 * be returned as one value.
 */
using System;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_ActivityFullyLoaded : System.Tuple<TrafficRouterCallInfo, ActivityFullyLoaded>
    {
        public Tuple2_TrafficRouterCallInfo_ActivityFullyLoaded(TrafficRouterCallInfo item1, ActivityFullyLoaded item2) : base(item1, item2) { }
    }
}
