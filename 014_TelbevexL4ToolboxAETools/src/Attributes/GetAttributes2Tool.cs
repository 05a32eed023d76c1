/*
 * Fetches the attribute list and reshapes each row into a five-part tuple. The first item of each
 * row goes through the legacy DTO converter, the second tuple slot is left null, and the three
 * integers that follow are copied from the row. Rows whose conversion yields nothing are dropped,
 * so the result can be shorter than the server's list.
 */
using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Attributes;

public sealed class GetAttributes2Tool : IAETool<GetAttributes2Input, List<Tuple5_ObjObjIntIntInt>>
{
    public string ToolId => "ae.attributes.get-attributes2";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines { get; } = [typeof(AeApiPipeline)];

    public string BusyLabel(GetAttributes2Input _) => "Loading attributes...";

    public async Task<AEToolResult<List<Tuple5_ObjObjIntIntInt>>> ExecuteAsync(
        GetAttributes2Input input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe!;
        var raw = await (await pipe.ApiAsync()).Attribute_List_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, null,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // The fault status is checked before any payload is read, so a faulted call never produces
        // a partial list.
        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Attribute/List");

        var result = new List<Tuple5_ObjObjIntIntInt>();
        var rows = raw?.Item2;
        // A missing payload is treated as an empty result, not an error.
        if (rows is null)
            return AEToolResult<List<Tuple5_ObjObjIntIntInt>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        foreach (var row in rows)
        {
            // Each row is wrapped in a one-element collection for the converter, and
            // FirstOrDefault takes its single output, or null when the conversion produced
            // nothing.
            DataAtt? a = ApiShim.ToLegacyDataAttListFromTelbevexDto([row.Item1]).FirstOrDefault();
            // Only converted rows are kept; the second slot is deliberately null despite the
            // non-nullable type, so consumers must not dereference it.
            if (a is not null)
                result.Add(new Tuple5_ObjObjIntIntInt(a, null!, row.Item2, row.Item3, row.Item4));
        }
        return AEToolResult<List<Tuple5_ObjObjIntIntInt>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
