using Telbevex.Api.ActivityExchange.Client.Generated;
using static Telbevex.Base.Objects.DataAtt;
using Telbevex.L4.Toolbox.AE.Tools;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Saves one attribute value on one object — POST /Data_SetValue. The typed value is
/// carried through a server-side ActivityExchangeDataValue discriminated union; the
/// server's IValue impl validates against the Att's DataKind at save time.
///
/// Replaces three legacy conventions:
///   - task.SetVal(text)                  → Kind=String
///   - gate.SetStatusToQuery(status, q)   → Kind=Query (text="status={name};query={q}")
///   - gate.SetStatusToQueryDimRange(...) → Kind=QueryDimRange (text=query, numeric=dimId, bnumeric=roleId)
///
/// The legacy gate.SetVal pollutes the decimal column as a side effect; the L3 front door
/// stays typed — no shadow updates.
/// </summary>
public sealed class SetDataValueTool : IAETool<SetDataValueInput, bool>
{
    public string ToolId => "ae.data.set-value";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "data" };

    public string BusyLabel(SetDataValueInput a) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(SetDataValueInput input, ToolContext ctx, CancellationToken ct)
    {
        // A non-positive id makes this a no-op that still returns Ok(true), so callers cannot tell
        // a skipped write from a saved one.
        if (input.ObjId <= 0 || input.AttId <= 0)
            return AEToolResult<bool>.Ok(true, new(ToolId));

        // Resolved pipe carries currentUser + the right proj_id / teamTelbevex_id for the
        // requested target. Both values are load-bearing for column resolution, not
        // just identity stamping.
        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        // The client comes from the resolved pipe, so the write lands in the database chosen by
        // input.Target.
        ActivityExchangeApiClient api = await pipe.ApiAsync();
        // The user id is sent twice, as the query userId and as UserTelbevexId in the body, and
        // both come from pipe.currentUser.
        var result = await api.Data_SetValue_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: target,
            body: new Telbevex_L3_Operations_DataSetValueInput
            {
                UserTelbevexId = pipe.currentUser.id,
                AttId     = input.AttId,
                ObjId     = input.ObjId,
                Value     = new Telbevex_L1_Objects_DataKindValue { Kind = (Telbevex_L1_Schema_Model_DataKind)input.Kind, Raw = input.Value }
            });

        // Throws on a faulted reply; past this point the result is always true.
        ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Data/SetValue");
        return AEToolResult<bool>.Ok(true, new(ToolId));
    }
}
