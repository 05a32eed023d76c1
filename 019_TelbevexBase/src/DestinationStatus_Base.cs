/*
 * Decides whether a bulk action, chosen by the context property, may be applied to every activity
 * in a selection, given the caller's role and team. IsValid receives each activity paired with its
 * team relations. It applies role-wide refusals first, then the rules for the pair of role and
 * context, and returns false as soon as one activity fails. Two helpers read the team relations:
 * one tells whether this team has an active relation awaiting action, optionally only a
 * ForCompletion one, and the other tells whether an execution team that already passed the
 * activity may pull it back. A role and context pair without a rule yields false.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using System.Collections.Generic;
using static Telbevex.Base.Objects.ActivityInstance;
using TelbevexConstants = Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base
{
    // This helper class lists all states that can be set for a bulk operation.     
    public class DestinationStatus_Base
    {
        public System.Tuple<int, int, int> GlyphColor { get; set; }
        public string GlyphIcon { get; set; }

        /// <summary>
        /// Each member has an explicit number, so reordering members does not change their values.
        /// The prefixes group members by role section, though IsValid matches TMComplete and
        /// TMFlag2 in both its TL and TM branches.
        /// </summary>
        public enum enContext : int
        {
            TMFlag2 = 7,
            TMComplete = 8,
            TMCancelRaised = 9,
            TMAddAdditionalInfo = 10,
            TMAssignToMe = 33,

            TLAssign = 1,
            TLApprove = 2,
            TLFlagToPC = 30,
            TLRejectToTeamMembers = 11,
            TLRejectToExecution = 3,
            TLAddAdditionalInfo = 12,
            TLDeleteRaised = 13,
            TLUndoFlagged = 31,

            PCAddAdditionalInfo = 16,
            PCReopen = 4,
            PCReject = 5,
            PCApprove = 6,
            PCDelete = 20,
            PCAssignToTeam = 21,
            PCFlag = 32
        }
        /// <summary>
        /// Chooses the rule set applied by IsValid, which reads no other instance property, so set
        /// it before calling.
        /// </summary>
        public enContext context { get; set; }
        public ActivityInstance.State destState { get; set; }
        public Telbevex.Base.Objects.AppIcon img1 { get; set; }
        public string h1 { get; set; }
        public string h2 { get; set; }
        public string img2 { get; set; }

        /// <summary>
        /// Returns true only when every selected activity passes; state checks read Item1.C and
        /// relation checks read Item2. teamAE_id_maybe identifies the caller's team.
        /// teamsMayPullBackApproved lets TLRejectToTeamMembers and the TL form of TMFlag2 accept
        /// items that Is_pull_back_by_execution_team approves, whatever their state.
        /// </summary>
        public bool IsValid(List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> Selecteds, TelbevexConstants.TelbevexRoles CurrentRole, int? teamAE_id_maybe, bool teamsMayPullBackApproved = false)
        {
            // A null or empty selection is never actionable, so no branch below has to handle zero
            // items.
            if (Selecteds == null || Selecteds.Count == 0) return false;

            int teamAEID = 0;
            // A missing team id becomes 0, which the relation checks then compare against idP;
            // only TMAssignToMe refuses a null id outright.
            if (teamAE_id_maybe != null) teamAEID = (int)teamAE_id_maybe;

            // PE cannot take any bulk actions.
            if (CurrentRole == TelbevexConstants.TelbevexRoles.PE) return false;

            // Common rules for TL
            if (CurrentRole == TelbevexConstants.TelbevexRoles.TL || CurrentRole == TelbevexConstants.TelbevexRoles.TLA)
            {
                // Can't apply change to anything marked to be deleted.
                foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                {
                    // One ToBeDeleted item refuses the whole selection for a TL or TLA before any
                    // context is considered, including PCAddAdditionalInfo below.
                    if (ai.Item1.C == ActivityInstance.State.ToBeDeleted) return false;
                }
            }

            // Rules for Add Info
            if (context == enContext.PCAddAdditionalInfo)
            {
                // This context is tested before any role branch, so it applies to PC, TL and TM
                // callers alike (PE has already returned); it refuses only if some item is
                // PC_Accepted.
                foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                {
                    if (ai.Item1.C == ActivityInstance.State.PC_Accepted) return false;
                }
                return true;
            }

            // PC Rules
            if (CurrentRole == TelbevexConstants.TelbevexRoles.PC || CurrentRole == TelbevexConstants.TelbevexRoles.PCA)
            {
                // Contexts not listed in this switch fall through it; since the later branches
                // test other roles, a PC caller then reaches the final return false.
                switch (context)
                {
                    // These four PC actions have no per-item state rule, so any non-empty
                    // selection passes.
                    case enContext.PCReopen:
                    case enContext.PCApprove:
                    case enContext.PCDelete:
                    case enContext.PCAssignToTeam:
                        return true;
                    case enContext.PCReject:
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            State state = ai.Item1.C;
                            // Example: a selection holding one PC_NeedsFinalApproval item and one
                            // PC_Accepted item is refused because of the second.
                            if (state != State.PC_NeedsFinalApproval && state != State.TL_ExecutionTeamApprovedNeedsCheckingTeams) return false;
                        }
                        return true;

                    case enContext.PCFlag:
                        // Escalated or accepted activities cannot be flagged.
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            State state = ai.Item1.C;
                            if (state == State.TL_EscalatedTo_PC || state == State.PC_Accepted) return false;
                        }
                        return true; 
                }
            }

            // PE Rules
            if (CurrentRole == TelbevexConstants.TelbevexRoles.PE)
            {
                if (context == enContext.PCAssignToTeam) return true;
            }

            // TL Rules.
            if (CurrentRole == TelbevexConstants.TelbevexRoles.TL || CurrentRole == TelbevexConstants.TelbevexRoles.TLA)
            {
                // The TL branch also answers TMComplete and TMFlag2, with state lists that differ
                // from the TM branch below and with an added requirement that this team holds an
                // active ForCompletion relation.
                switch (context)
                {
                    case enContext.TLAddAdditionalInfo:
                        // Each item must be in one of the six listed states; no team relation is
                        // checked for this context.
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            State state = ai.Item1.C;
                            switch (state)
                            {
                                case State.TL_AssignedTo_TM:
                                case State.TM_DoneAndAwaitingCheckBy_TL:
                                case State.TM_FlaggedFor_TL:
                                case State.TL_EscalatedTo_PC:
                                case State.TL_FailedAndReturnedTo_TM:
                                case State.PC_AllocatedTo_TL:
                                    break;
                                default: return false;
                            }
                        }
                        return true;

                    case enContext.TLDeleteRaised:
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            // A TL can only delete AdHoc requests.
                            if (ai.Item1.B != ActivityRuleset.Category.AdHoc) return false;
                            // The action is refused unless the caller's team id equals 9999999;
                            // this test does not depend on the item, and with a null id (read as
                            // 0) it fails.
                            if (9999999 != teamAEID) return false;
                            State state = ai.Item1.C;
                            // Besides being AdHoc, each item must be in one of the seven listed
                            // states.
                            switch (state)
                            {
                                case State.TL_AssignedTo_TM:
                                case State.TM_DoneAndAwaitingCheckBy_TL:
                                case State.TM_FlaggedFor_TL:
                                case State.TL_EscalatedTo_PC:
                                case State.PC_NeedsFinalApproval:
                                case State.TL_FailedAndReturnedTo_TM:
                                case State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                                    break;
                                default: return false;
                            }
                        }
                        return true;

                    case enContext.TLUndoFlagged:
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            // Only TL_EscalatedTo_PC items qualify; any other state refuses the
                            // selection.
                            if (ai.Item1.C != State.TL_EscalatedTo_PC) return false;
                        }
                        return true;

                    case enContext.TLRejectToExecution:
                        // TL needs to reject from signoff to execution.
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            if (ai.Item1.C == State.SIGNOFF_ThisTeamNeedsToSignOff)
                            {
                                // The continue accepts the item. Reaching return false means
                                // either the state is wrong or this team has no active relation on
                                // the item, of any required action.
                                if (Is_activity_waiting_for_action_from_this_team(ai, teamAEID)) continue;
                            }
                            return false;
                        }
                        return true;

                    case enContext.TLRejectToTeamMembers:
                        // TL needs to reject from other tl activities to team members.
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            // An item that the pull-back check accepts skips the state switch
                            // entirely. With teamsMayPullBackApproved false that check returns
                            // false, and every item goes through the switch.
                            if (!Is_pull_back_by_execution_team(ai, teamAEID, teamsMayPullBackApproved))
                            {
                                State state = ai.Item1.C;
                                switch (state)
                                {
                                    case State.PC_NeedsFinalApproval:
                                    case State.FailedAndFlagged_TL:
                                        // For these two states the team's active relation must be
                                        // a ForCompletion one, while
                                        // TL_ExecutionTeamApprovedNeedsCheckingTeams below accepts
                                        // an active relation of any required action.
                                        if (!Is_activity_waiting_for_action_from_this_team(ai, teamAEID, true)) return false;
                                        break;
                                    case State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                                        if (!Is_activity_waiting_for_action_from_this_team(ai, teamAEID)) return false;
                                        break;
                                    default:
                                        return false;
                                }
                            }
                        }
                        return true;


                    case enContext.TLApprove:
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            State state = ai.Item1.C;
                            switch (state)
                            {
                                // Approval splits the states in two: the checking and sign-off
                                // states accept any active relation for this team, while the six
                                // execution states need an active ForCompletion relation.
                                case State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                                case State.SIGNOFF_ThisTeamNeedsToSignOff:
                                    if (!Is_activity_waiting_for_action_from_this_team(ai, teamAEID)) return false;
                                    break;
                                case State.TL_AssignedTo_TM:
                                case State.TM_DoneAndAwaitingCheckBy_TL:
                                case State.TM_FlaggedFor_TL:
                                case State.FailedAndFlagged_TL:
                                case State.TL_FailedAndReturnedTo_TM:
                                case State.PC_AllocatedTo_TL:
                                    if (!Is_activity_waiting_for_action_from_this_team(ai, teamAEID, true)) return false;
                                    break;
                                default: return false;
                            }
                        }
                        return true;

                    case enContext.TLAssign:
                        // TL can do anything except assign for RFI, RFC, or RFE.
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            State state = ai.Item1.C;
                            switch (state)
                            {
                                // Only these six execution states are assignable, each needing an
                                // active ForCompletion relation for this team; the checking and
                                // sign-off states that TLApprove accepts fall to default here.
                                case State.TM_DoneAndAwaitingCheckBy_TL:
                                case State.TM_FlaggedFor_TL:
                                case State.TL_AssignedTo_TM:
                                case State.TL_FailedAndReturnedTo_TM:
                                case State.FailedAndFlagged_TL:
                                case State.PC_AllocatedTo_TL:
                                    if (!Is_activity_waiting_for_action_from_this_team(ai, teamAEID, true)) return false;
                                    break;
                                default: return false;
                            }
                        }
                        return true;

                    case enContext.TLFlagToPC:
                        // Only PC_Accepted items block flagging to the PC; no team relation is
                        // checked.
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds) if (ai.Item1.C == State.PC_Accepted) return false;
                        return true;

                    case enContext.TMComplete:
                        // The TL form of TMComplete accepts TM_DoneAndAwaitingCheckBy_TL and
                        // PC_AllocatedTo_TL, which the TM branch refuses for completion, and it
                        // also requires this team's active ForCompletion relation.
                        List<State> ststates = new List<State>() { State.TM_DoneAndAwaitingCheckBy_TL, State.TM_FlaggedFor_TL, State.TL_AssignedTo_TM, State.TL_FailedAndReturnedTo_TM, State.TL_EscalatedTo_PC, State.FailedAndFlagged_TL, State.PC_AllocatedTo_TL };
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            if (!ststates.Contains(ai.Item1.C)) return false;
                            if (!Is_activity_waiting_for_action_from_this_team(ai, teamAEID, true)) return false;
                        }
                        return true;

                    case enContext.TMFlag2:
                        // Compared with the TL form of TMComplete, this list swaps
                        // TM_FlaggedFor_TL for TL_ExecutionTeamApprovedNeedsCheckingTeams, and
                        // items the pull-back check accepts skip both tests.
                        List<State> s2states = new List<State>() { State.TM_DoneAndAwaitingCheckBy_TL, State.TL_ExecutionTeamApprovedNeedsCheckingTeams, State.TL_AssignedTo_TM, State.TL_FailedAndReturnedTo_TM, State.TL_EscalatedTo_PC, State.FailedAndFlagged_TL, State.PC_AllocatedTo_TL };
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            if (!Is_pull_back_by_execution_team(ai, teamAEID, teamsMayPullBackApproved))
                            {
                                if (!s2states.Contains(ai.Item1.C)) return false;
                                if (!Is_activity_waiting_for_action_from_this_team(ai, teamAEID, true)) return false;
                            }
                        }
                        return true;
                }
            }

            // TM Rules
            if (CurrentRole == TelbevexConstants.TelbevexRoles.TM)
            {
                // TM rules check only states, except TMAssignToMe, which also requires the
                // caller's team id and an active ForCompletion relation for it.
                switch (context)
                {
                    case enContext.TMComplete:
                    case enContext.TMFlag2:
                        // States that TM can Complete/Flag from
                        foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                        {
                            State state = ai.Item1.C;
                            switch (state)
                            {
                                case State.TM_DoneAndAwaitingCheckBy_TL:
                                    // TM_DoneAndAwaitingCheckBy_TL is accepted for flagging but
                                    // refused for completion; the other five listed states allow
                                    // both actions.
                                    if (context == enContext.TMFlag2) break;
                                    else return false;
                                case State.TL_AssignedTo_TM:
                                case State.TM_FlaggedFor_TL:
                                case State.TL_EscalatedTo_PC:
                                case State.FailedAndFlagged_TL:
                                case State.TL_FailedAndReturnedTo_TM:
                                    break;
                                default:
                                    return false;
                            }
                        }
                        return true;
                    case enContext.TMAddAdditionalInfo:
                    case enContext.TMAssignToMe:
                        if (context == enContext.TMAssignToMe)
                        {
                            // A null team id refuses TMAssignToMe here instead of becoming 0 as in
                            // the other checks.
                            if (teamAE_id_maybe == null) return false;
                            foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                            {
                                // The state rule comes from AssignToMeRules.StateAllows; any item
                                // it rejects refuses the selection.
                                if (!Business.AssignToMeRules.StateAllows(ai.Item1.C)) return false;
                                if (!Is_activity_waiting_for_action_from_this_team(ai, (int)teamAE_id_maybe, true)) return false;
                            }
                        }
                        else
                        {
                            foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai in Selecteds)
                            {
                                State state = ai.Item1.C;
                                switch (state)
                                {
                                    // TMAddAdditionalInfo accepts only these four states and
                                    // checks no team relation.
                                    case State.TL_AssignedTo_TM:
                                    case State.FailedAndFlagged_TL:
                                    case State.TM_FlaggedFor_TL:
                                    case State.TL_FailedAndReturnedTo_TM:
                                        break;
                                    default:
                                        return false;
                                }
                            }
                        }
                        return true;
                }
            }


            // Reached by every role and context pair without a matching case, such as a TM caller
            // with a TL context, so unmatched combinations are refused.
            return false;
        }

        /// <summary>
        /// Static and independent of context. It returns true only when pull-back is enabled, the
        /// activity is in PC_NeedsFinalApproval or TL_ExecutionTeamApprovedNeedsCheckingTeams, and
        /// some relation of team_id has required action ForCompletion and status
        /// Inactive_already_passed_by_this_team.
        /// </summary>
        public static bool Is_pull_back_by_execution_team(Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai_teams, int team_id, bool teamsMayPullBackApproved)
        {
            if (!teamsMayPullBackApproved) return false;
            ActivityInstance.State state = ai_teams.Item1.C;
            switch (state)
            {
                case State.PC_NeedsFinalApproval:
                case State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                    foreach (Rel_Team_ActivityInstance rel in ai_teams.Item2)
                    {
                        // Example: with the flag on, an activity in PC_NeedsFinalApproval whose
                        // relation for team 4 is ForCompletion and already passed gives true for
                        // team 4. The same activity in TL_AssignedTo_TM gives false without the
                        // relations being read.
                        if (rel.idP == team_id && rel.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion)
                        {
                            if (rel.rtC == Rel_Team_ActivityInstance.enStatus.Inactive_already_passed_by_this_team)
                                return true;
                        }
                    }
                    break;
            }

            return false;
        }


        /// <summary>
        /// Finds the first relation for team_id whose status is Active_needs_action_from_this_team
        /// and answers from that relation alone; with onlyExecution the answer is whether its
        /// required action is ForCompletion.
        /// </summary>
        public bool Is_activity_waiting_for_action_from_this_team(Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> ai_teams, int team_id, bool onlyExecution = false)
        {
            foreach (Rel_Team_ActivityInstance rel in ai_teams.Item2)
            {
                if (rel.idP == team_id && rel.rtC == Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team)
                {
                    // Because the loop returns on the first match, a later relation for the same
                    // team is never seen. Example: team 5 with an active non-ForCompletion
                    // relation listed before an active ForCompletion one yields false when
                    // onlyExecution is true.
                    if (onlyExecution)
                    {
                        return rel.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            // No active relation for the team, including an empty relation list, gives false.
            return false;
        }
    }
}
