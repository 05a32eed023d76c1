/*
 * Loads one Project by id from the ActivityExchange admin API and converts the reply into
 * Telbevex.Base.Objects.Project. ExecuteAsync takes the pipeline from ctx.Services, awaits its API
 * client and calls the Proj endpoint with the ActivityExchange target. It passes the status half
 * of the reply to ApiShim.ThrowIfFaulted before handing the data half to AdminConvert.Project.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>Typed input for <c>Telbevex/Admin/Proj</c>.</summary>
public sealed record AdminLoadProjectInput(int Id);

/// <summary>
/// Typed <see cref="IAETool{TInput,TOutput}"/> for <c>Telbevex/Admin/Proj</c>
/// (returns a <c>Telbevex.Base.Objects.Project</c>).
/// </summary>
public sealed class AdminLoadProjectTool : IAETool<AdminLoadProjectInput, Project?>
{
    public string ToolId => "telbevex.admin.load-project";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "project", "read" };
    public string BusyLabel(AdminLoadProjectInput a) => "Loading project...";

    public async Task<AEToolResult<Project?>> ExecuteAsync(AdminLoadProjectInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        // Id 0 stands in for the user when currentUser is null, matching the billing and Obj
        // tools.
        var response = await api.Admin_Proj_GETAsync(pipeline.currentUser?.id ?? 0, input.Id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(response?.Item1, "Telbevex/Admin/Proj");
        // When the response is null, AdminConvert.Project is given null, and whatever it returns,
        // possibly null, becomes the Ok payload.
        return AEToolResult<Project?>.Ok(AdminConvert.Project(response?.Item2), new TrafficRouterCallInfo(ToolId));
    }
}
