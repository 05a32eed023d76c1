/*
 * Reads one record's raw attribute values from the chosen store through the activity exchange
 * client and returns them as RawAttValue items, each result tagged with ToolId.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

/// <summary>
/// Input for reading one record's raw attribute values; Target selects the store and falls back to
/// ToolDbTarget.AE when omitted.
/// </summary>
public sealed record GetObjRawValuesInput(int ObjId, ToolDbTarget Target = ToolDbTarget.AE);

public sealed class GetObjRawValuesTool
    : IAETool<GetObjRawValuesInput, List<RawAttValue>>
{
    public string ToolId => "ae.obj.raw-values";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj", "data"];
    public string BusyLabel(GetObjRawValuesInput _) => "Loading...";

    public async Task<AEToolResult<List<RawAttValue>>> ExecuteAsync(
        GetObjRawValuesInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // A zero or negative id returns an empty list without resolving a pipeline or calling the
        // API.
        if (input.ObjId <= 0)
            return AEToolResult<List<RawAttValue>>.Ok(
                [],
                new TrafficRouterCallInfo(ToolId));

        // Resolve supplies the pipeline, which holds the client and the user, project and team
        // ids, plus the store value sent as the last argument.
        var (pipeline, dbt) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipeline.ApiAsync();
        var t = await api.Data_GetRawValues_GETAsync(
            input.ObjId,
            pipeline.currentUser.id,
            pipeline.proj_id,
            pipeline.teamTelbevex_id,
            dbt);
        // The first tuple element is checked before the row collection is used.
        ApiShim.ThrowIfFaulted(t?.Item1, "Primitives/Data/RawValues");
        ICollection<Telbevex_L3_Operations_RawDataValue>? data = t?.Item2;
        // A null reply or a null row collection gives an empty list, never null.
        return AEToolResult<List<RawAttValue>>.Ok(
            data?.Select(r => new RawAttValue(
                r.AttId,
                r.RowId,
                r.DataType,
                r.Value)).ToList() ?? [],
            new TrafficRouterCallInfo(ToolId));
    }
}
