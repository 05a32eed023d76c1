using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions;
using Telbevex.Desktop.WBS;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.L4.Toolbox.Telbevex;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;

namespace Telbevex.Desktop.DesktopTreeMVVM.WBS;

/// <summary>
/// View model for the work breakdown tree. It holds the project or team object, the WBS settings,
/// folder rollups, the scope note and the Gantt model.
/// </summary>
public class WBS_VM : BaseWithTree_VM
{
    // The scope line last posted by the host; the note is built from it.
    private string _scopeLine;

    public Obj proj_or_team { get; set; }

    // WBS settings loaded from server. Null when none defined for this project.
    public WBSSettings wbsSettings { get; set; }

    // Returns the scope table for the current query, or null for the project as a whole.
    // Propagated to WBSCore_VM so WBSNode_VM can pass it into API calls without storing it.
    public Func<string> ScopeTable
    {
        // Both the getter and the setter cast Core, so they throw unless Core is a WBSCore_VM,
        // which the constructor sets up.
        get => ((WBSCore_VM)Core).ScopeTable;
        set => ((WBSCore_VM)Core).ScopeTable = value;
    }

    // -------------------------------------------------------------------------
    // Scope note, built from the scope line and the number of activities in scope.
    // -------------------------------------------------------------------------
    public string ScopeNote { get; private set; } = "";

    public WBSMenu menu { get; set; }

    public Menu activityMenu { get; set; }

    // -------------------------------------------------------------------------
    // View mode
    // -------------------------------------------------------------------------
    public WBSViewMode ViewMode { get; set; } = WBSViewMode.Gantt;

    // -------------------------------------------------------------------------
    // Folder rollup data (populated by LoadFolderRollupsAsync)
    // -------------------------------------------------------------------------
    public Dictionary<int, WbsFolderRollup> FolderRollupById { get; private set; } = new();

    // -------------------------------------------------------------------------
    // Gantt data model (built after rollup data + tree structure + settings are all loaded)
    // -------------------------------------------------------------------------
    public GanttData_VM GanttData { get; set; }

    // -------------------------------------------------------------------------
    // Open the Dependency Maps feature for this project.
    // -------------------------------------------------------------------------
    public Action OpenDependencyMapsRequested { get; set; }

    public void OpenDependencyMaps() => OpenDependencyMapsRequested?.Invoke();

    // -------------------------------------------------------------------------
    // Raised when the scope line changes.
    // -------------------------------------------------------------------------
    public event Action ScopeChanged;

    // Stores the posted scope line, rebuilds the note and raises ScopeChanged.
    public void NotifyScopeChanged(string scopeLine)
    {
        _scopeLine = scopeLine;
        RefreshScopeNote();
        ScopeChanged?.Invoke();
    }

    // -------------------------------------------------------------------------
    // How many activities the current scope admits. Null until the rollup has
    // been fetched with scope counts.
    // -------------------------------------------------------------------------
    public int? ActivitiesInScope
    {
        get
        {
            // Returns null until the rollup for the root object has scope state counts. It then
            // returns ShownActivityCount.
            return proj_or_team != null
                && FolderRollupById.TryGetValue(proj_or_team.id, out WbsFolderRollup r)
                && r.ScopeStateCounts != null
                    ? r.ShownActivityCount
                    : (int?)null;
        }
    }

    private void RefreshScopeNote()
    {
        // Rebuilt both when a scope line is posted and after each rollup fetch, because the note
        // depends on both values.
        ScopeNote = ScheduleScopeRules.Note(_scopeLine, ActivitiesInScope);
        RaisePropertyChanged(nameof(ScopeNote));
    }

    public WBS_VM(Obj proj_or_team)
    {
        this.proj_or_team = proj_or_team;

        // Restore expanded hierarchies on refresh.
        SupportsExpandedHierarchiesOnRefresh = true;

        // Core setup
        Core = new WBSCore_VM();
        Core.CachedImages = new CachedImages();
        Core.CustomNodeTemplateSelector = new Tree.TreeNodeTemplateSelector();
        Core.SelectionChanged += Core_SelectionChanged;

        // Root node
        WBSNode_VM rn = new WBSNode_VM();
        rn.IsExpanded = true;
        // The root is initialised with children so it can expand before any fetch has run.
        rn.InitObjAndChildren(Core, this.proj_or_team, true);
        Core.TreeRoot_DataNode = rn;

        // Menu
        menu = new WBSMenu(this);
        activityMenu = new Menu(() => RefreshClicked());

        // Events
        Core.NodeRightClicked += Core_NodeRightClicked;
        Core.RootRightClicked += Core_RootRightClicked;
    }

