using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects
{
    public class Tier3 : Tier2
    {
        /// <summary>
        /// indicates the rel between the top level item and the parent art
        /// </summary>
        public Rel.Rel rel2 { get; set; }

        /// <summary>
        /// the child art
        /// </summary>
        public Obj o3 { get; set; }

        /// <summary>
        /// Prints three levels joined by " - ", or "invalid" when any level is null.
        /// </summary>
        public override string ToString()
        {
            if(o1 == null || o2 == null || o3 == null)
            {
                return "invalid";
            }
            return o1.D + " - " + o2.D + " - " + o3.D;
        }
    }
}
