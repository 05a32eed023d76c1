/*
 * Named tuple type holding a boolean flag and a string.
 */
namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_BoolString : System.Tuple<bool, string>
    {
        public Tuple2_BoolString(bool item1, string item2) : base(item1, item2) { }
    }
}
