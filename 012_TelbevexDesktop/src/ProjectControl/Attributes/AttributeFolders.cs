using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop.List;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    /// <summary>
    /// A row of the tree that is itself a folder.
    /// </summary>
    public sealed class AttributeFolderListItem_VM : GenericListItem_VM, IAttributeTreeRow
    {
        public AttributeFolderListItem_VM(Obj folder) => Folder = folder;

        public Obj Folder { get; }

        public int Id => Folder.id;

        public string Name => Folder.D ?? "";

        public AttributeTreeNode Node { get; set; }

        public override bool MeetsFilter(string filter)
            => Name.ToLower().Contains(filter);

        public override string ToString() => Name;
    }

    /// <summary>
    /// Reads and writes the attribute folder tree: a rel of type
    /// AttributeViewFolders from parent to child, and the rel's seq for an item's
    /// place.
    /// </summary>
    public static class AttributeFolders
    {
        /// <summary>
        /// The parent is the folder, the child the attribute.
        /// </summary>
        public const RelTypes RelType = RelTypes.AttributeViewFolders;

        /// <summary>
        /// The rel type as the integer the queries take.
        /// </summary>
        private static int Rt => (int)RelType;

        /// <summary>
        /// The whole structure beneath a project, one query a level.
        /// </summary>
        public static async Task<AttributeFolderTree> ReadAsync(int projectId,
            IReadOnlySet<int> knownItemIds = null)
        {
            AttributeFolderTree tree = new(projectId);
            // A project id of zero or less gives an empty tree with no query made.
            if (projectId <= 0) return tree;

            List<int> frontier = new() { projectId };
            HashSet<int> visited = new() { projectId };

            while (frontier.Count > 0)
            {
                // One query fetches the links of every folder on this level, so the number of
                // queries is the depth of the tree.
                List<Rel> links = await Tools.AE.GetRelChildMatchesAsync(Rt, frontier) ?? new();

                List<int> others = new();
                // Seq order puts items in their saved place; the rel id breaks ties so equal seqs
                // always place the same way.
                foreach (Rel rel in links.OrderBy(r => r.Seq).ThenBy(r => r.id))
                {
                    // Skips a link back to the project, so the root is never placed as its own
                    // child.
                    if (rel.idC <= 0 || rel.idC == projectId) continue;
                    tree.Place(rel.idC, rel.idP, rel.Seq, rel.id, replace: false);
                    // An attribute is a DataAtt and already in the rows the
                    // caller asked for: only the unknown ids cost a query.
                    if (knownItemIds == null || !knownItemIds.Contains(rel.idC)) others.Add(rel.idC);
                }

                frontier = new();
                // visited.Add is true only the first time an id is seen, so each object is fetched
                // once and a cycle of folders cannot loop forever.
                List<int> step = others.Distinct().Where(visited.Add).ToList();
                if (step.Count == 0) continue;

                foreach (Obj obj in await Tools.AE.GetObjsAsync(step))
                {
                    // Only folders join the next level; the other objects are placed but not
                    // descended into.
                    if (obj == null || obj.A != ObjTypes.Folder) continue;
                    tree.AddFolder(obj.id, obj.D ?? "");
                    frontier.Add(obj.id);
                }
            }

            return tree;
        }

        /// <summary>
        /// Files an item under a folder. If it had no place yet, a rel is made;
        /// if it had one, the rel is moved rather than a second rel being made,
        /// which would leave the item in two folders and only one of them seen
        /// next time. Nothing is done when it is already there.
        /// </summary>
        public static async Task FileAsync(AttributeFolderTree tree, int parentId, int childId)
        {
            if (childId <= 0 || parentId <= 0) return;
            // Already under this parent: no write, and its seq is kept.
            if (tree.IsFiled(childId) && tree.ParentOf(childId) == parentId) return;

            // Taken before the write so the item goes to the end of the new parent.
            int seq = tree.NextSeq(parentId);
            if (tree.IsFiled(childId))
            {
                // Moves the existing rel, then sets its seq, so the item is not left in two
                // folders.
                await Tools.AE.ReparentObjAsync(parentId, new List<int> { childId }, Rt, Rt);
                await Tools.AE.UpdateRelSeqAsync(Rt, parentId, childId, seq);
            }
            else
            {
                await Tools.AE.CreateRelAsync(parentId, childId, RelType, 0, 0, seq);
            }
            // Rel id 0 is recorded, as the new rel's id is not returned here.
            tree.Place(childId, parentId, seq, 0, replace: true);
        }

        /// <summary>
        /// Takes an item out of its folder by deleting its folder rel.
        /// Safe to call for an item that was not filed.
        /// </summary>
        public static async Task UnfileAsync(int childId, AttributeFolderTree tree = null)
        {
            if (childId <= 0) return;
            // Deletes every folder rel with this child, whatever the parent, so an item filed
            // twice is cleared too.
            await Tools.AE.DeleteRelMatchesAsync(Rt, 0, 0, 0, childId);
            tree?.Unfile(childId);
        }

        /// <summary>
        /// Makes a folder under a parent, at the sequence after its last
        /// child, so new folders are added on to the end.
        /// </summary>
        public static async Task<int> CreateFolderAsync(AttributeFolderTree tree, int parentId, string name)
        {
            // A blank name becomes "New folder"; others are trimmed.
            name = string.IsNullOrWhiteSpace(name) ? "New folder" : name.Trim();

            Obj obj = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                (int)ObjTypes.Folder, (int)Folder.Category.ProjectControl_Attribute, 0, name, 0);
            // Throws before any rel is made, so a failed create leaves the tree unchanged.
            if (obj == null || obj.id <= 0)
                throw new System.InvalidOperationException("The folder '" + name + "' could not be made.");

            // For a parent with children at seq 0 and 1 this is presumably 2, placing the new
            // folder last.
            int seq = tree.NextSeq(parentId);
            await Tools.AE.CreateRelAsync(parentId, obj.id, RelType, 0, 0, seq);
            tree.AddFolder(obj.id, name);
            tree.Place(obj.id, parentId, seq, 0, replace: true);
            return obj.id;
        }

        /// <summary>
        /// Walks a path down from a project, making whatever is missing, and
        /// returns the folder the rest of the path is in. An empty path is the
        /// project itself.
        /// </summary>
        public static async Task<int> FindOrCreatePathAsync(AttributeFolderTree tree, string path)
        {
            (int parentId, List<string> missing) = tree.ResolvePath(path);
            // Each missing folder is made inside the one before it, so a path with two missing
            // names makes a folder and then its child.
            foreach (string name in missing)
            {
                parentId = await CreateFolderAsync(tree, parentId, name);
            }
            return parentId;
        }

        /// <summary>
        /// Files an attribute where its folder path says, but only when it has
        /// no folder of its own yet. Nothing happens without a path, or when
        /// the path resolves to the project root.
        /// </summary>
        public static async Task FileAtPathIfUnfiledAsync(AttributeFolderTree tree,
            string path, int childId)
        {
            if (childId <= 0 || tree.IsFiled(childId)) return;
            // An empty path would resolve to the project and make nothing, so it is stopped before
            // any lookup.
            if (AttributeTreeRules.SplitPath(path).Count == 0) return;

            int folderId = await FindOrCreatePathAsync(tree, path);
            // Items at the project root have no folder rel, so nothing is filed there.
            if (folderId != tree.ProjectId) await FileAsync(tree, folderId, childId);
        }
    }
}
