/*
 * Named tuple type holding four integers.
 */
using System;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple4_IntIntIntInt : System.Tuple<int, int, int, int>
    {
        public Tuple4_IntIntIntInt(int item1, int item2, int item3, int item4) : base(item1, item2, item3, item4) { }
    }
}
