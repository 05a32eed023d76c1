/*
 * Adds an activity through the ActivityExchange write API and returns the id the server hands
 * back. ExecuteAsync takes the shared pipeline from the tool context and awaits its API client. It
 * then sends the session's user, project and team ids ahead of the caller's fields.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Writes;

/// <param name="XoId">Target activity id.</param>
/// <param name="Date">Activity date.</param>
/// <param name="Desc">Activity description.</param>
/// <param name="Username">User name.</param>
/// <param name="AeActivityId">Telbevex.Api.ActivityExchange activity id.</param>
/// <param name="AeMasterId">Telbevex.Api.ActivityExchange master id.</param>
/// <param name="AeProjectId">Telbevex.Api.ActivityExchange project id.</param>
public sealed record AddActivityInput(
    int XoId,
    long Date,
    string Desc,
    string Username,
    int AeActivityId,
    int AeMasterId,
    int AeProjectId);

/// <summary>
/// Add an activity.
/// Returns the new activity id.
/// </summary>
public sealed class AddActivityTool : IAETool<AddActivityInput, int>
{
    public string ToolId => "dad.write.add-activity";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    /// <summary>
    /// ExecuteAsync resolves DadApiPipeline from ctx.Services, so this pipeline must be registered
    /// before the tool runs.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "write"];

    public string? BusyLabel(AddActivityInput _) => "Saving...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        AddActivityInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        // A null Desc or Username is sent as an empty string, and every call passes DB_NONE as the
        // database target.
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_Int? result = await (await pipe.ApiAsync()).Write_AddActivity_GETAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                input.XoId, input.Date,
                input.Desc ?? string.Empty, input.Username ?? string.Empty,
                input.AeActivityId, input.AeMasterId, input.AeProjectId,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        // The call-info half of the tuple is checked before the id is read, and any fault is
        // tagged with this route name.
        ApiShim.ThrowIfFaulted(result?.Item1, "DAD/Write/AddActivity");
        // If the result is null and no exception was thrown, the tool reports success with id 0.
        return AEToolResult<int>.Ok(
            result?.Item2 ?? 0,
            new TrafficRouterCallInfo(ToolId));
    }
}
