using System.Data.Common;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects
{
    public class Tier2 : Tier1
    {
        /// <summary>
        /// indicates the rel between the top level item and the parent art
        /// </summary>
        public Rel.Rel rel1 { get; set; }

        /// <summary>
        /// the child art
        /// </summary>
        public Obj o2 { get; set; }

        /// <summary>
        /// Prints both levels joined by " - ", or "invalid" when either one is null.
        /// </summary>
        public override string ToString()
        {
            if(o1 == null || o2 == null)
            {
                return "invalid";
            }
            return o1.D + " - " + o2.D;
        }


    }
}
