using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using static Telbevex.Base.Objects.ActivityInstance;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.GeneralControls.ConfigurePivotTree;
using Telbevex.WpfInterop.Icons;
using Material.Icons;
using Material.Icons.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;

namespace Telbevex.Desktop.DesktopTreeMVVM.PivotWPF
{

    public class PivotNodeWPF_VM : Telbevex.Base.ViewModels.Pivot.PivotNode_VM, INotifyPropertyChanged, IIconNode
    {
        MaterialIconKind? _IconKind;
        string _IconBrushKey;
        Color? _IconColour;

        MaterialIconKind _AlertIconKind;
        System.Windows.Media.Brush _AlertIconBrush;
        bool _AlertIconVisible;

        /// <summary>This activity's icon.</summary>
        public MaterialIconKind? IconKind { get => _IconKind; set { _IconKind = value; RaisePropertyChanged("IconKind"); } }
        public string IconBrushKey { get => _IconBrushKey; set { _IconBrushKey = value; RaisePropertyChanged("IconBrushKey"); } }
        public Color? IconColour { get => _IconColour; set { _IconColour = value; RaisePropertyChanged("IconColour"); } }

        public MaterialIconKind AlertIconKind { get => _AlertIconKind; set { _AlertIconKind = value; RaisePropertyChanged("AlertIconKind"); } }
        public System.Windows.Media.Brush AlertIconBrush { get => _AlertIconBrush; set { _AlertIconBrush = value; RaisePropertyChanged("AlertIconBrush"); } }
        public bool AlertIconVisible { get => _AlertIconVisible; set { _AlertIconVisible = value; RaisePropertyChanged("AlertIconVisible"); } }


        public event PropertyChangedEventHandler PropertyChanged;

        protected override void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
            // FolderRollupShown depends on IsExpanded, so notify it whenever IsExpanded changes.
            if (propName == "IsExpanded") PropertyChanged(this, new PropertyChangedEventArgs("FolderRollupShown"));
        }

        string _AlertToolTip;
        /// <summary>what to display as the alert tool tip</summary>
        public string AlertToolTip { get => _AlertToolTip; set { _AlertToolTip = value; RaisePropertyChanged("AlertToolTip");  } }

        /// <summary>
        /// The tooltip shown when hovering this node: the level line plus, when there is one, the
        /// summary of the folder's roll-up.
        /// </summary>
        string _levelToolTip;
        public string NodeToolTip
        {
            get
            {
                // A missing roll-up or an empty summary gives the level line alone. A missing
                // level line gives the summary alone. When both exist they are joined by a
                // newline.
                var rollup = _FolderRollup != null ? _FolderRollup.Summary : null;
                if (string.IsNullOrEmpty(rollup)) return _levelToolTip;
                return string.IsNullOrEmpty(_levelToolTip) ? rollup : _levelToolTip + Environment.NewLine + rollup;
            }
            set { _levelToolTip = value; RaisePropertyChanged("NodeToolTip"); }
        }

        /// <summary>
        /// Roll-up of what this folder contains, built from the grouped state counts of its activities.
        /// </summary>
        PivotFolderRollup_VM _FolderRollup;
        public PivotFolderRollup_VM FolderRollup
        {
            get => _FolderRollup;
            private set
            {
                _FolderRollup = value;
                RaisePropertyChanged("FolderRollup");
                // FolderRollupShown and NodeToolTip both read _FolderRollup, so they must be
                // notified alongside it.
                RaisePropertyChanged("FolderRollupShown");
                RaisePropertyChanged("NodeToolTip");
            }
        }

        /// <summary>
        /// The roll-up - but only while the node is collapsed.
        /// </summary>
        public PivotFolderRollup_VM FolderRollupShown => IsExpanded ? null : _FolderRollup;

        /// <summary>Filled by <see cref="FetchChildren_Folders"/> when the user asks for counts with each folder.</summary>
        private List<spPivot_GetStateCounts_Row> _childFolderCounts;

