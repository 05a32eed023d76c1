using System.Collections.Generic;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects
{
    /// <summary>
    /// A single user-to-parent subscription row on the edit screen.
    /// </summary>
    public class ParentEmailSubscriberRow
    {
        /// <summary>
        /// Both user slots can be set on one row, and alertType picks how this subscriber is
        /// alerted.
        /// </summary>
        public User telbevexUser { get; set; }

        public User aeUser { get; set; }

        public Rel_Email_Parent_User.enAlertType alertType { get; set; }

        public Rel_Email_Parent_User email_parent_user { get; set; }
    }

    /// <summary>
    /// The footer, the attributes to include and the subscribed users for one parent's email.
    /// </summary>
    public class ParentEmailSettings
    {
        /// <summary>
        /// The footer and attribute list apply to every subscriber of this parent.
        /// </summary>
        public DataRec Footer { get; set; }

        public List<DataAtt> IncludeAttributes { get; set; }

        public List<ParentEmailSubscriberRow> Subscriptions { get; set; }
    }
}
