/*
 * Writes network maps to storage as objects and rels through Tools.AE and reads them back into
 * MapItem_VM, SelectorRef_VM and Linker_VM view models. A new map can be created row by row
 * (SaveMapAsync), with bulk writes (SaveMapBatchedAsync), or together with other unsaved maps
 * (SaveManyMapsAsync). UpdateMapAsync reconciles an already saved map against the rows it finds
 * under it. Loading goes through BuildMapFromObjAsync, and HydrateNodeAttsAsync completes a map
 * that was loaded without node attributes. Every write path sets PersistId on the view models
 * first, because the later rel writes for nodes, edges, scopes and activities are keyed by those
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.UI.Core.Toolsets;
using Microsoft.Win32;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
    public static class NetworkMapStore
    {
        /// <summary>
        /// Passed as the second create argument of every folder object made here, in
        /// PersistFolderTreeAsync, PersistFolderChildrenAsync and AddFolderAsync.
        /// </summary>
        public const int FolderCategoryNetworkMap = 18;

        /// <summary>
        /// Template instances that are never stored. NodeAtt and MapAtt read only their SystemAtts
        /// lists to resolve attribute ids.
        /// </summary>
        private static readonly LinkNode _nodeSlots = new LinkNode();
        private static readonly Telbevex.Base.Objects.NetworkMap _mapSlots = new();

        /// <summary>
        /// Turns an enum position into the attribute id stored at that slot of the template list.
        /// Writes and FindRec match on this id, not on the position.
        /// </summary>
        private static int NodeAtt(LinkNode.SysAttIdx i) => _nodeSlots.SystemAtts[(int)i].id;
        /// <summary>
        /// Same lookup as NodeAtt, against the NetworkMap template. It is used here only for the
        /// IsActive attribute.
        /// </summary>
        private static int MapAtt(Telbevex.Base.Objects.NetworkMap.SysAttIdx i) => _mapSlots.SystemAtts[(int)i].id;

        /// <summary>
        /// Outcome of a single-map create. WriteFailures counts rel and object writes that returned
        /// no positive id, while the other fields count successes.
        /// </summary>
        public sealed record SaveMapResult(
            int MapId, int ProjRelId,
            int NodesCreated, int NodeRelsOk, int EdgeRelsOk, int WriteFailures)
        {
            /// <summary>
            /// All-zero result. It is returned when the input is rejected or the map object itself
            /// could not be created.
            /// </summary>
            public static readonly SaveMapResult None = new(0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Row-by-row create path. The map object is written first, then the two owner rels, one
        /// CreateNodeAsync call per node, and one rel per edge. Partial failures are counted rather
        /// than thrown.
        /// </summary>
        public static async Task<SaveMapResult> SaveMapAsync(MapItem_VM map, int ownerId)
        {
            // A null map or a non-positive owner writes nothing.
            if (map == null || ownerId <= 0)
                return SaveMapResult.None;

            // When the map has no name, the object is created as "Untitled map".
            var mapObj = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)ObjTypes.NetworkMap, 1, 0, map.Name ?? "Untitled map", 0);
            // Without a positive map id nothing else can be related, so the method stops with
            // None.
            if (mapObj == null || mapObj.id <= 0)
                return SaveMapResult.None;
            // PersistId is set right away. The view model then points at its object even if later
            // writes fail.
            map.PersistId = mapObj.id;
            // IsActive is written in a separate call after the create. Its outcome is not counted.
            await Tools.AE.SetSystemAttBoolAsync(mapObj.id, MapAtt(Telbevex.Base.Objects.NetworkMap.SysAttIdx.IsActive), map.IsActive);

            int writeFailures = 0;
            // Only this project rel is checked. A missing or non-positive id adds one failure and
            // leaves ProjRelId at 0.
            var projRel = await Tools.AE.CreateRelAsync(ownerId, mapObj.id, Telbevex.Base.Rel.RelTypes.Project_NetworkMap,0,0,0);
            var projRelId = projRel?.id ?? 0;
            if (projRelId <= 0) writeFailures++;
            // The second owner rel is created without inspecting the result.
            await Tools.AE.CreateRelAsync(ownerId, mapObj.id, Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders,0,0,0);
            // Keyed by view-model instance, so an edge can be written only when both of its end
            // nodes got objects in this call.
            var persistIdByNode = new Dictionary<SelectorRef_VM, int>();
            int nodeRelsOk = 0;
            // seq advances for every node, including failed ones, so map rels keep their Nodes
            // positions with gaps. For example, with three nodes where the second fails, the rels
            // carry 0 and 2.
            int seq = 0;
            foreach (var node in map.Nodes)
            {
                // CreateNodeAsync also writes the node's attributes, its scope links and its
                // activity links.
                var (nodeId, relOk) = await CreateNodeAsync(map, node, mapObj.id, seq++);
                // A node whose object was not created counts one failure. It is not added to the
                // dictionary, so its edges are skipped later.
                if (nodeId <= 0)
                {
                    writeFailures++;
                }
                else
                {
                    // Only nodes that have an object enter the dictionary, whether or not their
                    // map rel succeeded.
                    persistIdByNode[node] = nodeId;

                    // The object exists but the rel into the map failed, which counts one failure.
                    if (relOk) nodeRelsOk++;
                    else writeFailures++;
                }
            }

            // Edges are written only after every node has been processed, because both endpoint
            // ids must already exist.
            int edgeRelsOk = 0;
            foreach (var link in map.Linkers)
            {
                // A linker with a missing end, or with an end node that was not written, is
                // skipped and is not counted as a failure.
                if (link.Source is not { } s ||
                    link.Target is not { } t ||
                    !persistIdByNode.TryGetValue(s, out var sPersist) ||
                    !persistIdByNode.TryGetValue(t, out var tPersist))
                    continue;

                // The edge kind and the lag go into the rel. BuildMapFromObjAsync reads them back
                // from rtB and rtC.
                var edge = await Tools.AE.CreateRelAsync(sPersist, tPersist, Telbevex.Base.Rel.RelTypes.LinkNode_LinkNode,
                    EdgeKindToSchema(link.Edge), link.LagDays, 0);
                // The null-conditional comparison counts a null rel as a failure.
                if (edge?.id > 0) edgeRelsOk++;
                else writeFailures++;
            }
                    // NodesCreated counts the nodes that got an object, including those whose map
                    // rel failed.
                    return new SaveMapResult(mapObj.id, projRelId, persistIdByNode.Count, nodeRelsOk, edgeRelsOk, writeFailures);
        }

        /// <summary>True when no node of the map carries a pending or saved scope.</summary>
        public static bool IsScopeFree(MapItem_VM map) =>
            map != null && map.Nodes.All(n => n.PendingScopes.Count == 0 && !n.SavedScopeIds.Any(s => s > 0));

        /// <summary>Saves a new map with bulk object/rel writes instead of one call per row.</summary>
        public static async Task<SaveMapResult> SaveMapBatchedAsync(MapItem_VM map, int ownerId,
            IProgress<NetworkMapBuildProgress>? progress = null,
            CancellationToken ct = default)
        {
            // Same guard as SaveMapAsync. Nothing is written and None is returned.
            if (map == null || ownerId <= 0)
                return SaveMapResult.None;

            int writeFailures = 0;
            // Progress reports carry a step label and a detail string. A null progress simply
            // skips them.
            progress?.Report(new NetworkMapBuildProgress("Saving map…", map.Name ?? ""));

            // With a chunk of 1, the single map object and its IsActive attribute go out in one
            // create call instead of two.
            var mapIds = await CreateManyObjsChunkedAsync(
                new List<CreateManyObjItem>
                {
                    new CreateManyObjItem((int)ObjTypes.NetworkMap, 1, 0, map.Name ?? "Untitled map", 0,
                        new[] { new CreateObjAtt(MapAtt(Telbevex.Base.Objects.NetworkMap.SysAttIdx.IsActive), DataAtt.DataTypes.Boolean, map.IsActive) }),
                },
                chunk: 1, ct);
            // With no id for the map, no rel can be parented, so nothing else is written.
            if (mapIds.Count == 0 || mapIds[0] <= 0)
                return SaveMapResult.None;
            map.PersistId = mapIds[0];

            // Both owner rels are sent in one batch. The checks below rely on the returned ids
            // following the input order: index 0 is the project rel and index 1 the view-folders
            // rel.
            var ownerRelIds = await CreateManyRelsChunkedAsync(
                new List<CreateManyRelItem>
                {
                    new CreateManyRelItem(ownerId, map.PersistId, (int)Telbevex.Base.Rel.RelTypes.Project_NetworkMap, 0, 0, 0),
                    new CreateManyRelItem(ownerId, map.PersistId, (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, 0),
                },
                10, ct);
            // A short result list counts as a failure of the missing rel, not as an error.
            int projRelId = ownerRelIds.Count > 0 ? ownerRelIds[0] : 0;
            if (projRelId <= 0) writeFailures++;
            // Fewer than two ids, or a non-positive second id, counts the view-folders rel as
            // failed.
            if (ownerRelIds.Count < 2 || ownerRelIds[1] <= 0) writeFailures++;

            // The snapshot fixes the order that the returned ids are matched against.
            var nodes = map.Nodes.ToList();
            progress?.Report(new NetworkMapBuildProgress(
                "Saving activity groups…",
                $"{nodes.Count} group{(nodes.Count == 1 ? "" : "s")}"));
            // An empty map skips the create call, and nodes stays empty for the counts below.
            if (nodes.Count > 0)
            {
                // Node objects are created in chunks of 80, each with its gate, position and
                // weight attributes. The stored pattern comes from the node's first outgoing
                // linker.
                var nodeIds = await CreateManyObjsChunkedAsync(
                    nodes.Select(n => new CreateManyObjItem(
                        (int)ObjTypes.LinkNode, (int)PatternForNode(map, n), 0, n.Title ?? "", 0,
                        new[]
                        {
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.IsGate), DataAtt.DataTypes.Boolean, n.IsGate),
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.CanvasX), DataAtt.DataTypes.Numeric, n.CanvasX),
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.CanvasY), DataAtt.DataTypes.Numeric, n.CanvasY),
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.WeightFactor), DataAtt.DataTypes.Numeric, n.WeightFactor),
                        })).ToList(),
                    chunk: 80, ct);
                // Ids are assigned by position, so a count mismatch would put ids on the wrong
                // nodes. The method throws instead of guessing.
                if (nodeIds.Count != nodes.Count)
                    throw new InvalidOperationException($"Bulk node create returned {nodeIds.Count} ids for {nodes.Count} nodes.");
                // A node whose create returned a non-positive id keeps that value and is filtered
                // out just below.
                for (int i = 0; i < nodes.Count; i++) nodes[i].PersistId = nodeIds[i];
            }

            // From here on, only nodes with a positive id take part in map rels, edges and
            // activity links.
            var saved = nodes.Where(n => n.PersistId > 0).ToList();
            // Each node without an object counts one failure.
            writeFailures += nodes.Count - saved.Count;

            int nodeRelsOk = 0;
            if (saved.Count > 0)
            {
                // The seq is the node's position among saved nodes. Unlike SaveMapAsync there are
                // no gaps: if the second of three nodes failed, the map rels carry 0 and 1.
                var nodeRelItems = saved
                    .Select((n, i) => new CreateManyRelItem(map.PersistId, n.PersistId, (int)Telbevex.Base.Rel.RelTypes.NetworkMap_LinkNode, 0, 0, i))
                    .ToList();
                var ids = await CreateManyRelsChunkedAsync(nodeRelItems, 250, ct);
                // Only positive ids count as successes. Any shortfall against the request count is
                // added to the failures.
                nodeRelsOk = ids.Count(id => id > 0);
                writeFailures += nodeRelItems.Count - nodeRelsOk;
            }

            // An edge is kept only when both ends have a positive PersistId. Dropped edges are not
            // counted as failures.
            var edgeItems = map.Linkers
                .Where(l => l.Source is { PersistId: > 0 } && l.Target is { PersistId: > 0 })
                .Select(l => new CreateManyRelItem(
                    l.Source.PersistId, l.Target.PersistId,
                    (int)Telbevex.Base.Rel.RelTypes.LinkNode_LinkNode,
                    EdgeKindToSchema(l.Edge), l.LagDays, 0))
                .ToList();
            int edgeRelsOk = 0;
            if (edgeItems.Count > 0)
            {
                progress?.Report(new NetworkMapBuildProgress(
                    "Saving dependencies…",
                    $"{edgeItems.Count} link{(edgeItems.Count == 1 ? "" : "s")}"));
                // Edge rels go out in chunks of 250, the same size used for the other rel batches
                // here.
                var ids = await CreateManyRelsChunkedAsync(edgeItems, 250, ct);
                edgeRelsOk = ids.Count(id => id > 0);
                writeFailures += edgeItems.Count - edgeRelsOk;
            }

            // Each saved node with at least one positive activity id gets one rel per distinct id.
            // The seq restarts at 0 for each node.
            var actItems = saved
                .Where(IsActivityBound)
                .SelectMany(n => n.AddedActivityIds.Where(id => id > 0).Distinct()
                    .Select((aid, i) => new CreateManyRelItem(n.PersistId, aid, (int)Telbevex.Base.Rel.RelTypes.LinkNode_ActivityInstance, 0, 0, i)))
                .ToList();
            if (actItems.Count > 0)
            {
                progress?.Report(new NetworkMapBuildProgress(
                    "Saving activity links…",
                    $"{actItems.Count} link{(actItems.Count == 1 ? "" : "s")}"));
                var ids = await CreateManyRelsChunkedAsync(actItems, 250, ct);
                // Failed activity links are added to the failures but have no count of their own
                // in the result.
                writeFailures += actItems.Count - ids.Count(id => id > 0);
            }

            // NodesCreated is the number of nodes with an object, not the number of nodes on the
            // map.
            return new SaveMapResult(map.PersistId, projRelId, saved.Count, nodeRelsOk, edgeRelsOk, writeFailures);
        }

        /// <summary>A node's pattern is taken from the first link that leaves it.</summary>
        private static Telbevex.Base.Objects.LinkNodePattern PatternForNode(MapItem_VM map, SelectorRef_VM node)
        {
            // Only the first outgoing linker counts, in Linkers list order; a node with no
            // outgoing link is stored as None.
            var outgoing = map.Linkers.FirstOrDefault(l => ReferenceEquals(l.Source, node));
            // Example: if the linkers list A→B (Gate) before A→C (Spatial), node A is stored as
            // Gate. A node that is only ever a target is stored as None.
            return outgoing is null
                ? Telbevex.Base.Objects.LinkNodePattern.None
                : ToSchemaPattern(outgoing.Pattern);
        }

        /// <summary>
        /// Requires a map that was saved before. The map object is updated, stored node rows are
        /// matched to canvas nodes by PersistId, then nodes are updated, created or deleted, and
        /// finally the edge set is diffed.
        /// </summary>
        public static async Task<UpdateMapResult> UpdateMapAsync(MapItem_VM map, int ownerId,
            IProgress<NetworkMapBuildProgress>? progress = null,
            CancellationToken ct = default)
        {
            // Without a stored map id there is nothing to reconcile, so Failed is returned.
            if (map == null || map.PersistId <= 0 || ownerId <= 0)
                return UpdateMapResult.Failed;

            int mapId = map.PersistId;
            int writeFailures = 0;
            progress?.Report(new NetworkMapBuildProgress("Saving map…", map.Name ?? ""));
          // The map's name and IsActive are written every time, without comparing them to the
          // stored values.
          await Tools.AE.UpdateObjDAsync(mapId, "", map.Name ?? "Untitled map");
            await Tools.AE.SetSystemAttBoolAsync(mapId, MapAtt(Telbevex.Base.Objects.NetworkMap.SysAttIdx.IsActive), map.IsActive);

            // Reconcile node rows against what's already saved under this map.
            progress?.Report(new NetworkMapBuildProgress("Reading current map…", ""));
            // Reads the node objects currently related to this map. These are the baseline for the
            // diff.
            var nodeTier1 = await Tools.AE.GetTier1ForApiAsync(
                (int)Telbevex.Base.Rel.RelTypes.NetworkMap_LinkNode, 0, mapId, 0,
                new List<int> { (int)ObjTypes.LinkNode }, null, null, null, null);
            var existingObjs = nodeTier1.Where(t => t.o1 != null).Select(t => t.o1!).ToList();
            // Loads the node attributes in bulk so the comparisons below read stored values
            // instead of the defaults.
            await LoadSystemAttsBatchAsync(existingObjs, progress, ct);
            // ToDictionary assumes each node object appears once under the map.
            var existingById = existingObjs.ToDictionary(o => o.id);
            var existingNodeIds = existingById.Keys.ToHashSet();

            // Survivors are canvas nodes whose PersistId is among the stored node ids. A node with
            // a positive id that is not under this map takes the create path and gets a new
            // object.
            var survivorIds = map.Nodes
                .Where(n => n.PersistId > 0 && existingNodeIds.Contains(n.PersistId))
                .Select(n => n.PersistId).Distinct().ToList();
            // One query per rel type fetches the scope links, and another the activity links, of
            // all survivors. Results are grouped by parent id for DiffRelChildren.
            var scopeRelsByNode = survivorIds.Count == 0
                ? new List<Rel>()
                : await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.LinkNode_SavedScope, survivorIds);
            var scopeRelsByNode2 = scopeRelsByNode
                .Where(r => r.idC > 0)
                .GroupBy(r => r.idP)
                .ToDictionary(g => g.Key, g => g.ToList());
            var actRels = survivorIds.Count == 0
                ? new List<Rel>()
                : await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.LinkNode_ActivityInstance, survivorIds);
            var actRelsByNode = actRels
                .Where(r => r.idC > 0)
                .GroupBy(r => r.idP)
                .ToDictionary(g => g.Key, g => g.ToList());

            int added = 0, updated = 0, removed = 0;
            // New nodes get map-rel seqs after the stored count. Example: with 4 stored nodes, a
            // new node at canvas index 2 gets seq 6.
            int seqBase = existingNodeIds.Count;
            // Attribute writes and rel creates and deletes are gathered here and sent after the
            // loop. Title and pattern updates are written immediately.
            var attWrites = new List<DataValueWrite>();
            var relCreates = new List<CreateManyRelItem>();
            var relDeletes = new List<int>();

            progress?.Report(new NetworkMapBuildProgress("Reconciling nodes…", $"{map.Nodes.Count} node(s)"));
            int idx = 0;
            foreach (var node in map.Nodes)
            {
                // A cancellation stops the loop, but the writes already made for earlier nodes
                // stay in place.
                ct.ThrowIfCancellationRequested();
                if (node.PersistId > 0 && existingById.TryGetValue(node.PersistId, out var obj))
                {
                    bool changed = false;
                    // The comparison is ordinal, with null treated as empty, so a null title never
                    // differs from an empty stored value.
                    if (!string.Equals(obj.D ?? "", node.Title ?? "", StringComparison.Ordinal))
                    {
                        await Tools.AE.UpdateObjDAsync(node.PersistId, "", node.Title ?? "");
                        changed = true;
                    }
                    int wantPattern = (int)PatternForNode(map, node);
                    // The stored B is compared with the pattern derived from the current first
                    // outgoing linker, and rewritten through UpdateObjXAsync when it differs.
                    if (obj.B != wantPattern)
                    {
                        await Tools.AE.UpdateObjXAsync("b", node.PersistId, wantPattern);
                        changed = true;
                    }

                    // A missing gate attribute reads as false, so a node with IsGate false and no
                    // stored attribute queues no write.
                    if (BoolAtt(obj, NodeAtt(LinkNode.SysAttIdx.IsGate)) != node.IsGate)
                    {
                        attWrites.Add(new DataValueWrite(node.PersistId, NodeAtt(LinkNode.SysAttIdx.IsGate),
                            DataAtt.DataTypes.Boolean, node.IsGate));
                        changed = true;
                    }
                    // A missing numeric attribute reads as 0.0. Values are compared within 1e-6 so
                    // tiny float differences do not queue writes.
                    if (!NearlyEqual(DoubleAtt(obj, NodeAtt(LinkNode.SysAttIdx.CanvasX)), node.CanvasX))
                    {
                        attWrites.Add(new DataValueWrite(node.PersistId, NodeAtt(LinkNode.SysAttIdx.CanvasX),
                            DataAtt.DataTypes.Numeric, node.CanvasX));
                        changed = true;
                    }
                    if (!NearlyEqual(DoubleAtt(obj, NodeAtt(LinkNode.SysAttIdx.CanvasY)), node.CanvasY))
                    {
                        attWrites.Add(new DataValueWrite(node.PersistId, NodeAtt(LinkNode.SysAttIdx.CanvasY),
                            DataAtt.DataTypes.Numeric, node.CanvasY));
                        changed = true;
                    }
                    if (!NearlyEqual(DoubleAtt(obj, NodeAtt(LinkNode.SysAttIdx.WeightFactor)), node.WeightFactor))
                    {
                        attWrites.Add(new DataValueWrite(node.PersistId, NodeAtt(LinkNode.SysAttIdx.WeightFactor),
                            DataAtt.DataTypes.Numeric, node.WeightFactor));
                        changed = true;
                    }

                    // Pending scopes are turned into objects first. Their new ids then join
                    // SavedScopeIds before the diff.
                    await EnsurePendingScopePersistedAsync(node);
                    // Because protectWhenEmpty is set, a node whose SavedScopeIds are all cleared
                    // keeps its stored scope links instead of losing them.
                    changed |= DiffRelChildren(node.PersistId,
                        node.SavedScopeIds.Where(s => s > 0), scopeRelsByNode2,
                        RelTypes.LinkNode_SavedScope, relCreates, relDeletes, protectWhenEmpty: true);
                    // Activity links follow the same rule: an empty AddedActivityIds list leaves
                    // the stored activity rels alone.
                    changed |= DiffRelChildren(node.PersistId,
                        node.AddedActivityIds.Where(a => a > 0), actRelsByNode,
                        RelTypes.LinkNode_ActivityInstance, relCreates, relDeletes, protectWhenEmpty: true);

                    // A node counts as updated once, however many of its fields or links changed,
                    // including queued rel changes.
                    if (changed) updated++;
                }
                else
                {
                    // Brand-new node (added on the canvas) → runs through the full create path.
                    var (nodeId, relOk) = await CreateNodeAsync(map, node, mapId, seqBase + idx);
                    // An object with a failed map rel still counts as added, plus one failure.
                    if (nodeId > 0) { added++; if (!relOk) writeFailures++; }
                    else writeFailures++;
                }
                idx++;
            }
            // All queued attribute values go out in one call, and the outcome is not added to
            // writeFailures.
            if (attWrites.Count > 0)
            {
                progress?.Report(new NetworkMapBuildProgress("Saving node changes…", $"{attWrites.Count} value(s)"));
                await Tools.AE.SetSystemAttsManyAsync(attWrites);
            }
            // The results of the queued rel creates and of the deletes below are not counted in
            // the result.
            if (relCreates.Count > 0)
                await CreateManyRelsChunkedAsync(relCreates, 250, ct);
            foreach (var relId in relDeletes)
                await Tools.AE.DeleteRelAsync(0, relId);

            // Delete nodes that are in the DB but no longer in the canvas.
            var survivorSet = survivorIds.ToHashSet();
            // Each dead node loses its map rel, its scope and activity rels, and its edges in both
            // directions before its object is deleted.
            foreach (var deadId in existingNodeIds.Where(id => !survivorSet.Contains(id)))
            {
                await Tools.AE.DeleteRelMatchesAsync((int)RelTypes.NetworkMap_LinkNode, 0, 0, mapId, deadId);
                await Tools.AE.DeleteRelMatchesAsync((int)RelTypes.LinkNode_SavedScope, 0, 0, deadId, 0);
                await Tools.AE.DeleteRelMatchesAsync((int)RelTypes.LinkNode_ActivityInstance, 0, 0, deadId, 0);
                await Tools.AE.DeleteRelMatchesAsync((int)RelTypes.LinkNode_LinkNode, 0, 0, deadId, 0);
                await Tools.AE.DeleteRelMatchesAsync((int)RelTypes.LinkNode_LinkNode, 0, 0, 0, deadId);
                await Tools.AE.DeleteObjAsync(deadId);
                removed++;
            }

            // Edges are handled after node creates and deletes, so new nodes already have ids and
            // dead nodes' edges are gone.
            progress?.Report(new NetworkMapBuildProgress("Saving dependencies…", ""));
            // Built after creation, so this includes nodes added in this call. Nodes whose create
            // failed are left out.
            var persistIdByNode = map.Nodes.Where(n => n.PersistId > 0)
                .ToDictionary(n => n, n => n.PersistId);
            // Build the desired (sPersistId, tPersistId) → (edgeType, lagDays) map.
            var desiredEdges = new Dictionary<(int s, int t), (int type, int lag)>();
            foreach (var link in map.Linkers)
            {
                if (link.Source is null || link.Target is null) continue;
                if (!persistIdByNode.TryGetValue(link.Source, out var sPersist) ||
                    !persistIdByNode.TryGetValue(link.Target, out var tPersist)) continue;
                // Example: a linker A→B with kind SS and lag 3, where A and B have ids 11 and 12,
                // becomes key (11, 12) with value (2, 3).
                desiredEdges[(sPersist, tPersist)] = (EdgeKindToSchema(link.Edge), link.LagDays);
            }

            // Query ALL existing edges between our nodes in a single call, then diff in memory.
            int edgesUpserted = 0, edgesRemoved = 0;
            // Every node id of the map is used as a parent in the single edge query.
            var nodePersistIds = persistIdByNode.Values.ToList();
            // Edges from these nodes to nodes outside this map also come back. They are not in
            // desiredEdges, so the loop below deletes them.
            var existingEdges = nodePersistIds.Count > 0
                ? await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.LinkNode_LinkNode, nodePersistIds)
                : new List<Rel>();
            // When two stored rels share a pair, only the first is used for comparison.
            var existingEdgeByKey = existingEdges
                .GroupBy(e => (e.idP, e.idC))
                .ToDictionary(g => g.Key, g => g.First());

            // Update changed edges in place; collect new ones for a bulk create.
            var newEdges = new List<CreateManyRelItem>();
            foreach (var kvp in desiredEdges)
            {
                var (s, t) = kvp.Key;
                var (type, lag) = kvp.Value;
                // An edge that already exists is rewritten only when its type or lag differs.
                if (existingEdgeByKey.TryGetValue((s, t), out var existing))
                {
                    // rtB holds the edge type and rtC the lag, matching how they are written and
                    // how BuildMapFromObjAsync reads them.
                    if (existing.rtB != type || existing.rtC != lag)
                    {
                        // The upsert is written immediately, one call per changed edge. A missing
                        // id counts one failure.
                        if ((await Tools.AE.CreateOrUpdateRelAsync(s, t, (int)RelTypes.LinkNode_LinkNode, type, lag, 0))?.id > 0)
                            edgesUpserted++;
                        else writeFailures++;
                    }
                }
                else
                {
                    // Edges that do not exist yet are gathered for one chunked bulk create.
                    newEdges.Add(new CreateManyRelItem(s, t, (int)RelTypes.LinkNode_LinkNode, type, lag, 0));
                }
            }
            if (newEdges.Count > 0)
            {
                var ids = await CreateManyRelsChunkedAsync(newEdges, 250, ct);
                // Only positive ids count as upserts, and the shortfall is counted as failures.
                edgesUpserted += ids.Count(id => id > 0);
                writeFailures += newEdges.Count - ids.Count(id => id > 0);
            }

            // Delete edges that are no longer desired (gone on the canvas).
            foreach (var e in existingEdges.Where(e => !desiredEdges.ContainsKey((e.idP, e.idC))))
            {
                // Each deletion is counted as removed without checking the outcome of the call.
                await Tools.AE.DeleteRelAsync(0, e.id);
                edgesRemoved++;
            }

            // UpdateMapResult reports node and edge changes separately. Scope and activity rel
            // changes are reflected only in NodesUpdated.
            return new UpdateMapResult(mapId, added, updated, removed, edgesUpserted, edgesRemoved, writeFailures);
        }

        /// <summary>Sets <paramref name="nodeId"/>'s child-rel set for <paramref name="relType"/> to <paramref name="wantedIds"/>:
        /// matching rels are left alone, missing ones queued to create, extras queued to delete.</summary>
        /// <remarks>
        /// With <paramref name="protectWhenEmpty"/> an empty want-set never deletes existing rels.
        /// Used for both scope and activity links.
        /// </remarks>
        private static bool DiffRelChildren(int nodeId, IEnumerable<int> wantedIds,
            IReadOnlyDictionary<int, List<Rel>> byNode, RelTypes relType,
            List<CreateManyRelItem> creates, List<int> deletes, bool protectWhenEmpty = false)
        {
            // Wanted ids are filtered to positive values and deduplicated before comparison.
            var want = wantedIds.Where(i => i > 0).Distinct().ToHashSet();
            // A node with no stored rels of this type is compared against an empty set.
            var have = byNode.TryGetValue(nodeId, out var rels) ? rels : new List<Rel>();
            var haveIds = have.Select(r => r.idC).ToHashSet();

            bool changed = false;
            // New rels get seqs after the stored count. Example: if a node has children {10, 11}
            // and wants {11, 12}, a create for 12 is queued with seq 2 and the rel to 10 is queued
            // for deletion.
            int seq = haveIds.Count;
            foreach (var id in want.Where(i => !haveIds.Contains(i)))
            {
                creates.Add(new CreateManyRelItem(nodeId, id, (int)relType, 0, 0, seq++));
                changed = true;
            }
            // With protection on, an empty want set queues no creates and no deletes, so the
            // method returns false here.
            if (protectWhenEmpty && want.Count == 0 && have.Count > 0)
                return changed;
            // Deletes are queued by rel id, not by child id. UpdateMapAsync executes them one at a
            // time after the loop.
            foreach (var r in have.Where(r => !want.Contains(r.idC)))
            {
                deletes.Add(r.id);
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// The tolerance is absolute, not relative. For example, 100.0000004 and 100 compare equal,
        /// but 0.000002 and 0 do not.
        /// </summary>
        private static bool NearlyEqual(double a, double b) => Math.Abs(a - b) <= 1e-6;

        /// <summary>
        /// Outcome of UpdateMapAsync. WriteFailures counts failed node objects, failed map rels and
        /// failed edge writes.
        /// </summary>
        public sealed record UpdateMapResult(
            int MapId, int NodesAdded, int NodesUpdated, int NodesRemoved,
            int EdgesUpserted, int EdgesRemoved, int WriteFailures)
        {
            /// <summary>
            /// All-zero result, returned when UpdateMapAsync rejects its input.
            /// </summary>
            public static readonly UpdateMapResult Failed = new(0, 0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Outcome of SaveManyMapsAsync. NodesSaved and MapsSaved count the items attempted, and
        /// Failures counts rel writes with non-positive ids.
        /// </summary>
        public sealed record SaveManyResult(
            int MapsSaved, int NodesSaved, int EdgesSaved, int Failures);

        /// <summary>
        /// Saves all unsaved maps through shared bulk calls, in a fixed order: map objects, project
        /// rels, node objects, map-to-node rels, edges, then scope and activity links. Each step
        /// needs the ids set by the steps before it.
        /// </summary>
        public static async Task<SaveManyResult> SaveManyMapsAsync(IReadOnlyList<MapItem_VM> maps, int ownerId,
            IProgress<NetworkMapBuildProgress>? progress = null,
            CancellationToken ct = default)
        {
            // A null list counts as empty. Null maps, and maps that already have a PersistId, are
            // skipped without being reported.
            var toSave = (maps ?? System.Array.Empty<MapItem_VM>()).Where(m => m != null && m.PersistId <= 0).ToList();
            // A non-positive owner returns an all-zero result even when there are maps to save.
            if (toSave.Count == 0 || ownerId <= 0)
                return new SaveManyResult(0, 0, 0, 0);

            int failures = 0;

            // 1. Create all map objs in one batch.
            progress?.Report(new NetworkMapBuildProgress(
                "Saving maps…",
                $"{toSave.Count} map{(toSave.Count == 1 ? "" : "s")}"));
            // Map objects are created in chunks of 150, each with its IsActive attribute included
            // in the create.
            var mapObjs = await CreateManyObjsChunkedAsync(
                toSave.Select(m => new CreateManyObjItem(
                    (int)ObjTypes.NetworkMap, 1, 0, m.Name ?? "Untitled map", 0,
                    new[] { new CreateObjAtt(MapAtt(Telbevex.Base.Objects.NetworkMap.SysAttIdx.IsActive), DataAtt.DataTypes.Boolean, m.IsActive) })).ToList(),
                chunk: 150, ct);
            // Ids are matched to maps by position, so a count mismatch throws instead of assigning
            // ids to the wrong maps.
            if (mapObjs.Count != toSave.Count)
                throw new InvalidOperationException($"Bulk map create returned {mapObjs.Count} ids for {toSave.Count} maps.");
            for (int i = 0; i < toSave.Count; i++) toSave[i].PersistId = mapObjs[i];

            // 2. Create project rels in one batch.
            var projRelItems = toSave.Select((m, i) => new CreateManyRelItem(ownerId, m.PersistId, (int)Telbevex.Base.Rel.RelTypes.Project_NetworkMap, 0, 0, i)).ToList();
            // Each map gets only a project rel here, with seq equal to its index in toSave.
            var projRelIds = await CreateManyRelsChunkedAsync(projRelItems, 250, ct);
            failures += projRelItems.Count - projRelIds.Count(id => id > 0);

            // 3. Flatten nodes with their owning map.
            var flatNodes = new List<(MapItem_VM Map, SelectorRef_VM Node)>();
            // Each node is paired with its map so PatternForNode can search that map's linkers.
            foreach (var m in toSave)
                foreach (var n in m.Nodes)
                    flatNodes.Add((m, n));

            // 4. Create all node objs in one batch.
            progress?.Report(new NetworkMapBuildProgress(
                "Saving activity groups…",
                $"{flatNodes.Count} group{(flatNodes.Count == 1 ? "" : "s")}"));
            if (flatNodes.Count > 0)
            {
                // Node objects from all maps go out together in chunks of 80, in the flattened
                // order.
                var nodeObjs = await CreateManyObjsChunkedAsync(
                    flatNodes.Select(fn => new CreateManyObjItem(
                        (int)ObjTypes.LinkNode, (int)PatternForNode(fn.Map, fn.Node), 0, fn.Node.Title ?? "", 0,
                        new[]
                        {
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.IsGate), DataAtt.DataTypes.Boolean, fn.Node.IsGate),
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.CanvasX), DataAtt.DataTypes.Numeric, fn.Node.CanvasX),
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.CanvasY), DataAtt.DataTypes.Numeric, fn.Node.CanvasY),
                            new CreateObjAtt(NodeAtt(LinkNode.SysAttIdx.WeightFactor), DataAtt.DataTypes.Numeric, fn.Node.WeightFactor),
                        })).ToList(),
                    chunk: 80, ct);
                // As with the maps, a count mismatch throws because ids are assigned by position.
                if (nodeObjs.Count != flatNodes.Count)
                    throw new InvalidOperationException($"Bulk node create returned {nodeObjs.Count} ids for {flatNodes.Count} nodes.");
                for (int i = 0; i < flatNodes.Count; i++) flatNodes[i].Node.PersistId = nodeObjs[i];
            }

            // 5. Create all node rels in one batch.
            var nodeRelItems = new List<CreateManyRelItem>();
            // Map rel seqs restart at 0 for each map and follow the order of its Nodes.
            foreach (var m in toSave)
            {
                int seq = 0;
                foreach (var n in m.Nodes)
                    nodeRelItems.Add(new CreateManyRelItem(m.PersistId, n.PersistId, (int)Telbevex.Base.Rel.RelTypes.NetworkMap_LinkNode, 0, 0, seq++));
            }
            if (nodeRelItems.Count > 0)
            {
                var ids = await CreateManyRelsChunkedAsync(nodeRelItems, 250, ct);
                failures += nodeRelItems.Count - ids.Count(id => id > 0);
            }

            // 6. Create all edges in one batch.
            var edgeRelItems = new List<CreateManyRelItem>();
            foreach (var m in toSave)
            {
                foreach (var link in m.Linkers)
                {
                    // A null endpoint makes the lifted comparison false, so that edge is skipped
                    // without being counted.
                    if (link.Source?.PersistId > 0 && link.Target?.PersistId > 0)
                    {
                        edgeRelItems.Add(new CreateManyRelItem(
                            link.Source.PersistId, link.Target.PersistId,
                            (int)Telbevex.Base.Rel.RelTypes.LinkNode_LinkNode,
                            EdgeKindToSchema(link.Edge), link.LagDays, 0));
                    }
                }
            }
            int edgesSaved = 0;
            if (edgeRelItems.Count > 0)
            {
                progress?.Report(new NetworkMapBuildProgress(
                    "Saving dependencies…",
                    $"{edgeRelItems.Count} link{(edgeRelItems.Count == 1 ? "" : "s")}"));
                var ids = await CreateManyRelsChunkedAsync(edgeRelItems, 250, ct);
                edgesSaved = ids.Count(id => id > 0);
                failures += edgeRelItems.Count - edgesSaved;
            }

            // 7. Create scope and activity links for saved nodes in one batch.
            var linkItems = new List<CreateManyRelItem>();
            // Only nodes with a positive id get links. Pending scopes are written first so their
            // ids are included.
            foreach (var (_, n) in flatNodes)
            {
                if (n.PersistId <= 0) continue;
                // This call creates one object per pending scope, one at a time, before the batch
                // below is built.
                await EnsurePendingScopePersistedAsync(n);
                int scopeSeq = 0;
                // Scope and activity seqs each restart at 0 for every node. Activity ids are
                // deduplicated, but scope ids are not.
                foreach (var sid in n.SavedScopeIds.Where(s => s > 0))
                    linkItems.Add(new CreateManyRelItem(n.PersistId, sid, (int)Telbevex.Base.Rel.RelTypes.LinkNode_SavedScope, 0, 0, scopeSeq++));
                int actSeq = 0;
                foreach (var aid in n.AddedActivityIds.Where(id => id > 0).Distinct())
                    linkItems.Add(new CreateManyRelItem(n.PersistId, aid, (int)Telbevex.Base.Rel.RelTypes.LinkNode_ActivityInstance, 0, 0, actSeq++));
            }
            if (linkItems.Count > 0)
            {
                var ids = await CreateManyRelsChunkedAsync(linkItems, 250, ct);
                failures += linkItems.Count - ids.Count(id => id > 0);
            }

            // Every map in the batch is marked saved, whatever the failure count.
            foreach (var m in toSave)
                m.MarkSaved();
            // NodesSaved is the number of flattened nodes, including any whose object id was not
            // positive.
            return new SaveManyResult(toSave.Count, flatNodes.Count, edgesSaved, failures);
        }

        /// <summary>
        /// Creates the top folder for the tree, relates it to the owner, then writes the rest of
        /// the tree recursively. It returns early on bad input or if the top folder was not
        /// created.
        /// </summary>
        public static async Task PersistFolderTreeAsync(MapBuildNode treeRoot, int ownerId, System.Threading.CancellationToken ct = default)
        {
            if (treeRoot == null || ownerId <= 0)
                return;

            // The top folder's name falls back to "Activity Types". It is created with no
            // attributes.
            var topFolderIds = await CreateManyObjsChunkedAsync(
                new List<CreateManyObjItem>
                {
                    new CreateManyObjItem((int)ObjTypes.Folder, FolderCategoryNetworkMap, 0,
                        treeRoot.Name ?? "Activity Types", 0,
                        Array.Empty<CreateObjAtt>()),
                },
                chunk: 1, ct);
            if (topFolderIds.Count == 0 || topFolderIds[0] <= 0)
                return;

            int topFolderId = topFolderIds[0];
            // The owner rel's outcome is not checked, so the recursion runs even if this rel
            // failed.
            await Tools.AE.CreateRelAsync(ownerId, topFolderId,
                Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, 0);

            await PersistFolderChildrenAsync(topFolderId, treeRoot, ct);
        }

        /// <summary>
        /// Handles one level of the tree: it creates all folder children in one batch, relates
        /// folder and map children to the parent in their original order, then recurses into each
        /// created folder.
        /// </summary>
        private static async Task PersistFolderChildrenAsync(int parentFolderId, MapBuildNode node, System.Threading.CancellationToken ct)
        {
            // Cancellation is checked once per level, before any of that level's writes.
            ct.ThrowIfCancellationRequested();

            // Only the folder children are created here. Map children must already have objects.
            var folderGroups = node.Children.Where(c => c.IsFolder).ToList();
            // Slots stay 0 for folders whose id did not come back, and the loops below skip those.
            var folderIds = new int[folderGroups.Count];
            if (folderGroups.Count > 0)
            {
                var ids = await CreateManyObjsChunkedAsync(
                    folderGroups.Select(g => new CreateManyObjItem(
                        (int)ObjTypes.Folder, FolderCategoryNetworkMap, 0,
                        g.Name ?? "(folder)", 0,
                        Array.Empty<CreateObjAtt>())).ToList(),
                    chunk: 150, ct);
                // The bound on ids.Count means a short result leaves the trailing folders at 0
                // instead of throwing.
                for (int i = 0; i < folderGroups.Count && i < ids.Count; i++)
                    folderIds[i] = ids[i];
            }

            var relItems = new List<CreateManyRelItem>();
            int seq = 0;
            int fi = 0;
            // seq advances only when a rel is queued. Example: children [folder F, unsaved map,
            // map M] give F seq 0 and M seq 1.
            foreach (var child in node.Children)
            {
                if (child.IsFolder)
                {
                    // fi walks folderGroups in the same order as the folder children in Children,
                    // so each folder meets its own id.
                    int childFolderId = folderIds[fi++];
                    if (childFolderId > 0)
                        relItems.Add(new CreateManyRelItem(parentFolderId, childFolderId,
                            (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, seq++));
                }
                else if (child.Map is { PersistId: > 0 })
                {
                    relItems.Add(new CreateManyRelItem(parentFolderId, child.Map.PersistId,
                        (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, seq++));
                }
            }
            if (relItems.Count > 0)
                await CreateManyRelsChunkedAsync(relItems, 250, ct);

            // The index is reset so the recursion pairs each folder with its id again. A folder
            // that was not created has its whole subtree skipped.
            fi = 0;
            foreach (var folder in folderGroups)
            {
                int childFolderId = folderIds[fi++];
                if (childFolderId > 0)
                    await PersistFolderChildrenAsync(childFolderId, folder, ct);
            }
        }

        /// <summary>
        /// Walks the folder tree breadth first from the owner along view-folder rels. It removes
        /// every view-folder rel whose parent it visits, then deletes the folder objects it found.
        /// Maps under the folders lose their rels but are not deleted.
        /// </summary>
        public static async Task ClearFolderTreeAsync(int ownerId, System.Threading.CancellationToken ct = default)
        {
            if (ownerId <= 0)
                return;

            var folderIds = new List<int>();
            var queue = new Queue<int>();
            queue.Enqueue(ownerId);
            // The visited set stops the walk from looping when the rels form a cycle, and keeps
            // folders from being queued twice.
            var visited = new HashSet<int> { ownerId };

            while (queue.Count > 0)
            {
                ct.ThrowIfCancellationRequested();
                int parent = queue.Dequeue();
                var rels = await Tools.AE.GetRelChildMatchesAsync(
                    (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders,
                    new List<int> { parent });
                // A parent with no child rels has nothing to remove.
                if (rels.Count == 0) continue;

                var childIds = rels.Select(r => r.idC).Where(id => id > 0).Distinct().ToList();
                var childResults = await Tools.AE.GetObjsAsync(childIds);
                // Each child is fetched as an object so folders can be told apart from maps by A.
                var childById = childResults.Where(o => o != null).ToDictionary(o => o.id);
                foreach (var child in childById.Values)
                {
                    // Non-folder children are not walked into. Their rel from this parent is still
                    // removed below.
                    if (child.A != ObjTypes.Folder) continue;
                    if (visited.Add(child.id))
                    {
                        folderIds.Add(child.id);
                        queue.Enqueue(child.id);
                    }
                }

                // All of this parent's view-folder rels are removed only after its children have
                // been read and queued.
                await Tools.AE.DeleteRelMatchesAsync(
                    (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, parent, 0);
            }

            // Folder objects are deleted after the walk ends, once all the rels that pointed at
            // them are gone.
            foreach (var id in folderIds)
                await Tools.AE.DeleteObjAsync(id);
        }

        /// <summary>
        /// Sends items to the bulk create in slices of chunk and joins the returned ids in slice
        /// order. Example: 170 items with chunk 80 go out as 80, 80 and 10. Callers check the total
        /// count when they assign ids by position.
        /// </summary>
        private static async Task<List<int>> CreateManyObjsChunkedAsync(
            List<CreateManyObjItem> items, int chunk, System.Threading.CancellationToken ct)
        {
            var ids = new List<int>(items.Count);
            for (int i = 0; i < items.Count; i += chunk)
            {
                // Cancellation is checked between slices, so slices already sent stay written.
                ct.ThrowIfCancellationRequested();
                // The last slice takes only what remains, so GetRange never reads past the end of
                // the list.
                var batch = items.GetRange(i, Math.Min(chunk, items.Count - i));
                var batchIds = await Tools.AE.CreateManyObjsWithAttsAsync(batch);
                ids.AddRange(batchIds);
            }
            return ids;
        }

        /// <summary>
        /// Same slicing as CreateManyObjsChunkedAsync, but for rels. Callers count only positive
        /// ids as successes.
        /// </summary>
        private static async Task<List<int>> CreateManyRelsChunkedAsync(
            List<CreateManyRelItem> items, int chunk, System.Threading.CancellationToken ct)
        {
            var ids = new List<int>(items.Count);
            for (int i = 0; i < items.Count; i += chunk)
            {
                // As with objects, a cancellation leaves the earlier slices written.
                ct.ThrowIfCancellationRequested();
                var batch = items.GetRange(i, Math.Min(chunk, items.Count - i));
                var batchIds = await Tools.AE.CreateManyRelsAsync(batch);
                ids.AddRange(batchIds);
            }
            return ids;
        }

        // ---- Delete ---------------------------------------------------------

        public static async Task DeleteMapAsync(MapItem_VM map)
        {
            // A map with no stored id has nothing to delete.
            if (map == null || map.PersistId <= 0) return;
            int mapId = map.PersistId;

            // Remove all incident rels + objects for nodes contained in this map.
            var tier1 = await Tools.AE.GetTier1ForApiAsync(
                (int)RelTypes.NetworkMap_LinkNode, 0, mapId, 0,
                new List<int> { (int)ObjTypes.LinkNode }, null, null, null, null);
            // Each stored node of the map loses its map rel, its scope links, its edges in both
            // directions and its activity links before its object is deleted.
            foreach (var nodeId in tier1.Where(t => t.o1 != null).Select(t => t.o1!.id))
            {
                await Tools.AE.DeleteRelMatchesAsync(
                    (int)RelTypes.NetworkMap_LinkNode, 0, 0, mapId, nodeId);
                await Tools.AE.DeleteRelMatchesAsync(
                    (int)RelTypes.LinkNode_SavedScope, 0, 0, nodeId, 0);
                await Tools.AE.DeleteRelMatchesAsync(
                    (int)RelTypes.LinkNode_LinkNode, 0, 0, nodeId, 0);
                await Tools.AE.DeleteRelMatchesAsync(
                    (int)RelTypes.LinkNode_LinkNode, 0, 0, 0, nodeId);
                await Tools.AE.DeleteRelMatchesAsync(
                    (int)RelTypes.LinkNode_ActivityInstance, 0, 0, nodeId, 0);
                await Tools.AE.DeleteObjAsync(nodeId);
            }

            // The rels from the owner and from any folder to this map are removed before the map
            // object itself.
            await Tools.AE.DeleteRelMatchesAsync((int)RelTypes.Project_NetworkMap, 0, 0, 0, mapId);
            await Tools.AE.DeleteRelMatchesAsync((int)RelTypes.NetworkMapViewFolders, 0, 0, 0, mapId);
            await Tools.AE.DeleteObjAsync(mapId);
            // Resetting PersistId makes a later save treat this view model as a new map.
            map.PersistId = 0;
        }

        public static async Task<int> AddFolderAsync(int parentId, string name)
        {
            // A non-positive parent returns 0 and creates nothing.
            if (parentId <= 0) return 0;
            // The name is trimmed. A null, empty or whitespace name becomes "New folder".
            var folder = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                (int)ObjTypes.Folder, NetworkMapStore.FolderCategoryNetworkMap, 0,
                string.IsNullOrWhiteSpace(name) ? "New folder" : name.Trim(), 0);
            // A failed create returns 0, and no rel is attempted.
            if (folder == null || folder.id <= 0)
                return 0;
            // The folder id is returned even if this rel fails, because its outcome is not
            // checked.
            await Tools.AE.CreateRelAsync(parentId, folder.id,
                Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, 0);
            return folder.id;
        }

        /// <summary>Move maps/folders to a new parent while preserving their relative order.</summary>
        public static async Task MoveAsync(int newParentId, IReadOnlyList<int> objIds)
        {
            // Distinct keeps the first occurrence, so the given order survives deduplication.
            // Example: [5, 3, 5, 0] becomes [5, 3].
            if (newParentId <= 0 || objIds == null) return;
            var ids = objIds.Where(id => id > 0).Distinct().ToList();
            if (ids.Count == 0) return;
            // The same rel type is passed for both rel arguments of the reparent call.
            await Tools.AE.ReparentObjAsync(newParentId, ids,
                (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders,
                (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders);
        }

        /// <summary>Deletes a folder obj together with its folder rels to parent and children.</summary>
        public static async Task DeleteFolderAsync(int folderId)
        {
            // Only rels that touch this folder directly are removed. Child folders and maps are
            // detached but not deleted.
            if (folderId <= 0) return;
            await Tools.AE.DeleteRelMatchesAsync(
                (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, 0, folderId);
            await Tools.AE.DeleteRelMatchesAsync(
                (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, 0, 0, folderId, 0);
            await Tools.AE.DeleteObjAsync(folderId);
        }

        /// <summary>Ordered child ids under a folder (rel.Seq).</summary>
        public static async Task<List<int>> GetChildOrderAsync(int parentId)
        {
            // Children are sorted by Seq, with ties broken by child id. Example: rels (Seq 0, id
            // 9), (Seq 0, id 5) and (Seq 1, id 2) give [5, 9, 2].
            if (parentId <= 0) return new List<int>();
            var rels = await Tools.AE.GetRelChildMatchesAsync(
                (int)Telbevex.Base.Rel.RelTypes.NetworkMapViewFolders, new List<int> { parentId });
            return rels
                .OrderBy(r => r.Seq)
                .ThenBy(r => r.idC)
                .Select(r => r.idC)
                .Where(id => id > 0)
                .ToList();
        }

        // ---- Per-node helpers ----------------------------------------------

        /// <summary>Creates the node obj + sys atts + map rel + scope and activity rels. Returns
        /// NodeId=0 if the obj itself didn't write; RelOk=false if the node's
        /// rel into the map failed.</summary>
        private static async Task<(int NodeId, bool RelOk)> CreateNodeAsync(
            MapItem_VM map, SelectorRef_VM node, int mapId, int seq)
        {
            // The pattern is computed before the create so it can be stored with the object.
            int wantPattern = (int)PatternForNode(map, node);

            var nodeObj = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)ObjTypes.LinkNode, wantPattern, 0, node.Title ?? "", 0);
            // On failure, PersistId stays unchanged and (0, false) is returned.
            if (nodeObj == null || nodeObj.id <= 0)
                return (0, false);
            // PersistId is set before the rel writes so callers and edge logic see the new id
            // right away.
            node.PersistId = nodeObj.id;

            // Each attribute is written in its own call, and the outcomes are not checked.
            await Tools.AE.SetSystemAttBoolAsync(nodeObj.id, NodeAtt(LinkNode.SysAttIdx.IsGate), node.IsGate);
            await Tools.AE.SetSystemAttNumericAsync(nodeObj.id, NodeAtt(LinkNode.SysAttIdx.CanvasX), node.CanvasX);
            await Tools.AE.SetSystemAttNumericAsync(nodeObj.id, NodeAtt(LinkNode.SysAttIdx.CanvasY), node.CanvasY);
            await Tools.AE.SetSystemAttNumericAsync(nodeObj.id, NodeAtt(LinkNode.SysAttIdx.WeightFactor), node.WeightFactor);

            // Parent the node into the owning map.
            var nodeRel = await Tools.AE.CreateRelAsync(mapId, nodeObj.id,
                Telbevex.Base.Rel.RelTypes.NetworkMap_LinkNode, 0, 0, seq);

            // Materialize any pending scope state and link every scope this node carries.
            await EnsurePendingScopePersistedAsync(node);
            // Scope link seqs start at 0 and follow SavedScopeIds order, including any ids just
            // added from pending scopes.
            int scopeSeq = 0;
            foreach (var sid in node.SavedScopeIds.Where(s => s > 0))
                await Tools.AE.CreateRelAsync(nodeObj.id, sid,
                    Telbevex.Base.Rel.RelTypes.LinkNode_SavedScope, 0, 0, scopeSeq++);

            // Bound activities.
            if (IsActivityBound(node))
            {
                // Activity ids are deduplicated, and their seqs restart at 0 for this node.
                var activityIds = node.AddedActivityIds.Where(id => id > 0).Distinct().ToList();
                int actSeq = 0;
                foreach (var aid in activityIds)
                    await Tools.AE.CreateRelAsync(
                        nodeObj.id, aid,
                        Telbevex.Base.Rel.RelTypes.LinkNode_ActivityInstance, 0, 0, actSeq++);
            }

            // RelOk reflects only the rel into the map. Failed scope or activity links do not
            // change it.
            return (nodeObj.id, (nodeRel?.id ?? 0) > 0);
        }

        /// <summary>
        /// Rewrites every field of a stored node without comparing, then reconciles its scope and
        /// activity links with one query each.
        /// </summary>
        private static async Task UpdateNodeAsync(MapItem_VM map, SelectorRef_VM node)
        {
            int id = node.PersistId;
            await Tools.AE.UpdateObjDAsync(id, "", node.Title ?? "");

            await Tools.AE.UpdateObjXAsync("b", id, (int)PatternForNode(map, node));
            await Tools.AE.SetSystemAttBoolAsync(id, NodeAtt(LinkNode.SysAttIdx.IsGate), node.IsGate);
            await Tools.AE.SetSystemAttNumericAsync(id, NodeAtt(LinkNode.SysAttIdx.CanvasX), node.CanvasX);
            await Tools.AE.SetSystemAttNumericAsync(id, NodeAtt(LinkNode.SysAttIdx.CanvasY), node.CanvasY);
            await Tools.AE.SetSystemAttNumericAsync(id, NodeAtt(LinkNode.SysAttIdx.WeightFactor), node.WeightFactor);

            await EnsurePendingScopePersistedAsync(node);
            // Unlike DiffRelChildren with protection, this deletes every stored scope link when
            // SavedScopeIds has no positive ids.
            await ReconcileScopeLinksAsync(node);
            await ReconcileActivityLinksAsync(node);
        }

        /// <summary>
        /// Turns each pending scope into a stored object and moves its new id into SavedScopeIds.
        /// Callers run it before writing scope links.
        /// </summary>
        private static async Task EnsurePendingScopePersistedAsync(SelectorRef_VM node)
        {
            if (node.PendingScopes.Count == 0)
                return;

            // The loop runs over a copy because entries are removed from PendingScopes while
            // iterating.
            foreach (var ss in node.PendingScopes.ToList())
            {
                // A null entry is dropped without being written.
                if (ss is null)
                {
                    node.PendingScopes.Remove(ss);
                    continue;
                }
                // The new object is created from the pending scope's own A through E values.
                var scopeObj = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                    (int)ss.A, (int)ss.B, (int)ss.C, ss.D ?? "", ss.E);
                // If the create fails, the scope stays pending and is tried again on the next
                // call.
                if (scopeObj == null || scopeObj.id <= 0)
                    continue;

                if (ss.SystemAtts is not null)
                {
                    foreach (var src in ss.SystemAtts)
                    {
                        if (src?.DataRec is null) continue;
                        // Only String and Numeric values are copied to the new object. Other data
                        // types are skipped.
                        switch (src.DataRec.dt)
                        {
                            case DataAtt.DataTypes.String:
                                await Tools.AE.SetSystemAttStringAsync(scopeObj.id, src.id, src.DataRec.vString());
                                break;
                            case DataAtt.DataTypes.Numeric:
                                await Tools.AE.SetSystemAttNumericAsync(scopeObj.id, src.id, src.DataRec.vDouble());
                                break;
                        }
                    }
                }

                // The check keeps SavedScopeIds free of a duplicate id.
                if (!node.SavedScopeIds.Contains(scopeObj.id))
                    node.SavedScopeIds.Add(scopeObj.id);
                // A scope is removed from PendingScopes only after its object exists.
                node.PendingScopes.Remove(ss);
            }
        }

        private static async Task ReconcileScopeLinksAsync(SelectorRef_VM node)
        {
            // Desired ids are filtered to positive values and deduplicated before comparison.
            var desired = node.SavedScopeIds.Where(s => s > 0).Distinct().ToList();
            var existing = await Tools.AE.GetRelChildMatchesAsync((int)Telbevex.Base.Rel.RelTypes.LinkNode_SavedScope,
                new List<int> { node.PersistId });
            var existingIds = existing.Where(r => r.idC > 0).Select(r => r.idC).ToHashSet();

            // New links get seqs after the stored count, the same rule DiffRelChildren uses.
            int seq = existingIds.Count;
            foreach (var s in desired.Where(s => !existingIds.Contains(s)))
                await Tools.AE.CreateRelAsync(node.PersistId, s, Telbevex.Base.Rel.RelTypes.LinkNode_SavedScope, 0, 0, seq++);

            // Stored links whose child is no longer desired are deleted one call at a time.
            foreach (var r in existing.Where(r => r.idC > 0 && !desired.Contains(r.idC)))
                await Tools.AE.DeleteRelAsync(0, r.id);
        }

        /// <summary>
        /// A node counts as bound once it has at least one positive activity id.
        /// </summary>
        private static bool IsActivityBound(SelectorRef_VM node) =>
            node.AddedActivityIds.Any(id => id > 0);

        /// <summary>Syncs the activity links of <paramref name="node"/> with its bound activities:
        /// missing links are created, links to activities no longer bound are deleted.
        /// Returns how many were created.</summary>
        private static async Task<int> ReconcileActivityLinksAsync(SelectorRef_VM node)
        {
            // Same steps as ReconcileScopeLinksAsync, applied to activity links.
            var desired = node.AddedActivityIds.Where(id => id > 0).Distinct().ToList();
            var existing = await Tools.AE.GetRelChildMatchesAsync(
                (int)RelTypes.LinkNode_ActivityInstance,
                new List<int> { node.PersistId });
            var existingIds = existing.Where(r => r.idC > 0).Select(r => r.idC).ToHashSet();

            int seq = existingIds.Count;
            int created = 0;
            foreach (var a in desired.Where(a => !existingIds.Contains(a)))
            {
                // Only creates that return a positive id are counted.
                if ((await Tools.AE.CreateRelAsync(
                        node.PersistId, a, RelTypes.LinkNode_ActivityInstance, 0, 0, seq++))?.id > 0)
                    created++;
            }

            // Deletions are not counted in the returned value.
            foreach (var r in existing.Where(r => r.idC > 0 && !desired.Contains(r.idC)))
                await Tools.AE.DeleteRelAsync(0, r.id);

            // Only new links are reported. Removed links leave no trace in the return value.
            return created;
        }

        // ---- Load -----------------------------------------------------------

        public static async Task<List<MapItem_VM>> LoadMapsAsync(int ownerId)
        {
            // A non-positive owner returns an empty list without querying.
            var result = new List<MapItem_VM>();
            if (ownerId <= 0) return result;

            var mapObjs = await LoadOwnerMapObjsAsync(ownerId);
            // Maps are built one after another, each with its node attributes, activity links and
            // scope summaries.
            foreach (var mapObj in mapObjs)
                result.Add(await BuildMapFromObjAsync(mapObj, true));
            return result;
        }

        /// <summary>Loads one owned map (by obj id) without node atts, so we don't pay
        /// the cost of loading every map.</summary>
        public static async Task<MapItem_VM> LoadOneMapAsync(int ownerId, int mapId)
        {
            // A non-positive id returns null without querying.
            if (ownerId <= 0 || mapId <= 0) return null;
            // All of the owner's maps are listed and then filtered, so a map id that the owner
            // does not have returns null.
            var mapObj = (await LoadOwnerMapObjsAsync(ownerId)).FirstOrDefault(o => o.id == mapId);
            // The map is built without node attributes. HydrateNodeAttsAsync can fill them in
            // later.
            return mapObj is null ? null : await BuildMapFromObjAsync(mapObj, false);
        }

        public static async Task<List<(int Id, string Name)>> LoadOwnerMapIndexAsync(int ownerId)
        {
            // A non-positive owner returns an empty list.
            if (ownerId <= 0)
                return new List<(int, string)>();
            // A null D becomes an empty string in the index.
            return (await LoadOwnerMapObjsAsync(ownerId)).Select(o => (o.id, o.D ?? "")).ToList();
        }

        private static async Task<List<Obj>> LoadOwnerMapObjsAsync(int ownerId)
        {
            // Fetches the map objects related to the owner through project rels and drops entries
            // with no object.
            var tier1 = await Tools.AE.GetTier1ForApiAsync(
                (int)RelTypes.Project_NetworkMap, 0, ownerId, 0,
                new List<int> { (int)ObjTypes.NetworkMap }, null, null, null, null);
            return tier1.Where(t => t.o1 != null).Select(t => t.o1!).ToList();
        }

        /// <summary>
        /// Builds a map view model from its stored rows. It reads nodes first, then scope links,
        /// activity links (with attributes only), scope summaries (with attributes only), and
        /// finally edges between the map's own nodes.
        /// </summary>
        public static async Task<MapItem_VM> BuildMapFromObjAsync(Obj mapObj, bool loadNodeAtts = true)
        {
            // The name falls back to "(map)" when D is null.
            var map = new MapItem_VM { Name = mapObj.D ?? "(map)", PersistId = mapObj.id };
            // The stored IsActive value is not read here, so every loaded map starts inactive.
            map.SetActiveQuiet(false);
            var nodeTier1 = await Tools.AE.GetTier1ForApiAsync(
                (int)RelTypes.NetworkMap_LinkNode, 0, mapObj.id, 0,
                new List<int> { (int)ObjTypes.LinkNode }, null, null, null, null);
            var nodeByPersistId = new Dictionary<int, SelectorRef_VM>();
            var patternByPersistId = new Dictionary<int, int>();

            // A single batch load fills SystemAtts on the node objects before the attribute reads
            // below.
            if (loadNodeAtts)
                await LoadSystemAttsBatchAsync(nodeTier1.Where(t => t.o1 != null).Select(t => t.o1!).ToList());

            foreach (var t in nodeTier1.Where(t => t.o1 != null))
            {
                var nodeObj = t.o1!;
                // Without attributes, a node is loaded with IsGate false and all numeric fields at
                // 0.0.
                var node = new SelectorRef_VM
                {
                    Title = nodeObj.D ?? "",
                    PersistId = nodeObj.id,
                    Grain = NodeGrain.Set,
                    IsGate = loadNodeAtts && BoolAtt(nodeObj, NodeAtt(LinkNode.SysAttIdx.IsGate)),
                    CanvasX = loadNodeAtts ? DoubleAtt(nodeObj, NodeAtt(LinkNode.SysAttIdx.CanvasX)) : 0.0,
                    CanvasY = loadNodeAtts ? DoubleAtt(nodeObj, NodeAtt(LinkNode.SysAttIdx.CanvasY)) : 0.0,
                    WeightFactor = loadNodeAtts ? DoubleAtt(nodeObj, NodeAtt(LinkNode.SysAttIdx.WeightFactor)) : 0.0,
                };
                map.Nodes.Add(node);
                nodeByPersistId[nodeObj.id] = node;
                // The stored pattern is kept per node so each edge can take its source node's
                // pattern.
                patternByPersistId[nodeObj.id] = nodeObj.B;
            }

            // Scope links are loaded even when node attributes are not.
            if (nodeByPersistId.Count > 0)
            {
                var scopeRels = await Tools.AE.GetRelChildMatchesAsync(
                    (int)Telbevex.Base.Rel.RelTypes.LinkNode_SavedScope,
                    new List<int>(nodeByPersistId.Keys));
                foreach (var rel in scopeRels.Where(r => r.idC > 0))
                {
                    if (nodeByPersistId.TryGetValue(rel.idP, out var n))
                        n.SavedScopeIds.Add(rel.idC);
                }
            }

            // Activity links are loaded only with attributes. HydrateNodeAttsAsync loads them
            // otherwise.
            if (loadNodeAtts && nodeByPersistId.Count > 0)
            {
                var actRels = await Tools.AE.GetRelChildMatchesAsync(
                    (int)RelTypes.LinkNode_ActivityInstance,
                    new List<int>(nodeByPersistId.Keys));
                foreach (var rel in actRels.Where(r => r.idC > 0))
                {
                    // The Contains check stops duplicate rels from adding the same activity twice.
                    if (nodeByPersistId.TryGetValue(rel.idP, out var n) &&
                        !n.AddedActivityIds.Contains(rel.idC))
                        n.AddedActivityIds.Add(rel.idC);
                }
            }

            // Scope summaries need the scope ids gathered above, so this runs after the scope
            // links are loaded.
            if (loadNodeAtts)
                await HydrateScopeStateSummariesAsync(map);

            if (nodeByPersistId.Count > 0)
            {
                // Edges are queried by source node and kept only when their target is also a node
                // of this map.
                var edgeRels = await Tools.AE.GetRelChildMatchesAsync(
                    (int)Telbevex.Base.Rel.RelTypes.LinkNode_LinkNode,
                    new List<int>(nodeByPersistId.Keys));
                foreach (var rel in edgeRels)
                {
                    if (!nodeByPersistId.TryGetValue(rel.idP, out var src)) continue;
                    if (!nodeByPersistId.TryGetValue(rel.idC, out var tgt)) continue;
                    map.Linkers.Add(new Linker_VM
                    {
                        Source = src,
                        Target = tgt,
                        Edge = FromSchemaEdgeType(rel.rtB),
                        LagDays = rel.rtC,
                        Pattern = FromSchemaPattern(patternByPersistId.TryGetValue(rel.idP, out var pat) ? pat : 0),
                    });
                }
            }
            // IsHydrated records whether attributes were loaded, so HydrateNodeAttsAsync knows
            // whether to run.
            map.IsHydrated = loadNodeAtts;
            // The state just loaded is marked as the saved state.
            map.MarkSaved();
            return map;
        }

        /// <summary>For nodes with saved scopes, reads the persisted state counts of the node's
        /// first scope and caches them, with the grouped-state summary, on the node.</summary>
        private static async Task HydrateScopeStateSummariesAsync(MapItem_VM map)
        {
            // Only nodes that have at least one positive scope id get a summary.
            var scopeNodes = map.Nodes.Where(n => n.SavedScopeIds.Any(s => s > 0)).ToList();
            if (scopeNodes.Count == 0) return;

            var scopeIds = scopeNodes.SelectMany(n => n.SavedScopeIds.Where(s => s > 0))
                .Distinct()
                .ToList();
            // Scope objects are made with only an id set, and the bulk call then fills in their
            // data.
            var scopes = scopeIds.Select(id => new SavedScope { id = id }).ToList();
            // If the bulk read fails, no node is changed and the method returns quietly.
            try
            {
                await Tools.AE.GetSystemDataRecsManyAsync(scopes);
            }
            catch
            {
                return;
            }

            // The grouped states can be null, in which case only the raw counts are cached.
            var container = App.CurrentScopeContainer;
            var grouped = container?.GroupedActivityStates;

            var scopeById = scopes.ToDictionary(s => s.id);
            // These are positions in the SystemAtts list. SafeSystemAttString indexes with them
            // directly, unlike NodeAtt, which resolves ids.
            const int aStateCount = (int)SavedScope.SysAttIdx.aStateCount;
            const int aStateCountQueried = (int)SavedScope.SysAttIdx.aStateCountQueried;
            foreach (var node in scopeNodes)
            {
                // Only the node's first positive scope is used for its summary.
                var sid = node.SavedScopeIds.First(s => s > 0);
                if (!scopeById.TryGetValue(sid, out var ss)) continue;

                var persisted = NetworkMapStateCount.Parse(SafeSystemAttString(ss, aStateCount));
                // Nodes with an empty parsed count keep whatever StateCount they had.
                if (persisted.Count == 0) continue;
                node.StateCount = persisted;
                if (grouped != null && grouped.Count > 0)
                    node.StateSummary = Telbevex.Base.ViewModels.Pivot.PivotNode_VM.GetGroupedStateCounts(persisted, grouped);
                // A value that is not a number, or is not positive, leaves StateSummaryQueriedUtc
                // unchanged.
                if (long.TryParse(SafeSystemAttString(ss, aStateCountQueried), out var ticks) && ticks > 0)
                {
                    // The DateTime constructor throws for tick counts beyond its range, and that
                    // throw is caught.
                    try { node.StateSummaryQueriedUtc = new DateTime(ticks, DateTimeKind.Utc); }
                    catch { /* ignore invalid persisted tick value */ }
                }
            }
        }

        private static string? SafeSystemAttString(Obj? o, int attIdx)
        {
            // A null object, missing list or out-of-range index gives null instead of throwing.
            if (o?.SystemAtts is null || attIdx < 0 || attIdx >= o.SystemAtts.Count)
                return null;
            return o.SystemAtts[attIdx]?.DataRec?.vString();
        }

        /// <summary>Hydrates gate/x/y/weight, activity links and scope summaries for a map
        /// loaded with <c>loadNodeAtts: false</c>.</summary>
        public static async Task HydrateNodeAttsAsync(
            MapItem_VM map,
            IProgress<NetworkMapBuildProgress>? progress = null,
            CancellationToken ct = default)
        {
            // A null map or a map that is already hydrated is left untouched.
            if (map == null || map.IsHydrated)
                return;

            // A bare LinkNode with only its id set serves as the target that the batch load fills.
            var pairs = map.Nodes
                .Where(n => n.PersistId > 0)
                .Select(n => (Node: n, LinkNode: new LinkNode { id = n.PersistId }))
                .ToList();

            // Cancellation and progress are passed through to the batch load.
            await LoadSystemAttsBatchAsync(pairs.Select(p => p.LinkNode).ToList(), progress, ct);

            var nodeIds = new List<int>();
            foreach (var (node, linkNode) in pairs)
            {
                // The values replace the node's defaults, and any attribute missing from the store
                // reads as false or 0.0.
                node.IsGate     = BoolAtt(linkNode, NodeAtt(LinkNode.SysAttIdx.IsGate));
                node.CanvasX    = DoubleAtt(linkNode, NodeAtt(LinkNode.SysAttIdx.CanvasX));
                node.CanvasY    = DoubleAtt(linkNode, NodeAtt(LinkNode.SysAttIdx.CanvasY));
                node.WeightFactor = DoubleAtt(linkNode, NodeAtt(LinkNode.SysAttIdx.WeightFactor));
                nodeIds.Add(node.PersistId);
            }

            if (nodeIds.Count > 0)
            {
                // The lookup is keyed by PersistId so activity rels can be matched back to their
                // node.
                var bindByNodeId = pairs.ToDictionary(p => p.Node.PersistId, p => p.Node);
                var actRels = await Tools.AE.GetRelChildMatchesAsync(
                    (int)RelTypes.LinkNode_ActivityInstance, nodeIds);
                foreach (var rel in actRels)
                {
                    if (rel.idC <= 0) continue;
                    if (bindByNodeId.TryGetValue(rel.idP, out var n) &&
                        !n.AddedActivityIds.Contains(rel.idC))
                        n.AddedActivityIds.Add(rel.idC);
                }
            }

            // Scope summaries are refreshed last, after attributes and links are in place.
            await HydrateScopeStateSummariesAsync(map);
            // Marking the map hydrated and saved keeps this load from counting as an edit.
            map.IsHydrated = true;
            map.MarkSaved();
        }

        /// <summary>Fetches the system data rows for many objects in one AE round trip
        /// (<see cref="DomainTools.GetSystemDataRecsManyAsync"/>). Caller decodes; no per-object queries.</summary>
        private static async Task LoadSystemAttsBatchAsync(
            IReadOnlyList<Obj> objs,
            IProgress<NetworkMapBuildProgress>? progress = null,
            CancellationToken ct = default)
        {
            // A null or empty list returns without a round trip or a progress report.
            if (objs == null || objs.Count == 0)
                return;
            ct.ThrowIfCancellationRequested();
            progress?.Report(new NetworkMapBuildProgress(
                "Loading node details…",
                $"{objs.Count} node{(objs.Count == 1 ? "" : "s")}"));
            // Fills the given objects in place. Callers then read their SystemAtts.
            await Tools.AE.GetSystemDataRecsManyAsync(objs);
        }

        // ---- Enum mappers --------------------------------------------------

        private static Telbevex.Base.Objects.LinkNodePattern ToSchemaPattern(LinkPattern p) => p switch
        {
            LinkPattern.MatchByKey => Telbevex.Base.Objects.LinkNodePattern.MatchByKey,
            LinkPattern.ChainByOrder => Telbevex.Base.Objects.LinkNodePattern.ChainByOrder,
            LinkPattern.SetToSet => Telbevex.Base.Objects.LinkNodePattern.SetToSet,
            LinkPattern.Gate => Telbevex.Base.Objects.LinkNodePattern.Gate,
            LinkPattern.ProgressThreshold => Telbevex.Base.Objects.LinkNodePattern.ProgressThreshold,
            LinkPattern.Spatial => Telbevex.Base.Objects.LinkNodePattern.Spatial,
            _ => Telbevex.Base.Objects.LinkNodePattern.None,
        };

        /// <summary>
        /// Unknown stored pattern values, including None, load as MatchByKey, so a node saved
        /// without an outgoing link comes back as MatchByKey on its links.
        /// </summary>
        private static LinkPattern FromSchemaPattern(int b) =>
            ((Telbevex.Base.Objects.LinkNodePattern)b) switch
            {
                Telbevex.Base.Objects.LinkNodePattern.MatchByKey => LinkPattern.MatchByKey,
                Telbevex.Base.Objects.LinkNodePattern.ChainByOrder => LinkPattern.ChainByOrder,
                Telbevex.Base.Objects.LinkNodePattern.SetToSet => LinkPattern.SetToSet,
                Telbevex.Base.Objects.LinkNodePattern.Gate => LinkPattern.Gate,
                Telbevex.Base.Objects.LinkNodePattern.ProgressThreshold => LinkPattern.ProgressThreshold,
                Telbevex.Base.Objects.LinkNodePattern.Spatial => LinkPattern.Spatial,
                _ => LinkPattern.MatchByKey,
            };

        /// <summary>
        /// Stored edge type values run from 1 to 4; an unmapped kind is stored as 1, and on load an
        /// unknown value reads back as FS.
        /// </summary>
        private static int EdgeKindToSchema(EdgeKind e) => e switch
        {
            EdgeKind.FS => 1,
            EdgeKind.SS => 2,
            EdgeKind.FF => 3,
            EdgeKind.SF => 4,
            _ => 1,
        };

        /// <summary>
        /// Example round trips: SF becomes 4 and reads back as SF, while a stored 7 reads back as
        /// FS.
        /// </summary>
        private static EdgeKind FromSchemaEdgeType(int rtB) => rtB switch
        {
            1 => EdgeKind.FS,
            2 => EdgeKind.SS,
            3 => EdgeKind.FF,
            4 => EdgeKind.SF,
            _ => EdgeKind.FS,
        };

        // ---- Att-read helpers ----------------------------------------------

        /// <summary>Looks up a DataRec inside an Obj's SystemAtts list by attribute id.
        /// Returns null when the Obj, list, or att id is missing.</summary>
        private static Telbevex.Base.Objects.DataRec FindRec(Telbevex.Base.Objects.Obj? o, int attId)
        {
            // A null object or a null attribute list yields null.
            if (o is null || o.SystemAtts is null) return null;
            // The first attribute with a matching id wins. A null DataRec on that attribute also
            // yields null.
            return o.SystemAtts.FirstOrDefault(a => a.id == attId)?.DataRec;
        }

        /// <summary>
        /// A missing record returns defaultValue, which is false in every call shown here.
        /// </summary>
        private static bool BoolAtt(Telbevex.Base.Objects.Obj o, int attId, bool defaultValue = false)
        {
            var rec = FindRec(o, attId);
            return rec is not null ? rec.vBoolean() : defaultValue;
        }

        /// <summary>
        /// A missing record reads as 0.0, so a node never given coordinates loads at the origin.
        /// </summary>
        private static double DoubleAtt(Telbevex.Base.Objects.Obj o, int attId)
        {
            var rec = FindRec(o, attId);
            return rec?.vDouble() ?? 0.0;
        }
    }
}
