/*
 * Fetches the IDs of the activities in one work package, optionally narrowed by state, and returns
 * them as a new list. It takes the user, project and team IDs from the shared AE API pipeline, so
 * the input carries only the work package and the states.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Activity IDs (filtered by state) in a WorkPackage — calls <c>Wbs_WorkPackageActivityIds_GET</c>.
/// </summary>
public sealed class GetWbsWorkPackageActivityIdsTool
    : IAETool<GetWbsWorkPackageActivityIdsInput, List<int>>
{
    public string     ToolId         => "ae.wbs.get-work-package-activity-ids";
    public ToolKind   Kind           => ToolKind.Read;
    public bool       IsIdempotent   => true;
    public Type[]     RequiresPipelines => [typeof(AeApiPipeline)];
    public string[]   Tags           => ["composite"];

    public string BusyLabel(GetWbsWorkPackageActivityIdsInput _) => "Finding activities...";

    public async Task<AEToolResult<List<int>>> ExecuteAsync(
        GetWbsWorkPackageActivityIdsInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe   = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();

        // States are sent as one comma-joined string, so [3, 7] becomes "3,7". A null or empty
        // list sends null, which means no state filter applies.
        var states = input.States is { Count: > 0 }
            ? string.Join(",", input.States)
            : null;

        var tuple = await client.Wbs_WorkPackageActivityIds_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            WorkPackageId: input.WorkPackageId,
            StatesStr: states);
        // Faults are checked before the payload is touched.
        ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/Wbs/WorkPackageActivityIds");
        // A null payload yields an empty list; otherwise the IDs are copied into a fresh
        // List<int>, so the result is never null.
        return AEToolResult<List<int>>.Ok(
            tuple?.Item2 is { } ids ? new List<int>(ids) : [],
            new TrafficRouterCallInfo(ToolId));
    }
}
