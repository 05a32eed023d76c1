/*
 * Named tuple type holding a boolean flag and an integer.
 */
namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_BoolInt : System.Tuple<bool, int>
    {
        public Tuple2_BoolInt(bool item1, int item2) : base(item1, item2) { }
    }
}
