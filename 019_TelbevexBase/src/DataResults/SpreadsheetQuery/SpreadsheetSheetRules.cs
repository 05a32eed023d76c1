using System.Globalization;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// Behaviour rules for the spreadsheet window, extracted from the control so the tests
/// prove what the window does rather than re-typing the constants.
/// </summary>
public static class SpreadsheetSheetRules
{
    /// <summary>
    /// How many activities the window reports on at once.
    /// </summary>
    public const int MaxPickedActivities = 2000;

    /// <summary>Shown in the window's toolbar so the limit is there before anyone picks 5,000.</summary>
    public static string MaxPickedCaption
        => "(max " + N(MaxPickedActivities) + ")";

    /// <summary>
    /// What to tell someone who has picked more activities than the window will report on,
    /// or <c>null</c> when the pick is within the limit.
    /// </summary>
    public static string TooManyPickedMessage(int picked)
        => picked <= MaxPickedActivities
            ? null
            : N(picked) + " activities are selected. "
              + "A new spreadsheet opens up to "
              + N(MaxPickedActivities)
              + " at a time. Select fewer and try again.";

    /// <summary>
    /// Whether the picker starts folded away: always with a report format, otherwise
    /// unless the pick is the whole tree of a pivot tree scope.
    /// </summary>
    /// <param name="hasReportFormat">True when the window was handed a report format.</param>
    /// <param name="isPivotTreeScope">True when the pick is scoped by the pivot tree.</param>
    /// <param name="isWholeTree">True when the whole tree is picked.</param>
    public static bool PickerStartsCollapsed(bool hasReportFormat, bool isPivotTreeScope, bool isWholeTree)
        => hasReportFormat || !(isPivotTreeScope && isWholeTree);

    /// <summary>
    /// Not referenced in this file.
    /// </summary>
    public const double ReadOnlyCellMaxHeight = 120;

    /// <summary>The zoom steps, which are the buttons that set them.</summary>
    public static readonly IReadOnlyList<int> ZoomSteps = new[] { 70, 80, 90, 100, 110, 125, 150 };

    public const int DefaultZoomPercent = 100;

    /// <summary>
    /// Whether a mouse wheel over a grid should move the grid rather than the page.
    ///
    /// The check is the DIRECTION of the wheel: scrolling up moves what is above, so the
    /// grid owns the wheel only while there is something above it to reach, and symmetrically
    /// while something remains below. Where the grid has nothing to scroll TO, it declines,
    /// and the page-level container scrolls instead.
    /// </summary>
    public static bool WheelScrollsCell(int delta, double offset, double viewport, double extent)
    {
        if (delta == 0) return false;
        // The half-pixel margins absorb rounding in the scroll measurements.
        if (extent - viewport <= 0.5) return false;   // nothing to scroll

        // A positive delta scrolls up and needs room above; a negative one needs room below.
        return delta > 0 ? offset > 0.5
                         : offset + viewport < extent - 0.5;
    }

    /// <summary>
    /// <paramref name="percent"/> limited to the zoom steps' range, and
    /// <see cref="DefaultZoomPercent"/> when it is unset (0 or less).
    /// </summary>
    public static int ClampZoom(int percent)
        => percent <= 0 ? DefaultZoomPercent
                        : Math.Clamp(percent, ZoomSteps[0], ZoomSteps[^1]);

    /// <summary>
    /// The zoom a mouse wheel turn takes, from <paramref name="currentPercent"/>.
    ///
    /// A spreadsheet changes zoom in discrete steps, so the wheel snaps to the next step
    /// rather than adding a fixed number of percent.
    /// </summary>
    public static int StepZoom(int currentPercent, int wheelDelta)
    {
        int current = ClampZoom(currentPercent);

        // At the top step the wheel stays at 150; at the bottom it stays at 70.
        if (wheelDelta > 0) return ZoomSteps.FirstOrDefault(s => s > current, ZoomSteps[^1]);
        // A value between steps snaps to the nearest step in the wheel's direction, for example 95
        // goes to 110 up or 90 down.
        if (wheelDelta < 0) return ZoomSteps.LastOrDefault(s => s < current, ZoomSteps[0]);

        return current;
    }

    /// <summary>
    /// A formatted note collapsed to one line.
    ///
    /// The first non-blank line is shown, with an ellipsis when anything non-blank follows it.
    /// </summary>
    public static string SingleLineText(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";

        var lines = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        // Leading blank lines are skipped; text that is all whitespace collapses to empty.
        int first = Array.FindIndex(lines, l => l.Trim().Length > 0);
        if (first < 0) return "";

        bool more = lines.Skip(first + 1).Any(l => l.Trim().Length > 0);
        var shown = lines[first].TrimEnd();
        return more ? shown + " …" : shown;
    }

    /// <summary>Report-format token marking a column that should render on one line only.</summary>
    public const string SingleLineReportField = "single-line";

    /// <summary>
    /// Adds the single-line token to a format entry. No-op when not requested or when the
    /// entry is null.
    /// </summary>
    public static string WithSingleLineField(string entry, bool singleLine)
        => singleLine && entry != null ? entry + TelbevexConstants.Delim1 + SingleLineReportField : entry;

    /// <summary>True if a format entry carries the single-line token as its last field.</summary>
    public static bool HasSingleLineField(string entry)
    {
        if (string.IsNullOrEmpty(entry)) return false;
        // Only the last field counts, so the token elsewhere in the entry is not matched.
        var f = entry.Split(TelbevexConstants.Delim1);
        return f.Length > 1 && f[^1] == SingleLineReportField;
    }

    /// <summary>
    /// The window title for a sheet: the tab caption, plus where it looks.
    /// <paramref name="where"/> is left out for the whole project, since it would repeat itself.
    /// </summary>
    public static string SheetName(string tabCaption, string where)
    {
        var name = "Sheet " + tabCaption;
        // The comparison is exact after trimming, so other casing or wording is still appended.
        return string.IsNullOrWhiteSpace(where) || where.Trim() == "the whole project"
            ? name
            : name + " (" + where.Trim() + ")";
    }

    /// <summary>
    /// The confirmation shown before every open spreadsheet is closed.
    ///
    /// Stated for how many sheets will go and which of them hold edits that are not saved.
    /// </summary>
    public static string CloseAllPrompt(int sheetCount, IReadOnlyList<string> unsavedSheets)
    {
        var head = sheetCount == 1 ? "Close the open spreadsheet?" : "Close all " + sheetCount + " spreadsheets?";

        // A null list is treated as no unsaved sheets.
        if (unsavedSheets == null || unsavedSheets.Count == 0)
            return head + (sheetCount == 1 ? "\n\nIt has no unsaved edits." : "\n\nNone of them has unsaved edits.");

        var warn = unsavedSheets.Count == 1
            ? "This sheet has edits you have not saved. Closing loses them:"
            : "These " + unsavedSheets.Count + " sheets have edits you have not saved. Closing loses them:";

        return head + "\n\n" + warn + "\n" + string.Join("\n", unsavedSheets.Select(s => "• " + s));
    }

    /// <summary>
    /// The confirmation shown before ONE spreadsheet with unsaved edits is closed.
    /// </summary>
    public static string CloseOnePrompt(string sheetName)
        => "Close " + sheetName + "?\n\nIt has edits you have not saved. Closing loses them.";

    /// <summary>
    /// Invariant culture keeps the separators fixed, for example 2000 shows as "2,000".
    /// </summary>
    static string N(int n) => n.ToString("N0", CultureInfo.InvariantCulture);
}
