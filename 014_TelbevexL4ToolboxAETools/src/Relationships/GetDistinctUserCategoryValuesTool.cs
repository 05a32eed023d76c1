/*
 * Loads the distinct user category strings for one parent id under a given relation type through
 * the AE/Rel/DistinctUserCategories endpoint. The call also sends the pipeline's current user,
 * project and team ids. A faulted response throws, and a missing payload becomes an empty list.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

public sealed record GetDistinctUserCategoryValuesInput(RelTypes RtA, int ParentId);

/// <summary>
/// AE/Rel/DistinctUserCategories caller.
/// </summary>
public sealed class GetDistinctUserCategoryValuesTool
    : IAETool<GetDistinctUserCategoryValuesInput, List<string>>
{
    public string ToolId => "ae.rel.get-distinct-user-category-values";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(GetDistinctUserCategoryValuesInput a) => "Loading category values...";

    public async Task<AEToolResult<List<string>>> ExecuteAsync(GetDistinctUserCategoryValuesInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();
        var raw = await client.Rel_DistinctUserCategories_GETAsync(
            input.ParentId, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            (int)input.RtA,
            DbTarget.V6);
        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Rel/DistinctUserCategories");
        // Copies the payload into a new list, and returns an empty list when the response or its
        // payload is null.
        return AEToolResult<List<string>>.Ok(raw?.Item2?.ToList() ?? new List<string>(), new TrafficRouterCallInfo(ToolId));
    }
}
