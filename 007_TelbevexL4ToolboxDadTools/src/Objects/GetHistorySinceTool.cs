using Telbevex.Base;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

/// <summary>Input for <see cref="GetHistorySinceTool"/>.</summary>
/// <param name="XObjId">Database id of the X_Obj the engine managed.</param>
/// <param name="SinceTicks">Replay cutoff in <see cref="DateTime.Ticks"/>.</param>
public sealed record GetHistorySinceInput(int XObjId, long SinceTicks);

/// <summary>Read — replays the X_Obj's activity history since a given cutoff.</summary>
/// <remarks>
/// <para>Wraps <c>ObjsApi.Obj_HistorySince_GET</c> and projects the returned <c>HistoryEntry</c> collection
/// onto <c>(Date, short Description)</c> tuples, which are turned into rows against
/// <see cref="GetHistorySinceInput.SinceTicks"/> client-side.</para>
/// </remarks>
public sealed class GetHistorySinceTool
    : IAETool<GetHistorySinceInput, List<Tuple<string, string>>>
{
    /// <summary>The logical tool id.</summary>
    public string ToolId => "dad.obj.history-since";
    /// <summary>Read-kind tool.</summary>
    public ToolKind Kind => ToolKind.Read;
    /// <summary>True — fetching history is read-only and side-effect free.</summary>
    public bool IsIdempotent => true;
    /// <summary>Requires the DAD pipeline.</summary>
    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };
    /// <summary>Tags applied to this tool.</summary>
    public string[] Tags => new[] { "dad", "obj" };

    /// <inheritdoc />
    public string BusyLabel(GetHistorySinceInput _) => "Loading...";

    /// <inheritdoc />
    public async Task<AEToolResult<List<Tuple<string, string>>>> ExecuteAsync(
        GetHistorySinceInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The pipeline's user, project and team ids scope every call below, so the service must be
        // registered before the tool runs; RequiresPipelines declares it.
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_GetHistorySinceOutput? history =
            await (await pipe.ApiAsync()).Obj_HistorySince_GETAsync(
                pipe.currentUser.id,
                pipe.proj_id,
                pipe.teamTelbevex_id,
                input.XObjId,
                input.SinceTicks);
        // Checked before reading Item2 so a faulted call surfaces as an exception rather than an
        // empty history; a null envelope passes a null call info through.
        ApiShim.ThrowIfFaulted(history?.Item1, "DAD/Obj/HistorySince");

        // Any null along the chain leaves entries null instead of throwing, and HistoryRows
        // receives that null as is. The offset is dropped: When.DateTime keeps the wall-clock
        // value with Unspecified kind.
        IEnumerable<(DateTime date, string shortDescription)>? entries = history?.Item2?.Entries?
            .Select(e => (e.When.DateTime, e.Description));
        // The cutoff is applied here, client-side, even though it was also sent to the server, so
        // rows depend on HistoryRows filtering against the same ticks value.
        return AEToolResult<List<Tuple<string, string>>>.Ok(
            ActivityAlertRules.HistoryRows(entries, input.SinceTicks),
            new TrafficRouterCallInfo(ToolId));
    }
}
