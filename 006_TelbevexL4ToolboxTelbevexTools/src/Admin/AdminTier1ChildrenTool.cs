/*
 * Fetches Tier1 children of several parents through the activity-exchange API, passing RtA and RtB
 * through unchanged. ExecuteAsync joins the parent ids with commas and sends the current user's
 * id, or 0 when none is set. It checks the first response item for a fault before converting each
 * returned entry with AdminConvert.Tier1, keeping response order.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminTier1ChildrenInput(IReadOnlyList<int> ParentIds, int RtA, int RtB);

public sealed class AdminTier1ChildrenTool : IAETool<AdminTier1ChildrenInput, List<Tier1>>
{
    public string ToolId => "telbevex.admin.tier1-children";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "rel", "read"];

    public string BusyLabel(AdminTier1ChildrenInput a) => "Loading...";

    public async Task<AEToolResult<List<Tier1>>> ExecuteAsync(
        AdminTier1ChildrenInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        var pars = string.Join(",", input.ParentIds ?? Array.Empty<int>());
        var resp = await api.Admin_Tier1Children_GETAsync(
            pipe.currentUser?.id ?? 0, pars, input.RtA, input.RtB,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Admin/Tier1Children");
        var list = new List<Tier1>();
        // A missing payload yields an empty list, never null.
        if (resp?.Item2 != null)
            foreach (var t in resp.Item2) list.Add(AdminConvert.Tier1(t));
        return AEToolResult<List<Tier1>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
