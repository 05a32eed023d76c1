using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Exporting;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Dashboard;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.Spreadsheet;
using ClosedXML.Excel;

namespace Telbevex.Desktop.Exporting.Exporters;

/// <summary>
/// The dashboard grouping Export: progress by first-level pivot group, and — where a
/// group can be drilled into — by its child values within each first-level value.
/// </summary>
public static class DashboardExporter
{
    private const string Title = "Status of Activities";

    /// <summary>
    /// Writes the dashboard as a breakdown: one folder per first-level value with its
    /// own state counts, or its child values nested beneath, each with its own state counts.
    ///
    /// The counts are based on the subset the dashboard was last calculated with.
    /// </summary>
    public static async Task ExportToExcel(AllDashboards_VM dash)
    {
        var subset = dash.get_Subset();
        // No scoped nodes means nothing to count, so no workbook is created.
        if (subset?.scopedNodes == null || subset.scopedNodes.Count == 0)
            return;

        var scope = App.CurrentScopeContainer;
        if (scope == null)
            return;

        // Buckets in dashboard order, as the tiles draw them.
        var buckets = PivotDashboardOrder.ByBucketIndex(scope.GroupedActivityStates);

        // The first-level scoped nodes, in tree order (sibling order), recovered through
        // the children of the first node's parent.
        var scoped = subset.scopedNodes;
        // With one scoped node there is nothing to order; with more, sibling order comes from the
        // first node's parent, so all scoped nodes are expected to share that parent.
        var firstLevel = scoped.Count > 1
            ? PivotDashboardOrder.ByTreePosition(scoped,
                  (scoped[0].ParentNode as PivotNode_VM)?.Children?.OfType<PivotNode_VM>(),
                  n => n.Description)
            : scoped;

        var folders = new List<BreakdownFolder>();

        foreach (var node in firstLevel)
        {
            // Folders are counted one after another, so at most one temporary temptable exists at
            // a time.
            folders.Add(await CountFolderAsync(dash, subset, node, buckets));
        }

        var table = ExcelLayoutRules.ProgressBreakdown(
            folders,
            buckets.Select(b => b.short_name).ToList());

        using var wb = new XlsxWorkbook();
        var sheet = wb.AddSheet(Title);
        sheet.LaidOutByCaller = true;
        Write(sheet.Ws, table, dash);

        // The timestamp down to seconds keeps repeated exports from reusing one file name.
        string fileName = Telbevex.Base.Helpers.GetValidFileName($"{Title} {DateTime.Now:yyyy-MM-dd HHmmss}") + ".xlsx";
        wb.Save(fileName, openFile: true);
    }

    /// <summary>
    /// One first-level group's folder: a single state-count query against a temptable
    /// scoped to that node. A folder with no drill-down uses its own counts rolled up;
    /// otherwise its children, each with its own counts, followed by the values no child
    /// matched, blanks shown as "(no value)".
    /// </summary>
    private static async Task<BreakdownFolder> CountFolderAsync(AllDashboards_VM dash, ActivitySubsetDefinition_VM subset,
                                                                PivotNode_VM node, List<ActivityStateForAppScope> buckets)
    {
        var visible = subset.filter.VisibleActivityStates;

        // A single-node subset's own temptable already is scoped to this node; otherwise
        // a new temptable is built here — owned by this call and dropped with it.
        ActivitySubsetDefinition_VM own = null;
        // Reuse applies only when the subset is scoped to exactly one node, since only then does
        // its temptable match this node alone.
        string ownTemp = subset.scopedNodes.Count == 1 ? subset.TempTableRef : null;
        if (string.IsNullOrEmpty(ownTemp))
        {
            // The clone is given this node alone as its scope and a matching where clause before
            // its temptable is built.
            own = subset.ClonePartial();

            var f = own.core ?? subset.core;
            var parentNode = new List<PivotNode_VM> { node };

            own.scopedNodes = parentNode;
            SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(f, parentNode, own.filter);

            await own.BuildTheTempTable(ActivitySubsetDefinition_VM.Contexts.DefaultDashboard);
            ownTemp = own.TempTableRef;
        }

        try
        {
            // If no temptable could be built the folder still gets written, with every count zero.
            var rows = string.IsNullOrEmpty(ownTemp)
                ? new List<spPivot_GetStateCounts_Row>()
                : await Tools.AE.GetPivotStateCountsAsync(ownTemp, visible) ?? new List<spPivot_GetStateCounts_Row>();

            // A final-level node, or one without children, is written from its own
            // counts only, rolled up.
            if (node.isFinalLevel || !node.HasChildren)
            {
                return new BreakdownFolder(node.Description,
                    Vector(SumRaw(rows), buckets),
                    Array.Empty<BreakdownChild>());
            }

            // Children are loaded on demand, before they are iterated, so an unexpanded tree node
            // still breaks down fully.
            if (!node.ChildrenLoaded)
                await node.LoadChildren(dash.pivottrees_vm.core, Application.Current.Dispatcher);

            var children = new List<BreakdownChild>();
            // Rows are tracked by reference so that any row no child claimed is listed afterwards
            // as an orphan, including duplicates of a matched value.
            var matched = new HashSet<spPivot_GetStateCounts_Row>();

            // The loaded child nodes in tree order, each with its own counts.
            foreach (var child in node.Children.OfType<PivotNode_VM>())
            {
                // Each row can be matched to at most one child, and a child gets the first row
                // with an equal raw value; a child with no row gets all zeros.
                var r = rows.FirstOrDefault(x => x.Attrib_Value == child.RawAttribValue);
                if (r != null) matched.Add(r);

                children.Add(new BreakdownChild(child.Description, Vector(Raw(r), buckets)));
            }

            // Values no child matched are children of their own; blanks read "(no value)".
            foreach (var orphan in rows.Where(r => !matched.Contains(r)))
            {
                // Null, empty and whitespace-only values all share the "(no value)" label, but
                // each such row stays a separate child line.
                string label = string.IsNullOrWhiteSpace(orphan.Attrib_Value)
                                   ? "(no value)"
                                   : orphan.Attrib_Value;

                children.Add(new BreakdownChild(label, Vector(Raw(orphan), buckets)));
            }

            // A drilled-down folder carries no counts of its own; an empty array is passed so the
            // layout totals it from its children instead.
            return new BreakdownFolder(node.Description,
                Array.Empty<int>(),
                children);
        }
        finally
        {
            // Only a temptable built by this call is dropped; the subset's own temptable, reused
            // when it has a single scoped node, stays alive because own is still null then.
            if (own != null && !string.IsNullOrEmpty(own.TempTableRef))
                await own.DropTempTable();
        }
    }

