namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// Decides whether opening a query as a spreadsheet needs the user's say-so first.
///
/// Taken from the count of activities each chosen scope already reports for itself,
/// so that nothing is loaded, or counted again, to decide whether someone is about
/// to wait for it.
/// </summary>
public static class SpreadsheetLoadWarningRules
{
    /// <summary>
    /// More activities than this asks first.
    /// </summary>
    public const int Threshold = 10000;

    /// <summary>Short, because a Warning box shows it in its title bar - where a
    /// long one runs away beneath the icon. What it is asking about is in its text.</summary>
    public const string Caption = "Open a large spreadsheet?";

    /// <summary>Greater than rather than at-least: ten thousand is the survey that
    /// opens without a word, the one past it is the one that does not.</summary>
    public static bool NeedsWarning(int? activities) =>
        activities.HasValue && activities.Value > Threshold;

    /// <summary>
    /// The text of the prompt, or null where nothing is large and none is owed.
    ///
    /// The count is taken from every scope separately, and each scope that is large
    /// is listed with its own count.
    /// </summary>
    public static string? Message(IReadOnlyList<(string Scope, int Activities)> scopes)
    {
        // A null list is treated as empty, so the result is null rather than an exception; scopes
        // with no count never ask.
        List<(string Scope, int Activities)> asked = (scopes ?? Array.Empty<(string, int)>())
            .Where(s => NeedsWarning(s.Activities))
            .ToList();
        // Null, not an empty string, is the signal that no prompt is owed.
        if (asked.Count == 0) return null;

        // The threshold is formatted the same way as the counts, so 10000 reads "10,000" in any
        // culture.
        string ask = "A spreadsheet of more than " + N(Threshold)
            + " activities can take several minutes to open. Open it anyway?";

        // One scope is the case the prompt was written for, and stays worded as such.
        if (asked.Count == 1)
        {
            // For example, scope "North" with 12500 gives: “North” has 12,500 activities. A
            // spreadsheet of more than 10,000 activities...
            return $"{Name(asked[0].Scope)} has {N(asked[0].Activities)} activities. {ask}";
        }

        // Several, none named out of all: they might be any of the ones listed.
        string counts = string.Join(Environment.NewLine,
            asked.Select(s => Name(s.Scope) + ": " + N(s.Activities) + " activities"));
        // A blank line separates the list of counts from the question.
        return $"These scopes are large:{Environment.NewLine}{counts}{Environment.NewLine}{Environment.NewLine}{ask}";
    }

    /// <summary>
    /// A blank or null scope name still reads as a sentence; named scopes are trimmed and quoted.
    /// </summary>
    private static string Name(string? scope) =>
        string.IsNullOrWhiteSpace(scope) ? "This scope" : $"“{scope!.Trim()}”";

    /// <summary>
    /// Invariant culture keeps the group separator a comma whatever the machine's locale.
    /// </summary>
    private static string N(int n) => n.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
}
