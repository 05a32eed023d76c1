/*
 * Attribute_WorldAttribute relationship whose idE is another name for rtB, so writing either one
 * changes the value the other returns.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_Attribute_WorldAttribute Class<br/>
    /// </summary>
    ///
    public class Rel_Attribute_WorldAttribute : Rel
    {
        public int idE { get { return rtB; } set { rtB = value; } }

        public override RelTypes rtA { get { return RelTypes.Attribute_WorldAttribute; } }

        public Rel_Attribute_WorldAttribute() : base()
        {
        }
    }
}
