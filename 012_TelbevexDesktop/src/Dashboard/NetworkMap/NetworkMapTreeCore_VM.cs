using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.ViewModels;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core;

using Telbevex.WpfInterop.Tree;


namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Tree view-model for the Network Map browser. Drives one CustomNodeTemplateSelector-based
/// hierarchy: a hidden super root with two visible top-level branches — "Saved" (created per
/// project as a synthetic node) and "My Maps" (Group-606 folders and map leaves, lazy).
/// </summary>
public sealed class NetworkMapTreeCore_VM : WpfCore_VM
{
    /// <summary>Relationship group whose edges make up the folder/map tree.</summary>
    private const int TocRelGroup = (int)RelTypes.NetworkMapViewFolders;

    /// <summary>
    /// Owning VM — used to register leaves into the page-level map registry regardless of
    /// which tree node mounted them.
    /// </summary>
    private readonly NetworkMap_VM _owner;

    /// <summary>
    /// Project whose folder counts were last precomputed by <see cref="PrecomputeFolderCountsAsync"/>.
    /// Loose maps are appended only when that project's level is loaded. 0 until the first precompute.
    /// </summary>
    private int _projectId;

    /// <summary>
    /// Total maps in the project (every leaf, wherever it's nested). The "Saved" branch is a
    /// flat list of ALL of these; the folder tree only places/counts maps that sit under a
    /// Group-606 folder.
    /// </summary>
    public int ProjectMapCount { get; private set; }

    /// <summary>
    /// Project maps whose ancestor chain passes through folder <paramref name="folderId"/>
    /// (recursive). Computed once per populate in PrecomputeFolderCountsAsync and read lazily
    /// by folder nodes. 0 = no project maps under that folder (including folders that don't
    /// exist / never got a count).
    /// </summary>
    public int FolderMapCount(int folderId)
        => _folderMapCounts.TryGetValue(folderId, out int n) ? n : 0;

    /// <summary>
    /// Leaf cache (map id → node) so every branch hands out the SAME node — and therefore the
    /// same MapItem_VM — for one map. Cleared by <see cref="ResetSavedTree"/>.
    /// </summary>
    private readonly Dictionary<int, MapTreeNode_VM> _leafCache = new();

    public NetworkMapTreeCore_VM(NetworkMap_VM owner)
    {
        _owner = owner;

        // Wire the Network Map tree-item selector + hidden root before any node is populated,
        // so the first TreeViewItem the view creates already gets a template.
        CustomNodeTemplateSelector = new NetworkMapTreeTemplateSelector();
        // Hidden super root — the visible "tree" is its two children (Saved, My Maps).
        TreeRoot_DataNode = MapTreeNode_VM.Hidden();
    }

    private MapTreeNode_VM Super => (MapTreeNode_VM)TreeRoot_DataNode;

    /// <summary>The hidden super root — the "Saved"/"My Maps" populate paths reach these through this.</summary>
    public MapTreeNode_VM SuperRoot => Super;

    /// <summary>
    /// The synthetic "Saved" branch: flat list of ALL project maps. Recreated by
    /// <see cref="SetSavedRoot"/> because it carries the current ProjectMapCount.
    /// </summary>
    public MapTreeNode_VM? SavedRootNode { get; private set; }

    /// <summary>
    /// The "My Maps" branch. Created once on first <see cref="EnsureMyMapsRoot"/>.
    /// </summary>
    public MapTreeNode_VM? MyMapsRootNode { get; private set; }

    /// <summary>
    /// Replace the "Saved" branch with a fresh one for <paramref name="projectId"/> carrying the
    /// current ProjectMapCount, always placed as the first top-level branch.
    /// </summary>
    public MapTreeNode_VM SetSavedRoot(int projectId)
    {
        // The old Saved node is removed so that only one Saved branch exists at a time.
        if (SavedRootNode != null)
        {
            Super.Children.Remove(SavedRootNode);
        }
        SavedRootNode = MapTreeNode_VM.SavedRoot(projectId, ProjectMapCount);
        // Index 0 keeps Saved above My Maps, whatever order the two were created in.
        Super.Children.Insert(0, SavedRootNode);
        return SavedRootNode;
    }

    /// <summary>Get-or-create the single "My Maps" root node.</summary>
    public MapTreeNode_VM EnsureMyMapsRoot()
    {
        if (MyMapsRootNode == null)
        {
            MyMapsRootNode = MapTreeNode_VM.MyMapsRoot();
            // Appended after any Saved node. SetSavedRoot later inserts Saved at index 0, which
            // pushes My Maps to second.
            Super.Children.Add(MyMapsRootNode);
        }
        return MyMapsRootNode;
    }

