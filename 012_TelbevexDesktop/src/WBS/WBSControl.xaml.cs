using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telbevex.Base.Objects;
using Telbevex.Base.Business;
using Telbevex.Base.Business.Xer;
using Telbevex.Desktop.DesktopTreeMVVM.WBS;
using Telbevex.Desktop.WBS.Gantt;
using Telbevex.Desktop.WBS.ProofCard;
using Telbevex.WpfInterop.Tree;
using Telbevex.WpfInterop.TreeMVVM;
using Telbevex.WpfInterop;
using Telbevex.Base.ViewModels;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools;
using WBSNode_VM = Telbevex.Desktop.DesktopTreeMVVM.WBS.WBSNode_VM;

namespace Telbevex.Desktop.WBS
{
    public partial class WBSControl : UserControl
    {
        private bool _initialized;
        private bool _suppressTreeSelectionSync;
        private GanttLayout _cachedLayout = new GanttLayout();
        private Style? _originalTreeItemStyle;
        private readonly Dictionary<int, WorkPackageProofCard> _proofCards = new();

        private GanttCanvas? _canvas;
        private GanttDateHeader? _dateHeader;
        private GanttTimeScale? _timeScale;
        private bool _syncingHScroll;
        private bool _deferredInitHooked;
        private int _fitRetries;
        /// <summary>
        /// True once the analyst has steered the zoom. A viewport resize must then
        /// scroll, never rescale. Zoom To Fit clears it again.
        /// </summary>
        private bool _manualZoom;
        /// <summary>
        /// The selected scope changed while this tab was not on show, so the schedule
        /// on screen still belongs to the old scope. Re-queried when the tab is next shown.
        /// </summary>
        private bool _scopeDirty;
        /// <summary>
        /// A schedule query is in flight; a second one would hand the first one's
        /// answer to the screen.
        /// </summary>
        private bool _dataLoading;

        public WBSControl()
        {
            InitializeComponent();
            Loaded += WBSControl_Loaded;
        }

        //=============================================================================================

        private void WBSControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initialized) return;

            // Loaded can fire while the tab is still hidden. Initializing then would leave an
            // empty panel that never retries, so wait for real visibility instead.
            if (!IsVisible)
            {
                if (!_deferredInitHooked)
                {
                    _deferredInitHooked = true;
                    // The original Loaded args are reused on the deferred call. Only one handler
                    // is ever hooked, guarded by _deferredInitHooked, and _initialized makes any
                    // later visibility change a no-op.
                    IsVisibleChanged += (_, args) => { if (args.NewValue is bool v && v) WBSControl_Loaded(this, e); };
                }
                return;
            }

