/*
 * Moves one activity's team assignments through their checking statuses and saves each changed
 * assignment through ERel.UpdateRel_BCSeq_backendOnly as soon as it changes. Every method loads
 * the assignments with EActivityAssignments.GetAssignmentsForActivity and walks them in the order
 * that call returns them. That order matters for the hand-off in ApproveActivityAndMoveNext, where
 * the next waiting team is the next one in the list. ResetActivityCheckingProgress also writes to
 * tblTeamCheckingHistory: it marks earlier rows of the acting team as invalid before it adds a new
 * valid row.
 */
using System;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class ETeamChecking
    {
        // After this function has finished running, EStructureInstance.UpdateStructureInstanceInvolvedTeams()
        // should be called to ensure that the status of the si_ar is also updated.
        public static void ApprovedByPC(DbConn dbAE, int ai_id)
        {
            var tier2 = EActivityAssignments.GetAssignmentsForActivity(dbAE, ai_id);
            foreach (ActivityAssignmentAndPlan match in tier2)
            {
                Rel_Team_ActivityInstance aR = match.Assignment;
                // Both pending states end as bypassed: waiting for the future and currently
                // active. Assignments in any other status, such as already passed or no longer
                // assigned, are not changed and not written back.
                if (aR.rtC == Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team)
                {
                    aR.rtC = Rel_Team_ActivityInstance.enStatus.Inactive_bypassed_by_PC;
                    ERel.UpdateRel_BCSeq_backendOnly(aR, dbAE);
                }
                else if (aR.rtC == Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team)
                {
                    aR.rtC = Rel_Team_ActivityInstance.enStatus.Inactive_bypassed_by_PC;
                    ERel.UpdateRel_BCSeq_backendOnly(aR, dbAE);
                }
            }
        }

        // After this function has finished running, EStructureInstance.UpdateStructureInstanceInvolvedTeams()
        // should be called to ensure that the status of the si_ar is also updated. EActivityInstance.Update()
        // should be used to ensure that the SqlPopulatedStatus is up-to date as this function changes the status
        // of the activity implicitly.
        public static void ApproveActivityAndMoveNext(DbConn dbAE, int ai_id, int teamAE_id)
        {
            // There are three states. It is false until the given team's active assignment is
            // found, true once that assignment is closed and the next waiting team is being
            // sought, and null once that next assignment has been activated. The nullable bool
            // lets the check after the loop tell "a successor was activated" apart from both other
            // outcomes.
            bool? update = false;
            var tier2 = EActivityAssignments.GetAssignmentsForActivity(dbAE, ai_id);
            foreach (ActivityAssignmentAndPlan match in tier2)
            {
                var aR = match.Assignment;
                if (aR.idP == teamAE_id && aR.rtC == Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team)
                {
                    aR.rtC = Rel_Team_ActivityInstance.enStatus.Inactive_already_passed_by_this_team;
                    ERel.UpdateRel_BCSeq_backendOnly(aR, dbAE);
                    update = true;
                }
                else if (update == true && aR.rtC == Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team)
                {
                    // Only the first waiting assignment after the closed one is activated, because
                    // update then becomes null and this branch stops matching. For example, with
                    // [A active, B future, C future] and teamAE_id being A's team, A becomes
                    // passed, B becomes active and C stays in the future.
                    aR.rtC = Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team;
                    ERel.UpdateRel_BCSeq_backendOnly(aR, dbAE);
                    update = null;
                }
            }

            // Execution gets past this return only when no successor was activated. That happens
            // when the team had no active assignment (update is still false) or when no later
            // assignment was waiting (update is still true).
            if (update == null) return;

            // Enable usage for all team checkings.
            EObj.UpdateX(dbAE, "C", ai_id, 6);
        }

        public static void ResetActivityCheckingProgress(
            DbConn dbAE,
            bool resetStatusForAllTeams,
            int ai_id,
            int teamAE_id,
            int user_id,
            int ude_id)
        {
            var tier2 = EActivityAssignments.GetAssignmentsForActivity(dbAE, ai_id);
            foreach (ActivityAssignmentAndPlan match in tier2)
            {
                Rel_Team_ActivityInstance aR = match.Assignment;
                // Only team-owned assignments are handled, and resolved ones (no longer assigned to
                // the team) are skipped.
                if (match.Parent != null && match.Parent.A == ObjTypes.Team && aR.rtC != Rel_Team_ActivityInstance.enStatus.Inactive_no_longer_assigned_to_this_team)
                {
                    var team = (Team)match.Parent;
                    // Assignments with no required action are set active for every team. This
                    // happens even when resetStatusForAllTeams is false and the assignment belongs
                    // to another team.
                    if (aR.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.None)
                    {
                        aR.rtC = Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team;
                        ERel.UpdateRel_BCSeq_backendOnly(aR, dbAE);
                    }
                    // Assignments that need checking go back to waiting, either for every team or
                    // only for teamAE_id.
                    if (resetStatusForAllTeams || team.id == teamAE_id)
                    {
                        if (aR.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking)
                        {
                            aR.rtC = Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team;
                            ERel.UpdateRel_BCSeq_backendOnly(aR, dbAE);
                        }
                    }

                    // History is written only for assignments whose parent id is teamAE_id. A
                    // single-team reset invalidates only this assignment's rows, a full reset
                    // invalidates every row of the activity, and either way a fresh row with
                    // invalid = 0 is added afterwards.
                    if (aR.idP == teamAE_id)
                    {
                        string q;
                        if (!resetStatusForAllTeams)
                        {
                            q = $"update tblTeamCheckingHistory set invalid = 1 where rel_id = {aR.id}";
                            dbAE.ExNq(q);
                        }
                        else
                        {
                            q = $"update tblTeamCheckingHistory set invalid = 1 where ai_id = {ai_id}";
                            dbAE.ExNq(q);
                        }

                        q = "insert into tblTeamCheckingHistory (ai_id, rel_id, teamAE_id, user_id, ude_id, invalid, lastModifiedTicks, actionPerformed) values (";
                        q += $"{ai_id}, {aR.id}, {teamAE_id}, {user_id}, {ude_id}, 0, ";
                        // Ticks count 100-nanosecond intervals of the UTC time, so the stored
                        // value does not depend on the server's time zone.
                        q += $"{DateTime.Now.ToUniversalTime().Ticks}, {2})";
                        dbAE.ExNq(q);
                    }
                }
            }
        }
    }
}
