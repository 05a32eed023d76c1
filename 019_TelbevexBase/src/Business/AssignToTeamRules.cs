using System;
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Business;

/// <summary>
/// Reassigning an activity to a team, and warning when doing so puts activities back to «Assigned».
///
/// <para>
/// An activity resets when it is past «Assigned», or when the team chosen is already its execution team.
/// </para>
/// </summary>
public static class AssignToTeamRules
{
    /// <summary>
    /// Past «Assigned» — the team has actioned the assignment.
    /// </summary>
    public static bool IsPastAssigned(ActivityInstance.State state) => state switch
    {
        ActivityInstance.State.None                         => false,
        ActivityInstance.State.PC_Created                   => false,
        ActivityInstance.State.PC_AllocatedTo_TL            => false,
        _                                                   => true,
    };

    /// <summary>
    /// Whether assigning <paramref name="targetTeamAeId"/> at this state will reset someone.
    /// </summary>
    public static bool AssigningResets(ActivityInstance.State state, int? executionTeamAeId, int targetTeamAeId)
        => IsPastAssigned(state) || (targetTeamAeId > 0 && executionTeamAeId == targetTeamAeId);

    /// <summary>How many of these would be reset — the number the warning is allowed to name.</summary>
    public static int CountReset(IEnumerable<(ActivityInstance.State State, int? ExecutionTeamAeId)> activities,
        int targetTeamAeId)
    {
        var n = 0;
        foreach (var a in activities)
            if (AssigningResets(a.State, a.ExecutionTeamAeId, targetTeamAeId)) n++;
        return n;
    }

    /// <summary>
    /// The warning for a batch, or empty when nothing would be reset.
    /// </summary>
    public static string WarningText(int resetCount, int total, string? teamName)
    {
        // Returns empty for zero resets or zero total, so callers can test for empty to skip the
        // prompt.
        if (resetCount <= 0 || total <= 0) return "";
        var team = string.IsNullOrWhiteSpace(teamName) ? "this team" : teamName.Trim();
        // A single activity gets singular wording, even if resetCount passed in is larger than
        // total.
        if (total == 1) return $"This activity is already with {team} or in progress; assigning again puts it back to Assigned. Continue?";
        // resetCount above total is worded as all of them.
        if (resetCount >= total) return $"All {total} of these are already with {team} or in progress; assigning again puts them back to Assigned. Continue?";
        if (resetCount == 1)     return $"1 of these is already with {team} or in progress; assigning again puts it back to Assigned. Continue?";
        return $"{resetCount} of these are already with {team} or in progress; assigning again puts them back to Assigned. Continue?";
    }
}