    // Level count derived from WBS settings. Returns 3 (default) if no settings loaded.
    public int CurrentLevelCount =>
        wbsSettings != null ? wbsSettings.GetActiveLevelCount() : 3;

    // Lazily-built lookup of ActivityState.state → "#RRGGBB" hex, populated from
    // ActivityStateForAppScope.colorR/G/B. Surfaced into GanttData by
    // LoadFolderRollupsAsync so the renderer doesn't need to hardcode colour values.
    private Dictionary<int, string> _activityStateHexCache;
    public Dictionary<int, string> ActivityStateHexLookup
    {
        get
        {
            // The cache is built only once. State colours that change later are not picked up.
            if (_activityStateHexCache != null) return _activityStateHexCache;

            var lookup = new Dictionary<int, string>();
            Project project = proj_or_team as Project;
            var asfs = project != null
                ? ActivityStateForAppScope.GetStates_PC_AE(project, true)
                : ActivityStateForAppScope.GetStates_PC_AE(null, true);
            // If two groups include the same state, the later group's colour wins. For example, R
            // 255, G 0, B 16 gives "#FF0010".
            foreach (var asfs_ in asfs)
            {
                string hex = $"#{asfs_.colorR:X2}{asfs_.colorG:X2}{asfs_.colorB:X2}";
                foreach (int s in asfs_.included_states ?? new List<int>())
                    lookup[s] = hex;
            }
            _activityStateHexCache = lookup;
            return lookup;
        }
    }

    /// <summary>Returns the hex colour string for the given activity state, or null if unknown.</summary>
    public string GetActivityStateHex(int state)
    {
        string hex;
        ActivityStateHexLookup.TryGetValue(state, out hex);
        return hex;
    }

    // Optional handler the host control wires up to drive its BusyIndicator. Kept generic
    // so the view model stays UI-agnostic.
    public Action<string> BusyStatus { get; set; }

    public async Task LoadWBSSettingsAsync()
    {
        // A null or empty result leaves wbsSettings unchanged, so settings from an earlier load
        // are kept.
        var wbsSettingsTier1s = await Tools.AE.GetTier1ForApiAsync((int)Telbevex.Base.Rel.RelTypes.Parent_WBSSettings, 0, proj_or_team.id, 0, new List<int>() { (int)ObjTypes.WBSSettings }, null, null);

        if (wbsSettingsTier1s != null && wbsSettingsTier1s.Count > 0)
        {
            wbsSettings = wbsSettingsTier1s[0].o1 as WBSSettings;

            // The tier-1 fetch doesn't carry the system atts; top them up from a
            // fetch that includes system data.
            if (wbsSettings != null)
            {
                Obj withAtts = (await Tools.AE.GetObjsIncludingSystemDataSlowAsync(new List<int>() { wbsSettings.id }))
                    .FirstOrDefault();
                // The existing system atts are replaced only when the second fetch actually
                // returns some.
                if (withAtts?.SystemAtts != null && withAtts.SystemAtts.Count > 0)
                {
                    wbsSettings.SystemAtts = withAtts.SystemAtts;
                }
            }
        }

        if (wbsSettings != null)
            menu.levelCount = wbsSettings.GetActiveLevelCount();

        // Propagate settings reference into the core so WBSNode_VM can read LevelColour values
        ((WBSCore_VM)Core).WBSSettings = wbsSettings;
    }

    public override async void RefreshClicked()
    {
        await RefreshRoot(Application.Current.Dispatcher);
    }

    public override void Core_RootRightClicked(object sender, EventArgs e)
    {
        ShowMenu();
    }

    public override void Core_NodeRightClicked(object sender, EventArgs e)
    {
        ShowMenu();
    }

