using System;
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// This relationshipis indirect. Team_ActivityRuleset is where the linkage actually
    /// occurs, and this work is essentially copied across (inc mispelling it as Team_ActivityInstance)
    /// when an ActivityRuleset is initiated.
    /// 
    /// This relationship provides a 'filter' onto the object graph from the team perspective.
    /// </summary>
    public class Rel_Team_ActivityInstance : Rel
    {
        /// <summary>
        /// Has no explicit constructor; the default one still runs the base initialisation to
        /// zeros.
        /// </summary>
        public override RelTypes rtA { get { return RelTypes.Team_ActivityInstance; } }
        
        /// <summary>
        /// Uses the same required-actions flags as the ruleset-team link, so values copy across
        /// unchanged.
        /// </summary>
        public virtual Rel_ActivityRuleset_Teams.enRequiredActions rtB
        {
            get { return (Rel_ActivityRuleset_Teams.enRequiredActions) base.rtB; }
            set {  base.rtB = (int)value; }
        }

        /// <summary>
        /// Marked Flags, but the values are sequential codes, e.g. 0x03 is not 0x01 | 0x02 in
        /// meaning; compare with equality, not flag tests.
        /// </summary>
        [Flags]
        public enum enStatus
        {
            None = 0,
            Inactive_needs_to_be_done_in_future_by_this_team = 0x01,
            Active_needs_action_from_this_team = 0x02,
            Inactive_already_passed_by_this_team = 0x03,
            Inactive_no_longer_assigned_to_this_team = 0x04,
            ProjectControl = 0x05,
            Inactive_bypassed_by_PC = 0x06
        };

        /// <summary>
        /// Typed view of the base integer rtC holding the team's status for the activity.
        /// </summary>
        public virtual enStatus rtC
        {
            get { return (enStatus)base.rtC; }
            set { base.rtC = (int)value; }
        }
    }
}
