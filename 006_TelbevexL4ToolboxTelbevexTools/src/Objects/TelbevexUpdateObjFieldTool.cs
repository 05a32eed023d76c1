/*
 * Sets one field of one object through the session pipeline's API client and reports whether any
 * row changed. ExecuteAsync sends the input's Id, Field and Value with the pipeline's user,
 * project and team ids and forwards the cancellation token. It then checks the reply's status part
 * and turns RowsAffected into Ok(true) or a failure.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Objects;

/// <summary>
/// Composite replacement for B203_UpdateObjField.
/// </summary>
public sealed class TelbevexUpdateObjFieldTool : IAETool<TelbevexUpdateObjFieldInput, bool> {
    public string ToolId => "telbevex.obj.update-field";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "obj", "composite"];
    public string BusyLabel(TelbevexUpdateObjFieldInput _) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        TelbevexUpdateObjFieldInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api  = await pipe.ApiAsync();

        var result = await api.TelbevexObj_UpdateField_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id:    pipe.proj_id,
            teamTelbevex_id:    pipe.teamTelbevex_id,
            objId:      input.Id,
            field:      input.Field,
            value:      input.Value,
            target:     Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange,
            cancellationToken: ct);

        ApiShim.ThrowIfFaulted(result?.Item1, "Telbevex/Obj/UpdateField");

        // A missing reply or payload counts as zero rows affected.
        var rows = result?.Item2?.RowsAffected ?? 0;
        // Only a positive count is success; with Id 42 and RowsAffected 0 the result is a failure
        // reading "Object 42 was not updated." rather than Ok(false).
        return rows > 0
            ? AEToolResult<bool>.Ok(true, new(ToolId))
            : AEToolResult<bool>.Failure(new(ToolId), $"Object {input.Id} was not updated.");
    }
}
