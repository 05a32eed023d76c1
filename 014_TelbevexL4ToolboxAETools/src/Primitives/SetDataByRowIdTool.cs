/*
 * Writes one value into the row given by RecId, by wrapping the typed value in a kind/value pair
 * and posting it through the API of the resolved session. RecIds of zero or less return success
 * without any call. Every path that returns gives true; a faulted response goes to
 * ApiShim.ThrowIfFaulted instead.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using static Telbevex.Base.Objects.DataAtt;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using static Telbevex.L4.Toolbox.AE.Tools.Primitives.PrimitivePipe;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Single-cell write keyed by the column's RecId.
/// </summary>
public sealed record SetDataByRowIdInput(int RecId, DataTypes Kind, object? Value, ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>
/// Wraps <c>API_Data_SetByRowId_POST</c>.
/// </summary>
public sealed class SetDataByRowIdTool : IAETool<SetDataByRowIdInput, bool>
{
    public string ToolId => "ae.data.set-by-row-id";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "data"];

    public async Task<AEToolResult<bool>> ExecuteAsync(SetDataByRowIdInput input, ToolContext ctx, CancellationToken ct)
    {
        if (input.RecId <= 0) return AEToolResult<bool>.Ok(true, new(ToolId));   // skip — no real row to write
        var (pae, t) = Resolve(ctx, input.Target);
        var api = await pae.ApiAsync();
        // Kind is cast from DataTypes to the generated DataKind enum by its underlying number, not
        // by name. Value is passed on unchanged as Raw, and the user id is sent both in this body
        // and as a call argument.
        var req = new Telbevex_L3_Operations_DataSetByRowIdInput
        {
            UserTelbevexId = pae.currentUser.id,
            RecId     = input.RecId,
            Value     = new Telbevex_L1_Objects_DataKindValue { Kind = (Telbevex_L1_Schema_Model_DataKind)input.Kind, Raw = input.Value },
        };
        var r = await api.Data_SetByRowId_POSTAsync(pae.currentUser.id, pae.proj_id, pae.teamTelbevex_id, t, req);
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Data/SetByRowId");
        // The response body is never read, so true means only that ThrowIfFaulted returned for
        // this response.
        return AEToolResult<bool>.Ok(true, new(ToolId));
    }
    public string? BusyLabel(SetDataByRowIdInput a) => "Saving...";
}

