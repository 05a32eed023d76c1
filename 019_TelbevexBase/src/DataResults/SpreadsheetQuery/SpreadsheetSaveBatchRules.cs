namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// Which change-set rows land together when a save is sent in pieces.
///
/// <para>Batching changes what a failed save has to say: most batches can succeed and one
/// can fail, so a partial failure lists what did land and what did not.</para>
///
/// <para>Kept off the widget so it is unit-testable: these rules are about what the user
/// is told.</para>
/// </summary>
public static class SpreadsheetSaveBatchRules
{
    /// <summary>Rows per request.</summary>
    public const int BatchSize = 50;

    /// <summary>How many failed names the summary lists before going "and N more".</summary>
    public const int MaxNamesListed = 20;

    /// <summary>Whether a save takes more than one request.</summary>
    public static bool NeedsBatches(int count) => count > BatchSize;

    /// <summary>
    /// The rows split into request-sized pieces, in order.
    /// </summary>
    public static List<List<T>> Split<T>(IReadOnlyList<T> items, int size = BatchSize)
    {
        var batches = new List<List<T>>();
        if (items == null || items.Count == 0) return batches;
        // A size below 1 is treated as 1 so the loop always advances.
        if (size < 1) size = 1;

        for (int start = 0; start < items.Count; start += size)
        {
            var batch = new List<T>(Math.Min(size, items.Count - start));
            for (int i = start; i < items.Count && i < start + size; i++) batch.Add(items[i]);
            batches.Add(batch);
        }
        return batches;
    }

    /// <summary>The toolbar line while a save is sending: <c>"Saving 12 of 47 activities..."</c></summary>
    public static string ProgressText(int upTo, int total)
        => "Saving " + upTo + " of " + total + (total == 1 ? " activity" : " activities") + "...";

    /// <summary>
    /// The message for a batched save that failed part way.
    ///
    /// <paramref name="saved"/> / <paramref name="total"/> is how far it got within this save.
    /// </summary>
    public static string PartialFailureMessage(
        int saved, int total, IReadOnlyList<string> notSavedNames, string detail)
    {
        var names = notSavedNames ?? Array.Empty<string>();
        var listed = string.Join(", ", names.Take(MaxNamesListed));
        // For example, 23 names list the first 20 and end with " ... and 3 more".
        if (names.Count > MaxNamesListed) listed += " ... and " + (names.Count - MaxNamesListed) + " more";

        var unit = total == 1 ? "activity" : "activities";
        var what = "Saved " + saved + " of " + total + " " + unit + ".";
        // The names sentence is left out when no names are given, though the saved count still
        // shows.
        if (names.Count > 0) what += " These were not saved: " + listed;
        if (!string.IsNullOrWhiteSpace(detail))
            what += Environment.NewLine + detail.Trim();

        return what;
    }

    /// <summary>
    /// What to show of the messages returned for a failed request: the first one starting
    /// with "Error", or else the last one, cut to its first line.
    /// </summary>
    public static string ErrorDetail(IReadOnlyList<string> msgs)
    {
        // No messages at all still yields a generic reason rather than an empty one.
        if (msgs == null || msgs.Count <= 0) return "The server rejected the change.";

        // A message starting with "Error", in any case, is preferred; otherwise the last message
        // is used.
        var first = msgs.FirstOrDefault(m => m != null && m.StartsWith("Error", StringComparison.OrdinalIgnoreCase))
                    ?? msgs[msgs.Count - 1] ?? "";

        // One message per line.
        int cut = first.IndexOfAny(new[] { '\r', '\n' });
        // A message that starts with a line break is kept whole, since the cut is only taken when
        // it leaves text.
        if (cut > 0) first = first.Substring(0, cut);

        first = WithoutRouteLabel(first);
        // If stripping leaves nothing, the generic reason is shown instead.
        return first.Length > 0 ? first : "The server rejected the change.";
    }

    /// <summary>
    /// Strips the route the server prefixes its own failure text with, and the wrapping
    /// that follows it, leaving the server's own reason.
    /// </summary>
    public static string WithoutRouteLabel(string message)
    {
        var text = (message ?? "").Trim();

        foreach (var label in RouteLabels)
        {
            // At most one route label and one tail are stripped, in the order listed; matching is
            // case-sensitive.
            if (!text.StartsWith(label, StringComparison.Ordinal)) continue;

            text = text.Substring(label.Length);
            foreach (var tail in RouteLabelTails)
            {
                if (!text.StartsWith(tail, StringComparison.Ordinal)) continue;
                text = text.Substring(tail.Length);
                break;
            }
            break;
        }

        return text.Trim();
    }

    private static readonly string[] RouteLabels =
        { "ChangeSet/Receive: ", "ChangeSet/Submit: " };

    private static readonly string[] RouteLabelTails =
        { "ApplyChangeSet failed — ", "denied — " };
}
