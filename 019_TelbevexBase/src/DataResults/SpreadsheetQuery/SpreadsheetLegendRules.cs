namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>The legend rows under one band heading; <see cref="Continued"/> where the
/// group carries on from the page before.</summary>
public sealed record LegendGroup(string? Label, IReadOnlyList<LegendRow> Rows)
{
    public bool Continued { get; init; }
}

/// <summary>The groups printed on one legend page.</summary>
public sealed record LegendPage(IReadOnlyList<LegendGroup> Groups);

/// <summary>
/// Which attributes the legend lists, what it says of each, and how its rows are
/// spread over pages.
/// </summary>
public static class SpreadsheetLegendRules
{
    public const string DefaultHeading = "Attribute legend";

    /// <summary>Lines of text one row slot holds.</summary>
    public const int LinesPerSlot = 2;

    public static string Heading(string? title1) =>
        string.IsNullOrWhiteSpace(title1) ? DefaultHeading : title1.Trim();

    /// <summary>Only data attributes have a description to set out.</summary>
    public static bool IsListed(QueryAttributeBase column) => column is QueryAttributeDataAtt;

    /// <summary>The long description, or empty where it only repeats the name.</summary>
    public static string DescriptionFor(string? name, string? longDescription)
    {
        string description = (longDescription ?? "").Trim();
        if (description.Length == 0) return "";
        return string.Equals((name ?? "").Trim(), description, StringComparison.OrdinalIgnoreCase)
            ? ""
            : description;
    }

    /// <summary>
    /// One group per run of listed columns under the same band, each row named by the
    /// sheet's header where it has one and by the attribute otherwise.
    /// </summary>
    public static List<LegendGroup> Build(
        IReadOnlyList<QueryAttributeBase>? columns,
        IReadOnlyList<string?>? headers,
        Func<QueryAttributeDataAtt, string?> longDescription)
    {
        var groups = new List<LegendGroup>();
        if (columns is null || columns.Count == 0) return groups;

        var bands = SpreadsheetPlacementRules.Bands(columns);
        List<LegendRow>? rows = null;
        int bandStart = int.MinValue;

        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i] is not QueryAttributeDataAtt attribute) continue;

            // A column outside every band gets start -1, so consecutive unbanded columns share one
            // unlabelled group.
            SheetBand? band = bands.FirstOrDefault(b => i >= b.Start && i < b.Start + b.Span);
            int start = band?.Start ?? -1;
            // A new group starts whenever the band changes, so a band that recurs after another
            // band gives a second, separate group.
            if (rows is null || start != bandStart)
            {
                rows = new List<LegendRow>();
                // A blank band label is stored as null, which Paginate reads as a group with no
                // heading slot.
                groups.Add(new LegendGroup(band is null ? null : NullIfBlank(band.Label), rows));
                bandStart = start;
            }

            string? header = headers is not null && i < headers.Count ? headers[i] : null;
            // A row falls back to the attribute's D only when the sheet has no usable header at
            // that index.
            string name = string.IsNullOrWhiteSpace(header) ? (attribute.D ?? "").Trim() : header.Trim();
            // The column index is kept so a row can be traced back to its sheet column after
            // skipped columns.
            rows.Add(new LegendRow(i, name, DescriptionFor(name, longDescription(attribute))));
        }
        return groups;
    }

    private static string? NullIfBlank(string? s) =>
        string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Whole rows that fit beneath the heading, never fewer than one.</summary>
    public static int RowsPerPage(double contentHeightDip, double headingHeightDip, double rowHeightDip)
    {
        // A zero or negative row height would divide by zero or flip the sign, so one row per page
        // is returned instead.
        if (rowHeightDip <= 0) return 1;
        // The tiny epsilon keeps an exact fit, for example (500 - 100) / 40 = 10, from flooring to
        // 9 through rounding error.
        return Math.Max(1, (int)Math.Floor((contentHeightDip - headingHeightDip) / rowHeightDip + 1e-9));
    }

    /// <summary>Lines a description wraps to, each of its own lines taking at least one.</summary>
    public static int DescriptionLines(string? description, int charsPerLine)
    {
        if (string.IsNullOrEmpty(description)) return 0;

        int perLine = Math.Max(1, charsPerLine);
        int lines = 0;
        // Windows line endings are normalised first, so "\r\n" does not count as two breaks.
        foreach (string line in description.Replace("\r\n", "\n").Split('\n'))
        {
            // An empty line, such as a blank line between paragraphs, still takes one line.
            lines += Math.Max(1, (int)Math.Ceiling((double)line.Length / perLine));
        }
        return lines;
    }

    /// <summary>Row slots a legend row takes: its name line and its description's lines.</summary>
    public static int Slots(LegendRow row, int charsPerLine) =>
        Math.Max(1, (int)Math.Ceiling((1 + DescriptionLines(row.Description, charsPerLine)) / (double)LinesPerSlot));

    /// <summary>
    /// Spreads the groups over pages of <paramref name="rowsPerPage"/> slots. A labelled
    /// group's heading takes a slot on every page it appears on, and a group split by a
    /// page break is marked as continued on the next.
    /// </summary>
    public static List<LegendPage> Paginate(
        IReadOnlyList<LegendGroup>? groups,
        int rowsPerPage,
        Func<LegendRow, int>? slotsOf = null)
    {
        // With no measure given, every row takes one slot.
        slotsOf ??= _ => 1;
        int capacity = Math.Max(1, rowsPerPage);
        var pages = new List<LegendPage>();
        var pageGroups = new List<LegendGroup>();
        int used = 0;

        void NewPage()
        {
            if (pageGroups.Count > 0) pages.Add(new LegendPage(pageGroups));
            pageGroups = new List<LegendGroup>();
            used = 0;
        }

        foreach (LegendGroup group in groups ?? Array.Empty<LegendGroup>())
        {
            int headingSlots = group.Label is not null ? 1 : 0;
            List<LegendRow>? current = null;
            bool continued = false;

            foreach (LegendRow row in group.Rows)
            {
                // A row is never counted as taking fewer than one slot, whatever slotsOf returns.
                int slots = Math.Max(1, slotsOf(row));
                int needed = slots + (current is null ? headingSlots : 0);
                // The check only breaks a page that already holds something, so a row too tall for
                // any page still goes on its own page instead of looping.
                if (used > 0 && used + needed > capacity)
                {
                    // Continued is set only when part of this group already went on the earlier
                    // page; a group that starts on a fresh page is not marked.
                    if (current is not null) continued = true;
                    NewPage();
                    current = null;
                }
                if (current is null)
                {
                    current = new List<LegendRow>();
                    // Each page gets its own LegendGroup with the same label, so a heading is
                    // repeated on every page the group reaches.
                    pageGroups.Add(new LegendGroup(group.Label, current) { Continued = continued });
                    used += headingSlots;
                }
                current.Add(row);
                used += slots;
            }
        }
        // This flushes the last page; an empty input yields no pages at all.
        NewPage();
        return pages;
    }
}
