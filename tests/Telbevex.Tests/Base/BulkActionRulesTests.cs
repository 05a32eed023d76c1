/*
 * Tests the permission rules behind bulk actions. DestinationStatus_Base.IsValid decides whether a
 * role in a team may move the selected activities to a destination context. ActivityTeamWriteRules
 * and AssigneeTeamRules return a deny message, or null when allowed, from a team's links to an
 * activity. The One helper builds a single activity in a chosen state, linked to team 40 with a
 * chosen status and required action, so each assertion varies one input.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Xunit;
using static Telbevex.Base.DestinationStatus_Base;
using Roles = Telbevex.Base.TelbevexConstants.TelbevexRoles;
using Status = Telbevex.Base.Rel.Rel_Team_ActivityInstance.enStatus;

namespace Telbevex.Tests.Base;

/// <summary>Which bulk actions a role may take on the selected activities, and the team-link
/// rules under them.</summary>
public class BulkActionRulesTests
{
    /// <summary>
    /// Every link the helpers build belongs to this team, and Team + 1 stands in as a team with no
    /// link.
    /// </summary>
    const int Team = 40;

    static List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> One(ActivityInstance.State state, Status status,
        Rel_ActivityRuleset_Teams.enRequiredActions action = Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion) =>
        new() { Tuple.Create(new ActivityInstance { C = state },
            new List<Rel_Team_ActivityInstance> { new() { idP = Team, rtB = action, rtC = status } }) };

    [Fact]
    public void Team_leader_approves_only_what_waits_on_the_team()
    {
        var approve = new DestinationStatus_Base { context = enContext.TLApprove };
        var waiting = One(ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL, Status.Active_needs_action_from_this_team);

        Assert.True(approve.IsValid(waiting, Roles.TL, Team));
        // Each false case changes one input from the passing call: another team, a role other than
        // TL, or an empty selection.
        Assert.False(approve.IsValid(waiting, Roles.TL, Team + 1));
        Assert.False(approve.IsValid(waiting, Roles.PE, Team));
        Assert.False(approve.IsValid(new(), Roles.TL, Team));
        // Sign-off states accept a checking link; execution states need a completion link.
        Assert.True(approve.IsValid(One(ActivityInstance.State.SIGNOFF_ThisTeamNeedsToSignOff, Status.Active_needs_action_from_this_team,
            Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking), Roles.TLA, Team));
        Assert.False(approve.IsValid(One(ActivityInstance.State.TL_AssignedTo_TM, Status.Active_needs_action_from_this_team,
            Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking), Roles.TL, Team));
    }

    [Fact]
    public void An_approved_activity_is_pulled_back_only_when_the_project_allows_it()
    {
        var reject = new DestinationStatus_Base { context = enContext.TLRejectToTeamMembers };
        // The team has already passed this activity, so sending it back to team members pulls back
        // an approval, and the flag decides whether that is allowed.
        var passed = One(ActivityInstance.State.PC_NeedsFinalApproval, Status.Inactive_already_passed_by_this_team);

        Assert.True(reject.IsValid(passed, Roles.TL, Team, teamsMayPullBackApproved: true));
        Assert.False(reject.IsValid(passed, Roles.TL, Team, teamsMayPullBackApproved: false));
    }

    [Fact]
    public void A_team_is_on_an_activity_through_a_live_link()
    {
        // A TeamRel is built from the team, the required action (1 unless given), the link status
        // as an int, and 0.
        AssigneeTeamRules.TeamRel Rel(Status s, int action = 1) => new(Team, action, (int)s, 0);

        // A link whose team already passed the activity still counts as being on it, so no reason
        // is returned. A link marked no longer assigned does not count and yields the message
        // built from 9.
        Assert.Null(ActivityTeamWriteRules.DenyReason(Team, 9, new[] { Rel(Status.Inactive_already_passed_by_this_team) }));
        Assert.Equal(ActivityTeamWriteRules.NotOnActivityMessage(9),
            ActivityTeamWriteRules.DenyReason(Team, 9, new[] { Rel(Status.Inactive_no_longer_assigned_to_this_team) }));
        // A team id of 0 gives NoTeamMessage even when the link is active.
        Assert.Equal(ActivityTeamWriteRules.NoTeamMessage, ActivityTeamWriteRules.DenyReason(0, 9, new[] { Rel(Status.Active_needs_action_from_this_team) }));
        // RefusalIn finds the refusal message inside longer text, here after an "x: " prefix, and
        // returns the message alone.
        Assert.Equal(ActivityTeamWriteRules.NotOnActivityMessage(9), ActivityTeamWriteRules.RefusalIn("x: " + ActivityTeamWriteRules.NotOnActivityMessage(9)));

        // Only the execution team, on a live completion link, may change who is assigned.
        Assert.Null(AssigneeTeamRules.DenyReason(Team, false, 9, new[] { Rel(Status.Active_needs_action_from_this_team) }));
        // Action 2 in place of the default 1 makes the live link unsuitable, so a reason is
        // returned.
        Assert.NotNull(AssigneeTeamRules.DenyReason(Team, false, 9, new[] { Rel(Status.Active_needs_action_from_this_team, 2) }));
        // With the second argument true, an empty list of links is still allowed.
        Assert.Null(AssigneeTeamRules.DenyReason(Team, true, 9, Array.Empty<AssigneeTeamRules.TeamRel>()));
    }
}
