/*
 * Fetches the full activity-type tree for the current user, project and team and flattens its rows
 * into ActivityTypeTreeNode records. It gets the API pipeline from the context services and
 * obtains a client, then calls the tree endpoint and passes the response's first element to the
 * shim's fault check before mapping. A missing response, payload or row list yields an empty list,
 * not null.
 */
using System.Linq;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// Input for <see cref="GetActivityTypeTreeTool"/>. The endpoint returns the full tree;
/// no input filters needed.
/// </summary>
public sealed record GetActivityTypeTreeInput();

/// <summary>
/// Thin activity-type list (id/parentId/name/isFolder/seq) from <c>Pivot/ActivityTypeTree</c>.
/// Read-only.
/// </summary>
public sealed class GetActivityTypeTreeTool : IAETool<GetActivityTypeTreeInput, System.Collections.Generic.List<ActivityTypeTreeNode>>
{
    public string ToolId => "ae.pivot.activity-type-tree";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public System.Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(GetActivityTypeTreeInput _) => "Loading activity types...";

    public async Task<AEToolResult<System.Collections.Generic.List<ActivityTypeTreeNode>>> ExecuteAsync(
        GetActivityTypeTreeInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var api = ctx.Services.Get<AeApiPipeline>();
        var p = api.Pipe;
        var client = await p.ApiAsync();
        var r = await client.Pivot_ActivityTypeTree_GETAsync(
            untrusted_user_id: p.currentUser.id,
            proj_id: p.proj_id,
            teamTelbevex_id: p.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // Checking for a fault first means a faulted response is never mapped; a null response is
        // handed to the shim as null.
        ApiShim.ThrowIfFaulted(r?.Item1, "AE/Pivot/ActivityTypeTree");
        // Inside Select the lambda parameter r shadows the response variable, so it refers to each
        // row. IsFolder compares the row's A with the Folder object type, and a null Name becomes
        // an empty string.
        return AEToolResult<System.Collections.Generic.List<ActivityTypeTreeNode>>.Ok(
            // A == 606 marks a folder row.
            r?.Item2?.Rows?.Select(r => new ActivityTypeTreeNode(
                Id: r.Id,
                ParentId: r.ParentId,
                IsFolder: r.A == (int)Telbevex.Base.Objects.ObjTypes.Folder,
                Name: r.Name ?? string.Empty,
                Seq: r.Seq)).ToList()
            ?? [],
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>
/// Activity-type tree node.
/// </summary>
public sealed record ActivityTypeTreeNode(
    int Id,
    int ParentId,
    bool IsFolder,
    string Name,
    long Seq);
