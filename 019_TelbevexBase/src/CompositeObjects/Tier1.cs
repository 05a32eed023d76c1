using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects
{
    /// <summary>
    /// a base container class for level 1 parents and their possible rels
    /// </summary>
    public class Tier1
    {
        /// <summary>
        /// indicates whether there are any child objects to this node
        /// </summary>
        public bool hasChildren { get; set; }

        /// <summary>
        /// indicates the rel between the top level item and the parent art
        /// </summary>
        public Rel.Rel rel0 { get; set; }

        /// <summary>
        /// the parent art or gen
        /// </summary>
        public Obj o1 {  get; set; }

        /// <summary>
        /// Returns the object's D value, or "invalid" when o1 is null, so a missing object never
        /// shows as an empty label.
        /// </summary>
        public override string ToString()
        {
            if (o1 == null)
            {
                return "invalid";
            }
            return o1.D;
        }

    }
}
