/*
 * Creates or updates a relation through the ActivityExchange admin API and returns the stored
 * relation converted to the toolbox Rel type. ExecuteAsync fetches the pipeline named in
 * RequiresPipelines from the context services and obtains the API client from it. It then sends
 * the call and checks the returned status before building any result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.Api.ActivityExchange.Session;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed class AdminCreateOrUpdateRelTool : IAETool<AdminCreateOrUpdateRelInput, Rel>
{
    public string ToolId => "telbevex.admin.create-or-update-rel";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "rel", "create+update" };
    public string BusyLabel(AdminCreateOrUpdateRelInput _) => "Saving...";

    public async Task<AEToolResult<Rel>> ExecuteAsync(
        AdminCreateOrUpdateRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();

        // With no current user on the pipeline, 0 is sent as the user id. RtA goes out as its
        // integer value, for example an enum member with value 3 is sent as 3.
        var raw = await api.Admin_CreateOrUpdateRel_PUTAsync(
            pipe.currentUser?.id ?? 0, (int)input.RtA, input.IdP, input.IdC,
            input.NewRtB, input.NewRtC, input.NewSeq, DbTarget.ActivityExchange);
        // The label names the endpoint so that a failure can be traced to this call.
        ApiShim.ThrowIfFaulted(raw?.Item1, "Telbevex/Admin/CreateOrUpdateRel");
        // Item2 is converted only after the status check. If raw itself is null, AdminConvert.Rel
        // receives null.
        return AEToolResult<Rel>.Ok(AdminConvert.Rel(raw?.Item2), new TrafficRouterCallInfo(ToolId));
    }
}
