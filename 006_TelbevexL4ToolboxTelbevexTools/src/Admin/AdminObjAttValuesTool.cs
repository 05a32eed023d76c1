/*
 * Reads one attribute's values for a list of objects through the activity-exchange API and returns
 * them keyed by object id. ExecuteAsync awaits the pipeline's client, sends the ids comma-joined
 * with the current user's id, checks the response's first item for a fault, then copies the
 * returned pairs.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminObjAttValuesInput(IReadOnlyList<int> ObjIds, int AttId);

public sealed class AdminObjAttValuesTool : IAETool<AdminObjAttValuesInput, Dictionary<int, string>>
{
    public string ToolId => "telbevex.admin.obj-att-values";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "obj", "read"];

    public string BusyLabel(AdminObjAttValuesInput a) => "Loading...";

    public async Task<AEToolResult<Dictionary<int, string>>> ExecuteAsync(
        AdminObjAttValuesInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        // A null id list joins to an empty string, and ids [3, 7] become "3,7".
        var objs = string.Join(",", input.ObjIds ?? Array.Empty<int>());
        var resp = await api.Admin_ObjAttValues_GETAsync(
            pipe.currentUser?.id ?? 0, objs, input.AttId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Admin/ObjAttValues");
        var dict = new Dictionary<int, string>();
        if (resp?.Item2 != null)
            foreach (var kv in resp.Item2) dict[kv.Item1] = kv.Item2 ?? "";
        return AEToolResult<Dictionary<int, string>>.Ok(dict, new TrafficRouterCallInfo(ToolId));
    }
}
