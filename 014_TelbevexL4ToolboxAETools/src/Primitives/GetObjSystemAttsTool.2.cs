/*
 * Loads an object's system attributes from the API for the resolved target, checks the response,
 * and converts the payload into the legacy data-attribute list; a non-positive object id
 * short-circuits to an empty list.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Read primitive: returns the system attributes of an object as data attributes.
/// Port of <c>dpwSnippet_sql_GetObjSystemAtts.cs</c>: when ObjId ≤ 0 returns empty without calling the API.
/// </summary>
public sealed class GetObjSystemAttsTool : IAETool<GetObjSystemAttsInput, List<DataAtt>>
{
    public string ToolId => "ae.obj.system-atts";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj", "data"];
    public string BusyLabel(GetObjSystemAttsInput a) => "Loading...";

    public async Task<AEToolResult<List<DataAtt>>> ExecuteAsync(
        GetObjSystemAttsInput input, ToolContext ctx, CancellationToken ct)
    {
        if (input.ObjId <= 0)
            return AEToolResult<List<DataAtt>>.Ok(new List<DataAtt>(), new TrafficRouterCallInfo(ToolId));

        // Resolve yields the session plus an extra value that is passed unchanged as the last API
        // argument.
        var (act, p) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await act.ApiAsync();

        var attrs = await api.Data_GetSystemAtts_GETAsync(
            input.ObjId, input.ObjTypeId, act.currentUser.id,
            act.proj_id, (int)act.teamTelbevex_id, p);
        // The status half of the response is checked before the payload is converted, and the
        // label names the endpoint.
        ApiShim.ThrowIfFaulted(attrs?.Item1, "Primitives/Data/GetSystemAtts");

        // A null response reaches the converter as null through the null-conditional access.
        var list = ApiShim.ToLegacyDataAttsFromSystemAtts(attrs?.Item2, input.ObjTypeId);
        // Both return paths stamp the call info with this tool's id.
        return AEToolResult<List<DataAtt>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
