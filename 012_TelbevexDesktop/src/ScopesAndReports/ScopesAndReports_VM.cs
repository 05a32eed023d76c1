using Telbevex.Base.Exporting;
using Telbevex.Base.JsonMapping;
using Telbevex.Base.JsonMapping.PdfMerge;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Dashboard;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.Exporting;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.GeneralControls.ConfigurePivotTree;
using Telbevex.Desktop.ScopesAndReports.ScopesTree;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PivotTree = Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Desktop.ScopesAndReports
{
    public class ScopesAndReports_VM : WpfInterop.Base_VM
    {
        // ------------------------------------------------------------------
        // Trees
        // ------------------------------------------------------------------
        public Telbevex.Desktop.ScopesAndReports.ScopesTree.ScopesTree_VM ReportsTree_VM
        {
            get { return App.CurrentScopeContainer?.ReportsTree_VM; }
        }

        public Telbevex.Desktop.ScopesAndReports.ScopesTree.ScopesTree_VM ScopesTree_VM
        {
            get { return App.CurrentScopeContainer?.ScopesTree_VM; }
        }

        // The folder level the group counts run at (1 is the first level).
        int _GroupCountDepth = 1;

        //  The scope handed over with "Open in ...". While it is set, "Current Selection" stands for it
        //  instead of what is selected on the dashboard.
        PivotTree.SavedScope _SwitchedHereFromTree_SavedScope;

        //  What the fixed leaf says when nothing has been selected anywhere, and the same words in a size
        //  that fits in the little line under the folders tree.
        public const string CURRENT_SELECTION_NONE = "Nothing is selected. Select a folder or activities on the dashboard first.";
        public const string CURRENT_SELECTION_NONE_SHORT = "Nothing selected on the dashboard";


        public async Task SwitchedHereFromTree(PivotTree.SavedScope savedscope)
        {
            _SwitchedHereFromTree_SavedScope = savedscope;
            RefreshCurrentSelectionLeaf();
            // Everything selected on the Scopes tree is cleared first, so the leaf ends up as the
            // only pick.
            ScopesTree_VM.Core.ClearSelectedNodes(Application.Current.MainWindow.Dispatcher);
            var CurrentSelection = GetCurrentSelectionLeaf();
            // The leaf is only selected when it stands for something.
            if (CurrentSelection != null && CurrentSelection.IsAvailable)
                CurrentSelection.IsSelected = true;
        }

        public void LeftTheTab()
        {
            // Leaving the tab drops the handed-over scope, so afterwards "Current Selection"
            // stands for the dashboard again.
            _SwitchedHereFromTree_SavedScope = null;
        }

        //  The "Current Selection" leaf of the Scopes tree, found by its id (-2) rather than by position.
        ScopesTree.ScopeNode_VM GetCurrentSelectionLeaf()
        {
            var root = ScopesTree_VM?.Core?.TreeRoot_DataNode;
            if (root == null || root.Children == null) return null;
            // Returns null when the leaf is not among the root's children.
            return root.Children.OfType<ScopesTree.ScopeNode_VM>().FirstOrDefault(x => x.Obj?.id == -2);
        }

        // Puts on the "Current Selection" leaf what it stands for right now, and takes the selection off it
        // when it stands for nothing.
        public void RefreshCurrentSelectionLeaf()
        {
            var leaf = GetCurrentSelectionLeaf();
            if (leaf == null) return;

            // A handed-over scope always takes the place of the dashboard selection.
            string what = _SwitchedHereFromTree_SavedScope != null
                ? "What you sent here with Open in..."
                : DescribeLivePivotSelection();

            var is_available = what != null;
            leaf.IsAvailable = is_available;
            leaf.SubDescription = is_available ? what : CURRENT_SELECTION_NONE_SHORT;
            leaf.HelpText = is_available ? null : CURRENT_SELECTION_NONE;

            // A leaf that stands for nothing cannot stay selected, so Generate cannot use it.
            if (!is_available && (ScopesTree_VM?.Core?.SelectedNodes.Contains(leaf) ?? false))
                ScopesTree_VM.Core.ClearSelectedNodes(Application.Current.MainWindow.Dispatcher);

            RefreshRunCard();
        }

        // What is selected on the dashboard's pivot tree, leaving out the root and nodes without an object.
        static List<PivotNode_VM> GetLivePivotSelection(PivotCoreWPF_VM core)
        {
            // Never returns null. An empty list stands for no selection.
            if (core?.SelectedNodes == null) return new List<PivotNode_VM>();
            return core.SelectedNodes.OfType<PivotNode_VM>().Where(x => x.Obj != null && x != core.TreeRoot_DataNode).ToList();
        }

        static string DescribeLivePivotSelection()
        {
            var selected = GetLivePivotSelection(App.CurrentScopeContainer?.CurrentPivotCore);
            if (selected.Count == 0) return null;

            int activities = selected.Count(x => x.Obj is ActivityInstance);
            if (activities == selected.Count)
            {
                // Above 2000 selected activities the leaf is shown as not available, the same
                // limit GetCurrentSelectionScopeAsync applies to its distinct ids, so the leaf
                // does not offer a scope that Generate would then refuse to build.
                if (activities > 2000) return null;
                return activities == 1 ? "1 activity selected on the dashboard" : $"{activities} activities selected on the dashboard";
            }

            // When not every node is an activity, only the non-activity nodes are counted and
            // described as folders.
            int others = selected.Count - activities;
            return others == 1 ? "1 folder selected on the dashboard" : $"{others} folders selected on the dashboard";
        }

        // --------------------------------------------------------------
        // What "Current Selection" gets built from.
        // --------------------------------------------------------------
        //  The scope sent here with "Open in..." when there is one; otherwise a scope of the activities
        //  selected on the dashboard, or the scope the dashboard builds from its selected folders.
        async Task<PivotTree.SavedScope> GetCurrentSelectionScopeAsync()
        {
            if (_SwitchedHereFromTree_SavedScope != null) return _SwitchedHereFromTree_SavedScope;

            var core = App.CurrentScopeContainer?.CurrentPivotCore;
            var selected = GetLivePivotSelection(core);   // not counting the root the whole tree hangs off as "selected"
            if (core == null || selected.Count == 0) return null;

            // Only an all-activity selection becomes an id scope. A mix with folders goes to the
            // dashboard's own scope builder.
            if (selected.TrueForAll(x => x.Obj is ActivityInstance))
            {
                // Distinct: the same activity can be selected under two groups, and it is still one activity.
                var ids = selected.Select(x => x.Obj.id).Distinct().ToList();
                // Same 2000 limit as DescribeLivePivotSelection, counted here after Distinct. A
                // pick of 2001 nodes that holds only 2000 different activities still builds a
                // scope.
                if (ids.Count > 2000) return null;

                var scope = new PivotTree.SavedScope();
                SavedScopeChanges.Populate_ActivityIds(scope, ids);
                scope.D = "Selected activities";
                return scope;
            }

            // Only the scope is taken from the result. The rest of the tuple is not used.
            return (await core.GetSavedScopeFromPivotTreeSelection()).Item1;
        }

        // --------------------------------------------------------------
        // Counting what the scopes hold, for the spreadsheet warning
        // --------------------------------------------------------------
        async Task<List<(string Name, int Count)>> CountScopesAsync(List<PivotTree.SavedScope> savedScopes, List<int> selectedNodeIds)
        {
            var counted = new List<(string, int)>();
            // savedScopes and selectedNodeIds are read by the same index, so both lists must have
            // the same length and order.
            for (int i = 0; i < savedScopes.Count; i++)
            {
                Update_Busy_Status(isBusy: true, caption: "Counting the activities in " + savedScopes[i].D);
                int? count = null;
                try { count = await CountScopeActivitiesAsync(savedScopes[i], selectedNodeIds[i]); }
                catch { }   // Not being able to count a scope must not stop the report opening
                if (count.HasValue) counted.Add((savedScopes[i].D, count.Value));
            }
            Update_Busy_Status(isBusy: false, caption: "");
            return counted;
        }

        // null means "there is a scope here, but its size was not found", which is not the same as an
        // empty one.
        async Task<int?> CountScopeActivitiesAsync(PivotTree.SavedScope scope, int selectedNodeId)
        {
            if (scope.id > 0)   // A saved scope: the sum of its state counts
            {
                List<int> stateCounts = await Tools.AE.RefreshSavedScopeStateCountAsync(scope.id);
                // An empty or missing state count list gives null (unknown), never 0.
                return stateCounts != null && stateCounts.Count > 0 ? stateCounts.Sum() : null;
            }

            // A scope made of activity ids is counted from the ids kept in system attribute 6.
            if (scope.C == PivotTree.SavedScope.ScopeSource.ActivityIds)
                return ScopesRunRules.CountIds(scope.SystemAtts?[6].DataRec?.vString());

            var core = App.CurrentScopeContainer?.CurrentPivotCore;
            // The live pivot selection is only counted when "Current Selection" stands for the
            // dashboard. A scope sent with "Open in..." that is neither saved nor made of ids
            // comes to null here.
            if (selectedNodeId == -2 && _SwitchedHereFromTree_SavedScope == null)
                return SumPivotCounts(GetLivePivotSelection(core));

            // The -1 node counts the nodes the dashboard is scoped to, or the whole tree from its
            // root when none are scoped.
            if (selectedNodeId == -1)
            {
                var picked = App.CurrentScopeContainer?.gcw?.ScopedToPivotTreeNodes;
                if (picked != null && picked.Count > 0) return SumPivotCounts(picked);
                var root = core?.TreeRoot_DataNode as PivotNode_VM;
                return root == null ? null : SumPivotCounts(new List<PivotNode_VM> { root });
            }

            return null;
        }

        // The activities under the given pivot nodes: one for each activity node, the State Count for each
        // folder, and nothing for a node that sits under another one given. null when none of them says.
        static int? SumPivotCounts(List<PivotNode_VM> nodes)
        {
            // A node is skipped when any node above it is also in the list, so an activity inside
            // a chosen folder is not counted twice. For example, a folder whose State Count is [3,
            // 4] and one of its activities picked together give 7, not 8.
            var chosen = new HashSet<PivotNode_VM>(nodes);
            int sum = 0;
            bool any = false;
            foreach (var n in nodes)
            {
                bool inside = false;
                for (var p = n.ParentNode as PivotNode_VM; p != null && !inside; p = p.ParentNode as PivotNode_VM)
                    inside = chosen.Contains(p);
                if (inside) continue;

                // An activity node always counts as one, whether or not it has a State Count.
                if (n.Obj is ActivityInstance) { sum++; any = true; continue; }

                var stateCount = n.StateCount;
                if (stateCount != null && stateCount.Count > 0) { sum += n.StateCount.Sum(); any = true; }
            }
            // null rather than 0 when no node gave a count, so callers can tell "unknown" from
            // "empty".
            return any ? sum : (int?)null;
        }

        //  Generates every picked report for every picked scope, as planned by ScopesRunRules from the
        //  trees' selections and the radios.
        public ICommand GenerateClickedCommand
        {
            get
            {
                return _GenerateClickedCommand ?? (_GenerateClickedCommand = new CommandHandler(() => GenerateClickedCommand_Clicked(), () => GenerateClickedCommand_CanExecute));
            }
        }
        ICommand _GenerateClickedCommand;

        // Disabled until the picks describe a pack that can be made, and while "Current Selection" is
        // picked with nothing behind it.
        public bool GenerateClickedCommand_CanExecute
        {
            get
            {
                // The plan is rebuilt from the trees on each query, not taken from _Plan.
                if (!CurrentPlan().CanGo) return false;

                // The -2 leaf may be picked while it stands for nothing. Generate is disabled
                // then.
                if (ScopesTree_VM._selecteds.Exists(x => x.id == -2))
                {
                    var CurrentSelection = GetCurrentSelectionLeaf();
                    if (CurrentSelection?.IsAvailable == false) return false;
                }

                return true;
            }
        }

        public async void GenerateClickedCommand_Clicked()
        {
            // The trees are null while there is no current scope container.
            if (ReportsTree_VM == null || ScopesTree_VM == null) return;

            var plan = CurrentPlan();
            if (!plan.CanGo) return;

            bool groupCounts = ReadFormatPick().Item1 == ScopesFormatKind.GroupCounts;

            // When group counts are chosen, the group-count options are used instead.
            var selectedFormats = groupCounts ? new List<Obj>() : ReportsTree_VM._selecteds ?? new List<Obj>();

            int index = 1;
            // One step per scope and picked report. For example, 3 scopes and 2 reports give a
            // total of 6. Math.Max keeps the total at least the number of scopes when no formats
            // are used.
            int total = ScopesTree_VM._selecteds.Count * Math.Max(1, selectedFormats.Count);

            bool showSpreadsheetMainTab = false;

            var scs = new List<Tuple<SpreadsheetControl, string, string>>();

            //  The post-processing option the pack was planned with, copied out now.
            var post_process = plan.PostProcess;

            try
            {
                var savedScopes = new List<PivotTree.SavedScope>();
                var selectedNodeIds = new List<int>();

                // Build whatever is being asked for first
                foreach (var selected in ScopesTree_VM._selecteds)
                {
                    PivotTree.SavedScope activeSavedScope;
                    var savedScopeNode = (PivotTree.SavedScope)selected;

                    if (savedScopeNode.id == -1)
                    {
                        // The -1 node always makes and saves a new scope before any reports are
                        // generated.
                        activeSavedScope = await SavedScopeChanges.CreateAndSaveInScopesTree(0, false);
                    }
                    else if (savedScopeNode.id == -2)
                    {
                        // "Current Selection": the scope sent here with "Open in...", or one built from
                        // what is selected on the dashboard.
                        activeSavedScope = await GetCurrentSelectionScopeAsync();
                        if (activeSavedScope == null)
                        {
                            Display.Notify("Nothing selected", CURRENT_SELECTION_NONE, category: Display2.Category.Error);
                            // Returning here still runs the finally block, which closes any sheets
                            // and clears the busy status.
                            return;
                        }
                        // A scope without a description is named "Current Selection", because that
                        // name goes into the busy messages and the file names.
                        if (string.IsNullOrWhiteSpace(activeSavedScope.D)) activeSavedScope.D = "Current Selection";
                    }
                    else
                    {
                        activeSavedScope = savedScopeNode;
                    }

                    savedScopes.Add(activeSavedScope);
                    // The tree node's id is kept beside the built scope, at the same index,
                    // because -1 and -2 scopes are counted differently from saved ones.
                    selectedNodeIds.Add(savedScopeNode.id);
                }

                if (groupCounts)
                {
                    await this.RunGroupCountsAsync(savedScopes);
                    return;
                }

                // Scopes are only counted when at least one picked report opens a spreadsheet,
                // because counting can be slow.
                if (selectedFormats.OfType<PivotTree.SavedReport>().Any(r => r.B == PivotTree.SavedReport.OutputDestination.Spreadsheet))
                {
                    var counted = await CountScopesAsync(savedScopes, selectedNodeIds);
                    string warning = Base.DataResults.SpreadsheetQuery.SpreadsheetLoadWarningRules.Message(counted);
                    if (warning != null && !LargeSheetWindow.Confirm("Open a large spreadsheet?", warning, "Open anyway")) return;

                    if (post_process == ScopesPostProcess.ActivityPdfs)
                    {
                        // The number of activity PDFs is the counted activities times the number
                        // of picked reports. The second argument is how many scopes could not be
                        // counted.
                        string extra = ScopesRunRules.ActivityPdfWarning(counted.Sum(c => c.Count) * selectedFormats.Count, savedScopes.Count - counted.Count);
                        if (extra != null && !LargeSheetWindow.Confirm("Make activity PDFs?", extra, "Make them")) return;
                    }
                }

                foreach (var savedScope in savedScopes)
                {
                    var activeSavedScope = savedScope;

                    var savedScopeNode = activeSavedScope;
                    foreach (var outputNode in selectedFormats)
                    {
                        if (outputNode is PivotTree.SavedReport)
                        {
                            Update_Busy_Status(isBusy: true,
                                caption: "Generating report: " + outputNode.D + " for " + savedScopeNode.D,
                                value: index, max: total);

                            var savedReport = (SavedReport)outputNode;

                            switch (savedReport.B)
                            {
                                // A format with no destination makes nothing here.
                                case PivotTree.SavedReport.OutputDestination.Undefined: break;

                                case PivotTree.SavedReport.OutputDestination.Spreadsheet:         //  Spreadsheet
                                    showSpreadsheetMainTab = true;
                                    SpreadsheetControl sc = await AppWorkflows.OpenSpreadsheet.Go_FromSavedScope(savedScopeNode, savedReport, SwitchMainTab: false);
                                    // A sheet is only kept when the post-processing needs it. Kept
                                    // sheets are closed in the finally block.
                                    if (ScopesPdfRules.KeepsSheets(post_process) && sc != null)
                                        scs.Add(new Tuple<SpreadsheetControl, string, string>(sc, outputNode.D, savedScopeNode.D));
                                    break;

                                case PivotTree.SavedReport.OutputDestination.Dashboard:         //  On Screen
                                    // The scope has to be switched to before the dashboard tab is
                                    // picked, so the tab shows that scope.
                                    await SavedScopeChanges.SwitchToSavedScope(activeSavedScope);
                                    var dv = (AllDashboards_VM)App.CurrentScopeContainer.gcw.pivotDash.DataContext;
                                    switch (savedReport.C)
                                    {
                                        // Each dashboard report condition opens its own dashboard.
                                        // Any other condition leaves the current tab as it is.
                                        case PivotTree.SavedReport.SpecialConditions.StatusOverview: dv.SelectedDashIndex = (int)(AllDashboards_VM.enDashTypes.Overview_of_ActivityStatus); break;
                                        case PivotTree.SavedReport.SpecialConditions.TeamBreakdown: dv.SelectedDashIndex = (int)(AllDashboards_VM.enDashTypes.TeamsSummary); break;
                                        case PivotTree.SavedReport.SpecialConditions.ProgressBreakdown: dv.SelectedDashIndex = (int)(AllDashboards_VM.enDashTypes.RetiredBreakdown); break;
                                        case PivotTree.SavedReport.SpecialConditions.Alerts: dv.SelectedDashIndex = (int)(AllDashboards_VM.enDashTypes.Alerts); break;
                                    }

                                    break;

                                case PivotTree.SavedReport.OutputDestination.Timeline:         //  Activity State Timeline
                                    await OpenActivityStateTimeline(savedScopeNode, savedReport);
                                    break;
                            }
                        }

                        // The index also advances for entries that are not reports, so it keeps
                        // pace with total.
                        index++;
                    }
                }

                // Post-processing - with none, the spreadsheets are shown on their own tab; otherwise the
                // kept sheets are written to Excel files or PDFs.
                if (post_process == ScopesPostProcess.None && showSpreadsheetMainTab)
                {
                    // The spreadsheet tab is only shown when no post-processing is picked and at
                    // least one spreadsheet was made.
                    App.CurrentScopeContainer.gcw.SwitchContext_Spreadsheet(true);
                }
                else if (post_process == ScopesPostProcess.ExcelIndividual)
                {
                    // One Excel file per sheet, named after the report and the scope it was made from.
                    var taken = ScopesPdfRules.NewNameSet();
                    int made = 0;
                    foreach (var sct in scs)
                    {
                        string caption = ScopesPdfRules.ExcelTabName(sct.Item3);
                        string name = ScopesPdfRules.NextFreeName(ScopesPdfRules.BaseFileName(post_process, sct.Item2, sct.Item3), taken);
                        if (ExcelExporter.Go(sct.Item1._qq, sct.Item1._qr, sct.Item1._states_and_icons, name + ".xlsx", scs.Count == 1, caption, null) != null)
                            made++;
                    }

                    // Several files are reported together in one notice. A single file is not
                    // announced here.
                    if (scs.Count > 1 && made > 0)
                        Display.Notify(ScopesPdfRules.SavedCaption(post_process, made), "They are in " + GeneralContext.dbAE_tempDir, Display2.Category.Success);
                }
                else if (post_process == ScopesPostProcess.ExcelCombined)
                {
                    // One workbook per report, with a tab for each scope.
                    foreach (var g in scs.GroupBy(x => x.Item2).ToList())
                    {
                        // The group key is the report caption, so one workbook is made for each
                        // report, with a sheet for each scope.
                        string name = ScopesPdfRules.BaseFileName(post_process, g.Key, null);

                        ExcelExporter.GoMultiSheet(g.Select(sct => ((Base.DataResults.SpreadsheetQuery.QueryAE_Base)sct.Item1._qq, sct.Item1._qr, sct.Item1._states_and_icons, ScopesPdfRules.ExcelTabName(sct.Item3))), name + ".xlsx", true, null);
                    }
                }
                else if (ScopesPdfRules.IsPdf(post_process))
                {
                    await RunPdfPostProcessingAsync(post_process, scs);
                }
            }
            catch (Exception ex)
            {
                Display.Notify("Error Generating Reports", ex.Message, category: Display2.Category.Error);
            }
            finally
            {
                // Runs on every way out, including the early returns, so no hidden spreadsheet is
                // left open.
                foreach (var sct in scs)
                {
                    // Each close has its own try, so one failure does not stop the rest from
                    // closing.
                    try { await sct.Item1.CloseThisSheet(); }
                    catch (Exception) { /* The window can already be closed by the user */ }
                }

                Update_Busy_Status(isBusy: false, caption: "");
            }
        }

        async Task OpenActivityStateTimeline(PivotTree.SavedScope savedScope, PivotTree.SavedReport savedReport)
        {
            // The subset's temp table is what the timeline reads; it is dropped once the window is closed,
            // or when the timeline could not be opened.
            ActivitySubsetDefinition_VM subset = null;
            try
            {
                subset = new ActivitySubsetDefinition_VM(savedScope);
                await subset.InitAsync(Application.Current.MainWindow.Dispatcher, false, null);
                await subset.BuildTheTempTable(ActivitySubsetDefinition_VM.Contexts.DefaultDashboard);

                var vm = new Reports.ActivityStateTimelineWindow_VM(savedScope, savedScope.D, subset);
                // ModalDialog.Show is awaited by nothing. The temp table is dropped in the
                // finally, after Show returns.
                ModalDialog.Show(new Reports.ActivityStateTimelineWindow { DataContext = vm }, null);
            }
            catch (Exception ex)
            {
                Display.Notify("Timeline Error", ex.Message, category: Display2.Category.Error);
            }
            finally
            {
                // Dropped only when a temp table was actually made, and before Dispose.
                if (subset?.TempTableRef != null) await subset.DropTempTable();
                subset?.Dispose();  
            }
        }

        // --------------------------------------------------------------
        // Group counts, run once per chosen scope at the chosen level
        // --------------------------------------------------------------
        //  Each picked scope is counted at the chosen folder level, and the counts are written together as one
        //  sheet apiece in a single Excel file, which is then opened.
        public async Task RunGroupCountsAsync(List<PivotTree.SavedScope> savedScopes)
        {
            if (savedScopes == null || savedScopes.Count == 0) return;

            // The setter only rejects values below 1, so the depth is clamped here to the levels
            // that exist. For example, 9 with 4 levels becomes 4.
            int depth = Math.Clamp(_GroupCountDepth, 1, PivotGroupCountRules.Levels.Count);
            string levelText = PivotGroupCountRules.Levels[depth - 1];

            var sheets = new List<GroupCountsSheet>();

            try
            {
                int index = 1;
                foreach (var savedScope in savedScopes)
                {
                    Update_Busy_Status(isBusy: true, caption: "Counting folders for " + savedScope.D, value: index, max: savedScopes.Count);

                    // A scope that fails is reported and left out. The others still go into the
                    // file.
                    try { sheets.Add(await PivotGroupCountsExporter.BuildSheetAsync(savedScope, depth, levelText)); }
                    catch (Exception ex) { Display.Notify("Group counts", savedScope.D + ": " + ex.Message, category: Display2.Category.Error); }

                    index++;
                }

                // No file is written when every scope failed.
                if (sheets.Count > 0)
                {
                    Update_Busy_Status(isBusy: true, caption: "Writing the Excel file");
                    PivotGroupCountsExporter.Write(sheets, openFile: true);
                }
            }
            catch (Exception ex)
            {
                Display.Notify("Error Generating Reports", ex.Message, category: Display2.Category.Error);
            }
            finally
            {
                Update_Busy_Status(isBusy: false, caption: "");
            }
        }


        // --------------------------------------------------------------
        // Post-processing - the PDFs
        // --------------------------------------------------------------
        //
        // Each kept spreadsheet is exported to PDF. The PDFs are then given their final names, merged per
        // report, or replaced by merged Activity Details PDFs, and opened (one) or listed (several).
        async Task RunPdfPostProcessingAsync(ScopesPostProcess option, List<Tuple<SpreadsheetControl, string, string>> scs)
        {
            // With no kept sheets, nothing is made or opened.
            if (scs.Count == 0) return;

            var named = ScopesPdfRules.NewNameSet();
            var opened = new List<string>();

            switch (option)
            {
                case ScopesPostProcess.PdfPerScope:   // a PDF of each spreadsheet
                    for (int i = 0; i < scs.Count; i++)
                    {
                        var sc = scs[i].Item1;
                        var caption = scs[i].Item2;
                        var searched = scs[i].Item3;

                        Update_Busy_Status(isBusy: true, caption: $"Making PDF {i + 1}/{scs.Count}: {caption} for {searched}");

                        var path = await ExportSheetToPdfAsync(sc);
                        if (path != null)
                        {
                            // The PDF keeps its folder and only gets its final name.
                            var moved = MoveToFinalName(path, Path.GetDirectoryName(path), ScopesPdfRules.BaseFileName(option, caption, searched), named);
                            if (moved != null) opened.Add(moved);
                        }
                    }
                    break;

                case ScopesPostProcess.PdfCombined:      // a PDF of each report with the same caption, merged
                    // The progress counter runs across all the groups, so it ends at scs.Count.
                    int made = 1;
                    foreach (var grp in scs.GroupBy(x => x.Item2).ToList())
                    {
                        var parts = new List<string>();

                        foreach (var sc in grp)
                        {
                            Update_Busy_Status(isBusy: true, caption: $"Making PDF {made}/{scs.Count}: {sc.Item2} for {sc.Item3}");
                            made++;

                            var path = await ExportSheetToPdfAsync(sc.Item1);
                            if (path != null) parts.Add(path);
                        }
                        // A report whose sheets all failed to export makes no merged file.
                        if (parts.Count == 0) continue;

                        Update_Busy_Status(isBusy: true, caption: $"Merging {parts.Count} PDFs into {grp.Key}");
                        // The merged file is moved into the folder of the first part.
                        var directory = Path.GetDirectoryName(parts[0]);
                        var finished = await MergeIntoOneAsync(parts);
                        var moved = finished == null ? null : MoveToFinalName(finished, directory, ScopesPdfRules.BaseFileName(option, grp.Key, null), named);
                        if (moved != null)
                        {
                            opened.Add(moved);
                            // The single PDFs are only deleted once the merged file is on its
                            // final name. When the move fails, they are kept.
                            DeleteQuietly(parts);
                        }
                    }
                    break;

                case ScopesPostProcess.ActivityPdfs:    // an Activity Details PDF per activity in each chosen scope
                    // The single PDFs are made in My Documents\Temp and merged into one file per sheet, which
                    // goes to the Activity Details export folder.
                    var detailOptions = ActivityDetailsExportOptions_VM.WithDefaultContent();
                    // The export folder is read before OutputDirectory is pointed at the temp
                    // folder below, which is where the single PDFs are made.
                    var bundleInto = detailOptions.OutputDirectory;
                    // Creates the folder so the final move into it can succeed.
                    Directory.CreateDirectory(bundleInto);
                    detailOptions.OutputDirectory = App.MyDocumentsTemp();

                    for (int i = 0; i < scs.Count; i++)
                    {
                        var sc = scs[i].Item1;
                        var caption = scs[i].Item2;
                        var searched = scs[i].Item3;

                        var grid = sc.ediGrid.DataContext as EditorGrid_VM;
                        // Duplicates by id are removed, so an activity listed twice on a sheet is
                        // drawn only once.
                        var ids = grid?.GetAllActivities().Where(a => a != null).DistinctBy(a => a.id).ToList() ?? new List<ActivityInstance>();
                        // A sheet without activities makes no file.
                        if (ids.Count == 0) continue;

                        var parts = new List<string>();
                        int failed = 0;

                        for (int a = 0; a < ids.Count; a++)
                        {
                            Update_Busy_Status(isBusy: true, caption: $"Sheet {i + 1}/{scs.Count} ({caption} for {searched}): activity {a + 1}/{ids.Count} '{ids[a].D}'");

                            // One activity that will not draw must not cost the others
                            try
                            {
                                var document = new ActivityDocumentForExport_VM(detailOptions);
                                await document.Init(ids[a].id);
                                var path = await new ActivityExporter(detailOptions).ExportToPDF(document, detailOptions);
                                if (path != null) parts.Add(path);
                            }
                            catch (Exception) { failed++; }
                        }
                        // Activities that could not be drawn are reported once per sheet, not once
                        // per activity.
                        if (failed > 0) Display.Notify("Activity PDFs", $"{failed} of {ids.Count} activities in {searched} could not be drawn and are not in the file.", category: Display2.Category.Error);
                        if (parts.Count == 0) continue;

                        Update_Busy_Status(isBusy: true, caption: $"Merging {parts.Count} activity PDFs for {searched}");
                        var finished = await MergeIntoOneAsync(parts);
                        var moved = finished == null ? null : MoveToFinalName(finished, bundleInto, ScopesPdfRules.BaseFileName(option, caption, searched), named);
                        if (moved != null)
                        {
                            opened.Add(moved);
                            DeleteQuietly(parts);
                        }
                        else
                        {
                            // The single files are left in place so the work is not lost.
                            Display.Notify("Activity PDFs", $"The PDFs for {searched} could not be merged. The single files are in {App.MyDocumentsTemp()}.", category: Display2.Category.Error);
                        }
                    }
                    break;
            }

            // One file is opened. Several are only listed by folder, taken from the first file.
            if (opened.Count == 1)
                FileOperations.OpenFileOnWindows(opened[0]);
            else if (opened.Count > 1)
                Display.Notify(ScopesPdfRules.SavedCaption(option, opened.Count), "They are in " + Path.GetDirectoryName(opened[0]), Display2.Category.Success);
        }

        // Exports one spreadsheet to PDF with the saved export settings, without opening the file and
        // without sign-off strip, cover or leading and trailing PDFs.
        static async Task<string> ExportSheetToPdfAsync(SpreadsheetControl sc)
        {
            var subset = sc.vm.subset;
            var options = new SpreadsheetExportOptions_VM(sc.ediGrid, subset.DataSourceIsPivotTreeAndHasAnotherLevel, subset.DataSourceIsPivotTree);
            // The saved settings are loaded first and then overridden, so each sheet's PDF has
            // only the sheet itself.
            options.LoadSettings();
            options.OpenFileAfterExport = false;
            options.IncludeSignOffStrip = false;
            options.ClearCoverImage();
            options.CoverText = null;
            options.LeadingPdfPath = null;
            options.TrailingPdfPath = null;
            var sfe = new SpreadsheetDocumentForExport_VM(options);
            await sfe.Init();
            return await new SpreadsheetExporter(sfe).ExportToPDF(Application.Current.Dispatcher);
        }

        // Merges the parts into one PDF in My Documents\Temp under a temporary name; null when the merged
        // file was not made.
        static async Task<string> MergeIntoOneAsync(List<string> parts)
        {
            var temp = App.MyDocumentsTemp();
            // A random seven-digit name keeps runs from reusing one temp name. The result is only
            // trusted if the file exists afterwards.
            var shortName = $"scopes{Random.Shared.Next(1000000, 9999999)}";

            await MergePdfs.Go(new PdfMergeAction
            {
                OriginalFilename = null,
                FinalFileName = shortName + ".pdf",
                ShortFilenameNoExtension = shortName,
                WorkingDirectory = temp,
                LeadingFileList = new List<PdfMergeFile>(),
                InputFileList = parts.Select(p => new PdfMergeFile(p)).ToList(),
            });

            var merged = Path.Combine(temp, shortName + ".pdf");
           // The merge's own result is not read. The presence of the file is what counts.
           return File.Exists(merged) ? merged : null;
        }

        // Moves the file to the first free name made from baseName, trying the next name when one cannot
        // be written; null after 50 attempts.
        static string MoveToFinalName(string source, string folder, string baseName, ISet<string> usedNames)
        {
            // After 50 names fail, null is returned and the source stays where it is.
            for (int i = 0; i < 50; i++)
            {
                var target = Path.Combine(folder, ScopesPdfRules.NextFreeName(baseName, usedNames) + ".pdf");
                // When the target is the source itself (compared case-insensitively), there is
                // nothing to move.
                if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase)) return target;

                // overwrite: true replaces an existing file. An IOException (such as a file in
                // use) or a denied access moves on to the next free name.
                try { File.Move(source, target, overwrite: true); return target; }
                catch (IOException) { /* taken or in use; the next name is tried */ }
                catch (UnauthorizedAccessException) { }
            }

            return null;
        }

        // Once the merged file is on its final name the single files are not needed any more.
        static void DeleteQuietly(IEnumerable<string> files)
        {
            foreach (var f in files)
            {
                // A file that cannot be deleted is left behind without an error.
                try { File.Delete(f); } catch (Exception) { /* still in use */ }
            }
        }
        // --------------------------------------------------------------
        // Bindables - what was picked
        // --------------------------------------------------------------

        ScopesMake _Make;
        ScopesFiles _Files;

        // What gets made: on screen, in Excel, as a PDF, or as activity PDFs - mutually exclusive, one
        // radio property each.
        public bool MakeOnScreen
        {
            get { return _Make == ScopesMake.OnScreen; }
            set { if (value) SetMake(ScopesMake.OnScreen); }
        }
        public bool MakeExcel
        {
            get { return _Make == ScopesMake.Excel; }
            set { if (value) SetMake(ScopesMake.Excel); }
        }
        public bool MakePdf
        {
            get { return _Make == ScopesMake.Pdf; }
            set { if (value) SetMake(ScopesMake.Pdf); }
        }
        public bool MakeActivityPdfs
        {
            get { return _Make == ScopesMake.ActivityPdfs; }
            set { if (value) SetMake(ScopesMake.ActivityPdfs); }
        }

        void SetMake(ScopesMake make)
        {
            // The same choice again raises nothing.
            if (_Make == make) return;
            _Make = make;
            RefreshRunCard();
        }

        // A file for each scope, or one file for all of them.
        public bool FilesEachScope
        {
            get { return _Files == ScopesFiles.EachScope; }
            set { if (value) SetFiles(ScopesFiles.EachScope); }
        }

        public bool FilesOneFile
        {
            get { return _Files == ScopesFiles.OneFile; }
            set { if (value) SetFiles(ScopesFiles.OneFile); }
        }

        //  What the two file choices say depends on what gets made.
        public string FilesEachScopeText { get { return ScopesRunRules.EachScopeText(_Make); } }
        public string FilesOneFileText { get { return ScopesRunRules.OneFileText(_Make); } }

        void SetFiles(ScopesFiles files)
        {
            if (_Files == files) return;
            _Files = files;
            RefreshRunCard();
        }

        // --------------------------------------------------------------
        // The Reports card - group counts
        // --------------------------------------------------------------

        // The folder level to count at, from 1.
        public int SelectedGroupCountDepth
        {
            get { return _GroupCountDepth; }
            set
            {
                // Values below 1 are ignored. There is no upper limit here, so RunGroupCountsAsync
                // clamps the value.
                if (value < 1 || _GroupCountDepth == value) return;
                _GroupCountDepth = value;
                RaisePropertyChanged("SelectedGroupCountDepth");
            }
        }

        // One entry per level of the pivot tree, captioned with the tree's folder names when they are known.
        public List<GroupCountLevelChoice> GroupCountLevelChoices { get; private set; } = DefaultLevelChoices(null);

        static List<GroupCountLevelChoice> DefaultLevelChoices(IReadOnlyList<string> captions)
        {
            var choices = new List<GroupCountLevelChoice>();
            for (int i = 1; i <= PivotGroupCountRules.Levels.Count; i++)
                choices.Add(new GroupCountLevelChoice(i, PivotGroupCountRules.LevelChoice(i, i <= (captions?.Count ?? 0) ? captions[i - 1] : null)));
            return choices;
        }

        // What the picked scopes come to, in words (ScopesRunRules.ScopeLine)
        public string ScopeLine { get; private set; } = ScopesRunRules.ScopeLine(ScopesPick.Nothing, null);

        //  A hint under the scope line, when ScopesRunRules has one.
        public string ScopeHint { get; private set; }
        public bool HasScopeHint { get { return !String.IsNullOrEmpty(ScopeHint); } }

        //  How many scopes are picked, shown as a badge when more than one.
        public int PickedScopeCount { get; private set; }
        public bool ShowScopeCount { get { return PickedScopeCount > 1; } }
        public string ScopeCountText { get { return $"{PickedScopeCount} picked"; } }

        //  What the plan shows (ScopesRunRules.Plan)
        public bool ShowMake { get { return _Plan.ShowMake; } }
        public bool ShowFiles { get { return _Plan.ShowFiles; } }
        public bool ShowLevel { get { return _Plan.ShowLevel; } }

        public string StepThreeNote { get { return _Plan.StepThreeNote; } }
        public bool HasStepThreeNote { get { return !String.IsNullOrEmpty(_Plan.StepThreeNote); } }

        //  The format line and the last step's caption (ScopesRunRules.StepThreeTitle)
        public string FormatLine { get; private set; } = ScopesRunRules.FormatLine(ScopesFormatKind.None, null, null);
        public string StepThreeTitle { get; private set; } = ScopesRunRules.StepThreeTitle(ScopesFormatKind.None);

        //  The line over the button, from the plan.
        public string GoLine { get { return _Plan.GoLine; } }

        //  What the three steps track: the scope pick, the format pick and the plan behind them.
        public bool Step1Done { get; private set; }

        public bool Step2Done { get; private set; }
        public bool Step3Done { get { return _Plan.CanGo; } }
        public bool CanGo { get { return _Plan.CanGo; } }

        // --------------------------------------------------------------
        // Watching the two trees' selections
        // --------------------------------------------------------------

        // The tree cores whose selection the run card reads, kept so each is subscribed once.
        WpfCore_VM _WatchedScopes;
        WpfCore_VM _WatchedReports;

        public void WatchTrees()
        {
            // The trees belong to the current scope container, so the view reads them again here.
            RaisePropertyChanged(nameof(ScopesTree_VM));
            RaisePropertyChanged(nameof(ReportsTree_VM));

            var scopes = ScopesTree_VM?.Core;
            // Compared by reference, so a core replaced by a new scope container is unsubscribed
            // and the new one subscribed once. Calling this again with the same cores adds no
            // second handler.
            if (!ReferenceEquals(scopes, _WatchedScopes))
            {
                if (_WatchedScopes != null) _WatchedScopes.SelectionChanged -= OnTreePickChanged;
                _WatchedScopes = scopes;
                if (scopes != null) scopes.SelectionChanged += OnTreePickChanged;
            }

            var reports = ReportsTree_VM?.Core;
            if (!ReferenceEquals(reports, _WatchedReports))
            {
                if (_WatchedReports != null) _WatchedReports.SelectionChanged -= OnTreePickChanged;
                _WatchedReports = reports;
                if (reports != null) reports.SelectionChanged += OnTreePickChanged;
            }

            RefreshRunCard();
        }

        void OnTreePickChanged(object sender, EventArgs e)
        {
            RefreshRunCard();
        }

        // Rebuilds the level choices with the captions below the picked scopes; only the latest request is
        // applied, and the defaults are kept when the captions cannot be read.
        async Task RefreshLevelChoicesAsync(List<ScopeNode_VM> nodes)
        {
            // Every call takes a new ticket. A call that finishes after a newer one has started
            // drops its result, so only the latest pick sets the choices.
            int ticket = ++_LevelChoicesTicket;
            IReadOnlyList<string> captions = null;
            try
            {
                if (nodes != null) captions = await CaptionsBelowPickedScopesAsync(nodes);
            }
            catch { }   // keeps the defaults

            if (ticket != _LevelChoicesTicket) return;

            var choices = DefaultLevelChoices(captions);
            // The same choices are not raised again, so the level combo keeps its selection.
            if (choices.SequenceEqual(GroupCountLevelChoices)) return;

            GroupCountLevelChoices = choices;
            RaisePropertyChanged(nameof(GroupCountLevelChoices));
            // Raised again so the bound depth is reapplied to the new list.
            RaisePropertyChanged(nameof(SelectedGroupCountDepth));
        }

        int _LevelChoicesTicket;

        // Rebuilds everything the run card shows from what is selected on the two trees and the radios.
        public void RefreshRunCard()
        {
            var (pick, nodes) = ReadScopePick();
            var (kind, formats, badChoice) = ReadFormatPick();

            // Only a pick of saved scopes is counted. Any other pick shows 0 and hides the badge.
            PickedScopeCount = pick == ScopesPick.Scopes ? nodes.Count : 0;
            Step1Done = pick == ScopesPick.Scopes && PickedScopeCount > 0;
            Step2Done = kind != ScopesFormatKind.None && formats.Count > 0;

            ScopeLine = ScopesRunRules.ScopeLine(pick, nodes?.Select(n => n.Description).ToList());
            ScopeHint = ScopesRunRules.ScopeHint(pick, PickedScopeCount);
            FormatLine = ScopesRunRules.FormatLine(kind, formats.Select(n => n.Description).ToList(), badChoice);
            StepThreeTitle = ScopesRunRules.StepThreeTitle(kind);

            _Plan = ScopesRunRules.Plan(new ScopesRunInput(pick, PickedScopeCount, kind, formats.Count, _Make, _Files, formats.FirstOrDefault()?.Description));

            // Not awaited. The choices update when the captions arrive, and the ticket discards
            // stale results.
            if (kind == ScopesFormatKind.GroupCounts) RefreshLevelChoicesAsync(pick == ScopesPick.Scopes ? nodes : null);

            // Everything shown is raised on every refresh, because most of the values depend on
            // several picks at once.
            foreach (var name in new[] { nameof(MakeOnScreen), nameof(MakeExcel), nameof(MakePdf), nameof(MakeActivityPdfs), nameof(FilesEachScope), nameof(FilesOneFile), nameof(FilesEachScopeText), nameof(FilesOneFileText), nameof(GroupCountLevelChoices), nameof(SelectedGroupCountDepth), nameof(ScopeLine), nameof(ScopeHint), nameof(HasScopeHint), nameof(PickedScopeCount), nameof(ShowScopeCount), nameof(ScopeCountText), nameof(FormatLine), nameof(StepThreeTitle), nameof(ShowMake), nameof(ShowFiles), nameof(ShowLevel), nameof(StepThreeNote), nameof(HasStepThreeNote), nameof(GoLine), nameof(CanGo), nameof(Step1Done), nameof(Step2Done), nameof(Step3Done) })
                RaisePropertyChanged(name);

            //  GenerateClickedCommand_CanExecute is asked again.
            CommandManager.InvalidateRequerySuggested();
        }

        //  The last plan the run card was built from.
        ScopesRunPlan _Plan = ScopesRunRules.Plan(new ScopesRunInput(ScopesPick.Nothing, 0, ScopesFormatKind.None, 0, ScopesMake.OnScreen, ScopesFiles.EachScope, null));

        ScopesRunPlan CurrentPlan()
        {
            var (pick, nodes) = ReadScopePick();
            var (kind, formats, _) = ReadFormatPick();
            return ScopesRunRules.Plan(new ScopesRunInput(pick, pick == ScopesPick.Scopes ? nodes.Count : 0, kind, formats.Count, _Make, _Files, formats.FirstOrDefault()?.Description));
        }

        // What was picked on the Scopes tree as it is right now: nothing or a root counts as not ready,
        // and only saved scopes make a pick.
        (ScopesPick, List<ScopeNode_VM>) ReadScopePick()
        {
            var selected = ScopesTree_VM?.Core?.SelectedNodes?.OfType<ScopeNode_VM>().ToList() ?? new List<ScopeNode_VM>();

            // A root node in the pick, or an empty pick, makes the whole pick not ready.
            if (selected.Count == 0 || selected.Exists(n => n.IsRootNode)) return (ScopesPick.Nothing, new List<ScopeNode_VM>());
            // Any node that is not a saved scope makes the pick not ready.
            if (selected.TrueForAll(n => n.Obj is PivotTree.SavedScope)) return (ScopesPick.Scopes, selected);
            return (ScopesPick.Nothing, new List<ScopeNode_VM>());
        }

        // What was picked on the Reports tree: one kind of report, or not ready - with the first leaf that
        // is not a report, when there is one, for the format line to name.
        (ScopesFormatKind, List<ScopeNode_VM>, string badChoice) ReadFormatPick()
        {
            var selected = ReportsTree_VM?.Core?.SelectedNodes?.OfType<ScopeNode_VM>().ToList() ?? new List<ScopeNode_VM>();
            if (selected.Count == 0 || selected.Exists(n => n.IsRootNode)) return (ScopesFormatKind.None, new List<ScopeNode_VM>(), null);

            var kinds = selected.Select(n => KindOf(n.Obj)).Distinct().ToList();
            // Reports of mixed kinds, or any leaf that is not a report, are not ready. The first
            // such leaf is named in the format line.
            if (kinds.Count != 1 || kinds[0] == ScopesFormatKind.None)
                return (ScopesFormatKind.None, new List<ScopeNode_VM>(), selected.FirstOrDefault(n => KindOf(n.Obj) == ScopesFormatKind.None)?.Description);

            return (kinds[0], selected, null);
        }

        static ScopesFormatKind KindOf(Obj o)
        {
            if (o is SavedReport r)
            {
                // The -10 id is checked before B, so it is group counts whatever its destination.
                if (r.id == -10) return ScopesFormatKind.GroupCounts;

                if (r.B == SavedReport.OutputDestination.Spreadsheet) return ScopesFormatKind.Spreadsheet;
                if (r.B == SavedReport.OutputDestination.Dashboard) return ScopesFormatKind.Dashboard;
                if (r.B == SavedReport.OutputDestination.Timeline) return ScopesFormatKind.Chart;
            }
            return ScopesFormatKind.None;
        }

        // The pivot tree's folder captions below the level each picked scope ends at; null unless every
        // picked scope gives the same captions.
        async Task<IReadOnlyList<string>> CaptionsBelowPickedScopesAsync(List<ScopeNode_VM> nodes)
        {
            var core = App.CurrentScopeContainer?.CurrentPivotCore;
            var pt = core?.pt;
            // Returns null without a current pivot tree, which keeps the default captions.
            if (pt == null || nodes.Count == 0) return null;

            var treeLevels = (await PivotLevelNames.GetAsync(pt, true)).Select(n => PivotLevelNameRules.WithExample(n.Name, n.Example)).ToList();

            IReadOnlyList<string> shared = null;
            foreach (var node in nodes)
            {
                var level = ScopedLevelOf(node, pt.id, core);
                // One scope whose level is unknown gives null for all of them.
                if (level == null) return null;

                var captions = PivotGroupCountRules.CaptionsBelow(treeLevels, level.Value, PivotGroupCountRules.Levels.Count);
                if (shared == null) shared = captions;
                else if (!shared.SequenceEqual(captions)) return null;
            }
            return shared;
        }

        // The pivot tree level a picked scope ends at: for "Current Selection" the level of the selected
        // folders, for the scoped nodes their level, and for a saved pivot-tree scope the level it keeps,
        // but only when it was taken from this tree. null when it is not known.
        int? ScopedLevelOf(ScopeNode_VM node, int treeId, PivotCoreWPF_VM core)
        {
            switch (node.Obj?.id)
            {
                case -2:
                    // A handed-over scope's level is not known.
                    if (_SwitchedHereFromTree_SavedScope != null) return null;

                    var selected = GetLivePivotSelection(core);
                    // With any activity in the selection there is no single folder level.
                    // Otherwise the first folder's level is used.
                    if (selected.Count <= 0 || selected.Exists(x => x.Obj is ActivityInstance)) return null;
                    return selected[0].Level;

                case -1:
                    var picked = App.CurrentScopeContainer?.gcw?.ScopedToPivotTreeNodes;
                    // With no scoped nodes the whole tree is meant, which is level 0.
                    return picked != null && picked.Count > 0 ? picked[0].Level : 0;

                default:
                    if (!(node.Obj is PivotTree.SavedScope saved) || saved.C != PivotTree.SavedScope.ScopeSource.PivotTree) return null;
                    // The scope's level is only used when the tree id kept in its attribute 11
                    // matches this tree.
                    if (!int.TryParse(saved.SystemAtts?[11].DataRec?.vString(), out int fromTreeId) || fromTreeId != treeId) return null;
                    return PivotGroupCountRules.ScopedLevelFromNodeString(saved.SystemAtts[10].DataRec?.vString());
            }
        }
    }
}
