/*
 * Deletes one relationship row by its numeric id through the API obtained from the pipe that
 * PrimitivePipe.Resolve returns, which also supplies the user, project and team ids and the
 * database target. The first item of the response is passed to ApiShim.ThrowIfFaulted, and the
 * tool reports true once that returns.
 */
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Delete a link by id via <c>Rel_Delete_DELETEAsync</c>.
/// </summary>
public sealed class DeleteRelTool : IAETool<DeleteRelInput, bool>
{
    public string ToolId => "ae.rel.delete";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "rel" };
    public string? BusyLabel(DeleteRelInput input) => "Deleting...";
    public string? ConfirmPrompt(DeleteRelInput input) => null;

    public async Task<AEToolResult<bool>> ExecuteAsync(DeleteRelInput input, ToolContext ctx, CancellationToken ct)
    {
        // An id of zero or below is reported as a successful delete without resolving a pipe or
        // calling the server.
        if (input.Id <= 0) return AEToolResult<bool>.Ok(true, new(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        // A null response passes null to ThrowIfFaulted. The second tuple item is never read.
        ApiShim.ThrowIfFaulted((await (await pipe.ApiAsync()).Rel_Delete_DELETEAsync(
            id:           input.Id,
            untrusted_user_id:    pipe.currentUser.id,
            proj_id:    pipe.proj_id,
            teamTelbevex_id:    pipe.teamTelbevex_id,
            target:     target))
         ?.Item1, "Primitives/Rel/Delete");
        // True is returned whenever no exception escapes, whether or not a row existed.
        return AEToolResult<bool>.Ok(true, new(ToolId));
    }
}