            Telbevex.WpfInterop.TreeMVVM.Tree tree = (Telbevex.WpfInterop.TreeMVVM.Tree)FindName("wbsTree");
            if (tree != null)
            {
                tree.dtvw.AllowDrop = true;
                tree.dtvw.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(Tree_ItemExpandedCollapsed));
                tree.dtvw.AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler(Tree_ItemExpandedCollapsed));
                tree.dtvw.SelectedItemChanged += Tree_SelectedItemChanged;
            }

            if (DataContext is WBS_VM vm)
            {
                if (vm.Core is WBSCore_VM core)
                {
                    // Expanding a node loads its children lazily; the Gantt rows must be rebuilt
                    // once they arrive or the new rows would have no bars.
                    core.ChildrenLoaded += (_, node) => RefreshGanttLayout();
                    // ScopeChanged may be raised off the UI thread or mid-update, so the reload is
                    // posted to the dispatcher rather than run inline.
                    vm.ScopeChanged += () => Dispatcher.BeginInvoke(() => { _ = ReloadForScopeAsync(); });
                    // A scope change that arrived while the tab was hidden only sets _scopeDirty;
                    // this handler performs the deferred reload on the next show.
                    IsVisibleChanged += (_, args) => { if (args.NewValue is bool v && v && _scopeDirty) _ = ReloadForScopeAsync(); };
                }
            }

            InitToolbar();
            _initialized = true;
        }

        private void InitToolbar()
        {
            btnRefresh.Click += BtnRefresh_Click;
            btnImportP6.Click += BtnImportP6_Click;

            //--- Importing a schedule is a project function. On a team it would write into a
            //    structure that belongs to the project itself.
            if ((DataContext as WBS_VM)?.proj_or_team?.A == ObjTypes.Team)
                btnImportP6.Visibility = Visibility.Collapsed;

            btnZoomIn.Click += (_, _) => ZoomBy(1.30);
            btnZoomOut.Click += (_, _) => ZoomBy(1.0 / 1.30);
            btnZoomFit.Click += (_, _) => FitToViewport();

            chkHideEmpty.Checked += async (_, _) => await ApplyHideEmptyAsync(true);
            chkHideEmpty.Unchecked += async (_, _) => await ApplyHideEmptyAsync(false);

            ShowGanttSplit();
            _ = InitDataAsync();
        }

        private void SyncHScrollBar()
        {
            if (hScroll == null || bodyScrollViewer == null) return;
            hScroll.Maximum = Math.Max(0, bodyScrollViewer.ScrollableWidth);
            hScroll.ViewportSize = bodyScrollViewer.ViewportWidth > 0
                ? bodyScrollViewer.ViewportWidth
                : bodyScrollViewer.ActualWidth;
            hScroll.Value = bodyScrollViewer.HorizontalOffset;
            hScroll.IsEnabled = hScroll.Maximum > 0;
        }

        private void SyncTreeHScrollBar()
        {
            if (treeHScroll == null || treeScrollViewer == null) return;
            treeHScroll.Maximum = Math.Max(0, treeScrollViewer.ScrollableWidth);
            treeHScroll.ViewportSize = treeScrollViewer.ViewportWidth > 0
                ? treeScrollViewer.ViewportWidth
                : treeScrollViewer.ActualWidth;
            treeHScroll.Value = treeScrollViewer.HorizontalOffset;
            treeHScroll.IsEnabled = treeHScroll.Maximum > 0;
        }

        //=============================================================================================

        private void ShowBusy(string status)
        {
            txtBusyStatus.Text = status;
            busyOverlay.Visibility = Visibility.Visible;
        }

        private void SetBusy(string status) =>
            Dispatcher.BeginInvoke(() => { txtBusyStatus.Text = status; });

        private void HideBusy() => busyOverlay.Visibility = Visibility.Collapsed;

        //=============================================================================================

        /// <summary>
        /// Resize the timescale by the given factor and repaint.
        /// </summary>
        internal void ZoomBy(double factor)
        {
            if (_timeScale == null || _cachedLayout == null || _canvas == null || _dateHeader == null) return;
            _manualZoom = true;
            // Example: 10 px/day times 1.30 gives 13; the scale is kept between 0.2 and 60 px/day.
            _timeScale.PixelsPerDay = Math.Clamp(_timeScale.PixelsPerDay * factor, 0.2, 60);
            _cachedLayout.RecalculatePixelPositions(_timeScale);
            _canvas.SetLayout(_cachedLayout, _timeScale);
            _dateHeader.SetTimeScale(_timeScale);
            // Re-sync the scrollbar once the canvas and the header have redrawn.
            Dispatcher.BeginInvoke(SyncHScrollBar, DispatcherPriority.Loaded);
        }

        //=============================================================================================

        /// <summary>
        /// Hides or shows the work packages without planned dates, then reloads the tree
        /// and the schedule.
        /// </summary>
        private async Task ApplyHideEmptyAsync(bool on)
        {
            if (DataContext is not WBS_VM vm || vm.Core is not WBSCore_VM core) return;

            ShowBusy("Reloading the schedule…");
            try
            {
                core.HideEmptyWorkPackages = on;

                await vm.RefreshRoot(Application.Current.Dispatcher);
                await LoadFolderRollupsAndShowGanttAsync();
            }
            catch (Exception ex)
            {
                WBSDiagnostics.Log(nameof(ApplyHideEmptyAsync), "FAILED: " + ex.Message);
                Display.Notify("Schedule", ex.Message, Display2.Category.Error);
            }
            finally { HideBusy(); }
        }

        /// <summary>
        /// Shows a note when the tree is empty because the current scope hides its work packages,
        /// so the analyst never sees a blank panel that looks like success.
        /// </summary>
        private void ShowNothingToShow()
        {
            WBS_VM? vm = DataContext as WBS_VM;
            var core = vm?.Core as WBSCore_VM;
            var root = vm?.Core.TreeRoot_DataNode;

            // The hidden work packages are not in the tree at all, so an empty tree may still
            // belong to a project full of work packages the current scope excludes.
            bool emptyBecauseScope = core?.HideEmptyWorkPackages == true
                                     && root is { ChildrenLoaded: true } && (root.Children?.Count ?? 0) == 0;

            txtNothingToShow.Text = emptyBecauseScope ? ScheduleScopeRules.NothingToShow(vm?.ActivitiesInScope) : "";
            txtNothingToShow.Visibility = emptyBecauseScope ? Visibility.Visible : Visibility.Collapsed;
        }

        //=============================================================================================

        /// <summary>
        /// Re-queries the schedule for the current scope and redraws — discarding every proof card,
        /// since a card knows only its work package and not whether that package is still in scope.
        /// Runs on the first frame the tab is on show if the scope changed while it was away.
        /// </summary>
        private async Task ReloadForScopeAsync()
        {
            if (DataContext is not WBS_VM vm) return;
            // A hidden tab or a load already running only marks the scope dirty. The running load
            // re-checks the flag in its loop, and the visibility handler picks it up on show.
            if (!IsVisible || _dataLoading) { _scopeDirty = true; return; }

            _dataLoading = true;
            ShowBusy("Applying your scope…");
            try
            {
                do
                {
                    // The flag is cleared before the awaits so a scope change raised during them
                    // sets it again and triggers another pass.
                    _scopeDirty = false;
                    // The scope has just changed: refetch the roll-ups before rebuilding the tree.
                    await vm.FetchFolderRollupsAsync();
                    await vm.RefreshRoot(Application.Current.Dispatcher);
                    await vm.LoadFolderRollupsAsync(fetch: false);

                    // Every card is dropped because a card cannot tell whether its work package is
                    // still in scope. SyncProofCardOverlay recreates the ones the new layout asks
                    // for.
                    foreach (var card in _proofCards.Values) proofCardOverlay.Children.Remove(card);
                    _proofCards.Clear();

                    if (vm.GanttData?.Layout != null)
                        ApplyLayout(vm.GanttData.Layout, vm.GanttData.TimeScale);

                    ShowNothingToShow();
                }
                while (_scopeDirty && IsVisible);   // another change while the tree was being rebuilt
            }
            catch (Exception ex)
            {
                WBSDiagnostics.Log(nameof(ReloadForScopeAsync), "FAILED: " + ex.Message);
                Display.Notify("Schedule", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // Cleared in finally so a failed reload never blocks later ones.
                _dataLoading = false;
                HideBusy();
            }
        }

        //=============================================================================================

        private async Task InitDataAsync()
        {
            if (DataContext is not WBS_VM vm) return;
            // The busy hook posts through the dispatcher, so progress may be reported from any
            // thread.
            vm.BusyStatus = SetBusy;             // the big inner refresh sweeps report progress
            ShowBusy("Loading the schedule…");
            // Set before the first await so a scope change during the initial load is deferred
            // rather than run in parallel.
            _dataLoading = true;
            try
            {
                //--- Lade zuerst die WBS-Einstellungen
                await vm.LoadWBSSettingsAsync();

                //--- Baue den WBS-Tree
                //--- Die Work Package Proof Cards werden via SyncProofCardOverlay erstellt
                await vm.RefreshRoot(Application.Current.Dispatcher);

                //--- Lade Folder Rollups und zeige Gantt
                await LoadFolderRollupsAndShowGanttAsync();
            }
            catch (Exception ex) { WBSDiagnostics.Log(nameof(InitDataAsync), "FAILED: " + ex.Message); }
            finally { _dataLoading = false; HideBusy(); }

            // The scope may have changed while the schedule was loading.
            if (_scopeDirty) _ = ReloadForScopeAsync();
        }

        //=============================================================================================

        /// <summary>
        /// Imports a Primavera P6 schedule from an XER export into the project's folders and work
        /// packages after a preview the user confirms, then derives the due dates of the activities
        /// under the touched work packages.
        /// </summary>
        private async void BtnImportP6_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not WBS_VM vm) return;

            //--- 1. The file to import
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "P6 XER export (*.xer)|*.xer|All Files (*.*)|*.*",
                Title = "Import a Primavera P6 schedule"
            };
            if (dlg.ShowDialog() != true) return;
            var fileName = System.IO.Path.GetFileName(dlg.FileName);

            try
            {
                //--- 2. What the file holds, as a plain import plan.
                ShowBusy("Reading the P6 schedule…");
                // Reading and parsing the file run on a worker thread so the UI keeps painting the
                // busy overlay.
                var plan = await Task.Run(() => XerWbsImportPlan.From(XerSchedule.From(XerReader.Read(dlg.FileName))));

                if (plan.Tasks.Count == 0)
                {
                    //--- Nothing can be imported — reporting 0/0 would read as a successful import
                    //    of an empty file.
                    Display.Notify("Import from P6",
                                   $"{fileName} holds no task with a task code and planned dates. Nothing to import.",
                                   Display2.Category.Error);
                    return;
                }

                // With confirmImport true the call returns only counts for the preview; the second
                // call with false performs the writes.
                var preview = await Tools.AE.ImportP6ScheduleAsync(plan, dryRun: true);
                // The overlay is hidden before any dialog so it does not cover the question.
                HideBusy();
                if (preview == null) return;   // cancelled

                // Example: 2 tasks without code, 1 without dates and 3 duplicates give skipped =
                // 6.
                var skipped = plan.SkippedNoCode + plan.SkippedNoDates + plan.SkippedDuplicateCode;

                //--- 3. The whole summary is built before the user decides.
                string settingsSentence = preview.MakesProjectP6Planned
                    ? "This makes the project P6-planned. From now on its dates come from P6, and due dates can no longer be set by hand.\n\n"
                    : "";
                string sentence =
                    $"{fileName}\n\n" +
                    settingsSentence +
                    $"Folders: {preview.FoldersCreated} new of {preview.FoldersInFile}.\n" +
                    $"Work packages: {preview.WorkPackagesCreated} new, {preview.WorkPackagesUpdated} changed, {preview.WorkPackagesUnchanged} unchanged.\n" +
                    (preview.WorkPackagesParentDiffers > 0 ? $"{preview.WorkPackagesParentDiffers} sit under a different folder than in P6. They stay where they are.\n" : "") +
                    (preview.WorkPackagesNotInFile > 0 ? $"{preview.WorkPackagesNotInFile} in this project are not in the file. They are left alone.\n" : "") +
                    (skipped > 0 ? $"{skipped} P6 task(s) skipped: {plan.SkippedNoCode} with no code, {plan.SkippedNoDates} with no dates, {plan.SkippedDuplicateCode} with a repeated code.\n" : "") +
                    "\nNothing is deleted. Due dates of activities under changed work packages are re-derived; dates set by hand stay.\n\nImport?";

                // Nothing new and nothing changed means no writes; unchanged packages alone do not
                // count as work.
                if (preview.FoldersCreated + preview.WorkPackagesCreated + preview.WorkPackagesUpdated == 0)
                {
                    Display.Notify("Import from P6", $"The schedule already matches this file. Nothing to import.", Display2.Category.Error);
                    return;
                }

                if (Display2.QuestionDialog("Import from P6", sentence) != MessageBoxResult.Yes) return;

                ShowBusy("Importing the P6 schedule…");
                var result = await Tools.AE.ImportP6ScheduleAsync(plan, dryRun: false);
                if (result == null) return;

                //--- 4. The imported work packages now carry their dates, so let the server derive
                //       the activities under them.
                string derived = "";
                // Derivation is asked for only when the import touched work packages; an empty id
                // list is never sent.
                if (result.TouchedWorkPackageIds.Count > 0)
                {
                    ShowBusy("Deriving due dates…");
                    var der = await Tools.AE.DeriveActivityDueDatesAsync(result.TouchedWorkPackageIds, vm.proj_or_team.id, false);
                    if (der != null) derived = $" {der.ActivitiesWritten} due date(s) derived" +
                                               (der.ActivitiesOverridden > 0 ? $", {der.ActivitiesOverridden} set by hand left alone." : ".");
                }

                Display.Notify("Schedule imported",
                               $"{result.FoldersCreated} folder(s) and {result.WorkPackagesCreated} work package(s) created, " +
                               $"{result.WorkPackagesUpdated} updated.{derived}",
                               Display2.Category.Info);

                //--- 5. reload the tree and the schedule
                vm.RefreshClicked();
                // Roll-ups and the Gantt are reloaded after the tree refresh, so the bars reflect
                // the imported dates.
                await LoadFolderRollupsAndShowGanttAsync();
            }
            catch (Exception ex)
            {
                // The busy overlay is still cleared by finally on every path, including the early
                // returns.
                Display.Notify("Import from P6",
                               "The import stopped:\n" + ex.Message + "\n\nIt is safe to run it again.",
                               Display2.Category.Error);
            }
            finally { HideBusy(); }
        }

        //=============================================================================================

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not WBS_VM vm) return;
            ShowBusy("Refreshing the schedule…");
            try
            {
                //--- Roots and full rebuild
                vm.RefreshClicked();

                //--- Neu laden: Folder Rollups + GanttLayout
                await LoadFolderRollupsAndShowGanttAsync();
            }
            finally { HideBusy(); }
        }

        //=============================================================================================

        private void ShowGanttSplit()
        {
            // On first init: create Gantt canvas, date header, scroll sync.
            // On repeated calls: reuse existing instances (no duplicate handlers).
            if (_canvas == null)
            {
                _canvas = new GanttCanvas();
                _canvas.BarClicked += Canvas_BarClicked;
                _canvas.BarHovered += Canvas_BarHovered;
                _canvas.BarHoverLeft += Canvas_BarHoverLeft;
                _canvas.ZoomChanged += Canvas_ZoomChanged;
                ganttCanvasHost.Content = _canvas;

                _dateHeader = new GanttDateHeader();
                dateHeaderHost.Content = _dateHeader;

                // Horizontal scroll sync both directions
                bodyScrollViewer.ScrollChanged += (s, e) =>
                {
                    // The flag guards against re-entry while the header offset is being pushed
                    // from the body.
                    if (_syncingHScroll) return;
                    _syncingHScroll = true;
                    headerScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    _syncingHScroll = false;
                    SyncHScrollBar();
                };
                hScroll.Scroll += (s, e) => bodyScrollViewer.ScrollToHorizontalOffset(e.NewValue);
                treeScrollViewer.ScrollChanged += (s, e) => SyncTreeHScrollBar();
                treeHScroll.Scroll += (s, e) => treeScrollViewer.ScrollToHorizontalOffset(e.NewValue);

                // A resized viewport rescales the timeline, unless the analyst has zoomed by hand:
                // then it only scrolls.
                bodyScrollViewer.SizeChanged += (s, e) =>
                {
                    // After a manual zoom a resize keeps the scale and only updates the scrollbar
                    // range.
                    if (_manualZoom)
                    {
                        SyncHScrollBar();
                        return;
                    }
                    FitToViewport();
                };

                // Keep the body columns in step with the header columns.
                var colDp = DependencyPropertyDescriptor.FromProperty(
                    ColumnDefinition.WidthProperty, typeof(ColumnDefinition));
                colDp?.AddValueChanged(colTree, (_, _) => bodyColTree.Width = colTree.Width);
                colDp?.AddValueChanged(colSplitter, (_, _) => bodyColSplitter.Width = colSplitter.Width);

                // Mouse wheel anywhere over the split area scrolls the tree vertically.
                splitGrid.PreviewMouseWheel += SplitGrid_PreviewMouseWheel;

                // Keep proof card overlay canvas well-sized when it resizes
                proofCardOverlay.SizeChanged += (_, _) =>
                {
                    double w = Math.Max(0, proofCardOverlay.ActualWidth);
                    // Width 0 before first layout would collapse the cards, so that pass is
                    // skipped.
                    if (w <= 0) return;
                    foreach (var card in _proofCards.Values)
                        card.Width = w;
                };
            }

            // Setup standard WBS/Gantt split (350px tree + 5px splitter + Gantt *)
            colTree.Width = new GridLength(350);
            colSplitter.Width = new GridLength(5);
            colGantt.Width = new GridLength(1, GridUnitType.Star);
            ganttSplitter.Visibility = Visibility.Visible;

            //--- Virtualization aus

            VirtualizingPanel.SetScrollUnit(wbsTree.dtvw, ScrollUnit.Pixel);
            // Virtualization is off so every TreeViewItem exists and row heights match the Gantt
            // rows one to one; recycled containers would break that alignment.
            VirtualizingPanel.SetIsVirtualizing(wbsTree.dtvw, false);
            ScrollViewer.SetCanContentScroll(wbsTree.dtvw, false);

            // Set WBS ItemContainerStyle for Gantt row alignment (38px per row).
            // The template height is set per item in GanttTreeItem_Loaded via FindName("Bd").
            if (_originalTreeItemStyle == null)
            {
                _originalTreeItemStyle = wbsTree.dtvw.ItemContainerStyle;
                var ganttStyle = new Style(typeof(TreeViewItem), _originalTreeItemStyle);
                ganttStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
                ganttStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));
                // 38 px here must equal the Gantt row height; GanttTreeItem_Loaded also pins the
                // border to it.
                ganttStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 38.0));
                ganttStyle.Setters.Add(new EventSetter(FrameworkElement.LoadedEvent, new RoutedEventHandler(GanttTreeItem_Loaded)));
                wbsTree.dtvw.ItemContainerStyle = ganttStyle;
            }
        }

        /// <summary>
        /// Applies a new layout and timescale to the canvas and date header.
        /// Keeps a hand-picked zoom; otherwise fits the timeline to the viewport.
        /// </summary>
        private void ApplyLayout(GanttLayout layout, GanttTimeScale timeScale)
        {
            if (_canvas == null || _dateHeader == null) return;

            // A manual zoom is kept only if a scale exists to copy it from; the very first layout
            // always fits.
            bool keepManualZoom = _manualZoom && _timeScale != null;
            if (keepManualZoom)
            {
                //--- Rows changed, the timeline must not. Transfer the scale the analyst hand-picked
                //    to the one just computed, so the chart scrolls instead of shrinking back around
                //    the project span.
                timeScale.PixelsPerDay = _timeScale!.PixelsPerDay;
                layout.RecalculatePixelPositions(timeScale);
            }

            _timeScale = timeScale;
            // GanttTreeItem_Loaded and ScrollGanttToRow read this cached layout.
            _cachedLayout = layout;   // cache for GanttTreeItem_Loaded
            _canvas.SetLayout(layout, timeScale);
            _dateHeader.SetTimeScale(timeScale);

            // Update status bar
            UpdateStatusBar(layout);
            SyncProofCardOverlay(layout);

            if (keepManualZoom)
            {
                Dispatcher.BeginInvoke(SyncHScrollBar, DispatcherPriority.Loaded);
                return;
            }

            // Fit and redraw when the scroll viewer has a real width.
            FitToViewport();
        }

        private void FitToViewport()
        {
            if (_canvas == null || _dateHeader == null || _timeScale == null) return;
            double width = bodyScrollViewer.ViewportWidth > 0
                ? bodyScrollViewer.ViewportWidth
                : bodyScrollViewer.ActualWidth;
            if (width <= 0)
            {
                // Before first layout the width is 0. Up to 40 background retries are made; after
                // that the SizeChanged handler calls this again once a real width arrives.
                if (_fitRetries++ < 40)
                    Dispatcher.BeginInvoke(FitToViewport, System.Windows.Threading.DispatcherPriority.Background);
                else
                    // Gave up — but a later SizeChanged still carries the real width.
                    WBSDiagnostics.Log(nameof(FitToViewport), $"no width yet after 40 retries; waiting for SizeChanged to call back");
                return;
            }
            // The retry count is reset once a width is found, so each new wait gets its full 40
            // attempts.
            _fitRetries = 0;
            //--- From here on the viewport drives the scale again.
            _manualZoom = false;
            _timeScale.FitToWindow(width);
            _cachedLayout.RecalculatePixelPositions(_timeScale);
            _canvas.SetLayout(_cachedLayout, _timeScale);
            _dateHeader.SetTimeScale(_timeScale);
            WBSDiagnostics.Log(nameof(FitToViewport),
                $"width={width:F0}px (viewport={bodyScrollViewer.ViewportWidth:F0}, actual={bodyScrollViewer.ActualWidth:F0}) → PixelsPerDay={_timeScale.PixelsPerDay:F2}, zoom={_timeScale.CurrentZoom}, {_timeScale.ProjectStart:yyyy-MM-dd}→{_timeScale.ProjectEnd:yyyy-MM-dd}");
        }

        /// <summary>
        /// Shows or hides work package proof cards in the overlay canvas.
        /// Card positions are derived from the Gantt layout so the tree layout is not disturbed.
        /// </summary>
        private void SyncProofCardOverlay(GanttLayout layout)
        {
            if (proofCardOverlay == null) return;

            // Keyed by work package id, so a layout with two proof-card rows for one package keeps
            // the last one.
            var wanted = new Dictionary<int, GanttRow>();
            foreach (var row in layout.Rows)
                if (row.IsProofCard && row.ProofCardForWpId is int wpId)
                    wanted[wpId] = row;

            // Materialized with ToList because the dictionary is modified inside the loop.
            var toRemove = _proofCards.Keys.Where(id => !wanted.ContainsKey(id)).ToList();
            foreach (int id in toRemove)
            {
                proofCardOverlay.Children.Remove(_proofCards[id]);
                _proofCards.Remove(id);
            }

            double w = Math.Max(0, proofCardOverlay.ActualWidth);
            foreach (var (wpId, row) in wanted)
            {
                if (!_proofCards.TryGetValue(wpId, out var card))
                {
                    // The node may be null when its branch is not loaded yet; FindNodeById
                    // searches only loaded children. Init receives null in that case.
                    var treeRoot = (DataContext as WBS_VM)?.Core?.TreeRoot_DataNode as ObjNode_VM;
                    var wpNode = treeRoot == null ? null : FindNodeById(treeRoot, wpId) as WBSNode_VM;
                    card = new WorkPackageProofCard();
                    card.Init(wpNode);
                    _proofCards[wpId] = card;
                    proofCardOverlay.Children.Add(card);
                }

                card.Height = row.Height;
                if (w > 0) card.Width = w;
                // Cards span the whole overlay width from x = 0 and sit at the row's Y, so they
                // cover that row of the timeline.
                Canvas.SetLeft(card, 0);
                Canvas.SetTop(card, row.Y);
            }
        }

        private void UpdateStatusBar(GanttLayout layout)
        {
            if (layout.Rows.Count == 0)
            {
                txtProjectDates.Text = "No schedule data";
                return;
            }
            GanttTimeScale ts = layout.TimeScale;
            txtProjectDates.Text = $"Project: {ts.ProjectStart:yyyy-MM-dd} → {ts.ProjectEnd:yyyy-MM-dd}";
        }

        //=============================================================================================

        private async Task LoadFolderRollupsAndShowGanttAsync()
        {
            if (DataContext is not WBS_VM vm || _canvas == null) return;
            try
            {
                await vm.LoadFolderRollupsAsync(fetch: true);

                if (vm.GanttData?.Layout != null)
                    ApplyLayout(vm.GanttData.Layout, vm.GanttData.TimeScale);

                ShowNothingToShow();
            }
            catch (Exception ex)
            {
                Display.Notify("Gantt Error", ex.Message, Display2.Category.Error);
            }
        }

        private void RefreshGanttLayout()
        {
            var vm = DataContext as WBS_VM;
            if (vm?.GanttData == null || _canvas == null)
            {
                WBSDiagnostics.Log(nameof(RefreshGanttLayout), $"early-out: vm={(vm==null ? "null" : "ok")}, GanttData={(vm?.GanttData==null ? "null" : "ok")}, _canvas={(_canvas==null ? "null" : "ok")}");
                return;
            }

            vm.RefreshGanttFromTreeState();

            if (vm.GanttData.Layout != null)
            {
                ApplyLayout(vm.GanttData.Layout, vm.GanttData.TimeScale);
                int wpRows = vm.GanttData.Layout.Rows.Count(r => r.ObjType == ObjTypes.WorkPackage);
                int flRows = vm.GanttData.Layout.Rows.Count(r => r.ObjType == ObjTypes.Folder);
                int bars = vm.GanttData.Layout.Rows.Count(r => r.Bar != null);
                WBSDiagnostics.Log(nameof(RefreshGanttLayout), $"applied. Rows={vm.GanttData.Layout.Rows.Count} (WP={wpRows} F={flRows}), bars={bars}, scale={vm.GanttData.TimeScale.ProjectStart:yyyy-MM-dd}→{vm.GanttData.TimeScale.ProjectEnd:yyyy-MM-dd}");
            }
            else
                WBSDiagnostics.Log(nameof(RefreshGanttLayout), "Layout is NULL after RefreshGanttFromTreeState");
        }

        //=============================================================================================

        private void Canvas_BarClicked(object? sender, int nodeId)
        {
            if (DataContext is not WBS_VM vm) return;
            if (vm.Core.TreeRoot_DataNode is not ObjNode_VM root) return;

            ObjNode_VM? node = FindNodeById(root, nodeId);
            if (node != null)
            {
                // Suppression stops the tree selection handler from scrolling the Gantt back to
                // the bar that was just clicked.
                _suppressTreeSelectionSync = true;
                node.IsSelected = true;
                _suppressTreeSelectionSync = false;
            }
        }

        private void Canvas_BarHovered(object? sender, GanttTooltipData data)
        {
            ttName.Text = data.Name;
            ttPlannedStart.Text = data.PlannedStart?.ToString("yyyy-MM-dd") ?? "—";
            ttPlannedFinish.Text = data.PlannedFinish?.ToString("yyyy-MM-dd") ?? "—";
            ttDuration.Text = data.DurationDays > 0 ? $"{data.DurationDays:F0} working days" : "—";
            ttActualStart.Text = data.ActualStart?.ToString("yyyy-MM-dd") ?? "—";
            ttActualFinish.Text = data.ActualFinish?.ToString("yyyy-MM-dd") ?? "—";
            tooltipPopup.IsOpen = true;
        }

        private void Canvas_BarHoverLeft(object? sender, EventArgs e)
        {
            tooltipPopup.IsOpen = false;
        }

        private void SplitGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Ctrl+Wheel is left unhandled for the zoom further down the route.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) return;

            // A simple vertical wheel scrolls the tree. Route it here so the cursor need only
            // be over the split area, not precisely over the tree control.
            masterScrollViewer.ScrollToVerticalOffset(
                masterScrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void Canvas_ZoomChanged(object? sender, EventArgs e)
        {
            _manualZoom = true;
            // Redraw the date header after zoom change
            if (_timeScale != null && _dateHeader != null)
            {
                _dateHeader.SetTimeScale(_timeScale);
            }
        }

        private void ScrollGanttToRow(int nodeId)
        {
            if (_cachedLayout == null || _timeScale == null) return;
            GanttRow? targetRow = null;
            foreach (var r in _cachedLayout.Rows)
                if (r.NodeId == nodeId) { targetRow = r; break; }
            if (targetRow?.Bar == null) return;

            double barLeft = targetRow.Bar.X;
            double barRight = targetRow.Bar.X + targetRow.Bar.Width;
            double viewLeft = bodyScrollViewer.HorizontalOffset;
            double viewRight = viewLeft + bodyScrollViewer.ViewportWidth;

            // Only scroll if bar is out of view
            if (barLeft < viewLeft)
                bodyScrollViewer.ScrollToHorizontalOffset(Math.Max(0, barLeft - 20));
            else if (barRight > viewRight)
                bodyScrollViewer.ScrollToHorizontalOffset(barRight - bodyScrollViewer.ViewportWidth + 20);
        }

        //=============================================================================================

        private static ObjNode_VM? FindNodeById(ObjNode_VM node, int id)
        {
            if (node.Obj?.id == id)
                return node;

            // Unloaded children are never searched, so ids under collapsed, unfetched nodes are
            // not found.
            if (node.ChildrenLoaded && node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    if (child is ObjNode_VM objNode)
                    {
                        var result = FindNodeById(objNode, id);
                        if (result != null)
                            return result;
                    }
                }
            }
            return null;
        }

        private void Tree_ItemExpandedCollapsed(object sender, RoutedEventArgs e)
        {
            RefreshGanttLayout();
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_suppressTreeSelectionSync || _canvas == null) return;

            // Sync tree selection → Gantt bar highlight + scroll into view
            if (e.NewValue is ObjNode_VM node && node.Obj != null)
            {
                _canvas.SelectRow(node.Obj.id);
                ScrollGanttToRow(node.Obj.id);
            }
        }

        private void GanttTreeItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not TreeViewItem item) return;

            //--- Template-Höhe im WBS-Baum (Work Package Proof Cards haben mehr Höhe)
            double rowHeight = (item.DataContext is WBSNode_VM wbsNode && wbsNode.IsProofCard) ? 380.0 : 38;

            var border = item.Template?.FindName("Bd", item) as Border;
            if (border != null)
            {
                border.Height    = rowHeight;
                border.MinHeight = rowHeight;
                // Height, MinHeight and MaxHeight are pinned alike so the content cannot grow the
                // row out of step with the Gantt.
                border.MaxHeight = rowHeight;
                border.Padding   = new Thickness(0);
            }

            // Level colour tint on TreeViewItem background
            if (item.DataContext is ObjNode_VM node && node.Obj != null)
            {
                var vm = DataContext as WBS_VM;
                string hex = GetNodeLevelColour(node, vm);
                try
                {
                    var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
                    item.Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(18, c.R, c.G, c.B));
                }
                catch { }
            }
        }


        private void ClearGanttTreeItemModifications()
        {
            foreach (var item in FindAllTreeViewItems(wbsTree.dtvw))
            {
                item.ClearValue(Control.BackgroundProperty);
                var border = item.Template?.FindName("Bd", item) as Border;
                if (border != null)
                    border.ClearValue(FrameworkElement.MinHeightProperty);
            }
        }

        private static System.Collections.Generic.IEnumerable<TreeViewItem> FindAllTreeViewItems(ItemsControl parent)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                // Only realized containers are visited; this holds because virtualization is
                // turned off.
                var container = parent.ItemContainerGenerator.ContainerFromIndex(i);
                if (container is TreeViewItem item)
                {
                    yield return item;
                    foreach (var child in FindAllTreeViewItems(item))
                        yield return child;
                }
            }
        }

        private static string GetNodeLevelColour(ObjNode_VM node, WBS_VM? vm)
        {
            var obj = node.Obj;
            if (obj == null) return "#607D8B";

            if (obj.A == ObjTypes.WorkPackage)
                return WBSSettings.WorkPackageColour;

            if (obj.A == ObjTypes.Folder)
            {
                // For folders C is read as the level; for activities it is passed as the state
                // key.
                int folderLevel = obj.C;
                return vm?.wbsSettings != null
                    ? vm.wbsSettings.GetLevelColour(folderLevel)
                    : WBSSettings.GetDefaultLevelColour(folderLevel);
            }

            // Activity status colour.
            if (obj.A == ObjTypes.ActivityInstance)
            {
                // An activity without a state colour falls through to the default grey.
                string? stateHex = vm?.GetActivityStateHex(obj.C);
                if (!string.IsNullOrEmpty(stateHex))
                    return stateHex;
            }

            return "#607D8B";
        }
    }
}
