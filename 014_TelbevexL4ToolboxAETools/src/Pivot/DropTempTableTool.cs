using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// Input for <see cref="DropTempTableTool"/>.
/// </summary>
/// <param name="TempTableRef">
/// The opaque temp-table token from a previous call. The tool forwards it to the
/// <c>TempTable/Drop</c> endpoint.
/// </param>
/// <param name="CallerName">
/// Free-form name of the caller.
/// </param>
public sealed record DropTempTableInput(
    string TempTableRef,
    string CallerName);

/// <summary>
/// Drops a server-side temp table via <c>TempTable/Drop</c>. Idempotent.
/// </summary>
public sealed class DropTempTableTool : IAETool<DropTempTableInput, bool>
{
    public string ToolId => "ae.pivot.drop-temp-table";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Dropping the same reference twice is treated as harmless, which lets callers retry cleanup
    /// freely.
    /// </summary>
    public bool IsIdempotent => true;
    public System.Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(DropTempTableInput _) => "Cleaning up...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        DropTempTableInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var api = ctx.Services.Get<AeApiPipeline>();
        var p = api.Pipe;
        var client = await p.ApiAsync();
        // The response is discarded and no fault check is made, so the tool reports true whenever
        // the call returns without throwing.
        _ = await client.TempTable_Drop_DELETEAsync(
            tempTableRef: input.TempTableRef ?? string.Empty,
            untrusted_user_id: p.currentUser.id,
            proj_id: p.proj_id,
            teamTelbevex_id: p.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
