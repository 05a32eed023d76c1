using System;
using System.Collections.Generic;
using Telbevex.Base.External;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    /// <summary>A total count with the page of activities that spGetInbox returns.</summary>
    public class Tuple2_IntIEnumerableActivityInstance : Tuple<int, IEnumerable<ActivityInstance>>
    {
        public Tuple2_IntIEnumerableActivityInstance(int item1, IEnumerable<ActivityInstance> item2) : base(item1, item2) { }
    }

    /// <summary>An activity count with the folder it belongs to (spMobileUserActivityBrowse).</summary>
    public class Tuple2_IntObj : Tuple<int, Obj>
    {
        public Tuple2_IntObj(int item1, Obj item2) : base(item1, item2) { }
    }

    /// <summary>A layer id with an object found on that layer (DADInterop.Obj.Search).</summary>
    public class Tuple2_IntXObj : Tuple<int, XObj>
    {
        public Tuple2_IntXObj(int item1, XObj item2) : base(item1, item2) { }
    }
}
