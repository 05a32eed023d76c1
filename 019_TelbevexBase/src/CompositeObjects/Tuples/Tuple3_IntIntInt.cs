/*
 * Named tuple type holding three integers.
 */
namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_IntIntInt : System.Tuple<int, int, int>
    {
        public Tuple3_IntIntInt(int item1, int item2, int item3) : base(item1, item2, item3) { }
    }
}
