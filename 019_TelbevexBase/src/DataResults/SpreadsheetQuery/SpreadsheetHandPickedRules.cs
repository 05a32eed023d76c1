namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>Reading back the activities the user picked, and saying, against the result, which of them
/// are no longer there.</summary>
public static class SpreadsheetHandPickedRules
{
    /// <summary>Reads back the picked activities — comma-joined row ids — keeping each positive id once,
    /// in the order given.</summary>
    /// <param name="param1">The picked activities, comma-joined.</param>
    public static List<int> ParsePickedIds(string param1)
    {
        var ids = new List<int>();
        if (string.IsNullOrWhiteSpace(param1))
            return ids;
        foreach (var part in param1.Split(','))
        {
            // Zero, negative and unparsable parts are skipped, and a repeated id keeps only its
            // first place; for example "4, 2,4,x,-1" gives [4, 2].
            if (int.TryParse(part.Trim(), out int id) && id > 0 && !ids.Contains(id))
                ids.Add(id);
        }
        return ids;
    }

    /// <summary>The banner that says some of the picked activities are no longer there. Null when all of
    /// them were found, or when nothing was picked at all.</summary>
    /// <param name="pickedIds">The picks' row ids, in order.</param>
    /// <param name="foundIds">The row ids that came back from the database.</param>
    public static string? MissingPickedMessage(IReadOnlyCollection<int> pickedIds, IEnumerable<int> foundIds)
    {
        if (pickedIds is not { Count: > 0 })
            return null;
        // A null list of found ids is treated as none found, so every pick counts as missing.
        var found = new HashSet<int>(foundIds ?? Enumerable.Empty<int>());
        return MissingPickedMessage(pickedIds.Count, pickedIds.Count(id => !found.Contains(id)));
    }

    /// <summary>The banner by count: how many were picked, how many are missing. Null when none are
    /// missing; a missing count above the picked count is taken as all of them.</summary>
    /// <param name="picked">The number picked.</param>
    /// <param name="missing">The number among them no longer on the database.</param>
    public static string? MissingPickedMessage(int picked, int missing)
    {
        if (picked <= 0 || missing <= 0)
            return null;
        // Clamping keeps the banner from ever reporting more missing than picked.
        if (missing > picked)
            missing = picked;
        // A single pick has only the one sentence; a missing count of 0 returned null earlier.
        if (picked == 1)
            return missing == 1
                ? "The activity you picked no longer exists."
                : null;
        // For example, 5 picked with 2 missing gives "2 of the 5 activities you picked no longer
        // exist."
        return missing == picked
            ? $"None of the {picked} activities you picked exist any more."
            : missing == 1
                ? $"1 of the {picked} activities you picked no longer exists."
                : $"{missing} of the {picked} activities you picked no longer exist.";
    }

    /// <summary>The caption above the spreadsheet table: how many activity rows it holds.</summary>
    /// <param name="rows">The row count.</param>
    public static string CountCaption(int rows)
        => rows == 1 ? "1 activity" : $"{rows} activities";
}
