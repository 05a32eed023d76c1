using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Business;

/// <summary>
/// Adding the acting user to activities already raised.
///
/// <para>
/// What is refused is an activity whose state does not allow it, or whose work is not the acting team's.
/// </para>
/// </summary>
public static class AssignToMeRules
{
    public const string Caption = "Assign to me";
    public const string Hint    = "(add yourself to this activity)";

    /// <summary>
    /// Any state not listed, including None and PC_Created, refuses assign-to-me.
    /// </summary>
    public static bool StateAllows(ActivityInstance.State state) => state switch
    {
        ActivityInstance.State.PC_AllocatedTo_TL          => true,
        ActivityInstance.State.TL_AssignedTo_TM           => true,
        ActivityInstance.State.TL_FailedAndReturnedTo_TM  => true,
        ActivityInstance.State.TM_FlaggedFor_TL           => true,
        ActivityInstance.State.TL_EscalatedTo_PC          => true,
        ActivityInstance.State.FailedAndFlagged_TL        => true,
        _ => false,
    };

    /// <summary>
    /// What the state reads afterwards. Only PC's allocation moves on; every other state already names
    /// someone, so a second assignment leaves it standing.
    /// </summary>
    public static ActivityInstance.State NewStateFor(ActivityInstance.State state) =>
        state == ActivityInstance.State.PC_AllocatedTo_TL
            ? ActivityInstance.State.TL_AssignedTo_TM
            : state;

    /// <summary>
    /// Whether the button is offered — every ticked activity must pass, the acting team must be on it, and
    /// it must not already be the user's. See also
    /// <see cref="AssigneeTeamRules.IsExecutionTeam">the execution-team test</see>.
    /// </summary>
    public static bool CanAssignToMe(
        IReadOnlyList<ActivityInstance.State> states,
        bool actingTeamIsExecutionTeamForAll, bool alreadyMineForAll)
        => states.Count > 0
           && actingTeamIsExecutionTeamForAll
           && !alreadyMineForAll
           && states.All(s => StateAllows(s));

    /// <summary>
    /// The question asked before the server is. The «nobody yet» sentence goes on the end rather than in
    /// front.
    /// </summary>
    public static string ConfirmText(int count, int unassignedCount)
    {
        var lead  = count == 1 ? "This activity will be assigned to you" : $"These {count} activities will be assigned to you";
        var added = " as well as to anyone already on " + (count == 1 ? "it" : "them") + ".";
        // E.g. count 3, unassigned 1 gives "These 3 activities will be assigned to you as well as
        // to anyone already on them. 1 of them had nobody yet."
        if (unassignedCount == 0) return lead + added;
        // When nobody is on any of them, "as well as" would be false, so it is left off.
        if (unassignedCount == count) return lead + ".";
        return string.Concat(lead, added, $" {unassignedCount} of them had nobody yet.");
    }

    /// <summary>
    /// The comment written for the assignment.
    /// </summary>
    public static string SystemComment(int count)
        => count == 1
            ? "Assigned themselves to the activity."
            : $"Assigned themselves to {count} activities.";
}
