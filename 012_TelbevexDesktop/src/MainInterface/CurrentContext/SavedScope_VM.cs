/*
 * View model behind the scope bar. The constructor reads an optional saved scope into a filter,
 * folder lines, a pivot tree name, a source label and activity-state swatches. UpdateLine then
 * turns that state into the bar's one-line summary through ScopeLine.For. ApplyCustomFilter,
 * ApplySelectedNodes, ApplyClipboardContents and ShowWholeTree each replace part of the shared
 * state (_filter, _folderLines, _showsWholeTree, _statesKnown) and end by recomputing the line.
 * Init_FromDashboards attaches the dashboards view model; until then OpenPanel, PanelApplied and
 * ResetAllClicked return at once. Panel Apply and both resets write the folder scoping into
 * App.CurrentScopeContainer, align the filter's WHERE clause and refresh the dashboard.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.MainInterface.ActivityFilterSettings;
using Telbevex.UI.Core.Features;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.Dashboard;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace Telbevex.Desktop.MainInterface.CurrentContext
{
    /// <summary>
    /// Setters below call Base_VM's RaisePropertyChanged with the property name as a literal
    /// string, so renaming a property means changing that string too.
    /// </summary>
    public class SavedScope_VM : Base_VM
    {
        private ObservableCollection<ActivityFilterSettingsStateItem_VM> _CheckedActivityStateItems;
        /// <summary>
        /// One swatch per activity-state group the filter shows. ApplyCustomFilter refills the same
        /// instance through Clear and Add rather than replacing it.
        /// </summary>
        public ObservableCollection<ActivityFilterSettingsStateItem_VM> CheckedActivityStateItems
        {
            get
            {
                return _CheckedActivityStateItems;
            }
            set
            {
                _CheckedActivityStateItems = value;
                RaisePropertyChanged("CheckedActivityStateItems");
            }
        }
        /// <summary>
        /// Created in the constructor from the scope container. ApplyCustomFilter swaps it for the
        /// instance passed in, which is then shared with the container and the tree core.
        /// </summary>
        private PivotTreeFilter _filter;
        public PivotTreeFilter filter
        {
            get
            {
                return _filter;
            }
        }

        private string _FilterCaption;
        public string FilterCaption
        {
            get { return _FilterCaption; }
            set
            {
                _FilterCaption = value;
                RaisePropertyChanged("FilterCaption");
            }
        }
        private string _PivotTreeName;
        public string PivotTreeName
        {
            get { return _PivotTreeName; }
            set
            {
                _PivotTreeName = value;
                RaisePropertyChanged("PivotTreeName");
            }
        }
        private string _PivotTreeNodes;
        /// <summary>
        /// Short chip text from ScopeChipText, or "All" after ShowWholeTree.
        /// </summary>
        public string PivotTreeNodes
        {
            get { return _PivotTreeNodes; }
            set
            {
                _PivotTreeNodes = value;
                RaisePropertyChanged("PivotTreeNodes");
            }
        }
        private string _PivotTreeNodesTooltip;
        /// <summary>
        /// Full folder text, one folder per line; set to null by ShowWholeTree.
        /// </summary>
        public string PivotTreeNodesTooltip
        {
            get { return _PivotTreeNodesTooltip; }
            set
            {
                _PivotTreeNodesTooltip = value;
                RaisePropertyChanged("PivotTreeNodesTooltip");
            }
        }
        /// <summary>
        /// Plain auto-property that raises no change notification; callers only ever set it to
        /// Visible.
        /// </summary>
        public Visibility PivotTreeNodesVisibility
        {
            get;
            set;
        }

        private string _ScopeName;
        public string ScopeName
        {
            get { return _ScopeName; }
            set
            {
                _ScopeName = value;
                RaisePropertyChanged("ScopeName");
            }
        }
        private string _SourceDescription;
        public string SourceDescription
        {
            get { return _SourceDescription; }
            set
            {
                _SourceDescription = value;
                RaisePropertyChanged("SourceDescription");
            }
        }


        #region Temp-table diagnostics (debug-only)

        // Read-only status panel for active temp tables, gated on the
        // TempTableDiagnostics feature.
        public bool IsTempTableDiagnosticsVisible
        {
            // Re-evaluated on every read, so it follows the feature gate's current state.
            get { return FeatureGate.IsEnabled(AppFeature.TempTableDiagnostics); }
        }

        public TempTableDescriptors ActiveTempTables
        {
            // Each read returns a newly constructed TempTableDescriptors.
            get { return new TempTableDescriptors(); }
        }

        public int ActiveTempTablesCount
        {
            // Gives 0 when the collection is null.
            get { return ActiveTempTables?.Count ?? 0; }
        }

        #endregion
        /// <summary>
        /// These three flags are written only by UpdateLine, from the ScopeLine result.
        /// </summary>
        public bool LineWhatNarrowed { get; private set; }
        public bool LineWhereNarrowed { get; private set; }
        public bool IsNarrowed { get; private set; }
        /// <summary>
        /// ScopeChipText names at most this many folders. With 4 folder lines the chip reads
        /// "Scoped to 4 folders" instead.
        /// </summary>
        public const int MaxNamedFolders = 3;
        /// <summary>
        /// Raw folder lines, which may still carry leading dashes and spaces; FolderLabel strips
        /// them only when displayed.
        /// </summary>
        private List<string> _folderLines = new List<string>();
        /// <summary>
        /// When false, UpdateLine passes null statuses to ScopeLine. The constructor clears it when
        /// the saved scope lists no state ids; ApplyCustomFilter sets it again.
        /// </summary>
        private bool _statesKnown = true;
        /// <summary>
        /// Set by ShowWholeTree and cleared by the two apply methods when they get a narrower
        /// selection. While set, UpdateLine ignores _folderLines.
        /// </summary>
        private bool _showsWholeTree;

        // The scope line's two clauses: what the scope shows, and where it shows
        // it. Passed on on their own too, so each can be made to stand out when
        // it has been narrowed.
        public string LineWhat { get; private set; } = "all activities";
        /// <summary>
        /// Lead and Tail are ", " and "," only when the states clause is narrowed, so the states
        /// can sit between commas; otherwise both are empty.
        /// </summary>
        public string LineStatesLead { get; private set; } = "";
        public string LineStates { get; private set; } = "";
        public string LineStatesTail { get; private set; } = "";
        public string LineWhere { get; private set; } = "the whole project";
        /// <summary>
        /// Default text, kept consistent with the LineWhat and LineWhere defaults until the first
        /// UpdateLine.
        /// </summary>
        public string LineText { get; private set; } = "Showing all activities in the whole project";
        public string LineTooltip { get; private set; } = "";

        /// <summary>
        /// Rebuilds every Line* property from the current filter, states and folders. Every method
        /// that changes scope state calls it last.
        /// </summary>
        private void UpdateLine()
        {
            // Either the explicit whole-tree flag or a dashboard sitting at its root means no
            // folder names are passed on.
            bool whole_tree = _showsWholeTree ||
                              (dash_vm != null && dash_vm.isRoot);

            var folders = whole_tree
                ? new List<string>()
                : _folderLines.Select(line => FolderLabel(line)).ToList();

            // Statuses are withheld while the saved scope carried no state ids.
            var statuses = _statesKnown ? App.CurrentScopeContainer?.GroupedActivityStates : null;

            var line = ScopeLine.For(_filter, statuses, folders, IsTeamTree());

            LineWhat = line.What;
            LineWhatNarrowed = line.WhatNarrowed;
            LineStatesLead = line.StatesNarrowed ? ", " : "";
            LineStates = line.States;
            LineStatesTail = line.StatesNarrowed ? "," : "";
            LineWhere = line.Where;
            LineWhereNarrowed = line.WhereNarrowed;
            IsNarrowed = line.IsNarrowed;
            LineText = line.Text;

            // The tooltip lists every folder on its own line. With no folders it falls back to the
            // whole team or the whole project, depending on IsTeamTree.
            string where = folders.Count == 0
                ? (IsTeamTree() ? "The whole team" : "The whole project")
                : string.Join(Environment.NewLine, _folderLines.Select(line => FolderLabel(line)));
            LineTooltip = $"Pivot tree: {PivotTreeName}{Environment.NewLine}" +
                          $"Folders: {where}{Environment.NewLine}" +
                          $"Show: {FilterCaption}";

            // The Line* setters are private and raise nothing, so all changes are announced here.
            // ResetVisible is included because it derives from IsNarrowed.
            foreach (var p in new[] { "LineWhat", "LineWhatNarrowed", "LineStatesLead", "LineStates", "LineStatesTail",
                                      "LineWhere", "LineWhereNarrowed", "IsNarrowed", "LineText", "LineTooltip", "ResetVisible" })
                RaisePropertyChanged(p);
        }

        /// <summary>
        /// Example: "  - Site A " is trimmed to "- Site A", its dashes are stripped to " Site A",
        /// and the final trim gives "Site A". Several leading dashes are stripped together.
        /// </summary>
        private static string FolderLabel(string line) => line.Trim().TrimStart('-').Trim();

        // Team-level user with no project access.
        public static bool IsTeamTree() =>
            !TelbevexConstants.HasProjectAccess(App.CurrentRole) && TelbevexConstants.HasTeamAccess(App.CurrentRole);
        #region Line edit button & flyout

        /// <summary>
        /// Guards OpenPanel against re-entry while the panel is being built.
        /// </summary>
        public bool EditFilterExecuting { get; set; }
        /// <summary>
        /// An auto-property, so Init_FromDashboards raises its change notification by hand.
        /// </summary>
        public bool EditFilterVisible { get; set; }

        /// <summary>
        /// Builds a new ActivityFilterSettingsControl and hands it this view model and the anchor
        /// element. The flag covers only the synchronous Init call and is cleared in finally even
        /// if Init throws.
        /// </summary>
        public void OpenPanel(FrameworkElement anchor)
        {
            if (EditFilterExecuting || dash_vm == null) return;
            EditFilterExecuting = true;
            try
            {
                var panel = new ActivityFilterSettingsControl();
                panel.Init(this, anchor);
            }
            finally
            {
                EditFilterExecuting = false;
            }
        }

        // The pivot folders the scope is limited to today ([] when unlimited).
        public List<PivotNode_VM> ScopedFolders()
        {
            // Returns a new list, so callers can change it without altering the container's own
            // list.
            var scoped = App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes;
            // Empty when the dashboard is at its root or when the stored nodes amount to the whole
            // tree (null, empty, or the single root node).
            if ((dash_vm?.isRoot ?? false) || IsWholeTree(scoped))
                return new List<PivotNode_VM>();
            return new List<PivotNode_VM>(scoped);
        }

        // The pivot folders checked in the pivot-tree panel.
        public List<PivotNode_VM> SelectedTreeFolders()
        {
            // The root node (no parent) and activity-instance nodes are left out; any missing link
            // in the chain yields an empty list.
            var core = dash_vm?.pivottrees_vm?.core;
            if (core?.SelectedNodes == null) return new List<PivotNode_VM>();
            return core.SelectedNodes.OfType<PivotNode_VM>()
                .Where(n => n.ParentNode != null && n.Obj?.A != ObjTypes.ActivityInstance)
                .ToList();
        }

        // Applies the flyout's Apply: keeps the given folders (empty keeps none,
        // back to the whole tree), and carries the filter the user set there.
        public async Task PanelApplied(List<PivotNode_VM> keptFolders)
        {
            // With null keptFolders the folder scoping is left untouched and only the flyout's
            // filter is applied. An empty list goes back to the whole tree.
            if (dash_vm == null) return;
            EditFilterExecuting = true;
            try
            {
                var core = dash_vm.pivottrees_vm.core;

                if (keptFolders != null)
                {
                    if (keptFolders.Count == 0)
                    {
                        App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes = null;
                        dash_vm.isRoot = true;
                        ShowWholeTree();
                    }
                    else
                    {
                        // The caller's list itself is stored as the scoping. The view is then
                        // rebuilt with append off.
                        App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes = keptFolders;
                        dash_vm.isRoot = false;
                        ApplyClipboardContents(core, keptFolders, false);
                    }
                    // The WHERE clause names the scoped folders; keep it aligned with the scoping just set.
                    SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(core, keptFolders.Count == 0 ? null : keptFolders, filter);
                }

                // The filter the user set in the flyout becomes the scope's filter.
                App.CurrentScopeContainer.CurrentPivotTreeFilter = filter;
                // The container, the tree core and this view model now share one filter instance.
                core.Filter = filter;

                ApplyCustomFilter(filter, new CachedImages());   // updates filter text + checked state swatches
                // Awaited inside try, so EditFilterExecuting stays true until the refresh
                // finishes.
                await dash_vm.RefreshClicked(Application.Current.Dispatcher, AllDashboards_VM.WhatToRefresh.CurrentPivotRoot_and_Dashboard);
            }
            finally
            {
                EditFilterExecuting = false;
            }
        }

        #endregion
        /// <summary>
        /// Computed on each read; its change is announced only from UpdateLine.
        /// </summary>
        public bool ResetVisible => dash_vm != null && IsNarrowed;
        #region ResetAll Button

        ICommand? _ResetAllCommand;
        public ICommand ResetAllCommand
        {
            get
            {
                if (_ResetAllCommand == null)
                {
                    // Built on first use. It can execute only while no reset-all is running.
                    _ResetAllCommand = new CommandHandler(() => ResetAllClicked(), () => !ResetAllExecuting);
                }
                return _ResetAllCommand;
            }
        }

        public bool ResetAllExecuting { get; set; }

        /// <summary>
        /// Clears both the folder scoping and the filter. The filter is read back from the
        /// container only after ResetFilter, so every later step uses the reset filter.
        /// </summary>
        public async void ResetAllClicked()
        {
            if (ResetAllExecuting || dash_vm == null) return;
            ResetAllExecuting = true;
            try
            {
                App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes = null;
                App.CurrentScopeContainer.ResetFilter();
                var filter = App.CurrentScopeContainer.CurrentPivotTreeFilter;

                var pivotcore_wpf = dash_vm.pivottrees_vm.core;
                // Null nodes align the WHERE clause with an unscoped tree before the filter is
                // handed to the tree core.
                SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(pivotcore_wpf, null, filter);
                pivotcore_wpf.Filter = filter;

                dash_vm.isRoot = true;
                ShowWholeTree();
                // Rebuilds the swatches and caption from the reset filter and sets _statesKnown,
                // before the dashboard refresh.
                ApplyCustomFilter(filter, new CachedImages());
                await dash_vm.RefreshClicked(Application.Current.Dispatcher, AllDashboards_VM.WhatToRefresh.CurrentPivotRoot_and_Dashboard);
            }
            finally
            {
                ResetAllExecuting = false;
            }
        }
        #endregion
        #region ResetScope Button

        ICommand? _ResetScopeCommand;
        public ICommand ResetScopeCommand
        {
            get
            {
                if (_ResetScopeCommand == null)
                {
                    // Built on first use; its can-execute simply mirrors ResetScopeCanExecute.
                    _ResetScopeCommand = new CommandHandler(() => ResetScopeClicked(), () => ResetScopeCanExecute);
                }
                return _ResetScopeCommand;
            }
        }
        /// <summary>
        /// True whenever no scope reset is running.
        /// </summary>
        public bool ResetScopeCanExecute
        {
            get
            {
                if (ResetScopeExecuting)
                    return false;
                return true;
            }
        }

        public bool ResetScopeExecuting { get; set; }

        private bool _ResetScopeVisible;
        public bool ResetScopeVisible
        {
            get
            {
                return _ResetScopeVisible;
            }
            set
            {
                _ResetScopeVisible = value;
                RaisePropertyChanged("ResetScopeVisible");
            }
        }

        /// <summary>
        /// async void so it can be used as a command action; it just awaits ResetScopeAsync.
        /// </summary>
        public async void ResetScopeClicked()
        {
            await ResetScopeAsync();
        }

        /// <summary>
        /// Clears only the folder scoping. Unlike ResetAllClicked it keeps the current filter and
        /// its states, and only rewrites the WHERE clause for an unscoped tree.
        /// </summary>
        public async Task ResetScopeAsync()
        {
            if (ResetScopeExecuting)
                return;
            ResetScopeExecuting = true; // no issue if cancel
            App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes = null;

            var pivotcore_wpf = dash_vm.pivottrees_vm.core;
            var filter = App.CurrentScopeContainer.CurrentPivotTreeFilter;
            SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(pivotcore_wpf, null, filter);

            // If the tree's filter is a different object from the scope's filter,
            // align that one too.
            if (pivotcore_wpf.Filter != null && !ReferenceEquals(pivotcore_wpf.Filter, filter))
                SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(
                    pivotcore_wpf, null, pivotcore_wpf.Filter);

            dash_vm.isRoot = true;
            ShowWholeTree();

            // The executing flag is cleared only after this refresh completes.
            await dash_vm.RefreshClicked(Application.Current.Dispatcher, AllDashboards_VM.WhatToRefresh.CurrentPivotRoot_and_Dashboard);

            ResetScopeExecuting = false;
        }
        #endregion
        /// <summary>
        /// Set only by the constructor, when a scope with a positive id is given.
        /// </summary>
        public bool IsSavedScope { get; private set; }



        /// <summary>
        /// A null scope skips IsSavedScope and every read of the scope, leaving the defaults. A
        /// non-null scope is assumed to have attributes at indexes 3, 4 and 5.
        /// </summary>
        public SavedScope_VM(SavedScope? scope, CachedImages ci)
        {
            // Scopes with an id of zero or less still fill the fields below, but are not flagged
            // as saved.
            if (scope != null && scope.id > 0)
                IsSavedScope = true;
            _filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            if (scope != null)
                _filter.PopulateFromSavedScope(scope);
            // Attribute 3 holds the pivot tree name; a null scope leaves it null.
            PivotTreeName = scope?.SystemAtts[3].DataRec.vString();

            var raw_nodes = scope?.SystemAtts[4].DataRec.vString();
            if (raw_nodes != null)
            {
                // Collapses a doubled dash marker. Example: "-  -  Sub" becomes "-  Sub".
                raw_nodes = raw_nodes.Replace("-  -", "-");

                // The tooltip keeps the whole text with its line breaks; the chip gets the
                // shortened form.
                PivotTreeNodesTooltip = raw_nodes;

                // Accepts any newline style and drops lines made only of whitespace.
                var lines = raw_nodes
                    .Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => x.Trim().Length > 0)
                    .ToList();

                PivotTreeNodes = ScopeChipText(lines);

                _folderLines = lines;
            }
            PivotTreeNodesVisibility = Visibility.Visible;
            ScopeName = scope?.D;
            SourceDescription = "";
            // A null scope falls through to the default case, giving "Other".
            switch (scope?.C)
            {
                case SavedScope.ScopeSource.PivotTree:
                    SourceDescription += "Pivot Tree"; break;
                case SavedScope.ScopeSource.SavedSearch:
                    SourceDescription += "Search Query"; break;
                case SavedScope.ScopeSource.CurrentFilter:
                    SourceDescription += "Custom Selection"; break;
                case SavedScope.ScopeSource.UserDrivenEvents:
                    SourceDescription += "Event History"; break;
                case SavedScope.ScopeSource.ActivityIds:
                    SourceDescription += "Activities"; break;
                default:
                    SourceDescription += "Other"; break;
            }
            CheckedActivityStateItems = new ObservableCollection<ActivityFilterSettingsStateItem_VM>();
            // Called here and again from Init_FromDashboards; once a hook is in place, the second
            // call does nothing.
            HookActiveTempTables();
            var ALLAS = App.CurrentScopeContainer.GroupedActivityStates;
            // Attribute 5 is a comma-separated list of state ids. For "3,7," the pieces are "3",
            // "7" and "". Empty pieces are skipped, and int.Parse throws FormatException on any
            // other piece that is not an integer.
            var tempstr = scope?.SystemAtts[5].DataRec.vString().Split(',');
            if (tempstr != null && ALLAS != null)
            {
                if (tempstr.Length > 0)
                {
                    // A group is checked when any one of its states is listed, and then all of its
                    // states are added to the filter. Example: a group holding {2,3} with "3"
                    // saved adds both 2 and 3.
                    foreach (ActivityStateForAppScope activitystatesforscope in ALLAS)
                    {
                        bool aStateContainedInScope = false;
                        foreach (string? tempclearedstate in tempstr)
                        {
                            if (tempclearedstate.Length > 0 && activitystatesforscope.included_states.Contains(int.Parse(tempclearedstate)))
                            {
                                aStateContainedInScope = true;
                                break;
                            }
                        }
                        if (aStateContainedInScope)
                        {
                            ActivityFilterSettingsStateItem_VM newStateItem = new ActivityFilterSettingsStateItem_VM(App.Proj_or_TeamAE(), activitystatesforscope, ci);
                            CheckedActivityStateItems.Add(newStateItem);
                            _filter.VisibleActivityStates.AddRange(activitystatesforscope.included_states);
                        }
                    }
                }
            }
            // False when no non-empty id exists. For example, an empty attribute splits to [""].
            // The caption then comes from GetCaption without states, and the line omits statuses.
            bool anyAny = tempstr != null && tempstr.Any(x => x.Length > 0);
            FilterCaption = anyAny ? CaptionWithStates(_filter) : _filter.GetCaption();
            _statesKnown = anyAny;
            // dash_vm is still null here, so only _showsWholeTree can make the line show the whole
            // tree.
            UpdateLine();
        }

        /// <summary>
        /// The few folders the line names by their own names: all of them up to
        /// MaxNamedFolders, otherwise a count of how many there are.
        /// </summary>
        public static string ScopeChipText(IReadOnlyList<string> lines)
        {
            // Example: ["- A", "- B"] gives "A, B"; five lines give "Scoped to 5 folders"; null
            // gives "All".
            if (lines == null || lines.Count == 0)
                return "All";
            if (lines.Count > MaxNamedFolders)
                return $"Scoped to {lines.Count} folders";
            return string.Join(", ", lines.Select(x => FolderLabel(x)));
        }

        /// <summary>
        /// True when a selection of pivot nodes means the whole tree rather than a
        /// narrower scope: an empty selection, or the tree's own root node.
        /// </summary>
        public static bool IsWholeTree(IReadOnlyList<PivotNode_VM> nodes)
        {
            // A single node without a parent is the tree's root, which is the same as no scoping.
            return nodes == null || nodes.Count == 0 ||
                   (nodes.Count == 1 && nodes[0].ParentNode == null);
        }

        /// <summary>
        /// Shows the scope as having no folder scoping.
        /// </summary>
        public void ShowWholeTree()
        {
            // Stays set until an apply method receives a narrower selection. It also hides the
            // reset-scope button.
            _showsWholeTree = true;
            _folderLines = new List<string>();
            PivotTreeNodes = "All";
            PivotTreeNodesTooltip = null;
            ResetScopeVisible = false;
            UpdateLine();
        }

        // Caption from the filter object directly.
        static string CaptionWithStates(PivotTreeFilter f) =>
            f.GetCaptionWithStates(App.CurrentScopeContainer?.GroupedActivityStates);

        /// <summary>
        /// Null until Init_FromDashboards; several methods check it before acting.
        /// </summary>
        AllDashboards_VM? dash_vm;

        public void Init_FromDashboards(AllDashboards_VM dash_vm)
        {
            this.dash_vm = dash_vm;
            EditFilterVisible = dash_vm != null;
            RaisePropertyChanged("EditFilterVisible");
            // The reset-scope button is shown only when a dashboard exists, is not at its root,
            // and the scope is not showing the whole tree.
            ResetScopeVisible = dash_vm != null && !dash_vm.isRoot && !_showsWholeTree;
            RaisePropertyChanged("ResetScopeVisible");
            UpdateLine();
            // Tries the temp-table hook again, in case it was not made in the constructor.
            HookActiveTempTables();
        }

        // Subscribes once to changes of the temp-table collection.
        bool _hookedTempTables;
        void HookActiveTempTables()
        {
            // The flag is set only after a successful hook. If the gate is off or there is no
            // collection, a later call checks again.
            if (_hookedTempTables) return;
            if (!IsTempTableDiagnosticsVisible) return;
            var current = ActiveTempTables;
            if (current == null) return;
            current.CollectionChanged += delegate
            {
                RefreshTempTablesBinding();
            };
            _hookedTempTables = true;
            // Initial refresh.
            RefreshTempTablesBinding();
        }

        public void RefreshTempTablesBinding()
        {
            RaisePropertyChanged("ActiveTempTables");
            RaisePropertyChanged("ActiveTempTablesCount");
        }

        /// <summary>
        /// Reads the given filter's VisibleActivityStates without adding to them, unlike the
        /// constructor. Ids of 0 or below are ignored when matching groups.
        /// </summary>
        public void ApplyCustomFilter(PivotTreeFilter filter, CachedImages ci)
        {
            _filter = filter;
            CheckedActivityStateItems.Clear();
            foreach (ActivityStateForAppScope activitystatesforscope in App.CurrentScopeContainer.GroupedActivityStates)
            {
                bool aStateContainedInScope = false;
                foreach (int tempclearedstate in filter.VisibleActivityStates)
                {
                    if (tempclearedstate > 0 && activitystatesforscope.included_states.Contains(tempclearedstate))
                    {
                        aStateContainedInScope = true;
                        break;
                    }
                }
                if (aStateContainedInScope)
                {
                    ActivityFilterSettingsStateItem_VM newStateItem = new ActivityFilterSettingsStateItem_VM(App.Proj_or_TeamAE(), activitystatesforscope, ci);
                    CheckedActivityStateItems.Add(newStateItem);
                }
            }
            FilterCaption = CaptionWithStates(filter);
            _statesKnown = true;
            UpdateLine();
        }
        /// <summary>
        /// Names the tree "Full Tree" for a null or empty list; otherwise it takes the name from
        /// the first node, cast to PivotNodeWPF_VM. Unlike ApplyClipboardContents, it leaves
        /// ResetScopeVisible as it is.
        /// </summary>
        public void ApplySelectedNodes(List<PivotNode_VM> nodes)
        {
            var scoped_to_nodes = HelperClasses.GetScopedToNodesStringArray(nodes);
            if (nodes == null || nodes.Count == 0)
            {
                PivotTreeName = "Full Tree";
            }
            else
            {
                PivotTreeName = ((PivotNodeWPF_VM)nodes[0]).Core.pt.D;
            }
            PivotTreeNodesVisibility = Visibility.Visible;
            // The tree name is set first, so it survives the whole-tree path.
            if (IsWholeTree(nodes))
            {
                ShowWholeTree();
                return;
            }
            _showsWholeTree = false;
            _folderLines = scoped_to_nodes;
            PivotTreeNodesTooltip = HelperClasses.GetScopeToNodesString(scoped_to_nodes);
            PivotTreeNodes = ScopeChipText(scoped_to_nodes);
            UpdateLine();
        }
        public void ApplyClipboardContents(PivotCore_VM core, List<PivotNode_VM> selectedNodes, bool appendIfPossible)
        {
            // On the whole-tree path the tree name is updated only when the core has a tree;
            // otherwise the old name stays.
            if (IsWholeTree(selectedNodes))
            {
                if (core?.pt != null)
                    PivotTreeName = core.pt.D;
                ShowWholeTree();
                return;
            }
            _showsWholeTree = false;
            PivotTreeName = core.pt.D;
            var scoped_to_nodes = HelperClasses.GetScopedToNodesStringArray(selectedNodes);
            PivotTreeNodesTooltip = HelperClasses.GetScopeToNodesString(scoped_to_nodes);
            PivotTreeNodes = ScopeChipText(scoped_to_nodes);
            PivotTreeNodesVisibility = Visibility.Visible;
            // A narrower selection always shows the reset-scope button.
            ResetScopeVisible = true;
            _folderLines = scoped_to_nodes;
            UpdateLine();
        }

        public bool? IsSelectedNodesSameAsScopedToNodes(PivotCore_VM core, List<PivotNode_VM> selectedNodes)
        {
            return false;
        }
    }
}