    /// <summary>
    /// The 18 fine states from one (possibly absent) state-count row, in state
    /// order, zero-padded.
    /// </summary>
    private static List<int> Raw(spPivot_GetStateCounts_Row row)
    {
        var raw = new List<int>(18);
        // Fine states are read from Activity_State indices 1..18, so index 0 is never used; a
        // missing row, null list or short list gives 0 for each absent index rather than throwing.
        for (int i = 1; i <= 18; i++)
            raw.Add(row?.Activity_State != null && i < row.Activity_State.Count ? row.Activity_State[i] : 0);
        return raw;
    }

    /// <summary>
    /// The whole folder's raw states — the sum of every row of the state-count query.
    /// </summary>
    private static List<int> SumRaw(List<spPivot_GetStateCounts_Row> rows)
    {
        // Starting from Raw(null) gives 18 zeros, so an empty row list sums to all zeros.
        var total = Raw(null); // 18 zeros
        foreach (var r in rows)
        {
            var raw = Raw(r);
            for (int i = 0; i < total.Count; i++) total[i] += raw[i];
        }
        return total;
    }

    /// <summary>
    /// The 18 fine raw states folded into the scope's buckets, one count per bucket
    /// in bucket order.
    /// </summary>
    private static int[] Vector(List<int> raw, List<ActivityStateForAppScope> buckets)
    {
        var grouped = PivotNode_VM.GetGroupedStateCounts(raw, buckets);

        return buckets
            .Select(b => grouped.Where(g => g.index == b.index).Sum(g => g.itemCount))
            .ToArray();
    }

    private static void Write(IXLWorksheet ws, BreakdownTable table, AllDashboards_VM dash)
    {
        var c = App.CurrentScopeContainer;
        string db = c?.projAE?.D ?? c?.projTelbevex?.D;
        var ctx = dash.vm_Context;

        int next = XlsxStyle.WriteTitleBlock(ws, Title, ExcelLayoutRules.TitleLines(
            db, ctx?.PivotTreeName, ctx?.LineText, DateTime.Now));

        int cols = table.Header.Count;

        for (int c0 = 0; c0 < table.Header.Count; c0++)
            ws.Cell(next, c0 + 1).Value = table.Header[c0];

        XlsxStyle.HeaderRow(ws, next, 1, cols);

        int lastRow = next;

        var childRows = new List<int>();

        foreach (var row in table.Rows)
        {
            lastRow++;

            var lc = ws.Cell(lastRow, 1);

            lc.Value = row.Label;

            ws.Cell(lastRow, 2).Value = row.Total;

            for (int i = 0; i < row.Counts.Count; i++)
                ws.Cell(lastRow, i + 3).Value = row.Counts[i];

            switch (row.Kind)
            {
                case BreakdownRowKind.Folder:
                    ws.Range(lastRow, 1, lastRow, cols).Style.Font.Bold = true;
                    break;

                case BreakdownRowKind.Child:
                    lc.Style.Alignment.Indent = 2;
                    break;

                case BreakdownRowKind.Total:
                    childRows.Add(lastRow);
                    break;
            }
        }

        // Count formatting is skipped when the table has no rows, which would otherwise make a
        // range running above the header.
        if (lastRow > next)
            XlsxStyle.CountCells(ws.Range(next + 1, 2, lastRow, cols));

        XlsxStyle.Finish(ws, headerRow: next, firstCol: 1, lastCol: cols, lastRow: lastRow);

        // The stub total rows are styled as totals once the sheet is finished.
        foreach (int r in childRows)
            XlsxStyle.TotalRow(ws, r, 1, cols);
    }
}

/// <summary>
/// One group-by field's values, with the total under each state for a scoped node.
/// </summary>
/// <param name="ScopeName">The scoped node's description.</param>
/// <param name="TitleLines">The title lines written at the top of the sheet.</param>
/// <param name="Table">The group count table.</param>
/// <param name="Note">An optional note (null otherwise).</param>
public sealed record GroupCountsSheet(string ScopeName, IReadOnlyList<string> TitleLines,
                                      GroupCountTable Table, string Note);
