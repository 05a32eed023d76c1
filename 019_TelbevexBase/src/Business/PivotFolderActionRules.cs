using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;

namespace Telbevex.Base.Business;

/// <summary>Runs a dynamic status action on every eligible activity in a tree folder.</summary>
public static class PivotFolderActionRules
{
    /// <summary>
    /// Most activities a single whole-folder action will touch. Past it the folder is
    /// genuinely big and bulk work belongs off the tree: the spreadsheet already handles
    /// selection there.
    /// </summary>
    public const int MaxActivities = 1000;

    /// <summary>
    /// Not used in the code shown here.
    /// </summary>
    public const int ReadRowLimit = 5000;

    /// <summary>
    /// The roles that may act on a folder from the tree: PC, PCA, PE, TL and TLA. Any other
    /// role is refused.
    /// </summary>
    public static bool RoleMayActOnFolders(TelbevexConstants.TelbevexRoles role)
    {
        return role switch
        {
            TelbevexConstants.TelbevexRoles.PC or TelbevexConstants.TelbevexRoles.PCA or TelbevexConstants.TelbevexRoles.PE
                or TelbevexConstants.TelbevexRoles.TL or TelbevexConstants.TelbevexRoles.TLA => true,
            _ => false
        };
    }

    /// <summary>
    /// Offered on the global folder menu only. Delete and assign-to-me stay off a whole folder.
    /// </summary>
    public static bool IsOfferedOnFolder(DestinationStatus_Base.enContext context)
    {
        // Every other context is offered, including any added later.
        return context != DestinationStatus_Base.enContext.PCDelete
            && context != DestinationStatus_Base.enContext.TMAssignToMe;
    }

    /// <summary>
    /// What walking the folder produced, computed once so the menu, the prompt and the
    /// gate all agree on a number. Each activity is counted once by its id.
    /// </summary>
    public static Summary Evaluate(DestinationStatus_Base verb,
        IEnumerable<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> activities,
        TelbevexConstants.TelbevexRoles role, int? teamAeId, bool teamsMayPullBackApproved = false)
    {
        var eligible = new List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>>();
        var seen = new HashSet<int>();

        foreach (var a in activities ?? Enumerable.Empty<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>>())
        {
            // The first copy of an id wins; later duplicates are neither judged nor counted, so
            // Total counts distinct ids, not rows.
            if (a?.Item1 == null || !seen.Add(a.Item1.id)) continue;

            // A null team list becomes empty so IsValid always receives a list.
            var t = new Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>(a.Item1, a.Item2 ?? new List<Rel_Team_ActivityInstance>());
            // A null verb is refused, not treated as run.
            if (verb != null && verb.IsValid(new List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> { t }, role,
                    teamAeId, teamsMayPullBackApproved))
                eligible.Add(t);
        }

        // Total counts every distinct activity, including those refused, so Skipped is the
        // distinct ones that failed.
        return new Summary(eligible, seen.Count);
    }

    /// <summary>
    /// The row's own total, past the ceiling. The dialog counts instead; this for a caller
    /// that already has the figure. Strictly greater, so exactly MaxActivities still runs.
    /// </summary>
    public static bool IsOverCap(int total) => total > MaxActivities;

    // ----- words shown in front of the admin -----

    /// <summary>The menu row: verb plus a suffix, so it sits beside Pull back on the same menu.</summary>
    public static string MenuCaption(DestinationStatus_Base verb) => verb?.h1 + " all in folder";

    /// <summary>
    /// A blank or whitespace name falls back to "in this folder" instead of "in " with nothing
    /// after it.
    /// </summary>
    public static string Title(DestinationStatus_Base verb, string folderName)
    {
        var name = (folderName ?? "").Trim();
        return verb?.h1 + (name.Length == 0 ? " in this folder" : " in " + name);
    }

