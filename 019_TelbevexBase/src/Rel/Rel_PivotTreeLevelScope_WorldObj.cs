/*
 * PivotTreeLevelScope_WorldObj relationship whose idE is another name for rtB, so the extra id and
 * the dialect slot always hold the same value.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_PivotTreeLevelScope_WorldObj Class<br/>
    /// </summary>
    ///
    public class Rel_PivotTreeLevelScope_WorldObj : Rel
    {
        public int idE { get { return rtB; } set { rtB = value; } }

        public override RelTypes rtA { get { return RelTypes.PivotTreeLevelScope_WorldObj; } }

        public Rel_PivotTreeLevelScope_WorldObj() : base()
        {
        }
    }
}
