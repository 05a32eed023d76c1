/*
 * Attribute_WorldObject relationship in which idE reads and writes rtB, so the extra id and the
 * dialect slot share storage.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_Attribute_WorldObject Class<br/>
    /// </summary>
    ///
    public class Rel_Attribute_WorldObject : Rel
    {
        public int idE { get { return rtB; } set { rtB = value; } }

        public override RelTypes rtA { get { return RelTypes.Attribute_WorldObject; } }

        public Rel_Attribute_WorldObject() : base()
        {
        }
    }
}
