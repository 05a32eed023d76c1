/*
 * Builds top-tier picklist entries in two server round-trips. The first call fetches
 * linked-picklist rows and turns each parent attribute into a legacy object with its system
 * attributes, flagging whether it has children. The second call batch-requests the
 * Attribute_WorldObject relations for all kept parents and attaches the first matching one to each
 * entry as rel0. Rows whose parent fails to convert are skipped, and when no entries remain the
 * second call is not made.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Attributes;

/// <summary>
/// Carries no fields, because the query depends only on the user, project and team held by the
/// pipeline.
/// </summary>
public sealed record GetLinkedPicklistAttributesInput();

public sealed class GetLinkedPicklistAttributesTool : IAETool<GetLinkedPicklistAttributesInput, List<Tier1>>
{
    public string ToolId => "ae.attributes.get-linked-picklist-attributes";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines { get; } = [typeof(AeApiPipeline)];

    public string BusyLabel(GetLinkedPicklistAttributesInput _) => "Loading picklist attributes...";

    public async Task<AEToolResult<List<Tier1>>> ExecuteAsync(
        GetLinkedPicklistAttributesInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe!;
        var raw = await (await pipe.ApiAsync()).Attribute_LinkedPicklist_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Attribute/LinkedPicklist");

        var result = new List<Tier1>();
        // A null response, payload or Rows gives an empty list, which also skips the relation
        // batch.
        var rows = raw?.Item2?.Rows;
        if (rows is null)
            return AEToolResult<List<Tier1>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        foreach (var row in rows)
        {
            Obj? parentObj = ApiShim.ToLegacyObjFromSimple(row.ParentAttribute);
            // Skipped parents never reach the result, so their ids are not included in the
            // relation request.
            if (parentObj is null) continue;
            // System attributes are filled in on the converted object only after the null check,
            // because this step mutates parentObj.
            ApiShim.PopulateSystemAttsFromSimple(parentObj, row.ParentSystemAtts);
            // hasChildren is true when ChildIds has at least one entry and false for null or
            // empty, and the child ids themselves are dropped.
            result.Add(new Tier1
            {
                o1          = parentObj,
                hasChildren = row.ChildIds is { Count: > 0 }
            });
        }

        // rel0 is each attribute's link to its world object (idE = rtB), which the requery reads;
        // the links of all attributes come in one batch.
        if (result.Count > 0)
        {
            // ParentIds are sent in result order, one per entry, with no de-duplication.
            var links = await (await pipe.ApiAsync()).Rel_ChildrenByParentBatch_POSTAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                new Telbevex_L3_Operations_RelGetChildrenByParentInput
                {
                    ParentIds = result.Select(t => t.o1.id).ToList(),
                    RelTypeId = (int)Telbevex.Base.Rel.RelTypes.Attribute_WorldObject,
                });
            // If this check throws, the entries built from the first call are not returned either.
            ApiShim.ThrowIfFaulted(links?.Item1, "Primitives/Rel/ChildrenByParentBatch");
            var rels = ApiShim.ToLegacyRels(links?.Item2);
            // Each entry takes the first relation whose idP equals its id, or null when none
            // matches; the lookup is linear, so with 10 entries and 10 relations it makes up to
            // 100 comparisons.
            foreach (var t in result)
                t.rel0 = rels.FirstOrDefault(r => r.idP == t.o1.id);
        }
        return AEToolResult<List<Tier1>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