    /// <summary>
    /// "Complete 312 activities to Checking?" - the verb and hint are the ones already shown
    /// in the dialog for a single activity, so the two prompts cannot drift apart. The word
    /// first, then the hint, then what is skipped.
    /// </summary>
    public static string Question(DestinationStatus_Base verb, Summary summary)
    {
        var eligible = summary?.Eligible.Count ?? 0;
        // For example, h1 "Complete" and h2 "(to Checking)" with 312 eligible gives "Complete 312
        // activities to Checking?".
        var question = $"{verb?.h1} {Count(eligible)}{Hint(verb?.h2)}?";

        var skipped = summary?.Skipped ?? 0;
        // The singular and plural need different verbs and pronouns, so each gets its own
        // sentence.
        if (skipped == 1)
            question += "\n\n1 other in this folder can't be " + Participle(verb?.h1) + " from its current status and will be left as it is.";
        else if (skipped > 1)
            question += $"\n\n{N(skipped)} others in this folder can't be {Participle(verb?.h1)} from their current status and will be left as they are.";

        return question;
    }

    /// <summary>The no-choice branch: say why nothing happened rather than show an empty prompt.</summary>
    public static string NoneMessage(DestinationStatus_Base verb, int total)
    {
        // Zero or a negative total both read as an empty folder.
        if (total <= 0) return "This folder has no activities.";
        if (total == 1) return "The activity in this folder can't be " + Participle(verb?.h1) + " from its current status.";
        return $"None of the {N(total)} activities in this folder can be {Participle(verb?.h1)} from their current status.";
    }

    public static string OverCapMessage(int total) =>
        $"This folder has {N(total)} activities. A folder action works on up to {N(MaxActivities)} at a time.\n\nOpen a smaller folder, or pick the activities in a spreadsheet.";

    public static string JobSubmittedText(int count) =>
        "Saving " + Count(count) + " in the background. The Working pill on the toolbar shows how far it has got.";

    // ----- rendering helpers -----

    /// <summary>The verb as a past participle for the prompts; an unknown verb reads "changed".</summary>
    public static string Participle(string verb)
    {
        // Trimmed and lower-cased, so "Approve " still matches; the verb must be a bare word to
        // match.
        return (verb ?? "").Trim().ToLowerInvariant() switch
        {
            "assign" => "assigned",
            "save" => "saved",
            "flag" => "flagged",
            "reject" => "rejected",
            "submit" => "submitted",
            "approve" => "approved",
            "escalate" => "escalated",
            "delete" => "deleted",
            _ => "changed"
        };
    }

    /// <summary>
    /// Surrounding parentheses dropped; text opening with "to", "for" or "back" follows the
    /// count as it is, any other text goes in parentheses.
    /// </summary>
    private static string Hint(string h2)
    {
        var s = (h2 ?? "").Trim();
        if (s.Length == 0) return "";
        // "(to Checking)" becomes "to Checking"; "()" leaves nothing and adds no hint.
        if (s.StartsWith('(') && s.EndsWith(')')) s = s[1..^1].Trim();
        if (s.Length == 0) return "";
        // Ordinal and case-sensitive, so "To Checking" goes in parentheses.
        if (s.StartsWith("to ", StringComparison.Ordinal) || s.StartsWith("for ", StringComparison.Ordinal)
            || s.StartsWith("back ", StringComparison.Ordinal))
            return " " + s;
        return " (" + s + ")";
    }

    /// <summary>
    /// Invariant grouping keeps "1,000" the same whatever the user's culture.
    /// </summary>
    private static string N(int n) => n.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);

    private static string Count(int n) => n == 1 ? "1 activity" : N(n) + " activities";

    public sealed class Summary
    {
        public Summary(List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> eligible, int total)
        {
            Eligible = eligible;
            Total = total;
        }

        public List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> Eligible { get; }
        public int Total { get; }
        /// <summary>
        /// Never negative while Eligible is drawn from the counted activities, as Evaluate does.
        /// </summary>
        public int Skipped => Total - Eligible.Count;
    }
}
