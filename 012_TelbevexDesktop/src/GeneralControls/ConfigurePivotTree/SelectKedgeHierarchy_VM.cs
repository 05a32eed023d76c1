/*
 * Lets the user choose a top-level kedge folder and a depth from 1 to 8. InitAsync must run first:
 * it loads every folder name, fetches parent edges in batches, and fills the name and children
 * maps. It then lists the folders that no kept edge names as a child, sorted by name. Setting the
 * selected hierarchy or depth calls RefreshExample, which reads the same two maps to describe a
 * sample chain of folders.
 */
using System.Collections.ObjectModel;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree;

/// <summary>
/// Loads the external store's own hierarchies — every FOLDER with no folder parent — from the
/// '<c>d</c>' partition, plus the folder containment edges, letting the user pick a root
/// hierarchy and a folders-depth (1-8).
/// </summary>
public sealed class SelectKedgeHierarchy_VM : Telbevex.WpfInterop.Base_VM
{
    public const int MaxDepth = 8;

    public ObservableCollection<HierarchyRow> Hierarchies { get; } = new();
    public IReadOnlyList<int> DepthChoices { get; } = Enumerable.Range(1, MaxDepth).ToList();

    /// <summary>folder id -> its own name.</summary>
    private readonly Dictionary<int, string> _folderName = new();

    /// <summary>folder id -> its folder children, in kedge-tree order.</summary>
    private readonly Dictionary<int, List<(int childId, int seq)>> _folderChildren = new();

    private HierarchyRow? _selectedHierarchy;
    public HierarchyRow? SelectedHierarchy
    {
        get => _selectedHierarchy;
        // The check uses reference equality, because records compare by value. A distinct row with
        // the same values still raises change notifications and rebuilds the example.
        set { if (ReferenceEquals(_selectedHierarchy, value)) return; _selectedHierarchy = value; RaisePropertyChanged(nameof(SelectedHierarchy)); RaisePropertyChanged(nameof(CanAccept)); RefreshExample(); }
    }

    private int _selectedDepth = 1;
    public int SelectedDepth
    {
        get => _selectedDepth;
        set { if (_selectedDepth == value) return; _selectedDepth = value; RaisePropertyChanged(nameof(SelectedDepth)); RefreshExample(); }
    }

    private string _exampleText = "";
    public string ExampleText { get => _exampleText; private set { _exampleText = value; RaisePropertyChanged(nameof(ExampleText)); } }

    private string _depthHint = "";
    public string DepthHint { get => _depthHint; private set { _depthHint = value; RaisePropertyChanged(nameof(DepthHint)); } }

    private string _statusText = "";
    public string StatusText { get => _statusText; private set { _statusText = value; RaisePropertyChanged(nameof(StatusText)); } }

    public bool CanAccept => SelectedHierarchy != null;

