namespace Telbevex.Base.Business;

/// <summary>
/// The folder tree of one attribute page.
///
/// Folders and levels hang below the page id. Each filed id has one placement: the
/// parent it sits under, its sequence there and its Related row. A level filed straight
/// under the page is in no folder.
/// </summary>
public sealed class AttributeFolderTree
{
    /// <summary>
    /// Folder id to name; an id here is a folder, any other placed id is a level.
    /// </summary>
    private readonly Dictionary<int, string> _folders = [];
    /// <summary>
    /// One entry per filed id, folders included, so a folder has its own Related row under its
    /// parent.
    /// </summary>
    private readonly Dictionary<int, Placement> _placements = [];

    public AttributeFolderTree(int projectId)
    {
        ProjectId = projectId;
    }

    /// <summary>The page these folders sit under.</summary>
    public int ProjectId { get; }

    /// <summary>Folder id to name.</summary>
    public IReadOnlyDictionary<int, string> Folders => _folders;

    /// <summary>Level id to its Related row, for every level with one.</summary>
    public IReadOnlyDictionary<int, Placement> Placements => _placements;

    /// <summary>Whether an id is itself a folder rather than a level.</summary>
    public bool IsFolder(int id) => _folders.ContainsKey(id);

    /// <summary>Whether a level has a Related row at all, loose or foldered.</summary>
    public bool IsFiled(int id) => _placements.ContainsKey(id);

    /// <summary>What an id's row points at: a folder, or the page itself; 0 when it has no row.</summary>
    public int ParentOf(int id) => _placements.TryGetValue(id, out var p) ? p.ParentId : 0;

    /// <summary>The folder an id is filed in, or 0 when it is not filed in a folder.</summary>
    public int FolderOf(int id) =>
        _placements.TryGetValue(id, out var p) && _folders.ContainsKey(p.ParentId) ? p.ParentId : 0;

    /// <summary>
    /// A null name is stored as empty so later trims and comparisons never meet null.
    /// </summary>
    public void AddFolder(int folderId, string name) => _folders[folderId] = name ?? "";

    public void RenameFolder(int folderId, string name)
    {
        // Renaming an unknown id does nothing, so a rename never turns a level into a folder.
        if (_folders.ContainsKey(folderId)) _folders[folderId] = name ?? "";
    }

    // A folder goes with its Related row.
    public void RemoveFolder(int folderId)
    {
        _folders.Remove(folderId);
        // The folder's own placement goes too, but its children keep rows pointing at the removed
        // id.
        _placements.Remove(folderId);
    }

    /// <summary>File or move an id; with relId 0 a moved id keeps its Related row.</summary>
    public void Place(int childId, int parentId, int seq, int relId = 0, bool replace = false)
    {
        // Without replace, an id already filed stays where it is; a second Place is ignored.
        if (!replace && _placements.ContainsKey(childId)) return;
        // When moving with relId 0 the old Related row is carried over; a new id placed with relId
        // 0 gets 0.
        var keepRel = relId == 0 && _placements.TryGetValue(childId, out var q) ? q.RelId : relId;
        _placements[childId] = new Placement(parentId, seq, keepRel);
    }

    /// <summary>
    /// Removing the row leaves the id unfiled: ParentOf and FolderOf then return 0.
    /// </summary>
    public void Unfile(int childId) => _placements.Remove(childId);

    /// <summary>An id's children, in the order the tree shows them: sequence, then Related row, then id.</summary>
    public List<int> ChildrenOf(int parentId) =>
        _placements.Where(kv => kv.Value.ParentId == parentId)
            .OrderBy(kv => kv.Value.Seq).ThenBy(kv => kv.Value.RelId).ThenBy(kv => kv.Key)
            .Select(kv => kv.Key).ToList();

    /// <summary>The next sequence under a parent: one after the largest, 1 when empty.</summary>
    public int NextSeq(int parentId) =>
        _placements.Values.Where(p => p.ParentId == parentId).Select(p => p.Seq).DefaultIfEmpty(0).Max() + 1;

    /// <summary>The folder names from the page down to an id, the page excluded.</summary>
    public List<string> FolderNames(int folderId)
    {
        var names = new List<string>();
        var seen = new HashSet<int>();
        // The walk stops at 0, at the page, at the first id that is not a folder, or on a cycle,
        // so a bad parent chain cannot loop forever.
        for (var id = folderId; id != 0 && id != ProjectId && _folders.TryGetValue(id, out var name) && seen.Add(id); id = ParentOf(id))
            names.Insert(0, name);
        return names;
    }

    /// <summary>The path of folder names a level is filed under.</summary>
    public string PathOf(int itemId) => AttributeTreeRules.JoinPath(FolderNames(FolderOf(itemId)));

    /// <summary>The child folder of a parent with that name, 0 when there is none.</summary>
    public int FindFolder(int parentId, string name) =>
        ChildrenOf(parentId).FirstOrDefault(id =>
            _folders.TryGetValue(id, out var n) && string.Equals(n.Trim(), (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>Walks a path of folder names down from the page: the deepest folder found, and the names left over.</summary>
    public (int FolderId, List<string> Remaining) ResolvePath(string? path)
    {
        var parts = AttributeTreeRules.SplitPath(path);
        // The walk starts at the page, so an empty path resolves to the page with nothing left
        // over.
        var folderId = ProjectId;
        for (var index = 0; index < parts.Count; index++)
        {
            var found = FindFolder(folderId, parts[index]);
            // On the first missing name the rest of the path is returned, e.g. "A/X/Y" with only A
            // existing gives A's id and [X, Y].
            if (found == 0) return (folderId, parts.Skip(index).ToList());
            folderId = found;
        }
        return (folderId, new List<string>());
    }

    /// <summary>Whether an id is the folder or inside its subtree, by walking up from the id.</summary>
    public bool IsInside(int id, int folderId)
    {
        var seen = new HashSet<int>();
        // The seen set stops a cycle in parent rows; reaching the page or 0 means the id is
        // outside the folder.
        for (var current = id; current != 0 && current != ProjectId && seen.Add(current); current = ParentOf(current))
            if (current == folderId) return true;
        return false;
    }

    /// <summary>Whether nothing has a Related row under a folder.</summary>
    public bool IsEmpty(int folderId) => _placements.Values.All(p => p.ParentId != folderId);

    /// <param name="RelId">the Related row.</param>
    public sealed record Placement(int ParentId, int Seq, int RelId);
}
