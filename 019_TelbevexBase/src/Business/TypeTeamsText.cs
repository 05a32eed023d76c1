namespace Telbevex.Base.Business;

/// <summary>
/// Wording for the Teams tab of the Activity Types page, for both the desktop and the web portal.
/// Kept in one place so both stay the same.
///
/// Plain language: "execution team" and "sign-off team".
/// </summary>
public static class TypeTeamsText {
    // The teams that check the work.
    public const string SignOffHeading = "Sign-off teams";
    /// <summary>
    /// Names no teams, so the same line holds however many sign-off teams there are.
    /// </summary>
    public const string SignOffLine = "They check the work in this order. The Project Controller gives final approval.";
    public const string SignOffEmptyLead = "No sign-off teams.";
    /// <summary>
    /// Shown with SignOffEmptyLead when the list is empty: the two read as one sentence split for
    /// layout.
    /// </summary>
    public const string SignOffEmptyRest = "The execution team's leader approves, then the Project Controller gives final approval.";
    public const string SignOffAddLabel = "Add team…";
    public const string PerAttributeSignOff = "Each sign-off team also signs off every attribute";

    public const string ApplyToExisting = "Apply to existing activities…";
    public const string ApplyToExistingHint = "Activities made before a change keep their old sign-off teams until you do this.";
    public const string ApplyNowCaption = "Sign-off teams changed";
    public const string ApplyNowQuestion = "Apply to existing activities now?\n\nActivities made before this change keep their old sign-off teams until you do. You can also do it later with \"Apply to existing activities…\" on the Teams tab.";
    public const string Optional = "optional";

    /// An ad-hoc type can be raised by more than one execution team; a routine one has one team, used for every activity.
    public static bool AllowsManyExecutionTeams(bool isAdhoc) => isAdhoc;

    public static string ExecutionHeading(bool isAdhoc) => isAdhoc ? "Execution teams" : "Execution team";

    public static string ExecutionLine(bool isAdhoc) => isAdhoc
        ? "These teams can raise this type and do the work."
        : "New activities go straight to this team.";

    public static string ExecutionEmptyLead(bool isAdhoc) => isAdhoc ? "No team can raise this type." : "No execution team.";
    public static string ExecutionEmptyRest(bool isAdhoc) => isAdhoc
        ? "Only project users (the Project Controller and Project Editors) can."
        : "New activities wait for the Project Controller to allocate them.";

    /// <summary>
    /// An ad-hoc type takes several teams, so it shares the sign-off "Add team…" wording; a routine
    /// type holds one team, so the label switches on whether it is set yet.
    /// </summary>
    public static string ExecutionAddLabel(bool isAdhoc, int count) =>
        AllowsManyExecutionTeams(isAdhoc) ? SignOffAddLabel : (count == 0 ? "Choose team…" : "Change team…");

    public static string ExecutionRemoveTooltip(bool isAdhoc, string teamName) => isAdhoc
        ? $"Remove {teamName} from this type"
        : $"Take {teamName} off this type";

    /// <summary>
    /// True when pressing Save just now changed the sign-off teams, so the choice to apply the change
    /// to the activities already on the list can be offered. <paramref name="justCreated"/> passes a
    /// type just made — nothing exists for it to apply to — so nothing is offered then.
    ///
    /// Pure (no toolkit reference), so it can be tested without starting the app.
    /// </summary>
    public static bool OfferApplyAfterSave(bool justCreated, IEnumerable<string> signOffBefore, IEnumerable<string> signOffAfter)
    {
        if (justCreated) return false;
        // Null lists count as empty and null names as "", so a null and an empty list compare
        // equal and nothing is offered.
        var before = (signOffBefore ?? Enumerable.Empty<string>()).Select(n => n ?? "");
        var after = (signOffAfter ?? Enumerable.Empty<string>()).Select(n => n ?? "");
        // Order matters: the same teams in a new order is a change, because sign-off runs in list
        // order.
        return !before.SequenceEqual(after);
    }

    public static string SignOffRemoveTooltip(string teamName) => $"Remove {teamName} from this type";

    public static string QualificationsLine(IEnumerable<string> names)
    {
        // Blank names are dropped and the rest trimmed, so " , A " lists only "A".
        var list = (names ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).ToList();
        return list.Count == 0 ? "Required qualifications: none" : "Required qualifications: " + string.Join(", ", list);
    }
}
