using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Exporting;

/// <summary>
/// Which kind of row a <see cref="BreakdownRow"/> is: a folder, one of its children, or
/// the shared grand-total line.
/// </summary>
public enum BreakdownRowKind
{
    /// <summary>A folder summary row.</summary>
    Folder,

    /// <summary>A child entity row nested under a folder.</summary>
    Child,

    /// <summary>The grand-total row at the foot of the table.</summary>
    Total,
}

/// <summary>
/// A folder for the format-agnostic breakdown computation: a display name, its direct
/// count per state (aligned to the state list) and its children.
/// </summary>
/// <param name="Name">The folder's label.</param>
/// <param name="Counts">Direct entity count per state, in state-list order.</param>
/// <param name="Children">Child rows, each with their own per-state counts.</param>
public sealed record BreakdownFolder(string Name, IReadOnlyList<int> Counts, IReadOnlyList<BreakdownChild> Children);

/// <summary>
/// One child row beneath a breakdown folder.
/// </summary>
/// <param name="Name">The child's label.</param>
/// <param name="Counts">Entity count per state, in state-list order.</param>
public sealed record BreakdownChild(string Name, IReadOnlyList<int> Counts);

/// <summary>
/// One row of a computed progress breakdown: its label, total and per-state counts.
/// </summary>
/// <param name="Kind">Whether this is a folder, a child, or the grand total.</param>
/// <param name="Label">
/// The folder name, child name, or <c>"Total"</c> for the grand-total row; <c>""</c> when
/// the source name was blank.
/// </param>
/// <param name="Total">The row total: the sum of its state counts.</param>
/// <param name="Counts">Entity count per visible state, in the same order as the table's header columns.</param>
public sealed record BreakdownRow(BreakdownRowKind Kind, string Label, int Total, IReadOnlyList<int> Counts);

/// <summary>
/// The format-agnostic computed shape of a progress breakdown: a header row plus the data
/// rows. The where/how-much of the breakdown sheet, with no formatting applied.
/// </summary>
/// <param name="Header">
/// The header row in display order: a <c>"Folder"</c> label, <c>"Total"</c>, then one entry
/// per visible state.
/// </param>
/// <param name="Rows">Folder rows, their child rows, then the grand-total row.</param>
public sealed record BreakdownTable(IReadOnlyList<string> Header, IReadOnlyList<BreakdownRow> Rows);

/// <summary>
/// Pure layout rules for the styled Excel exports (progress breakdown, activity list): the
/// header/title layout, column-width clamping, the breakdown computation, and the date
/// format.
/// </summary>
public static class ExcelLayoutRules
{
    /// <summary>
    /// The widest a column is ever autofitted, so a very long name doesn't blow out a job.
    /// </summary>
    public const double MaxColumnWidth = 60D;

    /// <summary>
    /// The narrowest a column is ever autofitted, so short values keep breathing room.
    /// </summary>
    public const double MinColumnWidth = 8D;

    /// <summary>
    /// The date format used for the breakdown's "Generated" line, e.g. <c>27 May 2026 09:05</c>.
    /// </summary>
    public const string GeneratedFormat = "d MMM yyyy HH:mm";

    /// <summary>The placeholder cell value when a project, pivot tree or scope can't be resolved.</summary>
    public const string NoValue = "(none)";

    /// <summary>
    /// The 1-based row the column headings sit on in the content layout — always right
    /// under the static <see cref="TitleLines"/> block, so the freeze pane can be a constant.
    /// </summary>
    public const int HeaderRowUnderTitle = 7;

    /// <summary>
    /// Clamps a measured column width (in character widths) to the supported range.
    /// <c>NaN</c> behaves like a zero-length column (the minimum width).
    /// </summary>
    /// <param name="width">The raw width the autofit exporter would use.</param>
    /// <returns><paramref name="width"/> clamped to between <see cref="MinColumnWidth"/> and <see cref="MaxColumnWidth"/> inclusive.</returns>
    public static double ClampColumnWidth(double width)
    {
        // Math.Clamp passes NaN through unchanged, so NaN is mapped to the minimum explicitly.
        // Infinities clamp to the range ends.
        return double.IsNaN(width) ? MinColumnWidth : Math.Clamp(width, MinColumnWidth, MaxColumnWidth);
    }

    /// <summary>
    /// The four header lines placed above a content table — project, pivot tree, scope and
    /// generation time — each blank/missing value replaced by <see cref="NoValue"/>.
    /// </summary>
    /// <param name="projectName">The project name, or empty/whitespace when there isn't one.</param>
    /// <param name="pivotTreeName">The pivot tree name, or empty/whitespace when there isn't one.</param>
    /// <param name="scopeLine">The scope line, or empty/whitespace when nothing is selected.</param>
    /// <param name="generated">The local generation time.</param>
    /// <returns>The four header lines, in display order.</returns>
    public static IReadOnlyList<string> TitleLines(
        string projectName, string pivotTreeName, string scopeLine, DateTime generated)
    {
        // This returns four lines. HeaderRowUnderTitle assumes a fixed title block height, so
        // changing the line count means revisiting that constant.
        return
        [
            $"Project: {DashIfBlank(projectName)}",
            $"Pivot tree: {DashIfBlank(pivotTreeName)}",
            $"Scope: {DashIfBlank(scopeLine)}",
            $"Generated: {generated.ToString(GeneratedFormat, System.Globalization.CultureInfo.InvariantCulture)}",
        ];
    }

