/*
 * Tree node view model for the scopes and reports trees. It builds its children in LoadChildren,
 * working in two phases. In the first, on the dispatcher, the Reports root and its Dashboards,
 * Counts and Charts folders are filled with fixed, locally built rows. In the second, any node
 * with an Obj gets its children from the server through GetScopesTreeAsync, and the Scopes root
 * gets the two virtual scopes placed first. Persisted scopes are then passed on for config-problem
 * badges. NewChildNode copies Context and IncludeCounts to every child, so a whole tree behaves
 * the same way. Folders are recognised by their Description text.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.ConfigProblems;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;


namespace Telbevex.Desktop.ScopesAndReports.ScopesTree
{
    /// <summary>
    /// Tree node for the scopes and reports tree.
    ///   * when Context == Reports, the root expands into the folder
    ///     rows NODE_DASHBOARDS, NODE_SPREADSHEETS, NODE_COUNTS (only
    ///     when IncludeCounts is set) and NODE_CHARTS. The dashboards,
    ///     counts and charts folders get fixed leaves; the spreadsheet
    ///     folder carries the root's Obj and loads its children from
    ///     the server.
    ///   * when Context == Scopes, the root gets the two virtual scopes
    ///     ("Current Selection", "Current Scope") followed by the
    ///     persisted scopes, each showing its optional DESCRIPTION under
    ///     the scope name.
    /// </summary>
    public class ScopeNode_VM: ObjNode_VM
    {
        // Reports column-0 folder names.
        public const string NODE_DASHBOARDS     = "Dashboards";
        /// <summary>
        /// These names are also the keys LoadChildren compares Description against, so renaming one
        /// changes which folder gets its fixed leaves.
        /// </summary>
        public const string NODE_SPREADSHEETS   = "Spreadsheet Reports";
        public const string NODE_CHARTS         = "Charts";
        public const string NODE_COUNTS = "Counts";

        // Special scope IDs - virtual scopes the user can select
        // to run reports against without picking a persisted scope.
        public const int SCOPE_CURRENT_APP = -1;
        /// <summary>
        /// -1 is shown as "Current Scope" and -2 as "Current Selection". Because both are negative,
        /// the Delete command rejects them, and config-problem badging skips them.
        /// </summary>
        public const int SCOPE_CURRENT_PIVOTTREE = -2;
        
        //pseudo reports
        public const int FORMAT_GROUP_COUNTS = -10;
        public const string FORMAT_GROUP_COUNTS_NAME = "Group counts by folder";



        public ScopeNode_VM(Contexts context)
        {
            Context = context;
        }

        public Contexts Context { get; private set; }

        // Two-state "available" indicator for the node.
        private bool _IsAvailable = true;
        /// <summary>
        /// PropertyChanged is raised only when the value actually changes, so repeated sets with
        /// the same value do not disturb bindings.
        /// </summary>
        public bool IsAvailable
        {
            get => _IsAvailable;
            set
            {
                if (_IsAvailable == value) return;
                _IsAvailable = value;
                RaisePropertyChanged(nameof(IsAvailable));
            }
        }

        private string? _HelpText;
        public string? HelpText
        {
            get => _HelpText;
            set
            {
                if (_HelpText == value) return;
                _HelpText = value;
                RaisePropertyChanged(nameof(HelpText));
            }
        }
        /// <summary>
        /// Defaults to true and is copied to every child. It is only read at the Reports root, to
        /// decide whether the Counts folder is added.
        /// </summary>
        public bool IncludeCounts { get; set; } = true;

        /// <summary>
        /// The child gets no Obj here. Callers either set one through InitObjAndChildren or, for
        /// plain folders, leave it null so that the server fetch later skips them.
        /// </summary>
        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            return new ScopeNode_VM(Context)
            {
                IncludeCounts = IncludeCounts,
                ParentNode = this
            };
        }

        // The fixed leaves beneath the NODE_DASHBOARDS folder, in
        // display order. Each row:
        //   (special condition, display description, sub-description)
        private static readonly (
            SavedReport.SpecialConditions cond,
            string description,
            string subDescription)[] DashboardLeaves =
        {
            (SavedReport.SpecialConditions.StatusOverview, "Status Overview",   "Opens the scope on the Status Overview dashboard"),
            (SavedReport.SpecialConditions.TeamBreakdown, "Teams Overview",          "Opens the scope on the Teams Overview dashboard"),
            (SavedReport.SpecialConditions.Alerts,   "Alerts",                  "Opens the scope on the Alerts dashboard"),
        };

        /// <summary>
        /// Adds one leaf per DashboardLeaves row, in array order. Each leaf wraps a SavedReport
        /// built in memory, with Dashboard output and the row's special condition; no id is set.
        /// </summary>
        private void AddDashboardChildren(WpfCore_VM core)
        {
            foreach (var (cond, description, subDescription) in DashboardLeaves)
            {
                var child = (ScopeNode_VM)NewChildNode(core);
                child.InitObjAndChildren(
                    core,
                    new SavedReport
                    {
                        B = SavedReport.OutputDestination.Dashboard,
                        C = cond,
                        D = description,
                    },
                    hasChildren: false);
                child.SubDescription = subDescription;
                Children.Add(child);
            }
        }

        /// <summary>
        /// Every call starts by clearing Children, so loading a node again replaces its rows
        /// instead of appending to them. The early returns inside the first Invoke only leave that
        /// lambda; the rest of the method still runs and stops at the checks below.
        /// </summary>
        public async override Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            // Reports-context synthesis: the root gets the folder rows,
            // the dashboards, counts and charts folders get their fixed
            // leaves. Each of these marks itself ChildrenLoaded = true.
            ((Dispatcher)dispatcher).Invoke(() =>
            {
                Children.Clear();

                if (Context == Contexts.Reports)
                {
                    // The Reports root gets three folders, or four when IncludeCounts is set. All
                    // of them are marked as having children and are expanded.
                    if (IsRootNode)
                    {
                        var dashboardsNode = (ScopeNode_VM)NewChildNode(core);
                        dashboardsNode.Description = NODE_DASHBOARDS;
                        dashboardsNode.IconKind = MaterialIconKind.ViewDashboard;
                        dashboardsNode.IconBrushKey = "Accent";
                        dashboardsNode.IconColour = null;
                        Children.Add(dashboardsNode);
                        dashboardsNode.HasChildren = true;
                        dashboardsNode.IsExpanded = true;

                        var spreadsheetsNode = (ScopeNode_VM)NewChildNode(core);
                        // Only this folder carries the root's Obj. That lets it pass the root's id
                        // to the server fetch below, while the other folders stay Obj-less.
                        spreadsheetsNode.Obj = this.Obj;
                        spreadsheetsNode.Description = NODE_SPREADSHEETS;
                        spreadsheetsNode.IconKind = MaterialIconKind.FileExcel;
                        spreadsheetsNode.IconBrushKey = "Accent";
                        spreadsheetsNode.IconColour = null;
                        Children.Add(spreadsheetsNode);
                        spreadsheetsNode.HasChildren = true;
                        spreadsheetsNode.IsExpanded = true;
                        
                        if (IncludeCounts)
                        {
                            var countsNode = (ScopeNode_VM)NewChildNode(core);
                            countsNode.Description = NODE_COUNTS;
                            countsNode.IconKind = MaterialIconKind.Clipboard;
                            countsNode.IconBrushKey = "Accent";
                            countsNode.IconColour = null;
                            Children.Add(countsNode);
                            countsNode.HasChildren = true;
                            countsNode.IsExpanded = true;
                        }

                        var chartsNode = (ScopeNode_VM)NewChildNode(core);
                        chartsNode.Description = NODE_CHARTS;
                        chartsNode.IconKind = MaterialIconKind.ChartLine;
                        chartsNode.IconBrushKey = "Accent";
                        chartsNode.IconColour = null;
                        Children.Add(chartsNode);
                        chartsNode.HasChildren = true;
                        chartsNode.IsExpanded = true;

                        ChildrenLoaded = true;
                        return;
                    }

                    // The Dashboards folder gets three fixed leaves from DashboardLeaves.
                    if (Description == NODE_DASHBOARDS)
                    { 
                        AddDashboardChildren((WpfCore_VM)core);
                        ChildrenLoaded = true;
                        return;
                    }
                    
                    // The Counts folder gets one pseudo report, identified by FORMAT_GROUP_COUNTS.
                    if (Description == NODE_COUNTS)
                    { 
                        var node = (ScopeNode_VM)NewChildNode(core);
                        node.InitObjAndChildren((WpfCore_VM)core, new SavedReport{ id = FORMAT_GROUP_COUNTS, D = FORMAT_GROUP_COUNTS_NAME }, hasChildren: false);
                        node.SubDescription = "Activities per folder, by state, in Excel";
                        Children.Add(node);
                        ChildrenLoaded = true;
                        return;
                    }

                    // The Charts folder gets one timeline leaf built in memory, with no id set.
                    if( Description == NODE_CHARTS ) 
                    {
                        var node = (ScopeNode_VM)NewChildNode(core);
                        node.InitObjAndChildren((WpfCore_VM)core, new SavedReport { B = SavedReport.OutputDestination.Timeline, C = SavedReport.SpecialConditions.ActivityStateTimeline, D = "Activity State Timeline" }, hasChildren: false);
                        Children.Add(node);
                        ChildrenLoaded = true;
                        return;
                    }
                }
            });

            // The Reports root has nothing to fetch from the server.
            if (Context == Contexts.Reports && IsRootNode)
                return;

            // Generic server-fetch path. A row with no Obj attached
            // has nothing to fetch.
            if (Obj is null)//Current Project or current Team
                return;

            // The Dashboards, Counts and Charts folders have no Obj and have already returned.
            // Only the Spreadsheet Reports folder and nodes of the Scopes context reach this
            // point.
            var id = Obj.id;
            // Context is sent as an int, so the same endpoint serves both trees. A null result is
            // allowed and is handled when the children are built.
            List<Tier1>? results = await Tools.AE.GetScopesTreeAsync(id, (int)Context);

            ((Dispatcher)dispatcher).Invoke(() =>
            {
                // The virtual scopes are added only at the Scopes root, and always ahead of the
                // persisted rows from the server.
                if ( Context == Contexts.Scopes 
                    && IsRootNode)
                {
                    var curSelection = (ScopeNode_VM)NewChildNode(core);
                    curSelection.InitObjAndChildren
                    (
                        (WpfCore_VM)core,
                        new SavedScope { id = SCOPE_CURRENT_PIVOTTREE, D = "Current Selection" },
                        hasChildren: false
                    );
                    curSelection.IconKind = MaterialIconKind.SelectionMultiple;
                    curSelection.IconBrushKey = "Accent";
                    curSelection.IconColour = null;
                    curSelection.SubDescription = "Currently selected nodes in the pivot tree/spreadsheet";
                    Children.Add(curSelection);

                    var ccurScope = (ScopeNode_VM)NewChildNode(core);
                    ccurScope.InitObjAndChildren
                    (
                        (WpfCore_VM)core,
                        new SavedScope { id = SCOPE_CURRENT_APP, D = "Current Scope" },
                        hasChildren: false
                    );
                    ccurScope.SubDescription = "The entire current scope of the application";
                    Children.Add(ccurScope);
                }
                // With a null result, the Scopes root keeps just its two virtual scopes and other
                // nodes stay empty. ChildrenLoaded is set in either case.
                if (results is not null)
                {
                    foreach (var result in results)
                    {
                        var cur = (ScopeNode_VM)NewChildNode(core);
                        cur.InitObjAndChildren((WpfCore_VM)core, result.o1, result.hasChildren, result.rel0);
                        
                        // The sub-description comes from the item's description system attribute.
                        // If that attribute has no DataRec, SubDescription becomes null.
                        if (result.o1.A == ObjTypes.PivotTreeSavedScope)
                            cur.SubDescription = result.o1.SystemAtts[(int)SavedScope.SysAttIdx.Description].DataRec?.vString();
                        if (result.o1.A == ObjTypes.PivotTreeSavedReport)
                            cur.SubDescription = result.o1.SystemAtts[(int)SavedReport.SysAttIdx.LongDescription].DataRec?.vString();

                        Children.Add(cur);
                    }
                }

                ChildrenLoaded = true;
            });


            //CONFIG PROBLEMS BADGES
            try
            {
                // Children is read on the dispatcher thread. The filter id > 0 keeps only
                // persisted scopes, leaving out the virtual ones and the report rows.
                var scopes = new List<ObjNode_VM>();
                ((Dispatcher)dispatcher).Invoke(() =>
                {
                    scopes = Children
                        .OfType<ScopeNode_VM>()
                        .Where(c => c.Obj?.A == ObjTypes.PivotTreeSavedScope && c.Obj.id > 0)
                        .Cast<ObjNode_VM>()
                        .ToList();
                });

                // BadgeNodesAsync receives a callback that runs each of its actions through the
                // dispatcher. Any exception from badging is caught and ignored, so the load itself
                // still completes.
                await ConfigProblemBadges.BadgeNodesAsync(
                    scopes,
                    a => ((Dispatcher)dispatcher).Invoke(a));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the node's context to the folder relation type. Any context other than Scopes or
        /// Reports gives the default RelTypes value.
        /// </summary>
        public RelTypes GetRelTypeForContext()
        {
            return Context switch
            {
                Contexts.Scopes => RelTypes.ScopesViewFolders,
                Contexts.Reports => RelTypes.ReportsViewFolders,
                _ => default,
            };
        }
    }

}