    public async void ShowMenu()
    {
        // Work out the current menu state
        _selecteds = _selecteds?.Where(o => o != null).ToList();
        // With nothing selected, the menu acts on the project or team.
        if (_selected == null)
            _selected = proj_or_team;
        if (_selecteds == null || _selecteds.Count == 0)
            _selecteds = new List<Obj>() { _selected };

        // Are all selecteds activities?
        bool actOnlySelecteds = _selecteds.Count > 0;
        foreach (Obj o in _selecteds)
        {
            if (o is not ActivityInstance)
            {
                actOnlySelecteds = false;
                break;
            }
        }

        if (actOnlySelecteds)
        {
            if (await activityMenu.PrepForPopupAsync(_selecteds))
                activityMenu.IsOpen = true;
        }
        else
        {
            if (await menu.PrepForPopupAsync(_selected, _selecteds))
                menu.IsOpen = true;
        }
    }

    // -------------------------------------------------------------------------
    // WBS presence / clear helpers
    // -------------------------------------------------------------------------

    /// <summary>Returns true if the project currently has any WBS tier-1s.</summary>
    public async Task<bool> HasExistingWBSAsync()
    {
        int projOrTeamId = proj_or_team.id;
        List<Tier1> existing = await Tools.AE.GetTier1ForApiAsync((int)Telbevex.Base.Rel.RelTypes.WBSViewFolders, 0, projOrTeamId, 0, null, null, null);
        return existing != null && existing.Count > 0;
    }

    /// <summary>Removes the WBS from the current project by preparing each of its
    /// tier-1 objects for deletion.</summary>
    public async Task ClearWBSAsync()
    {
        int projOrTeamId = proj_or_team.id;
        List<Tier1> existing = await Tools.AE.GetTier1ForApiAsync((int)Telbevex.Base.Rel.RelTypes.WBSViewFolders, 0, projOrTeamId, 0, null, null, null);
        if (existing != null)
        {
            // Each tier-1 is prepared for deletion one at a time, in order. An exception stops the
            // loop and leaves the rest in place.
            foreach (Tier1 t1 in existing)
                await GeneralContext.Tools.Execute(new PrepareForDeleteTool(), new PrepareForDeleteInput(t1.o1.id, (int)App.CurrentRole));
        }
    }

    /// <summary>Writes the new level count back to the WBSSettings system attribute.</summary>
    public async Task UpdateLevelCountAsync(int newLevelCount)
    {
        if (wbsSettings == null) return;

        // The level count is stored in the first system attribute. The write goes to the server
        // first, then to the local copy.
        DataAtt att = wbsSettings.SystemAtts?.FirstOrDefault();
        // With no stored row, only the menu is updated and nothing is persisted.
        if (att?.DataRec != null && att.DataRec.idD > 0)
        {
            await Tools.AE.UpdateStringByRowIdAsync(att.DataRec.idD, newLevelCount.ToString());
            att.DataRec.v = (double)newLevelCount;
        }

        menu.levelCount = newLevelCount;
    }

    // -------------------------------------------------------------------------
    // Activity type hierarchy
    // -------------------------------------------------------------------------

    /// <summary>Returns sorted activity type hierarchy labels (e.g. "Archaeology/Pre-Mobilisation").</summary>
    public async Task<List<string>> GetActivityTypeHierarchiesAsync()
    {
        int projId = proj_or_team.id;
        List<Tuple3_StringActivityRulesetActivityTemplate> rows = await Tools.AE.GetActivityRulesetsForExportAsync(projId);

        List<string> hierarchies = new List<string>();
        if (rows != null)
        {
            foreach (Tuple3_StringActivityRulesetActivityTemplate r in rows)
            {
                if (!string.IsNullOrWhiteSpace(r.Item1))
                    hierarchies.Add(r.Item1);
            }
        }
        hierarchies.Sort();
        return hierarchies;
    }

