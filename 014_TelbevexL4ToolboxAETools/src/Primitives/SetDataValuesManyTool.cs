using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.AE.Tools;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Batch attribute write — POST /Data_SetValueBatch. Fires N (objId, attId, value)
/// triples as ONE ApiService round-trip; result is Telbevex_L3_Operations_DataSetValueBatchOutput.
/// Server iterates the items server-side.
///
/// Use when the calling code already has every triple up-front and wants to amortize
/// latency. For per-task crossfire loops, fan out single SetDataValueTool calls
/// instead — the per-task callers need to mutate per-task members on their side.
/// </summary>
public sealed class SetDataValuesManyTool : IAETool<SetDataValuesManyInput, int>
{
    public string ToolId => "ae.data.set-value-batch";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "data", "batch" };

    public string BusyLabel(SetDataValuesManyInput a) => "Saving...";

    public async Task<AEToolResult<int>> ExecuteAsync(SetDataValuesManyInput input, ToolContext ctx, CancellationToken ct)
    {
        IReadOnlyList<DataValueWrite> writes = input.Writes ?? Array.Empty<DataValueWrite>();
        // Null entries and non-positive ids are dropped before the call, so a list of only invalid
        // writes never reaches the server.
        List<DataValueWrite> filtered = writes.Where(w => w is not null && w.ObjId > 0 && w.AttId > 0).ToList();
        // When nothing is left, this returns Ok with 0 upserted and makes no round-trip.
        if (filtered.Count == 0)
            return AEToolResult<int>.Ok(0, new(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        // Every item carries the same resolved user id that goes in the query, so the items in one
        // batch share one identity.
        var items = filtered.Select(w => new Telbevex_L3_Operations_DataSetValueInput
        {
            UserTelbevexId = pipe.currentUser.id,
            AttId     = w.AttId,
            ObjId     = w.ObjId,
            Value     = new Telbevex_L1_Objects_DataKindValue { Kind = (Telbevex_L1_Schema_Model_DataKind)w.Kind, Raw = w.Value }
        }).ToList();

        var result = await api.Data_SetValueBatch_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: target,
            body: new Telbevex_L3_Operations_DataSetValueBatchInput { Items = items });

        // A faulted reply throws here, so the count below is read only from a reply that did not
        // fault.
        ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Data/SetValueBatch");

        // A missing reply or output body reports 0, not an error; the count comes from the server,
        // so it can be lower than the number of items sent.
        int upserted = result?.Item2?.Upserted ?? 0;
        return AEToolResult<int>.Ok(upserted, new(ToolId));
    }
}
