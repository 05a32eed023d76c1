/*
 * Client_Team relationship: only rtA is fixed, and every other field keeps the plain integer
 * meaning it has in Rel.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_Client_Team Class<br/>
    /// </summary>
    ///
    public class Rel_Client_Team : Rel
    {
        public override RelTypes rtA { get { return RelTypes.Client_Team; } }

        public Rel_Client_Team() : base()
        {
        }
    }
}
