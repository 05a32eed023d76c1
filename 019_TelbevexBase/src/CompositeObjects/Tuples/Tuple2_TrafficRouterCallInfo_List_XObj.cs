/*
 * Named tuple pairing a TrafficRouterCallInfo with a list of XObj items as one value.
 */
using System.Collections.Generic;
using Telbevex.Base.External;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_List_XObj : System.Tuple<TrafficRouterCallInfo, List<XObj>>
    {
        public Tuple2_TrafficRouterCallInfo_List_XObj(TrafficRouterCallInfo item1, List<XObj> item2) : base(item1, item2) { }
    }
}
