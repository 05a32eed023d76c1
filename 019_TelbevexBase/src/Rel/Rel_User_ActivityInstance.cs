/*
 * User_ActivityInstance relationship; rtA is fixed, and the ids, rtB, rtC and Seq keep the untyped
 * meaning defined in Rel.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_User_ActivityInstance Class<br/>
    /// </summary>
    ///
    public class Rel_User_ActivityInstance : Rel
    {
        public override RelTypes rtA { get { return RelTypes.User_ActivityInstance; } }

        public Rel_User_ActivityInstance()
            : base()
        {
        }
    }
}