    /// <summary>
    /// Lazy folder expansion: load the children of the Obj <paramref name="parentId"/> and
    /// materialise them as tree nodes — sub-folders (group_, recursing later) and map leaves.
    /// Orders by the parent edge's Seq, then by child id.
    /// </summary>
    public async Task<List<MapTreeNode_VM>> LoadGroupChildrenAsync(int parentId)
    {
        var result = new List<MapTreeNode_VM>();
        // Ids of zero or below have no children, so the result is an empty level.
        if (parentId <= 0) return result;

        var edges = await Tools.AE.GetRelChildMatchesAsync(TocRelGroup, new[] { parentId });
        var ordered = edges
            .OrderBy(r => r.Seq)
            .ThenBy(r => r.idC)
            .ToList();

        // Only ids above zero are fetched. Duplicates are dropped here, and the seen-set handles
        // them again while building.
        var childIds = ordered.Select(r => r.idC).Where(id => id > 0).Distinct().ToList();
        if (childIds.Count > 0)
        {
            // The seen-set guards the rare case of the same child being listed twice on one parent.
            var objById = (await Tools.AE.GetObjsAsync(childIds))
                .Where(o => o != null)
                .ToDictionary(o => o!.id, o => o!);
            var seen = new HashSet<int>();
            foreach (var rel in ordered)
            {
                // A child repeated on one parent is added only once, at its first Seq position.
                if (!seen.Add(rel.idC)) continue;
                if (!objById.TryGetValue(rel.idC, out var child)) continue;
                try
                {
                    if (child.A == ObjTypes.Folder)
                    {
                        result.Add(MapTreeNode_VM.FolderNode(child.D, child.id, FolderMapCount(child.id)));
                    }
                    else if (child.A == ObjTypes.NetworkMap)
                    {
                        result.Add(await LeafForAsync(child));
                    }
                    // Any other ObjType (assets etc.) skipped silently.
                }
                catch (System.Exception)
                {
                    // Defensive: skip a child that fails to load so the rest of the level still renders.
                }
            }
        }

        // Project level only: append maps with no (usable) Group-606 edge — e.g. project-owned
        // maps nested directly under another map, which no folder parented. Placement is
        // relationship-only, so without this they are unreachable from the tree.
        if (parentId == _projectId && _looseMapIds.Count > 0)
        {
            // Maps already returned by this level's edges are excluded, so a map that appears in
            // both places is not listed twice.
            var loose = _looseMapIds.Where(id => !childIds.Contains(id)).ToList();
            if (loose.Count > 0)
            {
                var looseObjs = await Tools.AE.GetObjsAsync(loose);
                // Ordered by id so the appended loose maps keep a stable order across loads.
                foreach (var mapObj in looseObjs.Where(o => o != null && o!.A == ObjTypes.NetworkMap).OrderBy(o => o!.id))
                {
                    try
                    {
                        result.Add(await LeafForAsync(mapObj!));
                    }
                    catch (System.Exception)
                    {
                        // Defensive: skip a map that fails to load so the rest of the level still renders.
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Cached leaf for a map Obj: builds its MapItem_VM, registers it with the owner and caches
    /// the node so later requests for the same map get the same node.
    /// </summary>
    private async Task<MapTreeNode_VM> LeafForAsync(Obj mapObj)
    {
        // A map reached from several branches, or from the loose list, reuses one node. This keeps
        // one MapItem_VM per map in the owner's registry.
        if (_leafCache.TryGetValue(mapObj.id, out var cached))
        {
            return cached;
        }
        var map = await NetworkMapStore.BuildMapFromObjAsync(mapObj, false);
        // Registered before caching. If the build throws, nothing is cached or registered.
        _owner.RegisterMap(map);
        var leaf = MapTreeNode_VM.MapLeaf(map);
        _leafCache[mapObj.id] = leaf;
        return leaf;
    }

    // ------------------------------------------------------------ Folder counts

    /// <summary>
    /// Folder id → recursive count of project maps anywhere beneath it. Filled once per
    /// populate by PrecomputeFolderCountsAsync from a BFS walk of the Group-606 folder tree.
    /// </summary>
    private readonly Dictionary<int, int> _folderMapCounts = new();

    /// <summary>
    /// Project-owned maps with no (usable) Group-606 edge anywhere in their ancestor chain —
    /// e.g. maps nested directly under another map (no folder). Relationship-only placement
    /// means these are unreachable from the tree; <see cref="LoadGroupChildrenAsync"/> appends
    /// them at the project level (flat, like the "Saved" list) so they stay selectable.
    /// </summary>
    private HashSet<int> _looseMapIds = new();

    /// <summary>
    /// Walk the project's Group-606 tree (one GetRelChildMatchesAsync per level) and precompute
    /// (a) every folder's recursive map count and (b) the loose-map set for
    /// LoadGroupChildrenAsync. Project maps never reached by the walk are treated as loose.
    /// Cycle-safe via the visited set.
    /// </summary>
    public async Task PrecomputeFolderCountsAsync(int projectId)
    {
        _folderMapCounts.Clear();
        ProjectMapCount = 0;
        // Counts stay cleared when the id is not positive. The previous _projectId and loose set
        // are left as they were.
        if (projectId <= 0) return;

        var mapIndex = await NetworkMapStore.LoadOwnerMapIndexAsync(projectId);
        var mapIds = mapIndex.Select(t => t.Id).ToHashSet();
        ProjectMapCount = mapIds.Count;
        // The project id is set only after the map index loads. If that load throws, the loose
        // maps stay tied to the previous project.
        _projectId = projectId;

        var placed = new HashSet<int>();                                 // map ids that ARE referenced by the walked hierarchy
        var childFolders = new Dictionary<int, List<int>>();             // folder → child folder ids (map children excluded)
        var directMaps = new Dictionary<int, int>();                     // folder → its own map children that also belong to project
        var frontier = new List<int> { projectId };
        var visited = new HashSet<int> { projectId };
        // Breadth-first walk with one relationship query for each level of the tree. The visited
        // set stops each folder from being queried twice, so a cycle cannot loop forever.
        while (frontier.Count > 0)
        {
            var edges = await Tools.AE.GetRelChildMatchesAsync(TocRelGroup, frontier);
            var next = new List<int>();
            foreach (var group in edges.GroupBy(r => r.idP))
            {
                var folders = new List<int>();
                int direct = 0;
                foreach (var rel in group)
                {
                    if (rel.idC <= 0) continue;
                    // Map ids are tested first, so a project map is never walked as a folder. Its
                    // own child edges are never queried either.
                    if (mapIds.Contains(rel.idC))
                    {
                        direct++;
                        placed.Add(rel.idC);
                    }
                    else if (visited.Add(rel.idC))
                    {
                        folders.Add(rel.idC);
                        next.Add(rel.idC);
                    }
                    else
                    {
                        // A folder reached by a second parent is still listed under this parent,
                        // so both parents count its maps.
                        folders.Add(rel.idC); // edge retained even when another edge already walked here
                    }
                }
                childFolders[group.Key] = folders;
                directMaps[group.Key] = direct;
            }
            frontier = next;
        }

        // Memoised count per folder. A folder already in the table returns at once, so each folder
        // is summed only once. For example, a folder with 2 direct maps and one sub-folder holding
        // 3 maps scores 5.
        int Result(int fid)
        {
            if (_folderMapCounts.TryGetValue(fid, out int r)) return r;
            // Seeding 0 before recursing ends a cycle such as A→B→A. The folder that is still open
            // reads as 0 when the walk comes back to it.
            _folderMapCounts[fid] = 0; // cycle guard
            int total = directMaps.TryGetValue(fid, out int d) ? d : 0;
            if (childFolders.TryGetValue(fid, out var subs))
                foreach (var sub in subs) total += Result(sub);
            _folderMapCounts[fid] = total;
            return total;
        }
        // Parents with only map children appear only in directMaps, so both key sets are unioned
        // to give every parent a count.
        foreach (int fid in childFolders.Keys.Concat(directMaps.Keys).Distinct().ToList()) Result(fid);
        // The session project is the ROOT owner, not a project folder; its count is the flat
        // ProjectMapCount, so it gets no folder entry.
        _folderMapCounts.Remove(projectId);

        // A project map that no walked edge named as a direct child is loose. This includes maps
        // nested only under other maps.
        _looseMapIds = new HashSet<int>(mapIds.Where(id => !placed.Contains(id)));
    }

    /// <summary>
    /// Drop the "Saved" branch and the cached leaves so a fresh populate can rebuild.
    /// </summary>
    public void ResetSavedTree()
    {
        if (SavedRootNode != null)
        {
            Super.Children.Remove(SavedRootNode);
        }
        SavedRootNode = null;
        // Unregister the VMs the cached leaves registered, THEN clear: they're about to be
        // recreated (same Obj id, new VM instance).
        foreach (var leaf in _leafCache.Values)
            if (leaf.Map != null) _owner.UnregisterMap(leaf.Map);
        _leafCache.Clear();
    }
}
