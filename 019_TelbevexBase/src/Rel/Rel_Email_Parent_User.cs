/*
 * Email relationship that exposes rtB as an alert type and rtC as a subscription type by casting
 * to and from the int slots of Rel; RelFromType creates it for RelTypes.Email_Parent_User.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    public class Rel_Email_Parent_User : Rel
    {
        public override RelTypes rtA { get { return RelTypes.Email_Parent_User; } }

        public enum enAlertType
        {
            None = 0,
            RaisingAnActivity = 1,
            UpdatingActivities = 3
        };

        /// <summary>
        /// Hides the int rtB of Rel, so a Rel reference still sees the raw int; the cast checks no
        /// range.
        /// </summary>
        public virtual enAlertType rtB
        {
            get { return (enAlertType) base.rtB; }
            set { base.rtB = (int) value; }
        }

        /// <summary>
        /// The enum for rtC.
        /// </summary>
        public enum enSubscriptionType
        {
            None = 0,
            Optional = 1,
            Always = 2,
            Disabled = 3
        }

        public virtual enSubscriptionType rtC
        {
            get { return (enSubscriptionType) base.rtC; }
            set { base.rtC = (int) value; }
        }

        public Rel_Email_Parent_User()
            : base()
        {
        }
    }
}
