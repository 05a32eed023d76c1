using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_ActivityInstance_UserDrivenEvent Class<br/>
    /// <br/>
    /// Rel_ActivityInstance_UserDrivenEvent representing the reference from
    /// an ActivityInstance to a UserDrivenEvent.    
    /// </summary>
    ///
    public class Rel_ActivityInstance_UserDrivenEvent : Rel
    {
        /// <summary>
        /// Returns a constant, so assigning rtA on this subclass does not change its reported type.
        /// </summary>
        public override RelTypes rtA { get { return RelTypes.ActivityInstance_UserDrivenEvent; } }

        public Rel_ActivityInstance_UserDrivenEvent() : base()
        {
        }
    }
}
