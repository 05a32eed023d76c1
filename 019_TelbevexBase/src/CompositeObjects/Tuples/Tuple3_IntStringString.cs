/*
 * Named tuple type holding one integer followed by two strings.
 */
using System;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_IntStringString : System.Tuple<int, string, string>
    {
        public Tuple3_IntStringString(int item1, string item2, string item3) : base(item1, item2, item3) { }
    }
}
