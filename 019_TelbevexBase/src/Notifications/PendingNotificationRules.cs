/*
 * Turns a notification tap that was parked until the user's team seats were known into one of
 * three decisions: drop it, dispatch it, or open a team first. Resolve checks the tap's age and
 * type. For activity and execution-team taps, ResolveTeam picks the team from the tap's ids, the
 * seat list and the last-opened team.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// Decides what a parked notification tap should do once the user's team seats are known.
    /// </summary>
    public static class PendingNotificationRules
    {
        /// <summary>A tap parked for longer than this is dropped.</summary>
        public static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Resolves a parked tap into a decision: drop it, dispatch it as it is, or open a team first
        /// and then dispatch it.
        /// </summary>
        public static PendingNotificationDecision Resolve(NotificationType type, int projectId, int teamId, int activityId, DateTime parkedUtc, DateTime nowUtc, IReadOnlyList<PendingNotificationSeat> seats, int lastOpenedTeamId = 0)
        {
            TimeSpan age = nowUtc - parkedUtc;
            // The test is strictly greater, so a tap exactly ten minutes old is kept; one parked
            // at 12:00 and resolved at 12:11 is 11 minutes old and dropped. A parked time in the
            // future gives a negative age, which passes.
            if (age > MaxAge)
                return PendingNotificationDecision.Drop($"tap is {(int)age.TotalMinutes} min old, older than {(int)MaxAge.TotalMinutes} minutes");

            switch (type)
            {
                case NotificationType.AccessRequestReceived:
                case NotificationType.AccessRequestResponded:
                    // Access-request taps open without a team, so the project and team stay 0.
                    return new PendingNotificationDecision(PendingNotificationAction.Dispatch, 0, 0, $"{type} needs no team");

                case NotificationType.ActivityEvent:
                    // An activity tap without a positive id has nothing to open.
                    if (activityId <= 0)
                        return PendingNotificationDecision.Drop("activity tap has no activityId");
                    return ResolveTeam(projectId, teamId, seats, lastOpenedTeamId);

                case NotificationType.AssignedToExecutionTeam:
                    return ResolveTeam(projectId, teamId, seats, lastOpenedTeamId);

                default:
                    return PendingNotificationDecision.Drop($"type {type} is never resumed");
            }
        }

        private static PendingNotificationDecision ResolveTeam(int projectId, int teamId, IReadOnlyList<PendingNotificationSeat> seats, int lastOpenedTeamId)
        {
            if (teamId > 0)
            {
                // A missing seat shows up as TeamId 0; a project named by the tap must match the
                // seat's project.
                PendingNotificationSeat seat = seats.FirstOrDefault(s => s.TeamId == teamId);
                if (seat.TeamId == 0 || (projectId > 0 && seat.ProjectId != projectId))
                    return PendingNotificationDecision.Drop($"user is not on team {teamId}" + (projectId > 0 ? $" of project {projectId}" : ""));

                // The seat supplies the project, so a tap naming team 7 and no project opens the
                // project of the seat for team 7.
                return new PendingNotificationDecision(PendingNotificationAction.OpenTeamThenDispatch, seat.ProjectId, seat.TeamId, $"team {teamId} named by the tap");
            }

            if (projectId <= 0)
                return PendingNotificationDecision.Drop("tap names no project and no team");

            // The seat order is kept, and it decides the fallback below.
            List<PendingNotificationSeat> onProject = seats.Where(s => s.ProjectId == projectId).ToList();

            if (onProject.Count == 0)
                return PendingNotificationDecision.Drop($"user has no team on project {projectId}");

            if (onProject.Count == 1)
                return new PendingNotificationDecision(PendingNotificationAction.OpenTeamThenDispatch, projectId, onProject[0].TeamId, $"tap names no team; the user's only team on project {projectId}");

            // With seats on teams 4 and 9 and a last-opened team of 9, team 9 is used; with a
            // last-opened team of 5, the first seat, team 4, is used.
            if (lastOpenedTeamId > 0 && onProject.Any(s => s.TeamId == lastOpenedTeamId))
                return new PendingNotificationDecision(PendingNotificationAction.OpenTeamThenDispatch, projectId, lastOpenedTeamId, $"tap names no team; the last-opened team on project {projectId}");

            return new PendingNotificationDecision(PendingNotificationAction.OpenTeamThenDispatch, projectId, onProject[0].TeamId, $"tap names no team; the first of {onProject.Count} teams on project {projectId}");
        }
    }
}
