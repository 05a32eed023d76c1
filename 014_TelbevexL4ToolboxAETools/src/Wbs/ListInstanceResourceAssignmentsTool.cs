using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Lists the resource and estimate lines of a concrete activity instance — the lines emitted
/// when a plain activity is "drawn/drilled" into the schedule — via
/// <c>ResourceAssignment_ListForInstance_GET</c>. Unlike the MoldingRule breakdowns, these lines
/// have no Key: they are identified by the instance's RelId (the consuming session's
/// Activity.rId).
/// </summary>
public sealed record InstanceResourceAssignmentRow(
    int RelId,
    int AssignmentId,
    int ResourceRoleId,
    double? EstimatedHours,
    double? ActualHours,
    int Seq);

/// <summary>
/// Lists the resource/estimate lines of a concrete activity instance via
/// <c>ResourceAssignment_ListForInstance_GET</c>. Idempotent and read-only (DbTarget.V6).
/// </summary>
public sealed class ListInstanceResourceAssignmentsTool
    : IAETool<ListInstanceResourceAssignmentsInput, List<InstanceResourceAssignmentRow>>
{
    public string ToolId => "ae.wbs.list-instance-resource-assignments";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// The tool depends on AeApiPipeline being registered, since ExecuteAsync resolves it from
    /// ctx.Services.
    /// </summary>
    public Type[]? RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(ListInstanceResourceAssignmentsInput _) => "Loading resource lines...";

    public async Task<AEToolResult<List<InstanceResourceAssignmentRow>>> ExecuteAsync(
        ListInstanceResourceAssignmentsInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;

        var api = await pipe.ApiAsync();

        // The call is scoped by the pipe's current user, project and team, so the same instance id
        // can list different lines under another session.
        var response = await api.ResourceAssignment_ListForInstance_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.ActivityInstanceId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // The fault check runs before the rows are read, so a faulted response is not treated as
        // an empty list; it comes before the null-tolerant projection below.
        ApiShim.ThrowIfFaulted(response?.Item1, "AE/ResourceAssignment/ListForInstance");
        // A missing response, payload or assignment list yields an empty list rather than null, so
        // callers can treat "no lines" and "nothing returned" alike. Rows keep the server's order;
        // Seq is copied, not used to sort.
        var rows = response?.Item2?.Assignments?
            .Select(a => new InstanceResourceAssignmentRow(
                a.RelId, a.AssignmentId, a.ResourceRoleId,
                a.EstimatedHours, a.ActualHours, a.Seq))
            .ToList() ?? new List<InstanceResourceAssignmentRow>();
        return AEToolResult<List<InstanceResourceAssignmentRow>>.Ok(rows, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
