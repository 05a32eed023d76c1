/*
 * ActivityRuleset_AppliesToWorldObj relationship whose idE reads and writes rtB, so the extra id
 * and the first dialect slot share one stored integer.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_ActivityRuleset_AppliesToWorldObj Class<br/>
    /// </summary>
    ///
    public class Rel_ActivityRuleset_AppliesToWorldObj : Rel
    {
        public int idE { get { return rtB; } set { rtB = value; } }

        public override RelTypes rtA { get { return RelTypes.ActivityRuleset_AppliesToWorldObj; } }
        public Rel_ActivityRuleset_AppliesToWorldObj() : base()
        {
        }
    }
}
