/*
 * Sends a create-or-update request for the Rel between a parent and a child, then returns a Rel
 * object built on the client side. ExecuteAsync gets the ActivityExchange pipeline from the
 * context services and awaits its API client. It posts the input together with the pipeline's
 * current user, project and team ids, and checks the response for a fault. It then either returns
 * a null result or fills a Rel with the returned id and the input values.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;

/// <summary>
/// Input for <see cref="TelbevexUpsertRelTool"/>.
/// </summary>
public sealed record TelbevexUpsertRelInput(
    int IdP,
    int IdC,
    int RtA,
    int NewRtB,
    int NewRtC,
    int NewSeq);

/// <summary>
/// Create or update the Rel for (IdP, IdC). Returns the Rel built from the input and the id
/// returned by the server, or null when the server returns no id.
/// </summary>
/// <remarks>
/// Wraps TelbevexRelCreateOrUpdate.
/// </remarks>
public sealed class TelbevexUpsertRelTool : IAETool<TelbevexUpsertRelInput, Rel>
{
    public string ToolId => "telbevex.rel.create-or-update";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "rel", "composite" };

    public string BusyLabel(TelbevexUpsertRelInput i) => "Saving...";

    public async Task<AEToolResult<Rel>> ExecuteAsync(TelbevexUpsertRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var pl = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pl.ApiAsync();

        // The current user id is sent twice, as the untrusted_user_id argument and as
        // UserTelbevexId in the body.
        var resp = await api.Rel_CreateOrUpdate_POSTAsync(
            untrusted_user_id: pl.currentUser.id,
            proj_id: pl.proj_id,
            teamTelbevex_id: pl.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange,
            body: new Telbevex_L3_Operations_Telbevex_TelbevexRelCreateOrUpdateInput
            {
                UserTelbevexId = pl.currentUser.id,
                ParentId = input.IdP,
                ChildId = input.IdC,
                RelTypeId = input.RtA,
                NewRtB = input.NewRtB,
                NewRtC = input.NewRtC,
                NewSeq = input.NewSeq,
            });

        ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Rel/CreateOrUpdate");
        var id = resp?.Item2?.Id;
        // A null response, a missing payload and a zero id all land here. The result is still Ok
        // but holds null, so callers must null-check the value.
        if (id is null or 0)
        {
            return AEToolResult<Rel>.Ok(null!, new TrafficRouterCallInfo(ToolId));
        }

        // The Rel subtype comes from casting RtA to RelTypes. Only the id comes from the server,
        // and the other fields are copied from the input.
        var rel = Rel.RelFromType((RelTypes)input.RtA);
        rel.id = id.Value;
        rel.idP = input.IdP;
        rel.idC = input.IdC;
        rel.rtB = input.NewRtB;
        rel.rtC = input.NewRtC;
        rel.Seq = input.NewSeq;
        return AEToolResult<Rel>.Ok(rel, new TrafficRouterCallInfo(ToolId));
    }
}
