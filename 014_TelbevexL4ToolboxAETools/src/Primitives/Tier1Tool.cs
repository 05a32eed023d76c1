/*
 * Runs a one-degree Rel traversal and returns its rows in the legacy Tier1 shape. ExecuteAsync
 * gets the session and database target from PrimitivePipe.Resolve, builds the request from the
 * input, and posts it to the server's Tier1 endpoint. It then converts each returned row with
 * ApiShim.ToLegacyTier1. A faulted response throws before any rows are read, and a missing
 * response or row list gives an empty list rather than null.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;

using LegacyTier1  = Telbevex.Base.CompositeObjects.Tier1;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Primitive tool: 1-degree Rel traversal.
///
/// Returns the legacy <see cref="Telbevex.Base.CompositeObjects.Tier1"/> shape.
/// </summary>
public sealed class Tier1Tool : IAETool<Tier1Input, List<Telbevex.Base.CompositeObjects.Tier1>>
{
    public string ToolId => "ae.rel.tier1";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[]? Tags => ["ae", "primitive", "rel"];

    public string? BusyLabel(Tier1Input input) => "Loading...";

    public async Task<AEToolResult<List<LegacyTier1>>> ExecuteAsync(
        Tier1Input input,
        ToolContext ctx,
        CancellationToken ct)
    {
        (var session, var dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await session.ApiAsync();

        // A null or empty RelTypeIds falls back to a one-item list holding SourceRtA; for example,
        // RelTypeIds = [] with SourceRtA = 7 sends [7].
        var relTypeIds = input.RelTypeIds is { Count: > 0 }
            ? input.RelTypeIds.ToList()
            : new List<int> { input.SourceRtA };

        // Source ids and SourceRtB of zero or less are sent as null, so they are left out of the
        // request. The result filters and exclusions are copied to lists, and each stays null when
        // it is null.
        var response = await api.Rel_Tier1_POSTAsync(
            session.currentUser.id,
            session.proj_id,
            session.teamTelbevex_id,
            dbTarget,
            new Telbevex_L3_Operations_RelTier1Input
            {
                SourceParentId     = input.SourceParentId > 0 ? input.SourceParentId : null,
                SourceChildId      = input.SourceChildId  > 0 ? input.SourceChildId  : null,
                SourceRelTypeB     = input.SourceRtB      > 0 ? input.SourceRtB      : null,
                RelTypeIds         = relTypeIds,
                ResultObjTypeIds   = input.ResultObjTypeIds?.ToList(),
                ResultObjBValues   = input.ResultObjBValues?.ToList(),
                ResultObjCValues   = input.ResultObjCValues?.ToList(),
                ExcludeObjIds      = input.ExcludeObjIds?.ToList(),
            });
        Telbevex.L4.Toolbox.Shims.ApiShim.ThrowIfFaulted(response?.Item1, "Primitives/Rel/Tier1");
        var rows = response?.Item2?.Rows;
        return AEToolResult<List<LegacyTier1>>.Ok(
            rows?.Select(Telbevex.L4.Toolbox.Shims.ApiShim.ToLegacyTier1).ToList() ?? [],
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
