using System.Collections.Generic;
using Telbevex.Base.Rel;

namespace Telbevex.Base.Business;

/// <summary>
/// Whether the acting team is entitled to write an activity's personnel — the one question both assignment
/// inserts hinge on, so the clients cannot drift apart on it.
/// <list type="bullet">
///   <item><b>Raise</b> needs a team, but not the execution team.</item>
///   <item><b>Edit</b> is open only to the execution team.</item>
/// </list>
/// </summary>
public static class AssigneeTeamRules
{
    /// <summary>The wording of the refusal when a request carries no team.</summary>
    public const string NoTeamMessage =
        "Only the activity's execution team can assign people to it or take them off. This request was sent without a team (for example by Project Control), so nothing was changed.";

    public static string NotExecutionTeamMessage(int activityId)
        => $"Only the activity's execution team can assign people to it or take them off. " +
           $"Your team is not the execution team for activity {activityId}, so nothing was changed.";

    /// <summary>
    /// The reason this insert must be refused locally, or <c>null</c> when it is allowed.
    /// <list type="bullet">
    ///   <item><paramref name="actingTeamAeId"/> of 0 or less is refused, raise or not.</item>
    ///   <item>A raise from any team is allowed.</item>
    /// </list>
    /// </summary>
    public static string? DenyReason(int actingTeamAeId, bool isRaise,
                                     int activityId, IEnumerable<TeamRel> teamRels)
    {
        // The no-team refusal applies to raises too, so a raise without a team is refused.
        if (actingTeamAeId <= 0) return NoTeamMessage;
        // A raise skips the execution-team test; only edits need it.
        if (!isRaise && !IsExecutionTeam(actingTeamAeId, teamRels)) return NotExecutionTeamMessage(activityId);
        return null;
    }

    /// <summary>
    /// On the execution chain now — a LIVE row that requires action. A team can appear on more than one
    /// live row.
    /// </summary>
    public static bool IsExecutionTeam(int teamAeId, IEnumerable<TeamRel> teamRels)
    {
        if (teamAeId <= 0) return false;
        foreach (var r in teamRels)
            if (r.TeamAeId == teamAeId
                && r.RequiredAction == 1
                && ActivityTeamWriteRules.IsLive(r.Status))
                return true;
        return false;
    }

    /// <summary>
    /// One row of a team rel table, reduced to what the privilege test reads. The caller maps its own row
    /// type to this, so the business layer names neither client's classes.
    /// </summary>
    public readonly record struct TeamRel(int TeamAeId, int RequiredAction, int Status, int Seq);
}
