using Telbevex.Base.ViewModels.ActivityDetails;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// The rules for an Ad hoc activity's custom title, the free text held on attribute 1027:
/// how long it may be, who may change it, how the name reads after a change, and the
/// comment that records a rename.
/// </summary>
public static class AdhocCustomDescriptionRules
{
    /// <summary>The attribute whose value is the activity's custom title.</summary>
    public const int AttId = 1027;

    /// <summary>Longest title kept.</summary>
    public const int MaxLength = 90;

    /// <summary>
    /// The title cut to <see cref="MaxLength"/> characters. Null and shorter titles come back as they are.
    /// </summary>
    public static string Clamp(string value)
    {
        if (value == null) return null;
        // A 100-character title keeps its first 90. One of exactly 90 comes back unchanged.
        return value.Length > MaxLength ? value.Substring(0, MaxLength) : value;
    }

    /// <summary>
    /// The roles that are asked which team applies before typing a custom title.
    /// </summary>
    public static bool NeedsExecutionTeam(TelbevexConstants.TelbevexRoles role) =>
        role == TelbevexConstants.TelbevexRoles.TL  ||
        role == TelbevexConstants.TelbevexRoles.TLA;

    /// <summary>
    /// Whether the signed-in user may type a custom title onto this activity.
    /// </summary>
    /// <param name="isAdhoc">The activity type is an Ad hoc task.</param>
    /// <param name="role">The signed-in user's role.</param>
    /// <param name="sessionTeamAeId">The team the user is signed in with.</param>
    /// <param name="executionTeamAeId">The activity's execution team, or 0 when it has none.</param>
    public static bool CanEdit(bool isAdhoc, TelbevexConstants.TelbevexRoles role, int sessionTeamAeId, int executionTeamAeId)
    {
        // Only Ad hoc activities take a custom title, so other types are refused before role or
        // team is looked at.
        if (!isAdhoc) return false;

        // An execution team of 0 is passed as null rather than as a Team with id 0, so the shared
        // rule sees "no team".
        return ActivitySummaryRules.CanEditAdhocName(role, sessionTeamAeId,
            executionTeamAeId > 0 ? new Telbevex.Base.Objects.Team { id = executionTeamAeId } : null);
    }

    /// <summary>
    /// A name with its custom title settled, or null when the name does not change.
    ///
    /// The part after the colon is the current title. When it is exactly the old custom title, it is
    /// dropped; when it ends with a space and the old custom title, that ending is dropped; otherwise
    /// it is kept as it stands. The new custom title is then added by the name generator.
    /// </summary>
    public static string RenamedAdhocName(string currentName, string verb, string oldCustom, string newCustom)
    {
        // No verb or no name gives null, the same answer as "no change", so nothing is renamed.
        if (string.IsNullOrEmpty(verb) || currentName == null) return null;

        string current = null;
        // Only the first colon splits the name, so a colon inside the title stays in it. A name
        // with no colon carries no current title.
        var colon = currentName.IndexOf(':');
        if (colon >= 0)
        {
            var title = currentName.Substring(colon + 1);
            // Only one leading space is dropped.
            if (title.StartsWith(' ')) title = title.Substring(1);

            // With old custom "Fix", title "Pump Fix" keeps "Pump", title "Fix" keeps nothing, and
            // "Fixed" is kept whole. With no old custom the whole title stays.
            if (string.IsNullOrEmpty(oldCustom))
                current = title;
            else if (title == oldCustom)
                current = null;
            else if (title.EndsWith(" " + oldCustom, System.StringComparison.Ordinal))
                current = title[..^(oldCustom.Length + 1)];
            else
                current = title;
        }

        // Empty strings become null, so the name generator only ever sees a part as present or
        // absent.
        var name = Telbevex.Base.Objects.ActivityInstance.GetAdhocName(verb, string.IsNullOrEmpty(current) ? null : current,
            string.IsNullOrEmpty(newCustom) ? null : newCustom);

        // An unchanged name gives null, so nothing is written about it.
        return string.Equals(name, currentName, System.StringComparison.Ordinal) ? null : name;
    }

    /// <summary>The audit comment that points back to the name the activity used to have.</summary>
    public static string RenamedComment(string oldName, string newName) =>
        $"Activity renamed from '{oldName}' to '{newName}'.";
}