    /// <summary>Loads the kedge hierarchies from the external store (activities are never touched).</summary>
    public async System.Threading.Tasks.Task InitAsync(int currentFolderId, int currentDepth)
    {
        // An out-of-range depth is ignored, so the previous value (initially 1) is kept.
        if (currentDepth is >= 1 and <= MaxDepth) SelectedDepth = currentDepth;

        if (GeneralContext.pipeWorld == null)
        {
            StatusText = "External database connection unavailable. Re-open the project.";
            return;
        }

        try
        {
            StatusText = "Loading hierarchies...";
            var objsResult = await GeneralContext.Tools.Execute(
                new Telbevex.L4.Toolbox.AE.Tools.Primitives.QueryObjsTool(),
                new Telbevex.L4.Toolbox.AE.Tools.Primitives.QueryObjsInput(
                    1, Match: null, OrderBy: "d", Descending: false, Top: null,
                    Target: Telbevex.L4.Toolbox.Core.ToolDbTarget.Kedge));
            // The maps are cleared only after a successful query, so a failure here leaves the
            // previous load intact.
            if (!objsResult.Success)
            {
                StatusText = "Load failed: " + (objsResult.UserMessage ?? "no detail");
                return;
            }
            _folderName.Clear();
            _folderChildren.Clear();
            foreach (var o in objsResult.Value!)
                _folderName[o.id] = o.D ?? $"Folder #{o.id}";

            var ids = _folderName.Keys.ToList();
            var hasFolderParent = new HashSet<int>();
            var edges = new List<Telbevex.Base.Rel.Rel>();
            // Ids are sent in chunks of at most 500. For example, 1203 ids give chunks of 500, 500
            // and 203, using Math.Min(batch, ids.Count - i).
            const int batch = 500;
            for (var i = 0; i < ids.Count; i += batch)
            {
                var parIdsC = ids.GetRange(i, Math.Min(batch, ids.Count - i));
                var parentsResult = await GeneralContext.Tools.Execute(
                    new Telbevex.L4.Toolbox.AE.Tools.Primitives.ParentsByChildTool(),
                    new Telbevex.L4.Toolbox.AE.Tools.Primitives.ParentsByChildInput(
                        parIdsC, RelTypeId: 1, Target: Telbevex.L4.Toolbox.Core.ToolDbTarget.Kedge));
                // A failing batch ends the load with the names already refilled and the children
                // map still empty, while Hierarchies keeps its previous rows.
                if (!parentsResult.Success)
                {
                    StatusText = "Load failed reading folder containment: " + (parentsResult.UserMessage ?? "no detail");
                    return;
                }
                // A null Value counts as no edges.
                edges.AddRange(parentsResult.Value! ?? new List<Telbevex.Base.Rel.Rel>());
            }
            foreach (var r in edges)
            {
                // An edge counts only when rtB and rtC are both 0 and both ends are loaded
                // folders. Edges to other parents therefore do not keep a folder out of the root
                // list.
                if (r.rtB == 0 && r.rtC == 0 && _folderName.ContainsKey(r.idP) && _folderName.ContainsKey(r.idC))
                {
                    hasFolderParent.Add(r.idC);
                    if (!_folderChildren.TryGetValue(r.idP, out var l)) _folderChildren[r.idP] = l = new();
                    l.Add((r.idC, r.Seq));
                }
            }
            // Children are ordered by Seq, with ties broken by name, case-insensitive. For
            // example, (2,"b"), (1,"z"), (2,"A") sorts to z, A, b.
            foreach (var l in _folderChildren.Values)
                l.Sort((a, b) => a.seq != b.seq
                    ? a.seq.CompareTo(b.seq)
                    : string.Compare(_folderName[a.childId], _folderName[b.childId], StringComparison.CurrentCultureIgnoreCase));

            Hierarchies.Clear();
            // Roots are folders that never appear as a child in a kept edge. Folders that contain
            // each other in a cycle all have parents, so none of them is listed.
            foreach (var kv in _folderName.Where(k => !hasFolderParent.Contains(k.Key))
                                          .OrderBy(k => k.Value, StringComparer.CurrentCultureIgnoreCase))
                Hierarchies.Add(new HierarchyRow(kv.Key, kv.Value));
            // Preselects the current folder if it is a root, otherwise the first row, otherwise
            // null. The setter then refreshes the example.
            SelectedHierarchy = Hierarchies.FirstOrDefault(h => h.Id == currentFolderId) ?? Hierarchies.FirstOrDefault();
            StatusText = Hierarchies.Count == 0
                ? "No hierarchies found — the external store has no top-level folders."
                : $"{Hierarchies.Count} hierarchy(ies) over {_folderName.Count} folder(s).";
        }
        catch (System.Exception ex)
        {
            StatusText = $"Load failed: {ex.GetType().Name}: {ex.Message}";
        }
    }

    /// <summary>Walks the example chain along first children (seq order) up to 8 deep so the user
    /// can see what each chosen depth names — without looking at any activity.</summary>
    private void RefreshExample()
    {
        if (SelectedHierarchy is null)
        {
            ExampleText = "";
            DepthHint = "";
            return;
        }
        // The chain starts at the root and gains at most MaxDepth children, so it holds at most 9
        // ids. chain[d] is the folder at depth d.
        var chain = new List<int> { SelectedHierarchy.Id };
        for (int d = 0; d < MaxDepth; d++)
        {
            // The walk stops at the first folder with no children.
            if (!_folderChildren.TryGetValue(chain[^1], out var kids) || kids.Count == 0) break;
            chain.Add(kids[0].childId);
        }
        ExampleText = chain.Count <= 1
            ? $"{SelectedHierarchy.Name} has no sub-folders — every activity under it groups at depth 1 by its own object name."
            : "Example: " + string.Join("  >  ", chain.Select(id => _folderName[id]));
        // For a chain [Root, A, B] with Count 3, depth 2 names B, while depth 3 produces the
        // below-chain hint. Because depth is at most 8 and the chain can hold 9 ids, the index is
        // always valid when it is below Count.
        DepthHint = SelectedDepth < chain.Count
            ? $"Depth {SelectedDepth} = {_folderName[chain[SelectedDepth]]}"
            : $"Depth {SelectedDepth} is below this example chain — activities with nothing at that depth fall into the level's (no value) folder.";
    }

    /// <summary>A hierarchy (kedge top-level folder) as shown in the picker.</summary>
    public sealed record HierarchyRow(int Id, string Name)
    {
        /// <summary>
        /// Returning Name lets controls without an item template display the hierarchy's name.
        /// </summary>
        public override string ToString() => Name;
    }
}
