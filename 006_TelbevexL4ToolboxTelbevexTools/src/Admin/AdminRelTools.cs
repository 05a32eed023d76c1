/*
 * Two read-only admin tools fetch Tier1 rel records from the ActivityExchange API: one by a
 * (parent, child, rtA, rtB) id pair plus string filters, the other by the parent links of a set of
 * child ids. Each gets the pipeline from the context's services and awaits its API client. It then
 * calls a GET endpoint with the current user's id, or 0 when no user is set. Before building the
 * result it passes the returned call info to ApiShim.ThrowIfFaulted. Each returned item is
 * converted with AdminConvert.Tier1 into a list, which is returned as an Ok result tagged with the
 * tool's id.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>Input for <see cref="AdminTier1RelsTool"/>: a rel id pair and its filters.</summary>
public sealed record AdminTier1RelsInput(
    int SourceIdP, int SourceIdC, int SourceRtA, int SourceRtB,
    string A, string B, string C, string ChildRtAs, string ExcludeIds);

/// <summary>All rels of a (parent, child, rtA, rtB) id pair.</summary>
public sealed class AdminTier1RelsTool : IAETool<AdminTier1RelsInput, List<Tier1>>
{
    public string ToolId => "telbevex.admin.tier1-rels";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// The pipeline listed here is the one ExecuteAsync resolves from ctx.Services.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "rel", "read"];
    public string BusyLabel(AdminTier1RelsInput a) => "Loading...";

    public async Task<AEToolResult<List<Tier1>>> ExecuteAsync(
        AdminTier1RelsInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipeline = ctx.Services.Get<PipelineActivityExchange>();

        // The response is a pair: Item1 carries the call info and Item2 the rel list.
        global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_Tier1List? res =
            await (await pipeline.ApiAsync())!.Admin_Tier1Rels_GETAsync(
                pipeline.currentUser?.id ?? 0,
                input.SourceIdP, input.SourceIdC, input.SourceRtA, input.SourceRtB,
                input.A, input.B, input.C, input.ChildRtAs, input.ExcludeIds,
                Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);

        // The fault check runs before any item is converted, and the label names the endpoint.
        ApiShim.ThrowIfFaulted(res?.Item1, "Telbevex/Admin/Tier1Rels");
        var list = new List<Tier1>();
        // A null list in the response gives an empty list, so callers receive Ok with zero items
        // rather than null.
        if (res?.Item2 != null)
            foreach (Api.ActivityExchange.Client.Generated.Telbevex_Base_CompositeObjects_Tier1 d in res.Item2)
                list.Add(AdminConvert.Tier1(d));
        // The call info in the result carries this tool's id, not the API's own call info.
        return AEToolResult<List<Tier1>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>Input for <see cref="AdminTier1ParentsTool"/>: parent links of given child(ren).</summary>
public sealed record AdminTier1ParentsInput(IReadOnlyList<int> ChildIds, int RtA);

/// <summary>Parent links of child(ren).</summary>
public sealed class AdminTier1ParentsTool : IAETool<AdminTier1ParentsInput, List<Tier1>>
{
    public string ToolId => "telbevex.admin.tier1-parents";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "rel", "read"];
    public string BusyLabel(AdminTier1ParentsInput a) => "Loading...";

    public async Task<AEToolResult<List<Tier1>>> ExecuteAsync(
        AdminTier1ParentsInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipeline = ctx.Services.Get<PipelineActivityExchange>();
        Api.ActivityExchange.Client.Generated.ActivityExchangeApiClient api = (await pipeline.ApiAsync())!;
        // Child ids go to the API as one comma-joined string; for example, [3, 7] becomes "3,7",
        // and a null list becomes an empty string.
        string childIds = string.Join(",", input.ChildIds ?? []);

        global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_Tier1List? res =
            await api.Admin_Tier1Parents_GETAsync(
                pipeline.currentUser?.id ?? 0,
                childIds,
                input.RtA,
                Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);

        ApiShim.ThrowIfFaulted(res?.Item1, "Telbevex/Admin/Tier1Parents");
        var list = new List<Tier1>();
        // As in the rels tool, a missing list yields an empty result.
        if (res?.Item2 != null)
            foreach (Api.ActivityExchange.Client.Generated.Telbevex_Base_CompositeObjects_Tier1 d in res.Item2)
                list.Add(AdminConvert.Tier1(d));
        return AEToolResult<List<Tier1>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
