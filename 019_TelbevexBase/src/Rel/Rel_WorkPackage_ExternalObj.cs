/*
 * WorkPackage_ExternalObj relationship where idE reads and writes rtB, so the extra id and the
 * dialect field share storage.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    public class Rel_WorkPackage_ExternalObj : Rel
    {
        public int idE { get { return rtB; } set { rtB = value; } }

        public override RelTypes rtA { get { return RelTypes.WorkPackage_ExternalObj; } }

        public Rel_WorkPackage_ExternalObj() : base()
        {
        }
    }
}
