/*
 * Deletes every relationship row that matches an optional set of filters by posting a filter body
 * to the API's delete-where operation. PrimitivePipe.Resolve supplies the pipe and target. The
 * pipe's current user id goes both into the body and into the call. Each positive filter from the
 * input is copied into the body, and each zero or negative filter is sent as null. The first item
 * of the response goes to ApiShim.ThrowIfFaulted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record DeleteRelWhereInput(
    int RelTypeId,
    int RtB,
    int RtC,
    int ParentId,
    int ChildId,
    ToolDbTarget Target = default);

/// <summary>
/// Bulk-delete every link matching the supplied filters. Wraps the server's
/// <c>Rel_DeleteWhere</c> POST operation. Filters that are zero or negative are
/// left unset.
/// </summary>
public sealed class DeleteRelWhereTool : IAETool<DeleteRelWhereInput, bool>
{
    public string ToolId => "ae.rel.delete-where";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "rel" };
    public string? BusyLabel(DeleteRelWhereInput input) => "Deleting...";
    public string? ConfirmPrompt(DeleteRelWhereInput input) => null;

    public async Task<AEToolResult<bool>> ExecuteAsync(DeleteRelWhereInput input, ToolContext ctx, CancellationToken ct)
    {
        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);

        // For example, RelTypeId 5, RtB 0 and ParentId 12 give a body with RelTypeId 5 and
        // ParentId 12, with RelTypeB, RelTypeC and ChildId null. If every filter is zero or
        // negative, the body is still sent with all five filters null.
        var body = new Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_RelDeleteWhereInput
        {
            UserTelbevexId   = pipe.currentUser.id,
            RelTypeId   = input.RelTypeId > 0 ? input.RelTypeId : null,
            RelTypeB    = input.RtB       > 0 ? input.RtB       : null,
            RelTypeC    = input.RtC       > 0 ? input.RtC       : null,
            ParentId    = input.ParentId  > 0 ? input.ParentId  : null,
            ChildId     = input.ChildId   > 0 ? input.ChildId   : null
        };

        ApiShim.ThrowIfFaulted((await (await pipe.ApiAsync()).Rel_DeleteWhere_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target:  target,
            args:      body))
         ?.Item1, "Primitives/Rel/DeleteWhere");
        // No deleted-row count is read, so true means only that the call completed without an
        // exception.
        return AEToolResult<bool>.Ok(true, new(ToolId));
    }
}
