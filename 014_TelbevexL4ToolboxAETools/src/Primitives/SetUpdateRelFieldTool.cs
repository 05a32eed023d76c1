/*
 * Writes column values to one relationship row through the ActivityExchange API. Input is checked
 * first, then PrimitivePipe.Resolve supplies the pipe and database target, the pipe yields the API
 * client, and a single Rel_UpdateField_POST call carries every update.
 */
using System.Collections.Generic;
using System.Threading;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Generated = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record UpdateRelFieldInput(
    int Id,
    IReadOnlyList<FieldUpdate> Updates,
    ToolDbTarget Target = ToolDbTarget.AE);

public sealed class UpdateRelFieldTool : IAETool<UpdateRelFieldInput, bool>
{
    public string ToolId => "ae.rel.update-field";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "rel"];

    public string BusyLabel(UpdateRelFieldInput a) => "Saving...";

    public async System.Threading.Tasks.Task<AEToolResult<bool>> ExecuteAsync(UpdateRelFieldInput input, ToolContext ctx, CancellationToken ct)
    {
        // A non-positive Id or a null or empty Updates list returns Ok(true) without resolving the
        // pipe or calling the API.
        if (input.Id <= 0 || input.Updates is not { Count: > 0 })
        {
            return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
        }

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();

        // Each FieldUpdate becomes one ColumnUpdate with the same Column and Value, in the same
        // order; the user, project and team ids come from the pipe.
        var apiResult = await api.Rel_UpdateField_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            target,
            new Generated.Telbevex_L3_Operations_RelUpdateFieldInput
            {
                Id = input.Id,
                Updates = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(input.Updates, u => new Generated.Telbevex_L0_Storage_MSSQL_Model_ColumnUpdate
                    {
                        Column = u.Column,
                        Value = u.Value,
                    })),
            });
        // The result's first item goes to ThrowIfFaulted with a label naming the operation; the
        // Ok(true) below is reached only if that call returns.
        ApiShim.ThrowIfFaulted(apiResult?.Item1, "Primitives/Rel/UpdateField");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
