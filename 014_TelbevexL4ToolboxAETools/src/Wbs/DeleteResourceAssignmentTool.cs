/*
 * Deletes one resource assignment through the ActivityExchange API. It takes the pipeline from the
 * tool context's services and gets the API client from it. It then posts the relation and
 * assignment ids together with the current user, project and team ids. The response status goes
 * through ApiShim, and the tool reports true.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;
public sealed record DeleteResourceAssignmentInput(int RelId, int AssignmentId);
public sealed class DeleteResourceAssignmentTool: IAETool<DeleteResourceAssignmentInput, bool>
{
    public string ToolId => "ae.wbs.delete-resource-assignment";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public System.Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(DeleteResourceAssignmentInput _) => "Deleting resource assignment...";
    public async System.Threading.Tasks.Task<AEToolResult<bool>> ExecuteAsync(
        DeleteResourceAssignmentInput input,
        ToolContext ctx,
        System.Threading.CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // The current user id is sent twice, once as a route argument and once as UserTelbevexId
        // in the body, and the target database is fixed to V6.
        var response = await api.ResourceAssignment_Delete_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_AE_DeleteResourceAssignmentInput
            {
                UserTelbevexId = pipe.currentUser.id,
                RelId = input.RelId,
                AssignmentId = input.AssignmentId
            });
        // The status is checked before any result is built, and the route label tags the check; a
        // null response passes null on.
        Telbevex.L4.Toolbox.Shims.ApiShim.ThrowIfFaulted(response?.Item1, "AE/ResourceAssignment/Delete");
        // No path returns false: once the check above returns, the result is always true.
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
