using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Read primitive: returns the Obj (metadata row) for the given Id, or null when Id ≤ 0.
/// Port of <c>dpwSnippet_sql_GetObj.cs</c> wire behavior, going through the Primitives/Obj/Get endpoint.
/// </summary>
public sealed class GetObjTool : IAETool<GetObjInput, Obj>
{
    public string ToolId => "ae.obj.get";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj"];
    public string BusyLabel(GetObjInput a) => "Loading...";

    public async Task<AEToolResult<Obj?>> ExecuteAsync(GetObjInput input, ToolContext ctx, CancellationToken ct)
    {
        // Ids of zero or below return a null object without resolving the target or calling the
        // API, matching the documented wire behavior.
        if (input.Id <= 0)
            return AEToolResult<Obj?>.Ok(null, new TrafficRouterCallInfo(ToolId));

        // The target picks which session and parameters the call uses; the same pair feeds every
        // later step.
        var (act, p) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await act.ApiAsync();

        var result = await api.PrimitivesObj_Get_GETAsync(
            input.Id, act.currentUser.id, act.proj_id, act.teamTelbevex_id, p);
        // Throwing on a fault keeps a failed call from coming back as a successful null result.
        ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Obj/Get");

        var obj = ApiShim.ToLegacyObjFromGeneric(result?.Item2);
        return AEToolResult<Obj?>.Ok(obj, new TrafficRouterCallInfo(ToolId));
    }
}
