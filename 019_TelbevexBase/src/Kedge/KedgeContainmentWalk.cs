/*
 * Climbs containment edges upward from one or more objects, level by level, and keeps only parents
 * whose type id is 1 as folders, recording the shallowest depth at which each folder was found and
 * a map from each child to its folder parents. BuildPaths walks that map depth-first from a thing
 * to every root folder and keeps one deepest chain per root. CollectFiles gathers manifest entries
 * from the thing and from every climbed folder, tagging inherited entries with their source folder
 * and depth before merging. Both read a KedgeAncestry, so a climb must run first.
 */
namespace Telbevex.Base.Kedge;

public sealed record KedgeFolderRef(
    int Id,
    string Name);

public sealed record KedgeAncestry(
    IReadOnlyList<KedgeFolderRef> Folders,
    IReadOnlyDictionary<int, int> DepthByFolderId,
    IReadOnlyDictionary<int, IReadOnlyList<int>> FolderParents);

public sealed record KedgeObjRef(
    int Id,
    int ObjTypeId,
    string Name);

public static class KedgeContainmentWalk
{
    /// <summary>
    /// Caps how many Walk calls may pass the root check and expand parents, bounding work when
    /// folders are reachable through many branches.
    /// </summary>
    private const int ExpansionCap = 20000;

    public static Task<KedgeAncestry> ClimbAsync(
        int objId,
        int maxDepth,
        ParentEdgesReader parentEdges,
        ObjsReader loadObjs,
        CancellationToken ct)
        => ClimbManyAsync([objId], maxDepth, parentEdges, loadObjs, ct);

    public static async Task<KedgeAncestry> ClimbManyAsync(
        IReadOnlyList<int> objIds,
        int maxDepth,
        ParentEdgesReader parentEdges,
        ObjsReader loadObjs,
        CancellationToken ct)
    {
        var folders = new List<KedgeFolderRef>();
        var depthByFolderId = new Dictionary<int, int>();
        var folderParents = new Dictionary<int, IReadOnlyList<int>>();

        // Ids of zero or below are dropped. Seeding seen with the start ids stops a start object
        // from being added again if it reappears as a folder.
        var current = objIds.Where(id => id > 0).Distinct().ToList();
        var seen = new HashSet<int>(current);

        // With maxDepth of zero or less the loop never runs and the ancestry is empty.
        for (var depth = 1; depth <= maxDepth && current.Count > 0; depth++)
        {
            ct.ThrowIfCancellationRequested();

            var edges = await parentEdges(current, ct);
            if (edges.Count == 0)
            {
                break;
            }

            var parentIds = edges.Select(e => e.ParentId).Distinct().ToList();
            var parents = await loadObjs(parentIds, ct);
            var folderIds = parents.Where(o => o.ObjTypeId == 1).Select(o => o.Id).ToHashSet();

            // Edges into parents that are not folders are ignored here. A child's parent list is
            // copied and extended without duplicates, so parents found at different levels
            // accumulate.
            foreach (var grp in edges.Where(e => folderIds.Contains(e.ParentId)).GroupBy(e => e.ChildId))
            {
                var list = folderParents.TryGetValue(grp.Key, out var existing)
                    ? new List<int>(existing)
                    : new List<int>();
                foreach (var parent in grp.Select(e => e.ParentId))
                {
                    if (!list.Contains(parent))
                    {
                        list.Add(parent);
                    }
                }
                folderParents[grp.Key] = list;
            }

            // seen.Add inside the filter keeps each folder's first, shallowest depth and ends
            // cycles. folderParents above still records edges to folders already seen.
            var folderRows = parents
                .Where(o => folderIds.Contains(o.Id) && seen.Add(o.Id))
                .ToList();
            // Stops once every parent at this level was already seen, even if edges were found.
            if (folderRows.Count == 0)
            {
                break;
            }

            foreach (var f in folderRows)
            {
                depthByFolderId[f.Id] = depth;
            }

            folders.AddRange(folderRows.Select(f => new KedgeFolderRef(
                Id: f.Id,
                Name: string.IsNullOrWhiteSpace(f.Name) ? $"#{f.Id}" : f.Name)));

            current = folderRows.Select(o => o.Id).ToList();
        }

        return new KedgeAncestry(folders, depthByFolderId, folderParents);
    }

    public static List<KedgeHierarchyPath> BuildPaths(
        int thingId,
        KedgeAncestry ancestry,
        int maxDepth)
    {
        return BuildPaths(thingId, ancestry, maxDepth,
            ancestry.Folders.ToDictionary(f => f.Id, f => f.Name));
    }

