/*
 * Named tuple pairing a TrafficRouterCallInfo with a BlobFile in one value.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_TrafficRouterCallInfo_BlobFile : System.Tuple<TrafficRouterCallInfo, BlobFile>
    {
        public Tuple2_TrafficRouterCallInfo_BlobFile(TrafficRouterCallInfo item1, BlobFile item2) : base(item1, item2) { }
    }
}
