/*
 * Lists every node of the client capability tree as ClientAssetProject objects. ExecuteAsync
 * fetches the pipeline and its API client, then queries the caps-tree endpoint for the current
 * user. It checks the reply's first item and maps each element of the second in its original
 * order.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Telbevex.Tools.Admin;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Tool for listing the client capability tree.
/// </summary>
/// <remarks>
/// <para>
/// <b>IAETool category:</b> Query (read-only).
/// </para>
/// <para><b>Pipeline requirements:</b> <see cref="PipelineActivityExchange"/>.</para>
/// </remarks>
public sealed record AdminCapsTreeInput;

public sealed class AdminCapsTreeTool : IAETool<AdminCapsTreeInput, List<ClientAssetProject>>
{
    public string ToolId => "telbevex.admin.caps-tree";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "tree", "read" };

    public string BusyLabel(AdminCapsTreeInput _) => "Loading clients...";

    public async Task<AEToolResult<List<ClientAssetProject>>> ExecuteAsync(
        AdminCapsTreeInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The input record has no members, so the request depends only on the signed-in user.
        _ = input;
        _ = ct;
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        // A missing current user sends user id 0.
        var dto = await api.Admin_CapsTree_GETAsync(
            untrusted_user_id: pipeline.currentUser?.id ?? 0);

        ApiShim.ThrowIfFaulted(dto?.Item1, "Telbevex/Admin/CapsTree");
        var list = new List<ClientAssetProject>();
        // A null reply or null collection gives an empty list rather than null, so callers can
        // enumerate the result without checking. For example, three caps in the reply give a
        // three-item list in the same order.
        if (dto?.Item2 is not null)
        {
            foreach (var cap in dto.Item2)
                list.Add(AdminConvert.Cap(cap));
        }

        return AEToolResult<List<ClientAssetProject>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