    // -------------------------------------------------------------------------
    // Folder rollup loading (must be called before Gantt view renders)
    // -------------------------------------------------------------------------
    public async Task LoadFolderRollupsAsync(bool fetch = true)
    {
        string method = nameof(LoadFolderRollupsAsync);
        WBSDiagnostics.Log(method, $"ENTRY proj_or_team={proj_or_team?.D} id={proj_or_team?.id} fetch={fetch}");

        // Fetch fresh rollups unless the caller already has them
        if (fetch)
            await FetchFolderRollupsAsync();

        // Apply these folder rollups onto folders already in the tree
        WBSNode_VM root = Core.TreeRoot_DataNode as WBSNode_VM;
        // Only nodes already in the tree are updated. Nodes loaded later get their counts in
        // LoadChildren from the core's copy.
        if (root != null)
            ApplyStateRollupsToTree(root);

        // Build the Gantt model so it's ready the moment the user flips to Timeline
        GanttData_VM gd = new GanttData_VM();
        gd.FolderRollupById = FolderRollupById;
        Telbevex.WpfInterop.Tree.ObjNode_VM gdTreeRoot = Core.TreeRoot_DataNode as Telbevex.WpfInterop.Tree.ObjNode_VM;

        if (gdTreeRoot != null)
            gd.RebuildFromTree(gdTreeRoot, wbsSettings, CurrentLevelCount, ActivityStateHexLookup);
        GanttData = gd;

        string method_ = nameof(LoadFolderRollupsAsync);
        WBSDiagnostics.Log(method_, $"DONE. GanttData TreeNodes={gd.TreeNodes.Count}, Layout.Rows={gd.Layout?.Rows.Count ?? -1}, TimeScale={gd.TimeScale.ProjectStart:yyyy-MM-dd}→{gd.TimeScale.ProjectEnd:yyyy-MM-dd}");
    }

    // -------------------------------------------------------------------------
    // Fetches the folder rollups for the project under the current scope and
    // refreshes the scope note.
    // -------------------------------------------------------------------------
    public async Task FetchFolderRollupsAsync()
    {
        BusyStatus?.Invoke("Reading the WBS...");

        int projectLockBase = proj_or_team.id;
        string scopeTable = ScopeTable?.Invoke();
        List<WbsFolderRollup> rollups = await Tools.AE.GetWbsFolderRollupsAsync(projectLockBase, scopeTable);

        // ToDictionary throws on a duplicate FolderId. It also throws if the fetch returns null.
        FolderRollupById = rollups.ToDictionary(r => r.FolderId);
        ((WBSCore_VM)Core).FolderRollupById = FolderRollupById;

        RefreshScopeNote();

        string method = nameof(FetchFolderRollupsAsync);
        WBSDiagnostics.Log(method, $"Loaded {FolderRollupById.Count} folder rollups, scope={scopeTable ?? "(whole project)"}");
    }

    // -------------------------------------------------------------------------
    // Apply stored folder rollup counts onto WBSNode_VM tree nodes.
    // Recursively walks the folder nodes whose children are loaded.
    // -------------------------------------------------------------------------
    private void ApplyStateRollupsToTree(WBSNode_VM node)
    {
        if (node.Obj == null) return;

        // Work packages get their counts in LoadChildren, so only folder-like nodes are updated
        // here.
        if (node.Obj.A != ObjTypes.Folder
            && node.Obj.A != ObjTypes.Project)
        {
            return;
        }

        if (FolderRollupById.TryGetValue(node.Obj.id, out WbsFolderRollup rollup))
        {
            node.ApplyStateRollup(rollup.ShownStateCounts, App.CurrentScopeContainer.GroupedActivityStates);
        }

        // Nodes whose children are not loaded are not descended into.
        if (node.ChildrenLoaded && node.Children != null)
        {
            foreach (GenericNode_VM child in node.Children)
            {
                if (child is WBSNode_VM childNode)
                    ApplyStateRollupsToTree(childNode);
            }
        }
    }

    // -------------------------------------------------------------------------
    // Rebuilds GanttData from the current tree state. No-op if GanttData hasn't
    // been built yet.
    // -------------------------------------------------------------------------
    public void RefreshGanttFromTreeState()
    {
        if (GanttData == null) return;

        ObjNode_VM root = Core.TreeRoot_DataNode as ObjNode_VM;
        if (root != null)
            GanttData.RebuildFromTree(root, wbsSettings, CurrentLevelCount, ActivityStateHexLookup);
    }
}
