/*
 * Project_Team relationship; only rtA is fixed, and the ids and dialect fields keep their Rel
 * meaning.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    public class Rel_Project_Team : Rel
    {
        public override RelTypes rtA { get { return RelTypes.Project_Team; } }

        public Rel_Project_Team() : base()
        {
        }
    }

}
