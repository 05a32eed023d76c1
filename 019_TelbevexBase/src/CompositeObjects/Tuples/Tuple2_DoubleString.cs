/*
 * Named pair of a double and a string whose ToString prints them as "Item1 : Item2", for example
 * "2.5 : kg".
 */
using System;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_DoubleString : Tuple<double, string>
    {
        public Tuple2_DoubleString(double item1, string item2) : base(item1, item2) { }

        public override string ToString()
        {
            return $"{Item1} : {Item2}";
        }
    }
}
