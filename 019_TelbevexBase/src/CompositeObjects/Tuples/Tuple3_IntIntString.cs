/*
 * Named tuple type holding two integers and a string.
 */
namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_IntIntString : System.Tuple<int, int, string>
    {
        public Tuple3_IntIntString(int item1, int item2, string item3) : base(item1, item2, item3) { }
    }
}
