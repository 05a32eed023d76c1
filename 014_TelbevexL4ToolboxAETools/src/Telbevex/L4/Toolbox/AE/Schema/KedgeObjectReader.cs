using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Kedge;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;

// The single, typed entry into the AE for the Kedge inspector: loads one thing's normalized object,
// its resolved att tree, and its edges, straight from the Base.Kedge contracts. Raw SQL stays inside
// the (obj/rel/att/schema) tools; this class only dispatches them and hands the Kedge contracts up to
// Telbevex.Studio.Databunch.Services, which composes the UI view models from those same contracts. No DTO
// or json-bag intermediary — the Telbevex.Base.Kedge.* contracts are the cross-component currency.
namespace Telbevex.L4.Toolbox.AE.Schema;

public sealed class KedgeObjectReader
{
    /// DB-object attribute entities live on tenancy R (see The Toolbox ToolDbTarget).
    private const ToolDbTarget Target = ToolDbTarget.Kedge;

    private readonly ToolDispatcher _tools;
    private readonly KedgeSchema _schema;
    private const int EndpointBatchSize = 500;

    public KedgeObjectReader(ToolDispatcher dispatcher, KedgeSchema schema)
    {
        _tools = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        // A null schema falls back to the empty schema, so lookups still run and find nothing.
        _schema = schema ?? KedgeSchema.Empty;
    }

    public async Task<(string TypeLabel, string Name, string IconKind, IReadOnlyList<KedgeAttDisplay> Atts)>
        LoadDetailAsync(int objId, CancellationToken ct = default)
    {
        var obj = await GetObjAsync(objId, ct);

        var typeLabel = KedgeProjection.TypeLabel(obj, _schema);
        // A missing object or an empty D falls back to "#<id>", e.g. "#42", so the inspector
        // always has a name.
        var name = string.IsNullOrEmpty(obj?.D) ? $"#{objId}" : obj!.D!;
        var iconKind = KedgeProjection.IconKindName(obj, _schema);

        IReadOnlyList<KedgeAttDisplay> atts = System.Array.Empty<KedgeAttDisplay>();
        // Raw attribute values are fetched only for thing anchors; other objects, and a missing
        // object, return an empty list.
        if (obj is not null && KedgeAnchors.IsThing((int)obj.A))
        {
            var rawValues = await GetRawAsync(objId, ct);
            var def = KedgeSchemaLookups.FindThing(_schema, (int)obj.A, obj.B, obj.C);
            atts = KedgeProjection.ProjectAtts(rawValues, def);
        }

        return (typeLabel, name, iconKind, atts);
    }

    /// Page-1 heavy enrichment for one thing, in a single reader pass (server-owned so the Studio
    /// shell holds no tool-call logic): child counts, attachments, routed workspaces (with stage
    /// names), object traits, folder trail and ingredient/recipe names. Read-only.
    public async Task<KedgeThingContext> LoadContextAsync(int objId, CancellationToken ct = default)
    {
        // Non-positive ids skip the tool call entirely.
        if (objId <= 0)
            return KedgeThingContext.Empty;
        var r = await _tools.Execute(
            new ThingContextTool(), new ThingContextInput(objId, _schema, Target),
            ct: ct);
        // Unlike the detail and edge loads, a failed context load degrades to the empty context
        // instead of throwing.
        return r.Success ? r.Value ?? KedgeThingContext.Empty : KedgeThingContext.Empty;
    }

    public async Task<IReadOnlyList<KedgeEdge>> LoadEdgesAsync(int objId, CancellationToken ct = default)
    {
        // Tree-edge decoding: an object in a rel tree has one edge whose role says whether it is the
        // CHILD (incomingType, its parent) or the PARENT (outgoingType, its child). id_att anchors on a
        // relevant-list youtube/file/list rel do not define a tree; exclude those before treating them as
        // parent/child edges. Neither role → a non-hierarchical link (kept, role-agnostic: the put verb
        // comes from the peer DbObjType).
        var outbound = await ChildrenAsync(objId, ct); // rel.id_p = objId → this object is the child
        // Both directions are read before any endpoint lookup, so a failure in either throws
        // before the batch load starts.
        var inbound  = await ParentsAsync(objId, ct);  // rel.id_c = objId → this object is the parent
        // An object can be both parent and child of the same peer; ids are deduplicated and
        // non-positive ids dropped so each endpoint is fetched once.
        var endpointIds = outbound.Select(r => r.idC)
            .Concat(inbound.Select(r => r.idP))
            .Where(id => id > 0)
            .Distinct()
            .ToList();

        // Endpoints missing from this map are still projected as edges, just without a resolved
        // peer object.
        var endpointByIds = await TryGetEndpointObjsAsync(endpointIds, ct);

        return KedgeProjection.ProjectEdges(outbound, inbound, endpointByIds, _schema);
    }

