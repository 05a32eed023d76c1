/*
 * Exposes a read-only, idempotent tool that fetches recent access records through the
 * activity-exchange pipeline. ExecuteAsync gets the pipeline from the tool context's services and
 * obtains its API client. It calls the recent-access endpoint for the current user, checks the
 * status in the response, and converts each returned item with AdminConvert. The result carries
 * the converted list and call info tagged with the tool id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base.Business.Admin;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminRecentAccessInput();

public sealed class AdminRecentAccessTool : IAETool<AdminRecentAccessInput, List<RecentAccessRecord>>
{
    public string ToolId => "telbevex.admin.recent-access";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "access-log", "read"];
    public string BusyLabel(AdminRecentAccessInput a) => "Loading access log...";

    public async Task<AEToolResult<List<RecentAccessRecord>>> ExecuteAsync(AdminRecentAccessInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        // With no current user, id 0 is sent; the call is aimed at the ActivityExchange database
        // target.
        var env = await api.Admin_RecentAccess_GETAsync(pipe.currentUser?.id ?? 0, Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // Item1 of the response tuple is checked, with a label naming the endpoint, before Item2
        // is read.
        ApiShim.ThrowIfFaulted(env?.Item1, "Telbevex/Admin/RecentAccess");
        var list = new List<RecentAccessRecord>();
        var apiList = env?.Item2;
        // A null response or null payload gives an empty list instead of an error.
        if (apiList != null)
            foreach (var x in apiList)
                list.Add(AdminConvert.RecentAccess(x));
        return AEToolResult<List<RecentAccessRecord>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
