/*
 * Wraps the server's delete-marked-activities call as a destructive tool. ExecuteAsync takes the
 * API pipeline from the context services and sends the current user, project and team ids along
 * with the InfoOnly flag. The first item of the returned tuple goes to ApiShim.ThrowIfFaulted, and
 * the second item becomes the count. The metadata properties tell the host that a pipeline is
 * required and that the pivot table must be invalidated afterwards.
 */
using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// InfoOnly defaults to false, so a default-constructed input performs the real delete rather than
/// a preview.
/// </summary>
public sealed record DeleteMarkedActivitiesInput(bool InfoOnly = false);

/// <summary>
/// DELETEs all activities marked for deletion. When <see cref="DeleteMarkedActivitiesInput.InfoOnly"/>
/// is <c>true</c> the server returns the count without deleting anything.
/// </summary>
public sealed class DeleteMarkedActivitiesTool : IAETool<DeleteMarkedActivitiesInput, int>
{
    public string ToolId => "ae.activities.delete-marked";
    public ToolKind Kind => ToolKind.Destructive;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines { get; } = [typeof(AeApiPipeline)];
    public bool InvalidatesPivotTable => true;

    public string BusyLabel(DeleteMarkedActivitiesInput _) => "Deleting...";

    /// <summary>
    /// Both branches return a prompt, so this tool always asks for confirmation, whether or not it
    /// is only previewing.
    /// </summary>
    public string? ConfirmPrompt(DeleteMarkedActivitiesInput input) =>
        input.InfoOnly
            ? "Preview which activities would be deleted?"
            : "Are you sure you wish to permanently delete all activities that have been marked for deletion?";

    public async Task<AEToolResult<int>> ExecuteAsync(
        DeleteMarkedActivitiesInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipe is null-forgiven, so a pipeline without a pipe fails with a
        // NullReferenceException on the member accesses below.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe!;
        var raw = await (await pipe.ApiAsync()).Activity_DeleteMarked_DELETEAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.InfoOnly,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Activity/Marked DELETE");
        // Once the fault check returns, a null response or a null count is reported as 0 rather
        // than an error.
        return AEToolResult<int>.Ok(raw?.Item2 ?? 0, new TrafficRouterCallInfo(ToolId));
    }
}
