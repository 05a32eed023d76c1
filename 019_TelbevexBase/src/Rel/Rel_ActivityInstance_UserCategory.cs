/*
 * Relationship subclass whose rtA always reports ActivityInstance_UserCategory; it adds nothing,
 * so ids, rtB, rtC and Seq keep their Rel meaning.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_ActivityInstance_UserCategory Class<br/>
    /// </summary>
    ///
    public class Rel_ActivityInstance_UserCategory : Rel
    {
        public override RelTypes rtA { get { return RelTypes.ActivityInstance_UserCategory; } }
        public Rel_ActivityInstance_UserCategory() : base()
        {
        }
    }
}
