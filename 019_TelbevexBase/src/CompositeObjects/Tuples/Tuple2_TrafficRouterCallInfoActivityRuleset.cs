/*
 * Named tuple pairing a TrafficRouterCallInfo with an ActivityRuleset so both travel together as
 * one value.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfoActivityRuleset: System.Tuple<TrafficRouterCallInfo, ActivityRuleset>
    {
        public Tuple2_TrafficRouterCallInfoActivityRuleset(TrafficRouterCallInfo item1, ActivityRuleset item2) : base(item1, item2) { }
    }
}
