/*
 * Fetches one capability tree node by project id and returns it as a ClientAssetProject.
 * ExecuteAsync gets the activity-exchange pipeline from the context's services and awaits its API
 * client. It then calls the cap endpoint for the current user, checks the reply's first item, and
 * converts the second.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Telbevex.Tools.Admin;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>Typed input for <c>Telbevex/Admin/GetCap</c>.</summary>
public sealed record AdminGetCapInput(int ProjId);

/// <summary>
/// Tool for retrieving a client or project asset definition (capability tree node).
/// </summary>
/// <remarks>
/// <para>
/// <b>IAETool category:</b> Query (read-only).
/// </para>
/// <para><b>Pipeline requirements:</b> <see cref="PipelineActivityExchange"/>.</para>
/// </remarks>
public sealed class AdminGetCapTool : IAETool<AdminGetCapInput, ClientAssetProject>
{
    public string ToolId => "telbevex.admin.get-cap";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// A new array is built on every read, so a caller's changes to it don't carry over to later
    /// reads.
    /// </summary>
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "cap", "read" };

    public string BusyLabel(AdminGetCapInput _) => "Loading...";

    public async Task<AEToolResult<ClientAssetProject?>> ExecuteAsync(
        AdminGetCapInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        _ = ct;
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        // With no signed-in user, currentUser is null and the id sent is 0.
        var dto = await api.Admin_Cap_GETAsync(
            untrusted_user_id: pipeline.currentUser?.id ?? 0,
            ProjId: input.ProjId);

        ApiShim.ThrowIfFaulted(dto?.Item1, "Telbevex/Admin/Cap");
        // Conversion runs only after the fault check on Item1. dto?.Item2 can be null here, and
        // the result type allows a null cap.
        var cap = AdminConvert.Cap(dto?.Item2);

        return AEToolResult<ClientAssetProject?>.Ok(cap, new TrafficRouterCallInfo(ToolId));
    }
}
