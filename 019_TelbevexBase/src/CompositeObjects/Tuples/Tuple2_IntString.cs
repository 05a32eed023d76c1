/*
 * Named pair of an int and a string whose ToString prints like "3 : name".
 */
using System;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_IntString : Tuple<int, string>
    {
        public Tuple2_IntString(int item1, string item2) : base(item1, item2) { }

        public override string ToString()
        {
            return $"{Item1} : {Item2}";
        }
    }
}
