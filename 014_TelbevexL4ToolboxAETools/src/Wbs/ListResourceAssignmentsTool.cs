/*
 * Reads every resource assignment row of one rule-set through
 * ResourceAssignment_ListForRuleset_GET, scoped by the pipeline's current user, project and team
 * plus the input's RulesetId. The response's fault part is checked before its payload is read,
 * then each assignment becomes a ResourceAssignmentRow and the list is returned as a successful
 * result.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>Pure-read: <c>ResourceAssignment_ListForRuleset_GET</c>. Returns every
/// resource assignment row in the rule-set.</summary>
public sealed class ListResourceAssignmentsTool
    : IAETool<ListResourceAssignmentsInput, List<ResourceAssignmentRow>>
{
    public string ToolId => "ae.wbs.list-resource-assignments";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(ListResourceAssignmentsInput a)
        => "Loading resource assignments...";

    public async Task<AEToolResult<List<ResourceAssignmentRow>>> ExecuteAsync(
        ListResourceAssignmentsInput input, ToolContext ctx, CancellationToken ct)
    {
        // The same pipe supplies both the API client and the user, project and team ids sent with
        // the query.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();
        var output = await client.ResourceAssignment_ListForRuleset_GETAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            rulesetId: input.RulesetId,
            target: DbTarget.V6);
        ApiShim.ThrowIfFaulted(output?.Item1, "AE/ResourceAssignment/ListForRuleset");
        // A null response, payload or Assignments collection each yield an empty list instead of
        // null; three assignments give three rows in source order.
        var rows = output?.Item2?.Assignments?.Select(a => new ResourceAssignmentRow(
                RelId: a.RelId,
                AssignmentId: a.AssignmentId,
                ResourceRoleId: a.ResourceRoleId,
                EstimatedHoursPerUnit: a.EstimatedHoursPerUnit,
                EstimatingUnitLabel: a.EstimatingUnitLabel,
                EstimatingFormula: a.EstimatingFormula))
            .ToList()
            ?? new List<ResourceAssignmentRow>();
        // The call info is keyed by ToolId, tying this result to this tool.
        return AEToolResult<List<ResourceAssignmentRow>>.Ok(rows,
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
