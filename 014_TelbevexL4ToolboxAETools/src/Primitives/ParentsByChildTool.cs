/*
 * Looks up parent rels for a batch of child ids in one POST, filtered by a single rel type id and
 * an optional list of rel type ids. The results are returned as legacy rels. A null or empty id
 * list returns an empty list at once, before the context is resolved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Rel = Telbevex.Base.Rel;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Migracja <c>ae.rel.parents-by-child</c> — batch lookup, dla listy childIds zwraca rele
/// (rodzic, child, rel_type). Read-safe. Pusta lista childIds daje pustą listę bez wywołania API.
/// </summary>
public sealed class ParentsByChildTool : IAETool<ParentsByChildInput, List<Rel.Rel>>
{
    public string ToolId => "ae.rel.parents-by-child";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "rel" };

    public string? BusyLabel(ParentsByChildInput input) => "Loading...";

    public async Task<AEToolResult<List<Rel.Rel>>> ExecuteAsync(
        ParentsByChildInput input, ToolContext ctx, CancellationToken ct)
    {
        // Checking here also skips resolving the AE handle, so an empty batch costs no round trip.
        if (input.ChildIds is null || input.ChildIds.Count == 0)
        {
            return AEToolResult<List<Rel.Rel>>.Ok(
                new List<Rel.Rel>(), new Base.TrafficRouterCallInfo(ToolId));
        }

        var (ae, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await ae.ApiAsync().ConfigureAwait(false);
        // The read-only inputs are copied into lists for the generated request type, and
        // RelTypeIds stays null when the caller gave none.
        var r = await api.Rel_ParentsByChildBatch_POSTAsync(
            ae.currentUser.id, ae.proj_id, ae.teamTelbevex_id, target,
            new Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_RelGetParentsByChildInput
            {
                ChildIds = input.ChildIds.ToList(),
                RelTypeId = input.RelTypeId,
                RelTypeIds = input.RelTypeIds?.ToList(),
            }).ConfigureAwait(false);
        // The fault check comes before conversion, so a failed call raises instead of being
        // converted.
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Rel/ParentsByChildBatch");

        return AEToolResult<List<Rel.Rel>>.Ok(
            ApiShim.ToLegacyRels(r?.Item2), new Base.TrafficRouterCallInfo(ToolId));
    }
}
