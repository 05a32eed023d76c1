/*
 * Loads the admin root object for the current user from the activity exchange API and returns it
 * converted through AdminConvert.Root. ExecuteAsync gets the pipeline from the context's services,
 * awaits its API client, calls the root endpoint and checks the fault part of the response with
 * ApiShim.ThrowIfFaulted before reading the payload. The converted value is wrapped in a
 * successful result tagged with the tool id.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Carries no fields, because the root is looked up only from the pipeline's current user.
/// </summary>
public sealed record AdminLoadRootInput;

public sealed class AdminLoadRootTool
    : IAETool<AdminLoadRootInput, global::Telbevex.Base.Objects.Root>
{
    public string ToolId     => "telbevex.admin.load-root";
    public ToolKind Kind     => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags     => ["telbevex", "admin", "root", "read"];

    public string? BusyLabel(AdminLoadRootInput _) => "Loading...";

    public async Task<AEToolResult<global::Telbevex.Base.Objects.Root>> ExecuteAsync(
        AdminLoadRootInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var aePipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await aePipeline.ApiAsync();
        var user = aePipeline.currentUser;
        // With no current user the id sent is 0.
        var response = await api.Admin_Root_GETAsync(user?.id ?? 0, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(response?.Item1, "Telbevex/Admin/Root");
        // A null response gives a null result here, and that null is passed on to
        // AdminConvert.Root.
        var result = response?.Item2;

        return AEToolResult<global::Telbevex.Base.Objects.Root>.Ok(
            AdminConvert.Root(result),
            new TrafficRouterCallInfo(ToolId));
    }
}
