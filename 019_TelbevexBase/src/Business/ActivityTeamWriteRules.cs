using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telbevex.Base.Rel;

namespace Telbevex.Base.Business;

/// <summary>
/// Whether a team on the acting user's team chain is &quot;on&quot; a given activity — the one question
/// that decides whether a client may write to it, so every client can refuse up front with one message.
/// </summary>
public static class ActivityTeamWriteRules
{
    /// <summary>The wording of the refusal when a request carries no team.</summary>
    public const string NoTeamMessage =
        "Only a team on the activity, or Project Control, can change it. This request was sent without a team, so nothing was changed.";

    /// <summary>The wording of the refusal when a request carries no team, on open. Its own message,
    /// not a reuse of <see cref="NoTeamMessage"/>'s, because it must not say "change" for a read.</summary>
    public const string NoTeamReadMessage =
        "Only a team on the activity, or someone with a project role, can open it. This request was sent without a team.";

    /// <summary>
    /// RefusalIn recognises this wording through NotOnActivityPattern; changing the sentence means
    /// changing the pattern too.
    /// </summary>
    public static string NotOnActivityMessage(int activityId)
        => $"Your team is not on activity {activityId}, so nothing was changed. Only its execution team, its sign-off teams and Project Control can change it.";

    /// <summary>
    /// Shares its opening with NotOnActivityMessage up to "so", which is where the pattern tells a
    /// read refusal from a write refusal.
    /// </summary>
    public static string NotOnActivityReadMessage(int activityId)
        => $"Your team is not on activity {activityId}, so it cannot be opened. Only its execution team, its sign-off teams and people with a project role can open it.";

    /// <summary>
    /// Group 1 is the activity id, group 2 picks read or write wording. Unanchored, so the refusal
    /// may sit inside a longer server message.
    /// </summary>
    private static readonly Regex NotOnActivityPattern = new(
        @"Your team is not on activity (\d+), so (it cannot be opened|nothing was changed)\.",
        RegexOptions.Compiled);

    /// <summary>
    /// The same refusal a client would have given before it asked, recognised in a message the server has
    /// already written.
    ///
    /// <list type="bullet">
    ///   <item>Returns <c>null</c> only when the message is not a team refusal at all.</item>
    ///   <item>Keeps the activity id the message carries.</item>
    /// </list>
    /// </summary>
    public static string? RefusalIn(string? serverMessage)
    {
        if (string.IsNullOrEmpty(serverMessage)) return null;

        var m = NotOnActivityPattern.Match(serverMessage);
        // An id too large for int fails TryParse and the message falls through to the no-team
        // checks, which return null for it.
        if (m.Success && int.TryParse(m.Groups[1].Value, out var id))
            return m.Groups[2].Value.StartsWith("it cannot", System.StringComparison.Ordinal)
                ? NotOnActivityReadMessage(id)
                : NotOnActivityMessage(id);

        // The read message is tested before the write one; neither contains the other, but the
        // order keeps read wording from being reported as a write refusal.
        if (serverMessage.Contains(NoTeamReadMessage, System.StringComparison.Ordinal)) return NoTeamReadMessage;
        if (serverMessage.Contains(NoTeamMessage,     System.StringComparison.Ordinal)) return NoTeamMessage;

        return null;
    }

    /// <summary>
    /// The reason a READ must be refused locally, or <c>null</c> when opening it is allowed.
    /// Mirrors <see cref="DenyReason"/>.
    /// </summary>
    public static string? ReadDenyReason(int actingTeamAeId, int activityId, IEnumerable<AssigneeTeamRules.TeamRel> teamRels)
    {
        // The team check comes first, so a request with no team gets the no-team message whatever
        // teamRels holds.
        if (actingTeamAeId <= 0) return NoTeamReadMessage;
        if (!IsOnActivity(actingTeamAeId, teamRels)) return NotOnActivityReadMessage(activityId);
        return null;
    }

    /// <summary>
    /// The reason a write must be refused locally, or <c>null</c> when it is allowed.
    /// A request without a team (<paramref name="actingTeamAeId"/> of 0 or less) is refused.
    /// </summary>
    public static string? DenyReason(int actingTeamAeId, int activityId, IEnumerable<AssigneeTeamRules.TeamRel> teamRels)
    {
        if (actingTeamAeId <= 0) return NoTeamMessage;
        if (!IsOnActivity(actingTeamAeId, teamRels)) return NotOnActivityMessage(activityId);
        return null;
    }

    /// <summary>
    /// On the activity now — only live rows count. A team can appear more than once.
    /// </summary>
    public static bool IsOnActivity(int teamAeId, IEnumerable<AssigneeTeamRules.TeamRel> teamRels)
    {
        if (teamAeId <= 0) return false;
        // Duplicates of a team are harmless: any single live row is enough, and non-live rows are
        // ignored.
        foreach (var r in teamRels)
            if (r.TeamAeId == teamAeId && IsLive(r.Status)) return true;
        return false;
    }

    /// <summary>Active, passed, or bypassed by the PC — the statuses a team is still acting through.</summary>
    public static bool IsLive(int status)
    {
        // The int is cast without range checking; a value outside the enum simply matches none of
        // the live statuses.
        var s = (Rel_Team_ActivityInstance.enStatus)status;
        return s is Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team
                 or Rel_Team_ActivityInstance.enStatus.Inactive_already_passed_by_this_team
                 or Rel_Team_ActivityInstance.enStatus.Inactive_bypassed_by_PC;
    }
}