    // ---- primitives -------------------------------------------------------------------------

    private async Task<Obj?> GetObjAsync(int id, CancellationToken ct)
    {
        // Ids at or below zero are never looked up and read as "no object"; a failed lookup for a
        // positive id throws.
        if (id <= 0)
            return null;
        var r = await _tools.Execute(
            new GetObjTool(), new GetObjInput(id, Target),
            ct: ct);
        if (!r.Success)
            throw Fail($"get obj #{id}", r.UserMessage);
        return r.Value;
    }

    /// Best-effort endpoint batch load. Failures while fetching one batch must not fail the object's
    /// whole relational inspector; missing rows simply leave that edge without a selected component.
    private async Task<Dictionary<int, Obj>> TryGetEndpointObjsAsync(
        IReadOnlyList<int> ids, CancellationToken ct)
    {
        var found = new Dictionary<int, Obj>(ids.Count);
        // Ids go out in chunks of 500, e.g. 1,200 ids make three calls of 500, 500 and 200.
        for (var start = 0; start < ids.Count; start += EndpointBatchSize)
        {
            var batch = ids.Skip(start).Take(EndpointBatchSize).ToList();
            var r = await _tools.Execute(
                new BatchObjTool(), new BatchObjInput(batch, Target),
                ct: ct);
            // A failed or empty batch is skipped rather than thrown, so only that batch's
            // endpoints go unresolved.
            if (!r.Success || r.Value is null)
                continue;
            foreach (var obj in r.Value)
                found[obj.id] = obj;
        }

        return found;
    }

    private async Task<List<RawAttValue>> GetRawAsync(int id, CancellationToken ct)
    {
        var r = await _tools.Execute(
            new GetObjRawValuesTool(), new GetObjRawValuesInput(id, Target),
            ct: ct);
        if (!r.Success)
            throw Fail($"raw atts of #{id}", r.UserMessage);
        // A successful call with no value is treated as an object with no raw attributes.
        return r.Value ?? new List<RawAttValue>();
    }

    /// The rel.id_att anchors on a rel: config plus native links to YouTube videos and static file
    /// entries. These anchors carry no tree meaning: id_att is a rel attribute id, not a child/parent
    /// selection.
    private IReadOnlyList<int> EdgeRelTypeIds => KedgeSchemaLookups.EdgeRelTypeIds(_schema);

    private async Task<List<Rel>> ChildrenAsync(int id, CancellationToken ct)
    {
        var r = await _tools.Execute(
            new ChildrenByParentTool(),
            new ChildrenByParentInput(new[] { id }, 1, Target, EdgeRelTypeIds),
            ct: ct);
        if (!r.Success)
            throw Fail($"children of #{id}", r.UserMessage);
        return r.Value ?? new List<Rel>();
    }

    private async Task<List<Rel>> ParentsAsync(int id, CancellationToken ct)
    {
        var r = await _tools.Execute(
            new ParentsByChildTool(),
            new ParentsByChildInput(new[] { id }, 1, Target, EdgeRelTypeIds),
            ct: ct);
        if (!r.Success)
            throw Fail($"parents of #{id}", r.UserMessage);
        return r.Value ?? new List<Rel>();
    }

    /// <summary>
    /// A null tool message becomes "(no diagnostics)" so the exception text always names the failed
    /// step.
    /// </summary>
    private static InvalidOperationException Fail(string what, string? msg) =>
        new($"Kedge {what} failed: {msg ?? "(no diagnostics)"}");
}
