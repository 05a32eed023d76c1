/*
 * Reads the ActivityExchange team records that can be resolved for one project and returns them as
 * a list of ProjectTeamObject rows. ExecuteAsync takes the same path as AdminEnableTeamTool, but
 * sends a GET. It gets the ActivityExchange pipeline from ctx.Services, awaits its API client and
 * sends the project id against the ActivityExchange database target. It then checks the fault part
 * of the reply before passing the payload to ProjectTeamWire.Objects.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams
{
    /// <summary>
    /// The AE teams resolvable for a project. Wire facade
    /// over <c>Controllers_TelbevexMaster.Admin_TeamObjects(userId, projectId)</c> -
    /// L3 <c>Operations_Telbevex.ProjectTeamListAeObjects</c>, DbTarget.ActivityExchange.
    /// Type <c>Telbevex_L3_Operations_Telbevex_ProjectTeamListAeObjectsOutput</c>
    /// - rows flatten to <see cref="ProjectTeamObject"/>.
    /// FULL_READ, IsIdempotent true.
    /// </summary>
    public sealed class AdminProjectTeamObjectsTool : IAETool<ProjectTeamObjectsInput,
                                                              System.Collections.Generic.List<ProjectTeamObject>>
    {
        public string ToolId => "telbevex.admin.team-objects";
        public ToolKind Kind => ToolKind.Read;

        public bool IsIdempotent => true;
        public System.Type[] RequiresPipelines =>
            new[] { typeof(Api.ActivityExchange.Session.PipelineActivityExchange) };
        public string[] Tags => new[] { "telbevex", "admin", "teams" };
        public string BusyLabel(ProjectTeamObjectsInput _) => "Loading team records...";

        public async System.Threading.Tasks.Task<AEToolResult<System.Collections.Generic.List<ProjectTeamObject>>> ExecuteAsync(
            ProjectTeamObjectsInput input, ToolContext ctx, System.Threading.CancellationToken ct)
        {
            var p     = ctx.Services.Get<Api.ActivityExchange.Session.PipelineActivityExchange>();
            var api   = await p.ApiAsync();
            // The user id falls back to 0 when the pipeline has no current user; only the project
            // id comes from the input.
            var resp  = await api.Admin_TeamObjects_GETAsync(
                            untrusted_user_id: p.currentUser?.id ?? 0,
                            projectId: input.ProjectId,
                            target: Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
            // The fault check runs before the conversion, so a faulted reply raises instead of
            // yielding a list; resp may be null, so both items are read with ?.
            ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Admin/TeamObjects");
            return AEToolResult<System.Collections.Generic.List<ProjectTeamObject>>.Ok(
                       ProjectTeamWire.Objects(resp?.Item2),
                       new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
        }
    }
}
