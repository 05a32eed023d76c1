using Telbevex.Base.Exporting;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.UI.Core.Toolsets;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.Exporting.Logos;

/// <summary>
/// Resolves the print logo for rulesets under a given project: the project's
/// logos, the logo picked on each folder of its hierarchy, and what a folder
/// inherits from its ancestors. A logo-less set answers null to every
/// <see cref="Blob"/>/<see cref="Inherited"/> query.
/// </summary>
public sealed class ProjectLogoSet
{
    private readonly Dictionary<int, BlobFile>    _blobs;
    private readonly Dictionary<int, int>         _parentOf;       // child node → parent node
    private readonly Dictionary<int, int>         _folderPick;     // folder node → picked blob
    private readonly Dictionary<int, string>      _folderNames;    // folder node → folder name

    public int                      ProjectAeId { get; }
    public IReadOnlyList<ProjectLogo> Logos     { get; }

    private ProjectLogoSet(
        int projectAeId,
        List<ProjectLogo> logos,
        Dictionary<int, BlobFile> blobs,
        Dictionary<int, int> parentOf,
        Dictionary<int, int> folderPick,
        Dictionary<int, string> folderNames)
    {
        ProjectAeId  = projectAeId;
        // Logos are sorted by Seq and then by BlobFileId, so Default and the listing order are
        // stable.
        Logos        = logos.OrderBy(l => l.Seq).ThenBy(l => l.BlobFileId).ToList();
        _blobs       = blobs;
        _parentOf    = parentOf;
        _folderPick  = folderPick;
        _folderNames = folderNames;
    }

    /// <summary>The no-logo set: every query answers null.</summary>
    public static ProjectLogoSet Empty(int projectAeId) =>
        new(projectAeId,
            new List<ProjectLogo>(),
            new Dictionary<int, BlobFile>(),
            new Dictionary<int, int>(),
            new Dictionary<int, int>(),
            new Dictionary<int, string>());

    /// <summary>The default logo; null when the project has none.</summary>
    public ProjectLogo? Default => ProjectLogoRules.Default(Logos);

    /// <summary>The BlobFile for a logo, or null when it isn't loaded.</summary>
    public BlobFile? Blob(int? blobId) =>
        blobId is int id && _blobs.TryGetValue(id, out BlobFile? bf) ? bf : null;

    /// <summary>Display name of a logo by BlobFile id, or null for an unknown id.</summary>
    public string? LogoName(int? blobId)
    {
        if (blobId is not int id) return null;
        return Logos.FirstOrDefault(l => l.BlobFileId == id)?.Name;
    }

    /// <summary>
    /// A missing or blank name falls back to "#" plus the id, for example "#42".
    /// </summary>
    public string FolderName(int folderId) =>
        _folderNames.TryGetValue(folderId, out string? name) && !string.IsNullOrWhiteSpace(name)
            ? name : $"#{folderId}";

    /// <summary>The logo picked ON this folder (BlobFile id), or null.</summary>
    public int? PickOf(int folderId)
    {
        if (!_folderPick.TryGetValue(folderId, out int blobId)) return null;
        // A pick pointing at a logo that is no longer among the project's logos counts as no pick.
        return Logos.Any(l => l.BlobFileId == blobId) ? blobId : null;
    }

    /// <summary>True when the node exists in the project hierarchy.</summary>
    public bool Knows(int nodeId) => _parentOf.ContainsKey(nodeId);

    /// <summary>Registers a parent→child edge so folder picks resolve
    /// without a reload.</summary>
    public void AddParent(int nodeId, int parentId)
    {
        // Non-positive ids and self-edges are ignored so the ancestor walk cannot loop on a node
        // that is its own parent.
        if (nodeId <= 0 || parentId <= 0 || nodeId == parentId) return;
        _parentOf[nodeId] = parentId;
    }

    public bool HasFolderPicks => _folderPick.Count > 0;

    /// <summary>The logo (BlobFile id) a ruleset under this project resolves to;
    /// null when none resolves.</summary>
    public int? ResolveBlobId(int rulesetId) =>
        ProjectLogoRules.ResolveBlobId(rulesetId, ProjectAeId, _parentOf, _folderPick, Logos);

    /// <summary>The blob a folder inherits; see
    /// <see cref="ProjectLogoRules.ResolveBlobId"/>.</summary>
    public int? InheritedBlobId(int folderId) =>
        ProjectLogoRules.ResolveBlobId(folderId, ProjectAeId, _parentOf, _folderPick, Logos);

    /// <summary>The names of the folders that pick this logo, sorted.
    /// Empty when unused.</summary>
    public IReadOnlyList<string> FoldersUsing(int blobId) =>
        _folderPick.Where(kv => kv.Value == blobId)
                   .Select(kv => FolderName(kv.Key))
                   .OrderBy(n => n, System.StringComparer.CurrentCultureIgnoreCase)
                   .ToList();

