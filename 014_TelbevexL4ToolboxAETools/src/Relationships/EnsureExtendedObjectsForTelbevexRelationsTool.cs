/*
 * Fetches extended objects for a batch of parent, child and relation key triples through the
 * AE/Rel/ExtendedForTelbevex endpoint and returns them as RelParentUserExtended objects.
 * ExecuteAsync turns the input into wire keys with ExtendedObjectsWire.Keys and posts them with
 * the pipeline's current user, project and team ids. It checks the response for a fault, then
 * converts the rows with ExtendedObjectsWire.Objects.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

/// <summary>
/// AE/Rel/ExtendedForTelbevex caller — batch fetch extended objects for a set of (parent,child,rel) relation keys.
/// </summary>
public sealed class EnsureExtendedObjectsForTelbevexRelationsTool
    : IAETool<ExtendedObjectsForTelbevexRelationsInput, List<RelParentUserExtended>>
{
    public string ToolId => "ae.rel.ensure-extended-objects-for-telbevex-relations";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(ExtendedObjectsForTelbevexRelationsInput a) => "Preparing member details...";

    public async Task<AEToolResult<List<RelParentUserExtended>>> ExecuteAsync(ExtendedObjectsForTelbevexRelationsInput input, ToolContext ctx, CancellationToken ct)
    {
        // A null or empty key list returns an empty result without building a client or making a
        // call.
        if (input.Keys == null || input.Keys.Count == 0)
            return AEToolResult<List<RelParentUserExtended>>.Ok(new List<RelParentUserExtended>(), new TrafficRouterCallInfo(ToolId));

        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();
        var body = ExtendedObjectsWire.Keys(input);
        var raw = await client.Rel_ExtendedForTelbevex_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            DbTarget.V6,
            body);
        // The fault check runs before conversion, so a faulted response never reaches
        // ExtendedObjectsWire.Objects.
        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Rel/ExtendedForTelbevex");
        return AEToolResult<List<RelParentUserExtended>>.Ok(ExtendedObjectsWire.Objects(raw?.Item2), new TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>Wire conversion for <see cref="EnsureExtendedObjectsForTelbevexRelationsTool"/>.</summary>

internal static class ExtendedObjectsWire {
    /// <summary>
    /// Item1 becomes the parent id, Item2 the child id and Item3 the relation id, with input order
    /// kept; callers must pass non-null Keys, which ExecuteAsync checks first.
    /// </summary>
    public static List<Telbevex_L3_Operations_AE_RelExtendedForTelbevexKey> Keys(ExtendedObjectsForTelbevexRelationsInput input)
        => input.Keys.Select(t => new Telbevex_L3_Operations_AE_RelExtendedForTelbevexKey
            { TelbevexIdP = t.Item1, TelbevexIdC = t.Item2, TelbevexRelId = t.Item3 }).ToList();
    public static List<RelParentUserExtended> Objects(Telbevex_L3_Operations_AE_RelExtendedForTelbevexOutput output) {
        var list = new List<RelParentUserExtended>();
        // A missing output or missing Rows yields an empty list rather than null.
        if (output?.Rows == null) return list;
        foreach (var r in output.Rows)
            if (ApiShim.ToLegacyObjFromSimple(r.Extended) is RelParentUserExtended o) {
                // System attributes are copied onto the converted object before it is added.
                ApiShim.PopulateSystemAttsFromSimple(o, r.SystemAtts);
                list.Add(o);
            }
        return list;
    }
}
