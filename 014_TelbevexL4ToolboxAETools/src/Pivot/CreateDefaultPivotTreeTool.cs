using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// Input for <see cref="CreateDefaultPivotTreeTool"/>.
/// </summary>
/// <param name="ParentId">
/// Parent activity's instId under which the default pivot tree will be created.
/// </param>
/// <param name="D">
/// Optional pivot instance description. Null is sent as an empty string.
/// </param>
/// <param name="LayerIds">
/// Layer ids to initialize the default tree with. Null is sent as an empty list.
/// </param>
public sealed record CreateDefaultPivotTreeInput(
    int ParentId,
    string? D,
    System.Collections.Generic.List<int>? LayerIds);

/// <summary>
/// Creates the default pivot tree under a parent activity via <c>Pivot/CreateDefault</c>.
/// Tool result is true on success; the shim throws when the call reports a fault.
/// </summary>
public sealed class CreateDefaultPivotTreeTool : IAETool<CreateDefaultPivotTreeInput, bool>
{
    public string ToolId => "ae.pivot.create-default-tree";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// The tool is not idempotent, so a retry after a lost response can create a second pivot tree
    /// under the same parent.
    /// </summary>
    public bool IsIdempotent => false; // creates a new pivot instance
    public System.Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(CreateDefaultPivotTreeInput _) => "Creating default pivot tree...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        CreateDefaultPivotTreeInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The pipeline service must be registered, since RequiresPipelines declares it as the only
        // dependency this tool uses.
        var api = ctx.Services.Get<AeApiPipeline>();
        var p = api.Pipe;
        var client = await p.ApiAsync();
        // User, project and team always come from the session pipeline, never from the input, so
        // callers can only target their own context.
        var r = await client.Pivot_CreateDefault_POSTAsync(
            untrusted_user_id: p.currentUser.id,
            proj_id: p.proj_id,
            teamTelbevex_id: p.teamTelbevex_id,
            parentId: input.ParentId,
            d: input.D ?? string.Empty,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            actvlTransTypes: input.LayerIds ?? new System.Collections.Generic.List<int>());

        // The fault is checked before success is reported; a null response passes a null fault to
        // the shim, and the tool result is then still true.
        ApiShim.ThrowIfFaulted(r?.Item1, "AE/Pivot/CreateDefault");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
