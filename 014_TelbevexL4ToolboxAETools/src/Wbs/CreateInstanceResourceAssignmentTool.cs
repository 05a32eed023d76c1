using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Create Resource Assignment for instance — adds a role-based resource line to an instance's
/// Resource Pool via <c>ResourceAssignment_CreateForInstance</c>.
/// </summary>
public sealed class CreateInstanceResourceAssignmentTool : IAETool<CreateInstanceResourceAssignmentInput, CreateInstanceResourceAssignmentResult>
{
    /// <summary>Catalog id.</summary>
    public string ToolId => "ae.wbs.create-instance-resource-assignment";

    /// <summary>Action tool — one POST, no follow-up read.</summary>
    public ToolKind Kind => ToolKind.Write;

    /// <summary>Not idempotent (each run adds another line).</summary>
    public bool IsIdempotent => false;

    /// <summary>Pipeline the tool reaches for.</summary>
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <inheritdoc />
    public string BusyLabel(CreateInstanceResourceAssignmentInput _) => "Creating resource line...";

    /// <summary>Creates the role-based assignment via <c>ResourceAssignment_CreateForInstance_POST</c>.</summary>
    public async Task<AEToolResult<CreateInstanceResourceAssignmentResult>> ExecuteAsync(
        CreateInstanceResourceAssignmentInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The pipeline supplies the user, project and team that scope the new line;
        // RequiresPipelines declares this dependency.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // Each call posts a new line, so a retry after an unclear failure can add a duplicate to
        // the pool.
        var resp = await api.ResourceAssignment_CreateForInstance_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            new Telbevex_L3_Operations_AE_CreateInstanceResourceAssignmentInput
            {
                UserTelbevexId = pipe.currentUser.id,
                ActivityInstanceId = input.ActivityInstanceId,
                ResourceRoleId = input.RoleId,
                EstimatedHours = input.EstimatedHours,
                Seq = input.Seq,
            });
        // Throws on a faulted first item, so the ids below are only read from a call that did not
        // fault.
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/ResourceAssignment/CreateForInstance");
        // A missing response body or id maps to 0 for that id, so a caller cannot tell a zero id
        // from an absent one.
        return AEToolResult<CreateInstanceResourceAssignmentResult>.Ok(
            new CreateInstanceResourceAssignmentResult(
                resp?.Item2?.ResourceAssignmentId ?? 0,
                resp?.Item2?.RelId ?? 0),
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
