using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record UpdateObjFieldConditionalInput(
    int Id,
    string Column,
    int ExpectedValue,
    int NewValue,
    ToolDbTarget Target = default);

/// <summary>
/// Atomic conditional update on an Obj column: it applies only while the
/// column still holds the expected value. The success value is true when a
/// row was affected (the winner) and false otherwise (a racer, or a skipped
/// request).
/// </summary>
public sealed class UpdateObjFieldConditionalTool : IAETool<UpdateObjFieldConditionalInput, bool>
{
    public string ToolId => "ae.obj.update-field-conditional";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "obj" };

    public string BusyLabel(UpdateObjFieldConditionalInput _) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        UpdateObjFieldConditionalInput input, ToolContext ctx, CancellationToken ct)
    {
        // A non-positive id, or an expected value equal to the new one, returns false without a
        // call, so a skipped request reads the same as a lost race.
        if (input.Id <= 0 || input.ExpectedValue == input.NewValue)
            return AEToolResult<bool>.Ok(false, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();
        var res = await api.Obj_UpdateFieldConditional_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target,
            new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_ObjUpdateFieldConditionalInput
            {
                Id = input.Id,
                Column = input.Column ?? string.Empty,
                ExpectedValue = input.ExpectedValue,
                NewValue = input.NewValue,
            });

        ApiShim.ThrowIfFaulted(res?.Item1, "Primitives/Obj/UpdateFieldConditional");

        // A missing row count counts as zero, so the caller gets false rather than an error. For
        // example, two callers both expecting 3 and setting 4: the first sees 1 row and wins, the
        // second sees 0 and gets false.
        var rowsAffected = res?.Item2 ?? 0;
        return AEToolResult<bool>.Ok(rowsAffected > 0, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