        public PivotCoreWPF_VM Core => (PivotCoreWPF_VM)base.Core;

        public PivotNodeWPF_VM()
        {
            this.Description = "Loading...";
        }

        /// <summary>
        /// create a WPF version of our pivot node. It will give the node a icon_kind and set the icon_color.
        /// </summary>
        /// <param name="o"></param>
        public override async Task InitFromObj(PivotCore_VM core, Obj o)
        {
            await base.InitFromObj(core, o);
            if (o == null)
            {
                IconKind = null;
                IconBrushKey = null;
                IconColour = null;
            }
            else
            {
                // Start with the catalog icon for the object's type.
                var ic = IconCatalog.ForObjType(base.Obj.A, base.Obj.B, base.Obj.C);
                IconKind = ic.Kind;
                IconBrushKey = ic.BrushKey;
                IconColour = ic.Colour;

                //FoLDER
                if (o is spPivot_Folders2_Row)
                {
                    var folder = (spPivot_Folders2_Row)o;
                    SetFolderObj(folder.Ruleset_id, folder.Ruleset_b);
                }
                //ACTIVITY
                else if (o is spPivot_Activities2_Row)
                {
                    // An activity row counts as one activity in its own StateCount.
                    StateCount.Add(1);

                    // Activity state drives icon + alert badge; fall back to the generic activity icon when the state is unknown.
                    var activityState = App.CurrentScopeContainer.GetActivityStateForAppScope((State)o.C);
                    // An unknown state falls back to the generic activity icon so the node always
                    // has an icon.
                    var styleState = activityState == null ? IconCatalog.For(AppIcon.Activity) : activityState.IconStyle();
                    IconKind = styleState.Kind;
                    IconBrushKey = styleState.BrushKey;
                    IconColour = styleState.Colour;

                    SetAlertBadge(o.E);
                }
            }
        }


        /// <summary>
        /// set the values to be applied when the red alert badge is shown (and the tooltip)
        /// </summary>
        /// <param name="alertFlags"></param>
        private void SetAlertBadge(int alertFlags)
        {
            // none flagged: hide the badge and clear its brush and tooltip
            if (alertFlags <= 0) { AlertIconVisible = false; AlertIconBrush = null; AlertToolTip = null; return; }
            ActivityAlert aa = new ActivityAlert((ActivityAlert.InfoFlag)alertFlags);
            AlertIconKind = IconCatalog.KindFor(AppIcon.Flag);
            SolidColorBrush sb = new SolidColorBrush(Color.FromRgb(aa.colorR, aa.colorG, aa.colorB));
            // The frozen brush can be shared across threads and is not tracked for changes.
            sb.Freeze();
            AlertIconBrush = sb;
            AlertToolTip = "Alert: " + aa.Header + ". " + aa.SubHeader;
            AlertIconVisible = true;
        }

        /// <summary>
        /// Level tooltips, cached per project, level and scope.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Task<string>> _levelToolTips = new System.Collections.Generic.Dictionary<string, Task<string>>();

        private async Task SetFolderToolTipAsync()
        {
            try
            {
                var levels = Core?.pt?.Levels;
                int lvlIdx = Level - 1;
                // Level is 1-based while Levels is 0-based, so level 1 reads Levels[0]. A level of
                // 0 or one past the list leaves the tooltip unset instead of throwing.
                if (levels == null || lvlIdx < 0 || lvlIdx >= levels.Count || levels[lvlIdx] == null) return;
                var lvl = levels[lvlIdx];
                var scopeIds = PivotLevelNames.ScopeParams(lvl);
                //the cache holds the Task, not the string - concurrent expanding siblings would otherwise each queue their own probe pair
                string key = Core.proj_id + "|" + lvl.id + "|" + (int)lvl.B + "|" + lvl.HierarchyDepths + "|" + string.Join(",", scopeIds);
                Task<string> tip;
                // The dictionary is static and shared by every node, so reads and writes are
                // locked. A faulted task is replaced so that one failed probe does not stick for
                // the rest of the session. A task that is still running is reused.
                lock (_levelToolTips)
                    if (!_levelToolTips.TryGetValue(key, out tip) || tip.IsFaulted)
                        _levelToolTips[key] = tip = BuildLevelToolTipAsync(lvlIdx + 1, lvl, scopeIds);

                // This is awaited outside the lock. Many nodes can await the same cached task and
                // all get the same string.
                NodeToolTip = await tip;
            }
            catch { /* tooltips are non-critical */ }
        }

