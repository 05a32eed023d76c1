/*
 * Reads the user-driven events on one pivot tree's timeline from the AE API, scoped by the current
 * user, project and team held in the shared AE pipeline. Each returned record is converted to a
 * legacy UserDrivenEvent, and the metadata that arrives beside its payload is copied onto that
 * object before it is added to the result.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session; 
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

public sealed class GetPivotTreeUserEventsTool : IAETool<GetPivotTreeUserEventsInput, List<UserDrivenEvent>>
{
    public string ToolId => "ae.pivot.get-user-events";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(GetPivotTreeUserEventsInput _) => "Loading events...";

    public async Task<AEToolResult<List<UserDrivenEvent>>> ExecuteAsync(
        GetPivotTreeUserEventsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var call = await api.Ude_PivotTreeTimeline_GETAsync(
            input.PivotTreeId, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(call?.Item1, "AE/Ude/PivotTreeTimeline");
        var out_ = new List<UserDrivenEvent>();
        // A response with no event list is not an error: the tool returns Ok with an empty list.
        if (call?.Item2?.Events is null) return AEToolResult<List<UserDrivenEvent>>.Ok(out_, new TrafficRouterCallInfo(ToolId));
        foreach (var ev in call.Item2.Events)
        {
            // Records whose payload does not convert to a UserDrivenEvent are dropped, so the
            // result can hold fewer items than the response.
            if (ApiShim.ToLegacyObjFromGeneric(ev.Ude) is not UserDrivenEvent ude) continue;
            ude.UserTelbevex_id = ev.UserTelbevexId;
            ude.User = ev.Username;
            ude.UserComment = ev.Comment;
            ude.SystemComment = ev.SystemComment;
            // Null receipt ids and activity counts become 0 rather than leaving the legacy fields
            // unset.
            ude.Receipt_id = ev.ReceiptId ?? 0;
            ude.ActivityCount = ev.ActivityCount ?? 0;
            ude.Team = ev.TeamAeName;
            // Prefers the raw tick count; if ChangeTicks is null it falls back to
            // ChangeDateTime.Ticks, and with both null the value is 0.
            ude.DateLastModifiedTicks = ev.ChangeTicks ?? ev.ChangeDateTime?.Ticks ?? 0L;
            out_.Add(ude);
        }
        return AEToolResult<List<UserDrivenEvent>>.Ok(out_, new TrafficRouterCallInfo(ToolId));
    }
}