    /// <summary>
    /// Computes the progress-breakdown table from per-folder state counts: one row per folder
    /// (with optional child rows), a shared grand-total row, and one column per visible state.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A folder's row is the sum of its children when its own list is non-empty, and its direct
    /// counts otherwise, so a leaf folder with no children still reports its direct count
    /// rather than 0. Each folder row and child row has its own total (the sum of its states);
    /// the grand-total row sums every folder row per state.
    /// </para>
    /// <para>
    /// Counts are matched to states positionally: a count list shorter than the state list is
    /// right-padded with zeros, and a longer one is truncated — so a stale count can't leak into
    /// a neighbouring (wrong) column.
    /// </para>
    /// </remarks>
    /// <param name="folders">The per-folder breakdown rows, in display order.</param>
    /// <param name="stateNames">The visible state column headers, in display order.</param>
    /// <param name="dropEmptyStates">Drop zero-everywhere state columns, for a compact overview. False keeps every column.</param>
    /// <returns>The computed table; never null, with at least the grand-total row.</returns>
    public static BreakdownTable ProgressBreakdown(
        IReadOnlyList<BreakdownFolder> folders, IReadOnlyList<string> stateNames, bool dropEmptyStates = false)
    {
        // With null stateNames there are no state columns, so every row total is 0 and the header
        // is only Folder and Total.
        int stateCount = stateNames?.Count ?? 0;
        List<string> header = new(stateCount + 2) { "Folder", "Total" };
        if (stateNames != null)
        {
            // Guard against a null display name inside the array; a blank/null column header
            // still tracks its columnar position.
            header.AddRange(stateNames.Select(s => s ?? string.Empty));
        }
        List<BreakdownRow> rows = [];
        int[] grand = new int[stateCount];
        // A null folders list still yields a table holding just the Total row. A null folder
        // element would throw here.
        foreach (BreakdownFolder folder in folders ?? [])
        {
            List<BreakdownRow> children = [.. (folder.Children ?? []).Select(c => Row(BreakdownRowKind.Child, c.Name, c.Counts, stateCount))];
            int[] direct = new int[stateCount];
            // Once a folder has children, its own Counts are ignored completely, even when they
            // differ from the children's sum. Folder counts {2,3} with children {1,0} and {0,4}
            // give a folder row of {1,4}, total 5.
            if (children.Count > 0)
            {
                foreach (BreakdownRow child in children)
                {
                    for (int i = 0; i < stateCount; i++)
                    {
                        // Each child's Counts were already fitted to stateCount by Row, so
                        // indexing up to stateCount cannot overrun.
                        direct[i] += child.Counts[i];
                    }
                }
            }
            else
            {
                // This replaces the zeroed array with a fitted copy. A null Counts yields all
                // zeros, and a longer list is cut at stateCount.
                direct = Fit(folder.Counts, stateCount);
            }
            rows.Add(new BreakdownRow(BreakdownRowKind.Folder, folder.Name ?? string.Empty, direct.Sum(), direct));
            rows.AddRange(children);
            for (int i = 0; i < stateCount; i++)
            {
                // The grand total adds up folder rows only. Adding child rows as well would count
                // them twice, because each folder row already includes its children.
                grand[i] += direct[i];
            }
        }
        rows.Add(new BreakdownRow(BreakdownRowKind.Total, "Total", grand.Sum(), grand));

        // A compact mode keeps the whole snapshot but hides the columns no folder reaches
        // (e.g. Cancelled/Rejected on a green project). The per-state order is untouched, the
        // header's first two cells stay (Folder, Total), and each row keeps its Total.
        if (dropEmptyStates)
        {
            // A state is kept when its grand total is non-zero, not when some row has a non-zero
            // count. Positive and negative counts that cancel out would therefore hide the column.
            List<int> keep = [.. Enumerable.Range(0, stateCount).Where(i => grand[i] != 0)];
            // When every column is kept, header and rows stay the same list instances rather than
            // being rebuilt.
            if (keep.Count < stateCount)
            {
                // Header cells for states start at index 2 after Folder and Total, so state i maps
                // to header[i + 2]; with three states and keep = [0, 2], the header becomes
                // Folder, Total, state0, state2.
                header = [.. header.Take(2).Concat(keep.Select(i => header[i + 2]))];
                // Each row's Total was summed before the columns were dropped and is kept as is.
                // That still matches, because a dropped column is zero in the grand row, and
                // counts are summed the same way into it.
                rows = [.. rows.Select(r => r with { Counts = keep.Select(i => r.Counts[i]).ToArray() })];
            }
        }
        return new BreakdownTable(header, rows);
    }

    // A row whose own count list is fit positionally to exactly n states, with its total.
    private static BreakdownRow Row(BreakdownRowKind kind, string label, IReadOnlyList<int> counts, int n)
    {
        int[] states = Fit(counts, n);
        return new BreakdownRow(kind, label ?? string.Empty, states.Sum(), states);
    }

    // Pads/truncates a count list to exactly n entries so a stale or shorter list can't shift
    // counts under the wrong state column.
    private static int[] Fit(IReadOnlyList<int> counts, int n)
    {
        int[] fitted = new int[n];
        if (counts != null)
        {
            // Stops at the shorter of n and counts.Count. Missing positions stay 0, and extra
            // counts are dropped.
            for (int i = 0; i < n && i < counts.Count; i++)
            {
                fitted[i] = counts[i];
            }
        }
        return fitted;
    }

    // Trimmed cell value, or NoValue when the trimmed result is empty.
    internal static string DashIfBlank(string? value)
    {
        // Only the returned value is trimmed, and a whitespace-only input becomes NoValue instead
        // of an empty cell.
        return string.IsNullOrWhiteSpace(value) ? NoValue : value.Trim();
    }
}
