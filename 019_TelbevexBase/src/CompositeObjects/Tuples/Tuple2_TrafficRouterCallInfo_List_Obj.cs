/*
 * Named tuple pairing a TrafficRouterCallInfo with a list of Obj items as one value.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_List_Obj : System.Tuple<TrafficRouterCallInfo, List<Obj>>
    {
        public Tuple2_TrafficRouterCallInfo_List_Obj(TrafficRouterCallInfo item1, List<Obj> item2) : base(item1, item2) { }
    }
}
