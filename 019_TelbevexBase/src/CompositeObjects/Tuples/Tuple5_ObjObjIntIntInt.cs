/*
 * Named tuple holding two Obj values followed by three integers.
 */
using System;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple5_ObjObjIntIntInt : System.Tuple<Obj, Obj, int, int, int>
    {
        public Tuple5_ObjObjIntIntInt(Obj item1, Obj item2, int item3, int item4, int item5) : base(item1, item2, item3, item4,item5) { }
    }
}
