/*
 * ActivityInstance_WorldObj relationship whose idE is another name for rtB, so setting idE
 * overwrites the dialect slot and the two always read the same value.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_ActivityInstance_WorldObj Class<br/>
    /// </summary>
    ///
    public class Rel_ActivityInstance_WorldObj : Rel
    {
        public int idE { get { return rtB; } set { rtB = value; } }

        public override RelTypes rtA { get { return RelTypes.ActivityInstance_WorldObj; } }

        public Rel_ActivityInstance_WorldObj() : base()
        {
        }
    }
}
