using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Business;

/// <summary>
/// Wording for the recently-raised category's &quot;Long&quot; view — the original activity's assigned user,
/// not its newly-raised children.
///
/// <para>
/// A description reading "assigned to you" is kept only when the viewer really is among the users assigned
/// to the row; otherwise it reads as assigned to someone else.
/// </para>
///
/// <para>
/// <c>assignedToCategory</c> true → no fallback: that category is the work queue, and "assigned to you" there
/// is exact.
/// </para>
/// </summary>
public static class AssignedToYouWording
{
    public const string AssignedToYou = "assigned to you";

    /// <summary>
    /// The label for a row bound to another team member.
    /// </summary>
    public const string AssignedToSomeoneElse = "assigned to another team member";

    public static string For(
        string? longDescription, int viewerUserAeId,
        IEnumerable<int>? assignedUserAeIds, bool assignedToCategory)
    {
        var text = longDescription ?? string.Empty;
        // Only text exactly equal to "assigned to you" is ever rewritten; anything else, or a
        // viewer id of 0 or less, passes through unchanged.
        if (assignedToCategory || viewerUserAeId <= 0 || text != AssignedToYou) return text;

        // With no list of assignees the viewer cannot be shown to be assigned, so it reads as
        // someone else.
        if (assignedUserAeIds is null) return AssignedToSomeoneElse;

        foreach (var uid in assignedUserAeIds)
            if (uid == viewerUserAeId) return text;
        return AssignedToSomeoneElse;
    }
}
