using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.ViewModels.ActivityDetails
{
    /// <summary>The due date shown on the Project Control's row, with its text and status.</summary>
    public sealed record WorkflowDueDate(DateTime DueDate, string DateText, DueDateStatus Status, bool ShowStatus);

    /// <summary>
    /// Projects an activity instance's Assignments into the Workflow tab's rows, in the order they are
    /// held, adding a Project Control row when no assignment is the project's own.
    /// </summary>
    public static class WorkflowSteps
    {
        public const string ProjectControlName = "Project Control";

        public const string RoleExecution = "Execution:";
        public const string RoleSignOff = "Sign-Off:";
        public const string RoleFinalApproval = "Final Approval:";

        /// <summary>
        /// Assignments first, then a Project Control row when no Assignments row carries the project.
        /// </summary>
        public static List<WorkflowStepRow> Build(ActivityInstance ai, Obj project, DateTime? today = null)
        {
            // today can be passed in so due-date status is computed against a fixed day rather
            // than the clock.
            DateTime todayDate = today ?? DateTime.Today;
            var rows = new List<WorkflowStepRow>();
            bool hasProjectRow = false;
            if (ai.Assignments is not null)
                foreach (var aap in ai.Assignments)
                {
                    // Rows without a parent are dropped entirely: they neither show nor count as
                    // the project row.
                    if (aap?.Parent is null) continue;
                    rows.Add(Describe(aap, ai, todayDate));
                    if (aap.Parent.A == ObjTypes.Project) hasProjectRow = true;
                }
            if (!hasProjectRow)
                rows.Add(Describe(SyntheticProjectAssignment(project), ai, todayDate));
            // Build always returns at least one row, so the first and the last flag are each set
            // on some row, and on the same row when there is only one.
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].IsFirst = (i == 0);
                rows[i].IsLast = (i == rows.Count - 1);
            }
            return rows;
        }

        /// <summary>True when Assignments carries the project's own row.</summary>
        public static bool HasProjectRow(ActivityInstance ai)
            => ai.Assignments is not null
               && ai.Assignments.Any(a => a?.Parent?.A == ObjTypes.Project);

        /// <summary>
        /// The row Build() adds when Assignments lacks the project's own row; it carries no plan and no assignment.
        /// </summary>
        public static CompositeObjects.ActivityAssignmentAndPlan SyntheticProjectAssignment(Obj project)
            => new()
            {
                Parent = project ?? new Project(),
                Plan = null,
                Assignment = null,
            };

        public static WorkflowStepRow Describe(CompositeObjects.ActivityAssignmentAndPlan aap, ActivityInstance ai, DateTime today)
        {
            bool isProjectRow = aap.Parent?.A == ObjTypes.Project;
            return isProjectRow ? DescribeProject(aap, ai, today) : DescribeTeam(aap, ai);
        }

        private static WorkflowStepRow DescribeProject(CompositeObjects.ActivityAssignmentAndPlan aap,
            ActivityInstance ai, DateTime today)
        {
            // Passed only on acceptance; PC_NeedsFinalApproval makes the row active but leaves it Pending.
            bool complete = ai.C == ActivityInstance.State.PC_Accepted;

            // The Project Control's step is the current one once the project is completed or accepted.
            bool activeState = ai.C == ActivityInstance.State.PC_NeedsFinalApproval
                               || ai.C == ActivityInstance.State.PC_Accepted;

            WorkflowDueDate? dueDate = null;
            if (ai.DueDate is DateTime due)
            {
                // The time of day is dropped so status and text compare whole days only.
                DateTime normalized = due.Date;
                dueDate = new WorkflowDueDate(
                    normalized,
                    DueDateStatus.DateText(normalized),
                    DueDateStatus.Derive(normalized, today),
                    ShowStatus: !complete);
            }

            return new WorkflowStepRow
            {
                Source = aap,
                IsProjectRow = true,
                Team = null,
                Assignment = null,
                // ProjectControlName is only the name to show — not the gate. Gating on the row type (not this
                // string) keeps a same-named team from rewriting this row's display.
                TeamName = ProjectControlName,
                TeamRole = RoleFinalApproval,
                State = complete ? WorkflowStepState.Passed : WorkflowStepState.Pending,
                IsActiveForThisTeam = activeState,
                NeedsApprovalDetails = complete,
                ShowsApproverQualifications = false,
                DueDate = dueDate,
            };
        }

        private static WorkflowStepRow DescribeTeam(CompositeObjects.ActivityAssignmentAndPlan aap, ActivityInstance ai)
        {
            Team? team = aap.Parent as Team;
            Rel_Team_ActivityInstance? assignment = aap.Assignment;

            // An assignment without a recognised required action gets an empty role, and so an
            // empty label.
            string teamRole = assignment?.rtB switch
            {
                Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion => RoleExecution,
                Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking => RoleSignOff,
                _ => "",
            };

            // A null assignment, or any status not listed below, leaves the step Pending and
            // inactive.
            WorkflowStepState state = WorkflowStepState.Pending;
            bool isActive = false;
            if (assignment is not null)
                switch (assignment.rtC)
                {
                    case Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team:
                        isActive = true;
                        break;
                    case Rel_Team_ActivityInstance.enStatus.Inactive_already_passed_by_this_team:
                        state = WorkflowStepState.Passed;
                        break;
                    case Rel_Team_ActivityInstance.enStatus.Inactive_bypassed_by_PC:
                        state = WorkflowStepState.Bypassed;
                        break;
                }

            // Once the project is past the teams' steps, no team's step is active.
            bool complete = ai.C is ActivityInstance.State.PC_NeedsFinalApproval
                                 or ActivityInstance.State.PC_Accepted;
            // Applied after the switch so it overrides Active_needs_action_from_this_team.
            if (complete) isActive = false;

            // Bypassed steps get no approval details; only a pass by the team itself does.
            bool approvalEligible = state == WorkflowStepState.Passed;

            return new WorkflowStepRow
            {
                Source = aap,
                IsProjectRow = false,
                Team = team,
                Assignment = assignment,
                TeamName = team?.D ?? aap.Parent?.D ?? "",
                TeamRole = teamRole,
                State = state,
                IsActiveForThisTeam = isActive,
                NeedsApprovalDetails = approvalEligible,
                ShowsApproverQualifications = approvalEligible && assignment?.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion,
                DueDate = null,
            };
        }

        /// <summary>
        /// The project's acceptance event for the Project Control's row, or the team's own acceptance event
        /// for a team's step. Null when the row shows no approval or no event qualifies.
        /// </summary>
        public static WorkflowApproval? FindApproval(WorkflowStepRow row, ActivityInstance ai,
            IEnumerable<WorkflowEvent>? events)
        {
            // Rows that show no approval never search events, even when one would match.
            if (events is null || !row.NeedsApprovalDetails) return null;

            if (row.IsProjectRow)
            {
                // Rechecked here since NeedsApprovalDetails is only an init value and a row could
                // be built by hand.
                if (ai.C != ActivityInstance.State.PC_Accepted) return null;
                // The first matching event in the sequence's order wins; later matches are
                // ignored.
                foreach (var e in events)
                    if (e.StateAfter == (int)ActivityInstance.State.PC_Accepted)
                        return new WorkflowApproval(e.DateLastModified, e.UserName, e.UserTelbevexId);
                return null;
            }

            int teamAeId = row.Team?.id ?? 0;
            // A team row without a Team object, or with a non-positive id, cannot be matched to
            // any event.
            if (teamAeId <= 0) return null;
            foreach (var e in events)
                if (e.StateAfter == (int)ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams && e.TeamAeId == teamAeId)
                    return new WorkflowApproval(e.DateLastModified, e.UserName, e.UserTelbevexId);
            return null;
        }

        /// <summary>"1 May 2026" — the approval date, in local time.</summary>
        public static string ApprovedDateText(DateTime dateLastModified)
            => dateLastModified.ToLocalTime().Date.ToString("d MMM yyyy");

        /// <summary>
        /// Projects user-driven events into <see cref="WorkflowEvent"/> rows; the team id is taken only when
        /// the event carries more than three system attributes, zero otherwise.
        /// </summary>
        public static IEnumerable<WorkflowEvent> ToEvents(IEnumerable<UserDrivenEvent>? udes)
        {
            // An iterator, so nothing runs until enumerated, and each enumeration walks udes
            // again.
            if (udes is null) yield break;
            foreach (var ude in udes)
            {
                if (ude is null) continue;
                // With three or fewer system attributes the team id becomes zero, which
                // FindApproval never matches for a team row.
                int teamAeId = ude.SystemAtts is { Count: > 3 } ? ude.TeamAE_id : 0;
                yield return new WorkflowEvent(ude.StateAfter, teamAeId, ude.UserTelbevex_id, ude.User, ude.DateLastModified);
            }
        }
    }
}
