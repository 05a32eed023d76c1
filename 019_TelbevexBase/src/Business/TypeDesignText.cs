namespace Telbevex.Base.Business;

/// One change on the save sheet. The text backs the item's tooltip, since a cut-off
/// row is exactly when the reason for a change matters.
public sealed record SaveLine(string Text, string Why, SaveChangeKind Kind, bool IsDestructive)
{
    /// <summary>
    /// Derived from kind and the destructive flag, so it cannot disagree with them.
    /// </summary>
    public string Mark => TypeDesignerText.Mark(Kind, IsDestructive);
}

public sealed record SaveSummary(
    IReadOnlyList<SaveLine> Lines, int DestructiveCount, int Values, int Activities, bool Unknown)
{
    /// <summary>
    /// Acknowledgement is asked for only when at least one line deletes data.
    /// </summary>
    public bool NeedsAck => DestructiveCount > 0;
    public string Heading => TypeDesignerText.LossHeading(DestructiveCount, Values, Activities, Unknown);
    public string Ack => TypeDesignerText.AckText(Values, Activities, Unknown);
}

/// The copy on the Design tab, including the save sheet.
///
/// Numeric wording comes from the same phrases as the form's own footer
/// (<see cref="AttributeSetText"/>), so a figure on this sheet always reads the way it
/// reads on the portal and the PDF.
public static class TypeDesignerText
{
    public const string RepeatHintTip =
        "The form shows the section title once, so this label is left out on the Work tab, " +
        "the portal and the PDF. Its attributes still show.";

    public const string ExcludedChip = "Excluded from PDF";
    public const string CommentsChip = "Comments";

    public const string LossNote =
        "A copy of each value goes to the archive, but it no longer shows on the form, the PDF or the Spreadsheet.";

    static string Plural(int n, string one, string many) => AttributeSetText.Plural(n, one, many);
    static string Activities(int n) => Plural(n, "activity", "activities");

    // --- placements -------------------------------------------------------

    /// The caption a repeated placement shows instead of its 'label'. After its source was
    /// removed there is no set to take a name from, so it is called a set.
    public static string PlacementCaption(string? setName, int ordinal, int copies, bool comments)
        => !string.IsNullOrWhiteSpace(setName) ? setName : "Set";

    /// The note shown when a placed label repeats the section title above it and is left out of
    /// the form, the portal and the PDF. Empty when nothing on the placement needs saying.
    public static string? RepeatHint(Telbevex.Base.Objects.DataAtt header, string? sectionTitle)
        => header != null && ViewModels.Data.SectionLayoutRules.CaptionRepeatsSection(header, sectionTitle)
            ? !string.IsNullOrWhiteSpace(header.D)
                ? "Not shown on the form: the label repeats the section title"
                : "Not shown on the form: the set name repeats the section title"
            : null;

    /// <summary>
    /// Only one to three columns get a chip; any other count shows nothing.
    /// </summary>
    public static string ColumnsChip(int columns)
        => columns is >= 1 and <= 3 ? $"Columns: {columns}" : "";

    /// <summary>
    /// The set name is added only when it differs from the label by ordinal comparison, so a case
    /// change still shows it.
    /// </summary>
    static string Which(string label, string setName, int copy)
        => !string.Equals(label, setName, StringComparison.Ordinal)
            ? $"'{label}' ({setName})"
            : $"'{label}'";

    // --- save-sheet lines -------------------------------------------------

    public static string PlacedLine(string label, string setName, int copy, string section)
        => $"Placed {Which(label, setName, copy)} in '{section}'";

    public static string RemovedPlacementLine(string label, string setName, int copy, string section)
        => $"Removed {Which(label, setName, copy)} from '{section}'";

    public static string RenamedPlacementLine(string from, string to) => $"Renamed '{from}' to '{to}'";

    /// <summary>
    /// Off reads "on" the label, on reads "for" it.
    /// </summary>
    public static string CommentsLine(string label, bool on) =>
        on ? $"Comments on for '{label}'" : $"Comments off on '{label}'";

    public static string SetsReorderedLine(string section) =>
        $"Changed the order of the sets in '{section}'";

    public static string RemovedFieldLine(string field, string section) =>
        $"Removed '{field}' from '{section}'";

    public static string RemovedSectionLine(string section) => $"Removed section '{section}'";

    public static string UnlistedLossLine(string? label) =>
        !string.IsNullOrWhiteSpace(label) ? $"Removed '{label}'" : "Removed a field";

    /// What a line's leading mark means. A destructive line is marked as such whatever
    /// kind it is.
    public static string Mark(SaveChangeKind kind, bool destructive) =>
        destructive ? "!" : kind switch { SaveChangeKind.Added => "+", SaveChangeKind.Removed => "−", SaveChangeKind.Moved => "↕", _ => "~" };

    // --- the save sheet ---------------------------------------------------

    public static string LossWhy(int values, int comments, int activities, bool unknown, string? fieldName)
    {
        // An unreadable count outranks any figures, so no number is shown that could be too low.
        if (unknown)
            return "Data typed on site may be deleted. The count could not be read.";
        // Zero or negative totals give no reason text.
        if (values + comments <= 0)
            return "";

        // A field name is used only when values alone are lost, and then it stands in for "typed
        // on site".
        var noun = values > 0 && comments > 0
            ? $"{Plural(values, "value", "values")} and {Plural(comments, "comment", "comments")} typed on site"
            : comments > 0
                ? $"{Plural(comments, "comment", "comments")} typed on site"
                : !string.IsNullOrWhiteSpace(fieldName)
                    ? Plural(values, fieldName + " value", fieldName + " values")
                    : $"{Plural(values, "value", "values")} typed on site";
        return $"{noun} would be deleted, on {Activities(activities)}.";
    }

