using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;

/// <summary>
/// Telbevex-typed rel creation.
///
/// <para>Sends DbTarget=Main plus RelTypeId/RtB/RtC/Seq to the create endpoint and
/// converts the result back into a legacy <see cref="global::Telbevex.Base.Rel.Rel"/>
/// so existing callers keep their type contract.</para>
///
/// <para>Returns null when the server reports an id of 0.</para>
/// </summary>
public sealed class TelbevexCreateRelTool
    : IAETool<TelbevexCreateRelInput, global::Telbevex.Base.Rel.Rel>
{
    public string ToolId => "telbevex.rel.create";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Each call sends a new create request, so a retry can produce a second relation.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "rel", "composite" };
    public string? BusyLabel(TelbevexCreateRelInput a) => "Saving...";

    public async Task<AEToolResult<global::Telbevex.Base.Rel.Rel>> ExecuteAsync(
        TelbevexCreateRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync().ConfigureAwait(false);
        var dto = await api.TelbevexRel_Create_POSTAsync(
                untrusted_user_id: pipeline.currentUser.id,
                proj_id: pipeline.proj_id,
                teamTelbevex_id: pipeline.teamTelbevex_id,
                target: global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange,
                body: new global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Telbevex_TelbevexRelCreateInput
                {
                    // The current user id is sent both as the userId argument and inside the body
                    // as UserTelbevexId.
                    UserTelbevexId = pipeline.currentUser.id,
                    ParentId = input.IdP,
                    ChildId = input.IdC,
                    RelTypeId = input.RtA,
                    RtB = input.RtB,
                    RtC = input.RtC,
                    Seq = input.Seq,
                })
            .ConfigureAwait(false);
        // A reported fault throws here, so a null result below only means no id was issued.
        ApiShim.ThrowIfFaulted(dto?.Item1, "Telbevex/Rel/Create");
        // A null response, a missing result and an explicit 0 all count as no id.
        var newId = dto?.Item2?.Id ?? 0;
        if (newId == 0)
            return AEToolResult<global::Telbevex.Base.Rel.Rel>.Ok(null, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
        // RtA is cast directly to RelTypes, so it must be a value that RelFromType accepts.
        var rel = global::Telbevex.Base.Rel.Rel.RelFromType((global::Telbevex.Base.Rel.RelTypes)input.RtA);
        // The returned rel is built from the input values and the new id, not read back from the
        // server.
        rel.id = newId;
        rel.idP = input.IdP;
        rel.idC = input.IdC;
        rel.rtB = input.RtB;
        rel.rtC = input.RtC;
        rel.Seq = input.Seq;
        return AEToolResult<global::Telbevex.Base.Rel.Rel>.Ok(rel, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
