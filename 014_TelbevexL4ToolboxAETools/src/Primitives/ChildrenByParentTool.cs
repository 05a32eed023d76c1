/*
 * Loads relation rows for a batch of parent ids as a read-only, idempotent tool. A null or empty
 * parent list returns an empty success without touching any pipeline. Otherwise PrimitivePipe
 * picks a pipeline and database target, the pipeline supplies an API client, and one batch POST
 * carries the pipeline's user, project and team ids. The response's first item goes to
 * ApiShim.ThrowIfFaulted, and its second item is converted into Rel objects.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record ChildrenByParentInput(
    IReadOnlyList<int> ParentIds,
    int                RelTypeId,
    ToolDbTarget       Target = ToolDbTarget.AE,
    IReadOnlyList<int>? RelTypeIds = null);

public sealed class ChildrenByParentTool : IAETool<ChildrenByParentInput, List<Rel>>
{
    public string   ToolId       => "ae.rel.children-by-parent";
    public ToolKind Kind         => ToolKind.Read;
    public bool     IsIdempotent => true;
    public string[] Tags         => ["ae", "primitive", "rel"];
    public string   BusyLabel(ChildrenByParentInput a) => "Loading...";

    public async Task<AEToolResult<List<Rel>>> ExecuteAsync(
        ChildrenByParentInput input, ToolContext ctx, CancellationToken ct)
    {
        // This guard runs before PrimitivePipe.Resolve, so even a target that Resolve would reject
        // yields Ok with an empty list here.
        if (input.ParentIds == null || input.ParentIds.Count == 0)
            return AEToolResult<List<Rel>>.Ok([], new TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var c = await pipe.ApiAsync();

        var result = await c.Rel_ChildrenByParentBatch_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target,
            new Telbevex_L3_Operations_RelGetChildrenByParentInput
            {
                ParentIds  = input.ParentIds.ToList(),
                RelTypeId  = input.RelTypeId,
                RelTypeIds = input.RelTypeIds?.ToList(),
            });

        // The response may be null, so its items are read with ?. and the null-conditional values
        // go to the shim as they are.
        ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Rel/ChildrenByParentBatch");

        return AEToolResult<List<Rel>>.Ok(
            ApiShim.ToLegacyRels(result?.Item2),
            new TrafficRouterCallInfo(ToolId));
    }
}
