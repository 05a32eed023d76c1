using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Features;
using Telbevex.WpfInterop.Tree;

namespace Telbevex.Desktop.ConfigProblems;

/// <summary>Reads the has-problem flag off the server and badges the nodes that are already drawn.</summary>
/// <remarks>
/// Badging only patches nodes that are already visible and does no iteration and no reordering, so
/// it is safe to run while the tree is live.
/// Off the gate badging is a no-op.
/// </remarks>
public static class ConfigProblemBadges
{
    /// <summary>Whether this client badges and lists.</summary>
    public static bool Enabled
    {
        get { return FeatureGate.IsEnabled(AppFeature.ConfigProblems); }
    }

    /// <summary>Reads the finding line for the nodes that carry the flag, one query per object type.</summary>
    /// <param name="ids">The objects to read the flag for.</param>
    /// <param name="objType">Their type, because each type keeps its finding line in a different attribute.</param>
    /// <returns>The finding line by object id, only for the objects that had one. Empty when it cannot be read.</returns>
    public static async Task<Dictionary<int, string>> ReadFindingsAsync(IReadOnlyList<int> ids, int objType)
    {
        // Returned even on failure or when nothing is asked, so callers can always iterate it
        // without a null check.
        Dictionary<int, string> result = [];
        // Zero means the type keeps no finding line, and then no query is sent at all.
        int attId = ConfigAlert.FindingsAttId(objType);
        if (ids.Count == 0 || attId == 0)
        {
            return result;
        }
        try
        {
            foreach (KeyValuePair<int, List<DataAtt>> entry in await Tools.AE.GetSystemDataRecsManyAsync(ids, objType))
            {
                int id = entry.Key;
                List<DataAtt> attrs = entry.Value;
                // Only the first attribute with the findings id is used; a missing attribute or
                // record yields null and the object is skipped.
                string? line = attrs.FirstOrDefault(a => a.id == attId)?.DataRec?.vString();
                // Blank lines are dropped so a row never shows an empty finding in place of its
                // plain name.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    result[id] = line;
                }
            }
        }
        catch (Exception)
        {
            // Visual only. A failed read leaves the objects without a finding line.
        }
        return result;
    }

    /// <summary>Paints the flag onto the nodes that carry it. Nodes that do not are left alone.</summary>
    public static async Task BadgeNodesAsync(IEnumerable<ObjNode_VM> nodes, Action<Action> onUi)
    {
        if (!Enabled)
        {
            return;
        }
        // The nodes are the staff's live tree, so the read is groomed down to problems.
        List<ObjNode_VM> flagged = [.. nodes.Where(n => n.Obj is not null && ConfigAlert.IsCheckedKind((int)n.Obj.A!) && ConfigAlert.HasProblem(n.Obj.E))];
        if (flagged.Count == 0)
        {
            return;
        }
        // Mark the flagged nodes first; the finding line follows once it has been read.
        onUi(() =>
        {
            foreach (ObjNode_VM n in flagged)
            {
                // A null line badges the node at once; the second pass below replaces it with the
                // text when the read succeeds.
                n.SetConfigAlert((int)n.Obj!.A!, n.Obj!.E, null);
            }
        });
        // One batched read per object type, because the attribute that holds the line differs by type.
        foreach (IGrouping<int, ObjNode_VM> group in flagged.GroupBy(n => (int)n.Obj!.A!))
        {
            // The ids are copied into a list first, so the read does not enumerate the grouping
            // while awaiting.
            Dictionary<int, string> findings = await ReadFindingsAsync([.. group.Select(n => n.Obj!.id)], group.Key);
            // An empty result leaves the earlier badge without a line instead of posting an empty
            // update to the UI.
            if (findings.Count > 0)
            {
                onUi(() =>
                {
                    foreach (ObjNode_VM n in group)
                    {
                        if (findings.TryGetValue(n.Obj!.id, out string? line))
                        {
                            n.SetConfigAlert(group.Key, n.Obj!.E, line);
                        }
                    }
                });
            }
        }
    }
}
