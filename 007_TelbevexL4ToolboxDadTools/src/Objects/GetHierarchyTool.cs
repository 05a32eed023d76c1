/*
 * Reads one object's hierarchy from the DAD API and maps it into an ObjectHierarchyDetails result.
 * ExecuteAsync gets the API client and the user, project and team ids from the context's
 * DadApiPipeline and passes them with the input's object id, relation ids and self flag. The
 * status part of the reply goes through ApiShim.ThrowIfFaulted before the payload is read, and any
 * null string fields are copied as empty strings.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults.DAD;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

/// <summary>
/// A null or empty RelationIds list is sent as an empty string; otherwise a list such as [3, 7] is
/// sent as "3,7".
/// </summary>
public sealed record GetHierarchyInput(int XObjId, IReadOnlyList<int> RelationIds, bool IncludeSelf);

public sealed class GetHierarchyTool : IAETool<GetHierarchyInput, ObjectHierarchyDetails>
{
    public string ToolId      => "dad.obj.hierarchy";
    public ToolKind Kind      => ToolKind.Read;
    public bool IsIdempotent  => true;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags      => ["dad", "obj"];
    public string BusyLabel(GetHierarchyInput e) => "Loading...";

    public async Task<AEToolResult<ObjectHierarchyDetails>> ExecuteAsync(
        GetHierarchyInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api  = await pipe.ApiAsync();
        // Obj_Hierarchy_GET takes a CSV string of relation IDs.
        var relIds = input.RelationIds is { Count: > 0 }
            ? string.Join(",", input.RelationIds) : string.Empty;
        var r = await api.Obj_Hierarchy_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.XObjId, relIds, input.IncludeSelf,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        // The first tuple item holds the call status and is checked before the second item, the
        // hierarchy payload, is used.
        ApiShim.ThrowIfFaulted(r?.Item1, "DAD/Obj/Hierarchy");
        var hier = r?.Item2;
        // A null payload still gives an Ok result, with a null value rather than a failure; the
        // layer, parent and view ids are copied without change.
        return AEToolResult<ObjectHierarchyDetails>.Ok(
            hier is null ? null : new ObjectHierarchyDetails
            {
                Description = hier.Description ?? string.Empty,
                HierarchyString = hier.HierarchyString ?? string.Empty,
                HierarchyString_NoView = hier.HierarchyStringNoView ?? string.Empty,
                ids = hier.Ids ?? string.Empty,
                Layer_id = hier.LayerId,
                Parent_id = hier.ParentId,
                View_id = hier.ViewId,
            },
            new TrafficRouterCallInfo(ToolId));
    }
}
