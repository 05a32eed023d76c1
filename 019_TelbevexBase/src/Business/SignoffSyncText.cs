using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telbevex.Base.Business;

/// <summary>
/// The wording shown by the window that applies a type's sign-off order to existing activities.
/// It is kept here so a test can check it exactly.
/// </summary>
public static class SignoffSyncText
{
    /// <summary>Title bar of the window.</summary>
    public const string WindowTitle = "Apply sign-off teams to existing activities";

    /// <summary>The one button.</summary>
    public const string ApplyLabel = "Apply";

    /// <summary>Title of the confirmation alert.</summary>
    public const string ConfirmCaption = "Are you sure?";

    /// <summary>The list states what changes; these say what each change is.</summary>
    public const string Reorders        = "Puts the sign-off teams in the type's order.";
    /// <summary>
    /// This and the next constant match the counts Summary reports as going back to the sign-off
    /// teams and moving on to the Project Controller.
    /// </summary>
    public const string BackToSignOff   = "Goes back from the Project Controller to the sign-off teams.";
    public const string OnToProjectControl = "No sign-off team is left to act, so it moves to the Project Controller for final approval.";
    public const string NoChange        = "Already matches; nothing changes.";

    /// <summary>
    /// The paragraph at the top of the window. It explains why changing a type reaches down into
    /// existing activities.
    /// </summary>
    public static string Explanation(IEnumerable<string> signOffTeamsInOrder)
    {
        // Blank names are dropped and the rest trimmed, so a type whose teams are all blank reads
        // as having no sign-off teams.
        var now = Clean(signOffTeamsInOrder).ToList();
        var ending = now.Count == 0
            ? "This type has no sign-off teams now, so existing activities lose theirs."
            : $"This type's sign-off teams are now {JoinNames(now)}, in that order.";

        // The ending sentence sits between the fixed sentences, so an empty list changes only that
        // one sentence and the rest stays the same.
        return
            $"Activities made before you changed this type keep their old sign-off teams. " +
            $"{ending} Apply brings every existing activity of this type into line: teams are added, " +
            $"taken off or put in order, and the activity moves to whoever must act next. Activities " +
            $"the Project Controller has already approved stay approved. Nothing changes until you " +
            $"click Apply.";
    }

    /// <summary>Describes the size of a result in words.</summary>
    public static string Summary(int checkedCount, int changingCount, int backToSignOff, int onToProjectControl) =>
        checkedCount == 0
            ? "No existing activities of this type need a change."
            : changingCount == 0
                ? $"{Activities(checkedCount)} checked. All of them already match; nothing will change."
                : string.Join(" ", new[] {
                    $"{Activities(changingCount)} of {Count(checkedCount)} will change.",
                    backToSignOff > 0 ? $"{Activities(backToSignOff)} will go back to the sign-off teams." : null,
                    onToProjectControl > 0 ? $"{Activities(onToProjectControl)} will move on to the Project Controller." : null }
                    .Where(s => s != null));

    /// <summary>Asks the person to confirm, because the change cannot be undone from here.</summary>
    public static string ConfirmMessage(int changingCount) =>
        $"Change the sign-off teams on {Activities(changingCount)}?\n\n" +
        $"Each one records the change in its history. You cannot undo this from here.";

    /// <summary>What one activity gets, given by team name.</summary>
    public static string Adds(IEnumerable<string> teams) =>
        $"Adds {JoinNames(Clean(teams))} as {Plural(teams, "a sign-off team", "sign-off teams")}.";

    /// <summary>
    /// Plural counts the cleaned list, so ["A", " "] reads "its" and not "their".
    /// </summary>
    public static string Removes(IEnumerable<string> teams) =>
        $"Takes {JoinNames(Clean(teams))} off; {Plural(teams, "its", "their")} sign-off is no longer needed.";

    /// <summary>The Project Controller has already approved the activity, so the teams are marked as not needed.</summary>
    public static string Bypassed(IEnumerable<string> teams) =>
        $"Marks {JoinNames(Clean(teams))} as not needed: the Project Controller has already approved it.";

    /// <summary>The teams that now have to sign the activity off.</summary>
    public static string NowNeedsToSignOff(IEnumerable<string> teams) =>
        $"{JoinNames(Clean(teams))} now {Plural(teams, "needs", "need")} to sign it off.";

    /// <summary>
    /// With one team this reads "the team before it", with several "the teams before them".
    /// </summary>
    public static string SignsOffLater(IEnumerable<string> teams) =>
        $"{JoinNames(Clean(teams))} will sign off after the {Plural(teams, "team", "teams")} before {Plural(teams, "it", "them")}.";

    /// <summary>A team's name, or its number when it has no name.</summary>
    public static string TeamName(string? name, int teamId) =>
        !string.IsNullOrWhiteSpace(name) ? name.Trim() : $"Team {teamId}";

    /// <summary>
    /// A null list is treated as empty, so every public method taking names accepts null and yields
    /// empty names.
    /// </summary>
    static List<string> Clean(IEnumerable<string> names) =>
        (names ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).ToList();

    /// <summary>
    /// Exactly one cleaned name picks the singular; zero names pick the plural form.
    /// </summary>
    static string Plural(IEnumerable<string> names, string one, string many) =>
        Clean(names).Count == 1 ? one : many;

    // Grouped, so "1,234 activities" reads as the number it is.
    static string Count(int n) => n.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>
    /// One reads "1 activity"; 1234 reads "1,234 activities" through the invariant grouping.
    /// </summary>
    static string Activities(int n) => n == 1 ? "1 activity" : $"{Count(n)} activities";

    /// <summary>
    /// Oxford-comma-free join: ["A","B","C"] gives "A, B and C"; an empty list gives an empty
    /// string, which callers embed as is.
    /// </summary>
    public static string JoinNames(IReadOnlyList<string> names) =>
        names.Count switch
        {
            0    => "",
            1    => names[0],
            _    => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1]
        };
}
