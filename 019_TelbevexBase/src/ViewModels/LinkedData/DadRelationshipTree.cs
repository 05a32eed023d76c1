using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects.Dad;

namespace Telbevex.Base.ViewModels.LinkedData;

/// <summary>
/// A single node of the rollup tree display.
/// Holds the underlying <see cref="Relationships_Item"/> plus derived display
/// values.
/// </summary>
public sealed class DadRelationshipNode
{
    public Relationships_Item Item { get; }

    /// <summary>Text shown for the node — the item's display ("D"), or empty.</summary>
    public string Display => Item.D ?? string.Empty;

    /// <summary>Raw server icon name (e.g. ic_folder_blue.png).</summary>
    public string IconName => Item.IconName;

    /// <summary>Semantic icon kind derived from the server icon name.</summary>
    public DadIconKind Icon => DadIcons.KindFor(Item.IconName);

    /// <summary>
    /// Computed from the Children list on every read, so it reflects children added after
    /// construction.
    /// </summary>
    public bool HasChildren => Children.Count > 0;

    public List<DadRelationshipNode> Children { get; } = new();

    public DadRelationshipNode(Relationships_Item item)
    {
        Item = item;
    }
}

/// <summary>
/// Turns the flat <see cref="Relationships"/> payload into a forest.
///
/// The payload comes in TWO shapes:
///
/// 1. Flat — every object shares one list; children are found by scanning for
///    rows whose idParent equals a node's xobj id.
///
/// 2. Nested — each row carries its children in a ChildNodes collection.
///
/// The shape is detected per call (any row with ChildNodes means nested), and
/// the recursion is depth-capped either way.
/// </summary>
public static class DadRelationshipTree
{
    /// <summary>
    /// Safety cap on recursion depth, so a malformed payload whose id chain
    /// self-references cannot recurse without end.
    /// </summary>
    public const int MaxDepth = 24;

    /// <summary>
    /// Returns an empty list for a null payload or no rows; never returns null.
    /// </summary>
    public static List<DadRelationshipNode> Build(Relationships? rels)
    {
        var roots = new List<DadRelationshipNode>();
        var all = rels?.TreeNodes;
        if (all == null || all.Count == 0)
        {
            return roots;
        }

        // Nested shape: rows already carry ChildNodes.
        // Every top-level row becomes a root; ChildNodes recursion supplies
        // the rest. We still guard against cycles with the depth cap.
        if (all.Any(n => (n.ChildNodes?.Count ?? 0) > 0))
        {
            foreach (var node in all)
            {
                roots.Add(FromChildNodes(node, 0));
            }
            return roots;
        }

        // Flat shape (idParent index).
        var byParent = new Dictionary<int, List<Relationships_Item>>();
        foreach (var node in all)
        {
            if (!byParent.TryGetValue(node.idParent, out var bucket))
            {
                byParent[node.idParent] = bucket = new List<Relationships_Item>();
            }
            bucket.Add(node);
        }

        // Rows without an xobj count as id 0 and are left out, so a row whose idParent is 0 is
        // always a root.
        var subtreeIds = new HashSet<int>(
            all.Select(n => n.xobj?.id ?? 0).Where(id => id != 0));

        foreach (var node in all)
        {
            // Root: no row in the payload has its idParent as its xobj id.
            if (!subtreeIds.Contains(node.idParent))
            {
                roots.Add(FromIdParent(node, byParent, 0));
            }
        }
        return roots;
    }

    /// <summary>Total row count, recursively.</summary>
    public static int Count(IEnumerable<DadRelationshipNode> nodes)
    {
        var total = 0;
        foreach (var node in nodes)
        {
            // Each node counts itself plus all descendants, e.g. a root with two leaf children
            // counts 3.
            total += 1 + Count(node.Children);
        }
        return total;
    }

    private static DadRelationshipNode FromIdParent(
        Relationships_Item item,
        Dictionary<int, List<Relationships_Item>> byParent,
        int depth)
    {
        var node = new DadRelationshipNode(item);
        var id = item.xobj?.id ?? 0;
        // Id 0 stands for no xobj and is never looked up as a parent; at depth 24 a node is kept
        // but its children are cut off.
        if (depth < MaxDepth && id != 0 && byParent.TryGetValue(id, out var childRows))
        {
            foreach (var child in childRows)
            {
                node.Children.Add(FromIdParent(child, byParent, depth + 1));
            }
        }
        return node;
    }

    private static DadRelationshipNode FromChildNodes(
        Relationships_Item item,
        int depth)
    {
        var node = new DadRelationshipNode(item);
        // The depth cap stops the recursion even when a ChildNodes chain loops back on itself.
        if (depth < MaxDepth && item.ChildNodes != null)
        {
            foreach (var child in item.ChildNodes)
            {
                node.Children.Add(FromChildNodes(child, depth + 1));
            }
        }
        return node;
    }
}