    public static List<KedgeHierarchyPath> BuildPaths(
        int thingId,
        KedgeAncestry ancestry,
        int maxDepth,
        IReadOnlyDictionary<int, string> names)
    {
        // Maps each root folder id to its chosen chain, ordered root first.
        var best = new Dictionary<int, List<int>>();
        var onPath = new HashSet<int> { thingId };
        var chain = new List<int>();
        var budget = ExpansionCap;

        void Walk(int cur, int hops)
        {
            var parents = ancestry.FolderParents.TryGetValue(cur, out var p)
                ? p
                : Array.Empty<int>();

            // A root is any folder with no recorded folder parents; the thing itself is excluded,
            // so a thing without parents yields no path. For thing 5 under 7 under root 9, chain
            // is [7, 9] and reversing gives [9, 7].
            if (cur != thingId && parents.Count == 0)
            {
                var root = new List<int>(chain);
                root.Reverse();
                if (IsDeeper(root, best.TryGetValue(cur, out var existing) ? existing : null))
                {
                    best[cur] = root;
                }
                return;
            }

            // Checked after the root test, so a root reached at exactly maxDepth hops is still
            // recorded.
            if (budget-- <= 0 || hops >= maxDepth)
            {
                return;
            }

            foreach (var parent in parents)
            {
                // onPath blocks revisiting a folder on the current branch, but the same folder may
                // be reached again through another branch.
                if (!onPath.Add(parent))
                {
                    continue;
                }
                chain.Add(parent);
                Walk(parent, hops + 1);
                chain.RemoveAt(chain.Count - 1);
                onPath.Remove(parent);
            }
        }

        Walk(thingId, 0);

        var paths = new List<KedgeHierarchyPath>();
        foreach (var (rootId, chainIds) in best)
        {
            // Skip(1) drops the root, which becomes the path's own name and id; for [9, 7] the
            // segments are just [7].
            var segments = chainIds.Skip(1)
                .Select(id => new KedgeHierarchySegment(
                    id, names.TryGetValue(id, out var n) ? n : $"#{id}"))
                .ToList();
            paths.Add(new KedgeHierarchyPath(
                names.TryGetValue(rootId, out var rootName) ? rootName : $"#{rootId}",
                rootId,
                segments));
        }

        return KedgeProjection.OrderHierarchies(paths);
    }

    /// <summary>
    /// A longer chain wins; at equal length the lower id at the first difference wins, so [9, 3]
    /// beats [9, 7]. Identical chains return false.
    /// </summary>
    private static bool IsDeeper(List<int> candidate, List<int>? best)
    {
        if (best is null)
        {
            return true;
        }
        if (candidate.Count != best.Count)
        {
            return candidate.Count > best.Count;
        }
        for (var i = 0; i < candidate.Count; i++)
        {
            if (candidate[i] != best[i])
            {
                return candidate[i] < best[i];
            }
        }
        return false;
    }

    public static List<KedgeBlobFileDisplay> CollectFiles(
        int thingId,
        KedgeAncestry ancestry,
        int ownManifestAttId,
        IReadOnlyDictionary<int, IReadOnlyList<RawAttValue>> rawByObj)
    {
        var local = new List<KedgeBlobFileDisplay>();

        if (rawByObj.TryGetValue(thingId, out var thingRaws))
        {
            foreach (var r in thingRaws)
            {
                // A positive ownManifestAttId selects by attribute id alone; otherwise the value
                // text decides, and every matching value is parsed.
                var isManifest = ownManifestAttId > 0
                    ? r.AttId == ownManifestAttId
                    : LooksLikeManifest(r.Value);
                if (isManifest)
                {
                    local.AddRange(KedgeProjection.ParseBlobManifest(r.Value));
                }
            }
        }

        foreach (var folder in ancestry.Folders)
        {
            if (!rawByObj.TryGetValue(folder.Id, out var raws))
            {
                continue;
            }
            // Folder manifests come only from the first value of attribute id 1; depth falls back
            // to 1 when the folder has no recorded depth.
            var manifestRaw = raws.FirstOrDefault(r => r.AttId == 1)?.Value;
            var depth = ancestry.DepthByFolderId.TryGetValue(folder.Id, out var d) ? d : 1;
            foreach (var item in KedgeProjection.ParseBlobManifest(manifestRaw))
            {
                local.Add(item with
                {
                    SourceName = folder.Name,
                    SourceDepth = depth,
                    SourceObjId = folder.Id,
                });
            }
        }

        return KedgeProjection.MergeInheritedFiles(local);
    }

    /// <summary>
    /// A cheap text test without parsing: non-empty, starts with '[' after leading whitespace, and
    /// contains the quoted key "o".
    /// </summary>
    public static bool LooksLikeManifest(string? value)
        => value is { Length: > 0 }
           && value.TrimStart().StartsWith('[')
           && value.Contains("\"o\"");
}
