/*
 * Named tuple carrying a list of activity instances together with an integer value.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_ListActivityInstanceInt : System.Tuple<List<ActivityInstance>, int>
    {
        public Tuple2_ListActivityInstanceInt(List<ActivityInstance> item1, int item2) : base(item1, item2) { }
    }
}
