/*
 * Writes column updates to one object and reports success as a bool, using the same resolve,
 * client and POST sequence as ChildrenByParentTool. Each FieldUpdate is copied into a ColumnUpdate
 * with the same Column and Value, and the resulting array is sent with the id. A faulted first
 * response item goes to ApiShim.ThrowIfFaulted, and otherwise the result is Ok(true).
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record UpdateObjFieldInput(
    int                            Id,
    IReadOnlyList<FieldUpdate>     Updates,
    ToolDbTarget                   Target = ToolDbTarget.AE);

public sealed class UpdateObjFieldTool : IAETool<UpdateObjFieldInput, bool>
{
    public string       ToolId      => "ae.obj.update-field";
    public ToolKind     Kind        => ToolKind.Write;
    public bool         IsIdempotent => true;
    public string[]     Tags        => ["ae", "primitive", "obj"];
    public string       BusyLabel(UpdateObjFieldInput a) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        UpdateObjFieldInput input, ToolContext ctx, CancellationToken ct)
    {
        // A non-positive id, or null or empty updates, returns Ok(true) without calling the API.
        // For example, Id 0 with three updates still reports true, indistinguishable from a real
        // write.
        if (input.Id <= 0 || input.Updates == null || input.Updates.Count == 0)
            return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var c = await pipe.ApiAsync();

        var response = await c.PrimitivesObj_UpdateField_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target,
            new Telbevex_L3_Operations_ObjUpdateFieldInput
            {
                Id      = input.Id,
                Updates = input.Updates
                    .Select(u => new Telbevex_L0_Storage_MSSQL_Model_ColumnUpdate
                    {
                        Column = u.Column,
                        Value  = u.Value,
                    })
                    .ToArray(),
            });

        ApiShim.ThrowIfFaulted(response?.Item1, "Primitives/Obj/UpdateField");
        // True is returned whenever ThrowIfFaulted returns, and the response's second item is
        // never read.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
