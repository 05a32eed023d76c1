using System.Collections.Generic;

using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// The team the Team Builder is looking at.
    ///
    /// teamAE is the team node.
    /// TeamTelbevexId is the id of the parallel team-builder object.
    /// EmailSubs are the team's email subscriptions.
    /// PivotTrees are the pivot codes the team is linked to.
    /// </summary>
    public class TeamOptions
    {
        /// <summary>
        /// The name keeps its own spelling as shown.
        /// </summary>
        public Team teamAE { get; set; }
        /// <summary>
        /// A separate id from teamAE's, for the parallel team-builder object.
        /// </summary>
        public int TeamTelbevexId { get; set; }
        /// <summary>
        /// The list RowsForSubmit takes when choosing whom to email. A null list gives an empty
        /// list there.
        /// </summary>
        public List<Tuple2_UserRel_Email_Parent_User> EmailSubs { get; set; }
        public List<Tuple2_IntString> PivotTrees { get; set; }
    }
}
