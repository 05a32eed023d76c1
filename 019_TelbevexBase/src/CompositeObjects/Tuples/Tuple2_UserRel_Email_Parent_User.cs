using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    /// <summary>
    /// A subscriber and the relationship that subscribes it.
    /// </summary>
    public class Tuple2_UserRel_Email_Parent_User : System.Tuple<User, Rel_Email_Parent_User>
    {
        public Tuple2_UserRel_Email_Parent_User(User item1, Rel_Email_Parent_User item2) : base(item1, item2) { }
    }
}