    public static string LossHeading(int changes, int values, int activities, bool unknown)
    {
        // With no destructive changes the heading is empty, matching NeedsAck being false.
        if (changes <= 0)
            return "";

        var head = changes == 1
            ? "1 change deletes data typed on site"
            : $"{changes:N0} changes delete data typed on site";
        // When any count is unknown the figures are left out and the wording says "may".
        return unknown
            ? changes == 1
                ? "1 change may delete data typed on site. The count could not be read."
                : $"{changes:N0} changes may delete data typed on site. The count could not be read."
            : $"{head}: {Plural(values, "value", "values")} on {Activities(activities)}";
    }

    /// <summary>
    /// The figures are left out when the count could not be read.
    /// </summary>
    public static string AckText(int values, int activities, bool unknown) =>
        unknown
            ? "I understand the captured data will be deleted."
            : $"I understand the captured data will be deleted ({Plural(values, "value", "values")} on {Activities(activities)}).";

    /// <summary>
    /// One change reads "This change"; more read with a count, as "These 1,234 changes".
    /// </summary>
    public static string Intro(int changes) =>
        (changes == 1 ? "This change" : $"These {changes:N0} changes")
        + " will be made to this activity type. Nothing is written until Save.";

    /// Builds the save sheet from the changes and the data each removal would delete.
    ///
    /// A loss is claimed by the first change that lists it, so two lines cannot carry the
    /// same figure. A loss that no change claims still gets a line of its own.
    /// Destructive lines come first. <paramref name="losses"/> is read and not modified.
    public static SaveSummary Summarise(
        IReadOnlyList<SaveChange> changes, IReadOnlyDictionary<int, CapturedLoss> losses)
    {
        SaveLine Line(string text, SaveChangeKind kind, IEnumerable<CapturedLoss> hits)
        {
            // Losses that delete nothing do not make a line destructive and give it no reason
            // text.
            var deletes = hits.Where(l => l.DeletesData).ToList();
            if (deletes.Count == 0)
                return new SaveLine(text, "", kind, false);

            var values = deletes.Sum(l => l.Values);
            var comments = deletes.Sum(l => l.Comments);
            // Activities are counted once each across the losses, so two losses on the same
            // activity count it once.
            var activities = deletes.SelectMany(l => l.ActivityIds).Distinct().Count();
            // The field name is used only when a single loss backs the line, since a shared name
            // could be wrong for several.
            string? field = deletes.Count == 1 ? deletes[0].FieldName : null;
            return new SaveLine(
                text, LossWhy(values, comments, activities, deletes.Any(l => l.Unknown), field), kind, true);
        }

        var ordinary = new List<SaveLine>();
        var used = new HashSet<int>();
        var destructive = new List<SaveLine>();
        var matched = new List<SaveLine>();

        foreach (var change in changes)
        {
            // A key already claimed by an earlier change, or with no entry in losses, is skipped,
            // so each loss counts toward one line only.
            var hits = (change.LossKeys ?? [])
                .Where(k => !used.Contains(k) && losses.ContainsKey(k))
                .Select(k => losses[k])
                .ToList();
            // Claimed before the line is built, so a later change that lists the same key finds
            // nothing.
            foreach (var l in hits)
                used.Add(l.Key);

            var line = Line(change.Text, change.Kind, hits);
            (line.IsDestructive ? destructive : matched).Add(line);
        }

        // Losses no change claimed get a line of their own.
        foreach (var cut in losses.Values
                     .Where(l => l.DeletesData && !used.Contains(l.Key))
                     .OrderBy(l => l.Key))
        {
            // The label is preferred over the field name, and a loss with neither reads as a
            // removed field.
            destructive.Add(Line(UnlistedLossLine(cut.Label ?? cut.FieldName), SaveChangeKind.Removed, [cut]));
            used.Add(cut.Key);
        }

        // Destructive lines, including unclaimed losses, come before the rest, each group in the
        // order it was built.
        ordinary.AddRange(destructive);
        ordinary.AddRange(matched);

        // Totals come only from claimed losses that delete data, so a loss listed twice is counted
        // once. Example: losses of 3 values plus 1 comment and of 2 values give 6.
        var claimed = losses.Values.Where(l => l.DeletesData && used.Contains(l.Key)).ToList();
        return new SaveSummary(
            ordinary,
            destructive.Count,
            claimed.Sum(l => l.Values + l.Comments),
            claimed.SelectMany(l => l.ActivityIds).Distinct().Count(),
            claimed.Any(l => l.Unknown));
    }
}

/// The data typed on site that a removal would delete, and the activities it is on.
public sealed record CapturedLoss(
    int Key, int Values, int Comments, IReadOnlyCollection<int> ActivityIds,
    bool Unknown = false, string? FieldName = null, string? Label = null)
{
    /// <summary>
    /// An unknown count counts as deleting data, even with zero values and comments.
    /// </summary>
    public bool DeletesData => Unknown || Values + Comments > 0;
}
