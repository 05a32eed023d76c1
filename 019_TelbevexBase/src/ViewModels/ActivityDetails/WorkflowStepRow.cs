using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using System;

namespace Telbevex.Base.ViewModels.ActivityDetails
{
    /// <summary>
    /// One row of the Workflow tab, whether it is a team's step or the Project Control's row.
    /// </summary>
    public sealed class WorkflowStepRow
    {
        /// <summary>
        /// Kept for every row, the synthetic Project Control row included; that one has no plan and
        /// no assignment behind it.
        /// </summary>
        public required global::Telbevex.Base.CompositeObjects.ActivityAssignmentAndPlan Source { get; init; }
        public bool IsProjectRow { get; init; }

        public string TeamName { get; init; } = "";
        public Team? Team { get; init; }
        /// <summary>
        /// Null for the Project Control's row, and for a team whose assignment is missing.
        /// </summary>
        public Rel_Team_ActivityInstance? Assignment { get; init; }

        /// <summary>"Execution:" / "Sign-Off:" / "Final Approval:" — the role the row reads with.</summary>
        public string TeamRole { get; init; } = "";

        /// <summary><see cref="TeamRole"/> minus its trailing colon, for displaying as a label.</summary>
        public string TeamRoleLabel => TeamRole.TrimEnd(':');

        /// <summary><see cref="Rel_Team_ActivityInstance.enStatus"/> mapped down to three physical outcomes.</summary>
        public WorkflowStepState State { get; init; }
        /// <summary>
        /// Forced false for team rows once the activity is completed, accepted or closed, whatever
        /// the assignment's own status says.
        /// </summary>
        public bool IsActiveForThisTeam { get; init; }

        /// <summary>
        /// Exactly one of the three checkbox flags is true for any row, since State holds a single
        /// value.
        /// </summary>
        public bool ShowEmptyCheckbox => State == WorkflowStepState.Pending;
        public bool ShowSuccessCheckbox => State == WorkflowStepState.Passed;
        public bool ShowBypassedByPCCheckbox => State == WorkflowStepState.Bypassed;

        /// <summary>
        /// True for the Project Control's row once the project is accepted, and for a team step that has passed.
        /// </summary>
        public bool NeedsApprovalDetails { get; init; }

        /// <summary>
        /// True only for a team's execution step that has passed; see NeedsApprovalDetails.
        /// </summary>
        public bool ShowsApproverQualifications { get; init; }

        /// <summary>Non-null only for the Project Control's row.</summary>
        public WorkflowDueDate? DueDate { get; init; }

        // Set by Build: marks the first and the last row of the list.
        public bool IsFirst { get; set; }
        /// <summary>
        /// Settable only so Build can stamp position after all rows exist; a list reordered
        /// afterwards keeps stale values.
        /// </summary>
        public bool IsLast { get; set; }
    }
}
