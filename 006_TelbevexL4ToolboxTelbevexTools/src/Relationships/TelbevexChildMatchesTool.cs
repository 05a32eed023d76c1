/*
 * Fetches the child rels of several parents in one bulk POST and returns them as legacy Rel
 * objects. A null or empty parent list returns an empty result at once. Otherwise the pipeline
 * service supplies the API client and the user, project and team ids. The response fault is
 * checked before the returned rows are converted.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;

/// <summary>
/// Telbevex-typed child-matches query.
///
/// <para>Takes a relTypeId and a list of parent ids and calls the bulk
/// <c>Rel_ChildMatches_POST</c> endpoint. The returned rows are converted into
/// legacy rels; an empty or missing id list returns an empty list without a call.</para>
/// </summary>
public sealed class TelbevexChildMatchesTool
    : IAETool<TelbevexChildMatchesInput, List<global::Telbevex.Base.Rel.Rel>>
{
    public string ToolId => "telbevex.rel.child-matches";
    public ToolKind Kind => ToolKind.Read;
    /// <summary>
    /// It is marked idempotent because it is a read query, so repeating the same input sends the
    /// same request.
    /// </summary>
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "rel", "composite" };
    public string? BusyLabel(TelbevexChildMatchesInput a) => "Loading...";

    public async Task<AEToolResult<List<global::Telbevex.Base.Rel.Rel>>> ExecuteAsync(
        TelbevexChildMatchesInput input, ToolContext ctx, CancellationToken ct)
    {
        // A null or empty ParentIds skips the service lookup and the network call, but the result
        // still carries call info tagged with ToolId.
        if (input.ParentIds == null || input.ParentIds.Count == 0)
            return AEToolResult<List<global::Telbevex.Base.Rel.Rel>>.Ok(new List<global::Telbevex.Base.Rel.Rel>(),
                new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync().ConfigureAwait(false);
        var dto = await api.Rel_ChildMatches_POSTAsync(
                untrusted_user_id: pipeline.currentUser.id,
                proj_id: pipeline.proj_id,
                teamTelbevex_id: pipeline.teamTelbevex_id,
                target: global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange,
                body: new global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Telbevex_TelbevexRelGetChildMatchesInput
                {
                    // ToList copies the read-only input into a new list for the request body.
                    RelTypeId = input.RtA,
                    ParentIds = input.ParentIds.ToList(),
                })
            .ConfigureAwait(false);
        // Faults are checked before any rows are read, and they are labelled with the route name.
        ApiShim.ThrowIfFaulted(dto?.Item1, "Telbevex/Rel/ChildMatches");
        return AEToolResult<List<global::Telbevex.Base.Rel.Rel>>.Ok(ApiShim.ToLegacyRelsFromTelbevexRows(dto?.Item2?.Rels),
            new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
