/*
 * Changes the sequence number of one relation through the ActivityExchange admin API and returns
 * true once the response status passes the check. The relation is identified by its type and the
 * two ids. ExecuteAsync gets the required pipeline from the context services, awaits the API
 * client and sends one PUT.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Api.ActivityExchange.Session;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed class AdminUpdateSeqTool : IAETool<AdminUpdateSeqInput, bool>
{
    public string ToolId => "telbevex.admin.rel-update-seq";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "rel", "update" };
    public string BusyLabel(AdminUpdateSeqInput _) => "Resequencing...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        AdminUpdateSeqInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        // RtA is already an int in this input, so it is passed without a cast, unlike the
        // create-or-update tool. The user id falls back to 0 when the pipeline has no current
        // user.
        var raw = await api.Admin_RelUpdateSeq_PUTAsync(
            pipe.currentUser?.id ?? 0, input.RtA, input.IdP, input.IdC, input.Seq, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(raw?.Item1, "Telbevex/Admin/RelUpdateSeq");
        // The returned true comes from this method, not from the response.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
