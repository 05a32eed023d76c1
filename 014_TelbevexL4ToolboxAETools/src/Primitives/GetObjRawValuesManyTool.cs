/*
 * Fetches raw attribute values for a batch of objects in one POST and flattens the response into
 * one result per returned item. Object ids are filtered to positive, distinct values, and an empty
 * set returns an empty Ok result without resolving the pipeline or calling the API. The resolved
 * pipeline supplies the user, project and team ids for the call, and the fault check runs before
 * any payload is read.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

public sealed class GetObjRawValuesManyTool
    : IAETool<GetObjRawValuesManyInput, List<ObjRawValuesResult>>
{
    public string ToolId => "ae.obj.raw-values-many";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj", "data"];
    public string BusyLabel(GetObjRawValuesManyInput _) => "Loading...";

    public async Task<AEToolResult<List<ObjRawValuesResult>>> ExecuteAsync(
        GetObjRawValuesManyInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var values = new List<ObjRawValuesResult>();
        // A null ObjIds counts as empty; for example [3, 0, 3, -1, 7] becomes [3, 7].
        var objIds = (input.ObjIds ?? Array.Empty<int>())
            .Where(id => id > 0).Distinct().ToList();
        if (objIds.Count == 0)
            return AEToolResult<List<ObjRawValuesResult>>.Ok(
                values,
                new TrafficRouterCallInfo(ToolId));

        var (pipeline, dbt) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipeline.ApiAsync();
        // AttIds get the same positive and distinct filter, but a null AttIds stays null rather
        // than becoming an empty list.
        var t = await api.Data_GetRawValuesBatch_POSTAsync(
            pipeline.currentUser.id,
            pipeline.proj_id,
            pipeline.teamTelbevex_id,
            dbt,
            new Telbevex_L3_Operations_DataGetRawValuesManyInput
            {
                ObjIds = objIds,
                AttIds = input.AttIds?
                    .Where(id => id > 0)
                    .Distinct()
                    .ToList(),
            });
        ApiShim.ThrowIfFaulted(t?.Item1, "Primitives/Data/RawValuesBatch");
        var data = t?.Item2;
        // A null payload still yields an Ok result, with an empty list.
        if (data is not null)
        {
            foreach (var item in data)
            {
                var rawValues = item.Values;
                // An item whose Values is null still gets a result, with an empty value list.
                values.Add(new ObjRawValuesResult(
                    item.ObjId,
                    rawValues?.Select(r => new RawAttValue(
                        r.AttId,
                        r.RowId,
                        r.DataType,
                        r.Value)).ToList() ?? []));
            }
        }
        return AEToolResult<List<ObjRawValuesResult>>.Ok(
            values,
            new TrafficRouterCallInfo(ToolId));
    }
}