        /// <summary>
        /// Builds the tooltip text for a level: its number and name and, for an attribute level, the text of
        /// each attribute in its scope.
        /// </summary>
        private static async Task<string> BuildLevelToolTipAsync(int levelNumber, PivotTreeLevel lvl, List<int> scopeIds)
        {
            var atts = new List<PivotFolderToolTipRules.AttributeText>();
            PivotLevelName level;
            // An attribute level with an empty scope takes the general path, and its tooltip has
            // no attribute texts.
            if (lvl.B == PivotTreeLevel.Category.AE_AttributeValue && scopeIds.Count > 0)
            {
                // A null result is treated as no attributes and does not throw.
                var objs = await Tools.AE.GetObjsIncludingSystemDataSlowAsync(scopeIds) ?? new List<Obj>();
                foreach (var o in objs) atts.Add(new PivotFolderToolTipRules.AttributeText(o.D, o.GetSystemDataRec((int)DataAtt.SysAttIdx.LongDescription)?.vString()));
                level = PivotLevelNames.Of(lvl, objs.Select(o => o.D).ToList());
            }
            else level = await PivotLevelNames.GetLevelAsync(lvl, false);

            return PivotFolderToolTipRules.Compose(levelNumber, level.Name, atts);
        }

        /// <summary>provide a new child node for this activity</summary>
        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            return new PivotNodeWPF_VM() { Description = "Loading...", ParentNode = this };
        }

        private void SetFolderObj(int? Ruleset_id, int? Ruleset_b)
        {
            // The incoming description is captured here because each branch assigns a new Obj
            // whose D starts from it.
            string Description = base.Description;
            switch (Core.pt.Levels[Level - 1].B)
            {
                case PivotTreeLevel.Category.AE_ActivityStatus:
                    int.TryParse(RawAttribValue, out int activityState);
                    var activityStateForAppScope = App.CurrentScopeContainer.GetActivityStateForAppScope((State)activityState);
                    // An empty or non-numeric RawAttribValue parses as 0. That value is then used
                    // as the state id.
                    base.Obj = new Telbevex.Base.Objects.Folder() { D = activityStateForAppScope?.short_name ?? Description, id = activityState };
                    var stylePivotActivityState = activityStateForAppScope == null ? IconCatalog.For(AppIcon.Activity) : activityStateForAppScope.IconStyle();
                    IconKind = stylePivotActivityState.Kind;
                    IconBrushKey = stylePivotActivityState.BrushKey;
                    IconColour = stylePivotActivityState.Colour;
                    break;
                case PivotTreeLevel.Category.AE_AttributeValue:
                    base.Obj = new DataAtt() { D = Description };
                    var pivotTreeLevel = Core.pt.Levels[Level - 1];
                    if (pivotTreeLevel != null
                        && pivotTreeLevel.B == PivotTreeLevel.Category.AE_AttributeValue
                        && pivotTreeLevel.Scopes != null
                        && pivotTreeLevel.Scopes.Count == 1)
                    {
                        var scope = pivotTreeLevel.Scopes[0];
                        if (scope != null && scope.Params != null && scope.Params.Count == 1 && scope.ParamsThatAreDates != null)
                        {
                            int id = scope.Params[0];
                            if (scope.ParamsThatAreDates.Contains(id))
                            {
                                // A date value is shown as a short date only when the level has
                                // exactly one scope with exactly one parameter, and that parameter
                                // is marked as a date. A value that does not convert keeps the raw
                                // description.
                                if (Telbevex.Base.Helpers.DateFromObject(RawAttribValue) is DateTime dateTime) base.Obj.D = dateTime.ToShortDateString();
                            }
                        }
                    }
                    IconKind = MaterialIconKind.TagTextOutline;
                    IconBrushKey = "Accent";
                    IconColour = null;
                    break;
                case PivotTreeLevel.Category.World_AttributeValue:
                    base.Obj = new Folder() { D = Description };
                    IconKind = MaterialIconKind.CardTextOutline;
                    IconBrushKey = "Accent";
                    IconColour = null;
                    break;

                case PivotTreeLevel.Category.AE_AssignedTeam:
                case PivotTreeLevel.Category.AE_CurrentlySittingWith:
                    base.Obj = new Team() { D = Description };
                    IconKind = MaterialIconKind.AccountGroup;
                    IconBrushKey = "Accent";
                    IconColour = null;
                    break;
                case PivotTreeLevel.Category.AE_WorkPackage:
                    base.Obj = new WorkPackage() { D = Description };
                    IconKind = MaterialIconKind.PackageVariantClosed;
                    IconBrushKey = null;
                    // This cast throws if WBSSettings.WorkPackageColour is not a colour string
                    // that ColorConverter can read.
                    IconColour = (Color)ColorConverter.ConvertFromString(WBSSettings.WorkPackageColour);
                    break;
                case PivotTreeLevel.Category.World_ViewHierarchy:
                    base.Obj = new Folder() { D = Description };
                    IconKind = IconCatalog.KindFor(AppIcon.Database);
                    IconBrushKey = "Accent";
                    IconColour = null;
                    break;
                case PivotTreeLevel.Category.AE_AssignedTeamMembers:
                    base.Obj = new Team() { D = Description };
                    IconKind = MaterialIconKind.AccountTie;
                    IconBrushKey = "Accent";
                    IconColour = null;
                    break;
                case PivotTreeLevel.Category.AE_Ruleset:
                    // Any depth other than "-3" gives a plain group folder. "-3" builds a ruleset
                    // object and requires both Ruleset_id and Ruleset_b, because .Value throws on
                    // null.
                    if (Core.pt.Levels[Level - 1].HierarchyDepths != "-3")
                    {
                        base.Obj = new Folder() { D = Description };
                        IconKind = MaterialIconKind.FormatListGroup;
                        IconBrushKey = "Accent";
                        IconColour = null;
                    }
                    else
                    {
                        base.Obj = new ActivityRuleset() { D = Description, id = Ruleset_id.Value, B = (ActivityRuleset.Category)Ruleset_b.Value };
                        IconKind = MaterialIconKind.LibraryOutline;
                        IconBrushKey = "Accent";
                        IconColour = null;
                    }

                    break;
            }
            // This line runs after every branch. It needs Obj to be non-null, so a category with
            // no case here keeps whatever Obj the base set.
            base.Description = Obj.D;
            base.NoValueHint = PivotNoValueHintRules.HintFor(RawAttribValue, Core.pt.Levels[Level - 1].B, App.CurrentRole);
            // This call is not awaited, so SetFolderObj returns before the tooltip is ready. The
            // tooltip arrives later through NodeToolTip's change notification. Errors are
            // swallowed inside SetFolderToolTipAsync.
            SetFolderToolTipAsync();
        }

        /// <summary>also updates the tempTable with the atts for this level in the tree</summary>
        /// <returns>the name of the temp table used for this pivot node.</returns>
        public override async Task<string> BuildTable(PivotCore_VM core)
        {
            GeneralContext.pipeAENew?.WriteToLog("-- PivotNodeWPF_VM.BuildTable called -- ");
            // The build returns the temp table reference and, when none was created, the reason; keep the reason.
            var (tempTableRef, buildError) = await Tools.AE.TryBuildPivotTableAsync(core.Filter);
            // The reason is stored on every build, so a successful build overwrites an older
            // error.
            LastBuildError = buildError;
            return tempTableRef;
        }

        /// <summary>reason the last BuildTable created no temp table</summary>
        public string LastBuildError { get; private set; }

        /// <summary>
        /// Asks ae to drop the temp table.
        /// </summary>
        public override async Task DropTempTable(PivotCore_VM core, string tempTableRef)
        {
            await Tools.AE.DropTempTableAsync(tempTableRef);
        }

        /// <summary>
        /// The API offers no call that narrows a built temp table to one user's activities, and nothing on the desktop asks for it.
        /// </summary>
        public override Task RestrictTableToJustUserAssigned(PivotCore_VM core, string tempTableRef, int user_id)
            => throw new NotSupportedException("Restricting a pivot temp table to one user is not offered by the API.");


        /// <summary>
        ///     Retrieve our list of activity children, and note the true row count when the server capped the page.
        /// </summary>
        /// <param name="core"></param>
        /// <param name="tempTableRef"></param>
        /// <param name="maxResults"></param>
        public override async Task<List<spPivot_Activities2_Row>> FetchChildren_Activities(PivotCore_VM core, string tempTableRef, int maxResults)
        {
            var page = await Tools.AE.GetPivotActivitiesPageAsync(tempTableRef, maxResults);
            // A null page leaves the value null, so no notice node is added. CappedTotal decides
            // from MaxRows and TotalRows whether the page was capped.
            CappedTotalRows = page != null ? PivotNodeDisplay.CappedTotal(page.MaxRows, page.TotalRows) : (int?)null;
            return page?.Activities ?? new List<spPivot_Activities2_Row>();
        }


        /// <summary>
        /// Fetch the folder children with a single server request (folder SQL + description fields + hierarchy attributes).
        /// </summary>
        public override async Task<List<spPivot_Folders2_Row>> FetchChildren_Folders(PivotCore_VM core, string tempTableRef, int level, int isFinalLevel, int sortOnPivotTree)
        {
            var rows = await Tools.AE.GetPivotFoldersAsync(tempTableRef, level, isFinalLevel, sortOnPivotTree);

            //the per child-folder state counts are fetched only when the user has asked for folder counts.
            //The result parks on the node and is applied once the children have been added (ApplyChildFolderCounts).
            _childFolderCounts = null;
            // Counts are fetched only when there are folder rows to attach them to. An empty
            // listing costs no extra request.
            if (core is PivotCoreWPF_VM wc && wc.ShowFolderCounts && rows != null && rows.Count > 0)
                _childFolderCounts = await Tools.AE.GetPivotStateCountsAsync(tempTableRef, core.Filter?.VisibleActivityStates ?? (IReadOnlyList<int>)new List<int>());

            return rows;
        }

        /// <summary>
        /// Load the folder counts fetched in <see cref="FetchChildren_Folders"/> and give each child folder
        /// just added its roll-up.
        /// </summary>
        private void ApplyChildFolderCounts(PivotCore_VM core)
        {
            var rows = _childFolderCounts;
            // This is taken and cleared in one step so the counts are applied at most once per
            // fetch.
            _childFolderCounts = null;
            // This returns when there is nothing to apply, or when this node is at the final
            // level.
            if (rows == null || rows.Count == 0 || isFinalLevel) return;        //final level's children are activities, which carry their own state
            try
            {
                LoadStateCounts(rows);
                // The core's grouping is preferred, with the app scope's grouping as the fallback.
                // With neither, the counts stay loaded but no roll-ups are set.
                var grouped = core.GroupedActivityStates
                              ?? App.CurrentScopeContainer?.GroupedActivityStates;
                if (grouped == null) return;
                // Each child gets a roll-up only if it has state counts. A child with none gets
                // null, which hides its roll-up and drops the summary from its tooltip.
                foreach (var child in Children.OfType<PivotNodeWPF_VM>())
                    child.FolderRollup = child.StateCount != null && child.StateCount.Count > 0
                        ? PivotFolderRollup_VM.From(GetGroupedStateCounts(child.StateCount, grouped)) : null;
            }
            catch { /* the badges are extra: a folder must be browsable even when they fail */ }
        }

        /// <summary>
        /// one sql call gives us ALL activity states our sub tables. We put them in StateCount and return a GroupedActivityStates list ONLY for this node.
        /// </summary>
        /// <param name="core"></param>
        /// <param name="tempTable"></param>
        /// <param name="visibleActivityStates"></param>
        /// <param name="groupedActivityStates"></param>
        /// <returns>A List of ActivityStateForAppScope with number set to the # of activities in each grouped state.</returns>
        public override async Task<List<ActivityStateForAppScope>> FetchStateCountsForNodeAndChildren(PivotCore_VM core, string tempTable, List<int> visibleActivityStates, List<ActivityStateForAppScope> groupedActivityStates)
        {
            // StateCount is loaded for the node and its children in one call. Only this node's
            // grouped counts are returned.
            LoadStateCounts(await Tools.AE.GetPivotStateCountsAsync(tempTable, visibleActivityStates));
            //this will get our node's state counts based on grouped states.
            return GetGroupedStateCounts(StateCount, groupedActivityStates);
        }



        /// <summary>
        /// Adding a node will cause it to be displayed in the tree. The add runs on the dispatcher.
        /// </summary>
        /// <param name="child"></param>
        public override async Task AddChild(object dispatcher, GenericNode_VM child)
        {
            // base.AddChild runs on the dispatcher, and the Task it returns is awaited so callers
            // know when the child has been added.
            await ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => base.AddChild(dispatcher, child));
        }


        /// <summary>
        /// Occurs when the node is expanded or the child filter has changed. We retrieve the child nodes.
        /// </summary>
        public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            Dispatcher disp = (Dispatcher)dispatcher;

            // This is cleared before loading so a cap from an earlier listing is not reported
            // again. FetchChildren_Activities sets it again only when a page comes back.
            CappedTotalRows = null;
            // base.LoadChildren runs on the dispatcher and fills Children. It also calls
            // FetchChildren_Folders, which parks _childFolderCounts. The roll-ups below can only
            // be applied after this await, once the child nodes exist.
            await ((Dispatcher)dispatcher).Invoke(() => base.LoadChildren(core, dispatcher));

            // the folders beneath this node now exist - apply the state counts fetched with them (FetchChildren_Folders).
            disp.Invoke(() => ApplyChildFolderCounts((PivotCore_VM)core));

            // When the listing was capped, end it with a notice node.
            if (isFinalLevel && CappedTotalRows is int total)
                await AddChild(dispatcher, CreateCapNotice(this, Children.OfType<PivotNodeWPF_VM>().Count(c => !c.IsCapNotice), total));
        }

        /// <summary>The true number of folder rows at this node, when the server capped it; null when uncapped.</summary>
        public int? CappedTotalRows { get; private set; }

        /// <summary>The final pivot-level folder listing was capped: tell the user the tree is showing a prefix, not everything.</summary>
        public bool IsCapNotice { get; private set; }

        /// <summary>A notice node ending a capped pivot-level listing.</summary>
        private static PivotNodeWPF_VM CreateCapNotice(PivotNodeWPF_VM parent, int shown, int total) => new PivotNodeWPF_VM
        {
            ParentNode = parent,
            IsCapNotice = true,
            HasChildren = false,
            Description = PivotNodeDisplay.CapNotice(shown, total),
            IconKind = MaterialIconKind.Information,
            IconBrushKey = "TextMuted",
            IconColour = null,
        };

        public override async Task ResetChildren(GenericCore_VM core, object dispatcher, bool addLoadingNodeIfItHadChildren)
        {
            await ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => base.ResetChildren(core, dispatcher, addLoadingNodeIfItHadChildren));
        }



        public override string ToString() 
        { 
            if(base.Obj == null)
                return Description+" (obj is null)";

            return (Description + " - id:" + Obj.id + " a:" + Obj.A); 
        }

    }
}