    /// <summary>The logo a folder inherits and the ancestor folder whose pick
    /// supplies it; the folder is null when no ancestor's pick supplies it,
    /// both are null when nothing resolves.</summary>
    public (string? LogoName, string? SourceFolderName) Inherited(int folderId)
    {
        int? blobId = ProjectLogoRules.ResolveBlobId(
            folderId, ProjectAeId, _parentOf, _folderPick, Logos);
        if (blobId is null) return (null, null);

        int each = folderId;
        const int guard = 64;
        // The guard caps the climb at 64 levels in case the parent map contains a cycle.
        for (int i = 0; i < guard; i++)
        {
            if (!_parentOf.TryGetValue(each, out int parentId) || parentId == ProjectAeId || parentId == each)
                break;

            int? pick = PickOf(parentId);
            if (pick is int p)
            {
                // The first ancestor with a pick decides the result. If its pick differs from what
                // resolved, the logo is reported without a source folder.
                return p == blobId
                    ? (LogoName(p), FolderName(parentId))
                    : (LogoName(blobId), (string?)null);
            }
            each = parentId;
        }
        return (LogoName(blobId), (string?)null);                    // resolved to the root
    }

    /// <summary>
    /// Loads the project's logos and every folder Pick in the project's hierarchy.
    /// </summary>
    public static async Task<ProjectLogoSet> LoadAsync(int projectAeId)
    {
        var rels = await Tools.AE.GetRelChildMatchesAsync((int)Telbevex.Base.Rel.RelTypes.Project_LogoBlobFile, new[] { projectAeId });

        var logos  = new List<ProjectLogo>();
        var blobs  = new Dictionary<int, BlobFile>();
        // Relations are grouped by child id so a logo linked twice is loaded and listed only once,
        // using the first relation's Seq.
        foreach (var rel in (rels ?? new List<Base.Rel.Rel>()).Where(r => r.idC > 0)
                                                              .GroupBy(r => r.idC)
                                                              .Select(g => g.First()))
        {
            var obj = await Tools.AE.GetObjAsync(rel.idC);
            if (obj is not BlobFile bf) continue;

            await FileOperations.LoadFileContents_AE_TryCache(bf, openFile: false);

            string name = bf.GetOriginalName();
            if (string.IsNullOrWhiteSpace(name)) name = bf.D;
            if (string.IsNullOrWhiteSpace(name)) name = $"Logo {bf.id}";

            logos.Add(new ProjectLogo(bf.id, name, rel.Seq));
            blobs[bf.id] = bf;
        }

        // Walk the project's folder hierarchy.
        var parentOf    = new Dictionary<int, int>();
        var folderNames = new Dictionary<int, string>();
        var folderPick  = new Dictionary<int, int>();
        // Without logos the hierarchy is never walked, so every folder query on this set answers
        // null.
        if (logos.Count > 0)
        {
            try
            {
                var frontier = new List<int> { projectAeId };
                var visited  = new HashSet<int> { projectAeId };
                while (frontier.Count > 0)
                {
                    var edges = await Tools.AE.GetRelChildMatchesAsync(
                        61, frontier);
                    if (edges is null || edges.Count == 0) break;

                    // TryAdd keeps the first parent seen for each child, so a node reached by two
                    // edges stays under its first parent.
                    foreach (var e in edges.Where(e => e.idC > 0))
                        parentOf.TryAdd(e.idC, e.idP);

                    var childIds = edges.Select(e => e.idC).Where(id => id > 0 && !visited.Contains(id)).Distinct().ToList();
                    var next     = new List<int>();
                    if (childIds.Count > 0)
                    {
                        foreach (var obj in await Tools.AE.GetObjsAsync(childIds))
                        {
                            // Only objects of kind 606 are followed as folders; other children are
                            // recorded in parentOf but are not expanded further.
                            if (obj is null || obj.A != ObjTypes.Folder) continue;
                            folderNames[obj.id] = obj.D;
                            if (visited.Add(obj.id)) next.Add(obj.id);
                        }
                        // All child ids are marked visited, folders or not, so none of them is
                        // fetched again in a later round.
                        foreach (int id in childIds) visited.Add(id);
                    }
                    frontier = next;
                }

                if (folderNames.Count > 0)
                {
                    var picks = await Tools.AE.GetRelChildMatchesAsync(
                        129, folderNames.Keys.ToList()) ?? new List<Base.Rel.Rel>();
                    // With several picks on one folder, the one with the lowest Seq, then the
                    // lowest id, wins.
                    foreach (var pick in picks.Where(p => p.idC > 0).OrderBy(p => p.Seq).ThenBy(p => p.id))
                        folderPick.TryAdd(pick.idP, pick.idC);
                }
            }
            catch { folderPick.Clear(); }   // hierarchy unreadable → ROOT logo still applies
        }

        return new ProjectLogoSet(projectAeId, logos, blobs, parentOf, folderPick, folderNames);
    }

    /// <summary>Replaces (or, null, removes) the single logo on a hierarchy folder.</summary>
    public static async Task<bool> SetFolderPickAsync(int folderId, int? blobId)
    {
        // All existing pick relations on the folder are deleted first, so at most one pick remains
        // afterwards.
        await Tools.AE.DeleteRelMatchesAsync(
            129, 0, 0, folderId, 0);

        if (blobId is int id && id > 0)
        {
            var rel = await Tools.AE.CreateRelAsync(
                new Base.Rel.Rel_RulesetFolder_LogoBlobFile
                {
                    idP = folderId,
                    idC = id,
                });
            return rel is not null;
        }
        // Clearing a pick always reports success; only creating a relation can return false.
        return true;
    }
}
