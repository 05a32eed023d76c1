/*
 * Builds Excel workbooks of per-status activity counts for saved pivot-tree scopes.
 * BuildSheetAsync initialises a subset view model from a saved scope and walks each scoped node
 * down the requested number of levels through WalkAsync, which loads children and counts their
 * states over a temp table dropped after each level. If any scoped node ends with no children,
 * FillScopedCountsAsync counts the scope's own temp table for those nodes. The node tree, state
 * columns and level captions go to PivotGroupCountRules to form the table and title lines. Write
 * then saves the sheets as one workbook, one worksheet per sheet, with WriteTable laying out each
 * table.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Exporting;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls.ConfigurePivotTree;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.WpfInterop;
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telbevex.Desktop.Exporting.Exporters
{
    /// <summary>Exports a pivot tree scope as Excel, mirroring the on-screen Group Counts report:
    /// one sheet per scope, one block per branch, a Quantity column beside the status counts.</summary>
    public static class PivotGroupCountsExporter
    {
        /// <summary>
        /// Scopes that are not pivot-tree scopes, or that have no filter, core or scoped nodes,
        /// yield a sheet with a note and no table. The finally block drops any subset temp table
        /// and disposes the subset on every path, including that early return.
        /// </summary>
        public static async Task<GroupCountsSheet?> BuildSheetAsync(SavedScope savedScope, int depth, string levelText)
        {
            AppScopeContainer scopeContainer = App.CurrentScopeContainer;
            // A blank or whitespace description becomes "Scope", so the sheet and file names
            // always have text.
            string scopeName = string.IsNullOrWhiteSpace(savedScope.D) ? "Scope" : savedScope.D;
            // Takes D of projAE, and falls back to that of projTelbevex when it is null.
            string? project = scopeContainer?.projAE?.D ?? scopeContainer?.projTelbevex?.D;
            // The main window's dispatcher is passed to InitAsync and to every LoadChildren call
            // during the walk.
            Dispatcher dispatcher = Application.Current.MainWindow.Dispatcher;

            ActivitySubsetDefinition_VM? subset = null;
            try
            {
                subset = new ActivitySubsetDefinition_VM(savedScope);
                await subset.InitAsync(dispatcher, false);

                PivotCore_VM? core = subset.core;
                if (savedScope.C != SavedScope.ScopeSource.PivotTree || core == null || subset.filter == null ||
                    subset.scopedNodes == null || subset.scopedNodes.Count == 0)
                    return new GroupCountsSheet(scopeName, PivotGroupCountRules.TitleLines(project, null, scopeName, levelText, System.DateTime.Now),
                        null, "This scope is a list of activities (picked, searched or from an object), not pivot folders, so it has no groups to count.");

                core.Filter = subset.filter.Clone();

                List<int> visible = subset.filter.VisibleActivityStates;
                List<ActivityStateForAppScope> grouped = scopeContainer?.GroupedActivityStates ?? new List<ActivityStateForAppScope>();
                // Status columns come from the grouped states, as short name plus included state
                // ids, together with the filter's visible states.
                IReadOnlyList<GroupCountState> columns = PivotGroupCountRules.StateColumns(
                    grouped.Select(g => new GroupCountState(g.short_name ?? "", g.included_states ?? new List<int>())).ToList(), visible);

                var scoped = new List<GroupCountNode>();
                foreach (PivotNode_VM scopedNode in subset.scopedNodes)
                    scoped.Add(await WalkAsync(scopedNode, depth, core, visible, grouped, dispatcher));

                // A scope rooted at a leaf level has no children under it, so FetchStateCountsForNodeAndChildren
                // (which counts children, not the node itself) leaves its count empty. Fall back to counting
                // the scope's own set of activities directly - one query by the scope, not by each leaf.
                if (scoped.Any(n => n.Children.Count == 0))
                    scoped = await FillScopedCountsAsync(subset, scoped);

                // Header labels start at the pivot level the scope is rooted at - not 1 - so they line
                // up with the grid's own column headers.
                static string LevelName(PivotLevelName n) => n.Name;
                // Captions start from the first scoped node's Level, so all roots are assumed to
                // sit at the same level.
                IReadOnlyList<string> captions = PivotGroupCountRules.CaptionsBelow(
                    (await PivotLevelNames.GetAsync(core.pt)).Select(LevelName).ToList(), subset.scopedNodes[0].Level, depth);
                GroupCountTable? table = PivotGroupCountRules.Build(scoped, depth, columns, captions);
                // The caption for the deepest exported level is used when one exists. For example,
                // depth 2 with three captions picks captions[1]; depth 4 with three captions
                // passes null.
                string chosenLevel = PivotGroupCountRules.LevelChoice(depth, depth <= captions.Count ? captions[depth - 1] : null);
                return new GroupCountsSheet(scopeName,
                    PivotGroupCountRules.TitleLines(project, core.pt?.D, scopeName, chosenLevel, System.DateTime.Now), table, null);
            }
            finally
            {
                // A subset temp table exists only if FillScopedCountsAsync built one.
                if (subset?.TempTableRef != null) await subset.DropTempTable();
                subset?.Dispose();
            }
        }

        /// <summary>Builds one scoped root's branch, loading each level's children (and their state counts)
        /// only when depth still requires them.</summary>
        private static async Task<GroupCountNode> WalkAsync(PivotNode_VM node, int remaining, PivotCore_VM core,
            List<int> visible, List<ActivityStateForAppScope> grouped, Dispatcher dispatcher)
        {
            var children = new List<GroupCountNode>();
            // A node with no remaining depth, no children, or at the final level returns as a leaf
            // with whatever StateCount it already holds. For example, depth 2 gives the root, its
            // children and its grandchildren.
            if (remaining > 0 && node.HasChildren && !node.isFinalLevel)
            {
                // KeepTempTable makes LoadChildren leave its temp table in KeptTempTable, so the
                // counts can run over the same rows.
                node.KeepTempTable = true;
                try
                {
                    await node.LoadChildren(core, dispatcher);
                    // Each level's children are counted in one call over the temp table kept.
                    if (!string.IsNullOrEmpty(node.KeptTempTable))
                        await node.FetchStateCountsForNodeAndChildren(core, node.KeptTempTable, visible, grouped);
                }
                finally
                {
                    // The drop and reset sit in finally, so a failed load or count still releases
                    // the table and restores the node's flags.
                    if (!string.IsNullOrEmpty(node.KeptTempTable)) await node.DropTempTable(core, node.KeptTempTable);
                    node.KeepTempTable = false;
                    node.KeptTempTable = "";
                }
                // The children list is snapshotted before recursing, and each child gets one less
                // level.
                foreach (PivotNode_VM child in node.Children.OfType<PivotNode_VM>().ToList())
                    children.Add(await WalkAsync(child, remaining - 1, core, visible, grouped, dispatcher));
            }
            // Copy the list so the built sheet detaches from the node's later state refreshes.
            return new GroupCountNode(node.Description ?? "", node.StateCount?.ToList() ?? new List<int>(), children);
        }

        /// <summary>Counts a scope rooted at a leaf level: those nodes have no children to carry any
        /// status, so the scope's own temp table is counted instead.</summary>
        private static async Task<List<GroupCountNode>> FillScopedCountsAsync(ActivitySubsetDefinition_VM subset, List<GroupCountNode> scoped)
        {
            await subset.BuildTheTempTable(ActivitySubsetDefinition_VM.Contexts.DefaultDashboard);
            // Without a temp table, the nodes are returned with their existing counts.
            if (string.IsNullOrEmpty(subset.TempTableRef)) return scoped;

            List<spPivot_GetStateCounts_Row> rows = await Tools.AE.GetPivotStateCountsAsync(subset.TempTableRef, subset.filter.VisibleActivityStates) ?? new List<spPivot_GetStateCounts_Row>();
            var result = new List<GroupCountNode>(scoped.Count);
            for (int i = 0; i < scoped.Count; i++)
            {
                GroupCountNode node = scoped[i];
                // Nodes that have children already carry counts from WalkAsync and pass through as
                // they are.
                if (node.Children.Count > 0) { result.Add(node); continue; }

                string rawValue = subset.scopedNodes[i].RawAttribValue;
                // A lone scoped node takes every row; otherwise only rows whose Attrib_Value
                // equals that node's RawAttribValue are kept.
                List<spPivot_GetStateCounts_Row> mine = scoped.Count == 1 ? rows : rows.Where(r => r.Attrib_Value == rawValue).ToList();
                var sum = new List<int>();
                foreach (spPivot_GetStateCounts_Row row in mine)
                {
                    List<int> states = row.Activity_State ?? new List<int>();
                    // Element 0 of each Activity_State is skipped, and element j is added into
                    // sum[j-1], which grows to the longest row. For example, rows [a,3,5] and
                    // [b,1] give [4,5].
                    for (int j = 1; j < states.Count; j++)
                    {
                        while (sum.Count < j) sum.Add(0);
                        sum[j - 1] += states[j];
                    }
                }
                // with produces a copy that differs only in StateCounts.
                result.Add(node with { StateCounts = sum });
            }
            return result;
        }

        /// <summary>Writes one worksheet per sheet and saves the book, returning its path (null on failure).</summary>
        public static string? Write(IReadOnlyList<GroupCountsSheet> sheets, bool openFile = true)
        {
            // Starts empty so the error notice can include the path even when the failure happens
            // before the path is set.
            string path = "";
            try
            {
                string fileName = Base.Helpers.GetValidFileName(PivotGroupCountRules.FileBaseName(sheets.Select(s => s.ScopeName)));
                path = System.IO.Path.Combine(GeneralContext.dbAE_tempDir, fileName + ".xlsx");

                using var wb = new XLWorkbook();
                // Shared across all sheets so SheetName can see names already taken, compared
                // ignoring case.
                var used = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

                foreach (GroupCountsSheet block in sheets)
                {
                    IXLWorksheet ws = wb.AddWorksheet(PivotGroupCountRules.SheetName(block.ScopeName, used));
                    // The returned row count is used directly as the row for either the note or
                    // the table header.
                    int titleRows = XlsxStyle.WriteTitleBlock(ws, "Group counts", block.TitleLines);

                    if (block.Table == null) { ws.Cell(titleRows, 1).Value = block.Note ?? ""; continue; }
                    WriteTable(ws, block.Table, titleRows);
                }

                wb.SaveAs(path);
                if (openFile) FileOperations.OpenFileOnWindows(path);
                return path;
            }
            catch (System.Exception e)
            {
                // Any failure in naming, writing, saving or opening is reported as a notification,
                // and the method returns null.
                Display.Notify("Excel Export Error", e.Message + " - " + path, Display2.Category.Error);
                return null;
            }
        }

        private static void WriteTable(IXLWorksheet ws, GroupCountTable table, int headerRow)
        {
            int columns = table.Header.Count;
            for (int c = 0; c < columns; c++) ws.Cell(headerRow, c + 1).Value = table.Header[c];
            XlsxStyle.HeaderRow(ws, headerRow, 1, columns);

            // Tracks the last written row; it stays equal to headerRow when the table has no rows,
            // which disables the count and total styling.
            int dataLast = headerRow;
            foreach (GroupCountRow row in table.Rows)
            {
                dataLast++;
                int column = 1;
                // Each row is laid out as its path parts, then Quantity, then one cell per status
                // count.
                foreach (string part in row.Path) ws.Cell(dataLast, column++).Value = part;
                ws.Cell(dataLast, column++).Value = row.Quantity;
                foreach (int count in row.Counts) ws.Cell(dataLast, column++).Value = count;
            }

            // Count styling starts after the path columns, so it covers Quantity. For example,
            // with PathColumns 2 and six headers, it covers columns 3 to 6.
            int firstStateColumn = table.PathColumns + 1;
            if (dataLast > headerRow && firstStateColumn <= columns)
                XlsxStyle.CountCells(ws.Range(headerRow + 1, firstStateColumn, dataLast, columns));
            XlsxStyle.Finish(ws, headerRow, 1, columns, dataLast);
            // Total styling applies only when the last row is flagged IsTotal.
            if (dataLast > headerRow && table.Rows.Count > 0 && table.Rows[^1].IsTotal)
                XlsxStyle.TotalRow(ws, dataLast, 1, columns);
        }
    }
}
