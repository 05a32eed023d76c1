/*
 * Named tuple holding a DataAtt followed by three integers.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple4_DataAttIntIntInt : System.Tuple<DataAtt,int,int,int>
    {
        public Tuple4_DataAttIntIntInt(DataAtt item1, int item2, int item3, int item4) : base(item1, item2, item3, item4) { }
    }
}
