/*
 * Sends a PUT that sets whether one team is enabled on one project, then wraps the reply as a tool
 * result. ExecuteAsync gets the ActivityExchange pipeline from ctx.Services and awaits its API
 * client. It sends the call against the ActivityExchange database target. If the first item of the
 * reply reports a fault, ApiShim raises; otherwise the second item is converted with
 * ProjectTeamWire.Result.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams
{
    /// <summary>
    /// Set a project team's ownership role - Telbevex ↔ AE swap. Wire facade over
    /// <c>Controllers_TelbevexMaster.Admin_EnableTeam(userId, projectId, teamTelbevexId, enabled, teamAeId)</c> —
    /// DbTarget.ActivityExchange. <c>teamAeId</c> MAY be a CATALOG
    /// team id (the L3 side is AE-company-DB-aware) — TeamSummary.id, NOT the Telbevex
    /// relationship-row id.
    /// FULL_UPDATE, IsIdempotent true.
    /// </summary>
    public sealed class AdminEnableTeamTool : IAETool<EnableTeamOnProjectInput,
                                                        ProjectTeamEnableResult>
    {
        public string ToolId => "telbevex.admin.enable-team";
        public ToolKind Kind => ToolKind.Write;

        public bool IsIdempotent => true;
        /// <summary>
        /// Lists the ActivityExchange pipeline as required because ExecuteAsync fetches exactly
        /// that type from ctx.Services; each read builds a new array.
        /// </summary>
        public System.Type[] RequiresPipelines =>
            new[] { typeof(Api.ActivityExchange.Session.PipelineActivityExchange) };
        public string[] Tags => new[] { "telbevex", "admin", "teams", "update" };
        public string BusyLabel(EnableTeamOnProjectInput _) => "Saving...";

        public async System.Threading.Tasks.Task<AEToolResult<ProjectTeamEnableResult>> ExecuteAsync(
            EnableTeamOnProjectInput input, ToolContext ctx, System.Threading.CancellationToken ct)
        {
            var p     = ctx.Services.Get<Api.ActivityExchange.Session.PipelineActivityExchange>();
            var api   = await p.ApiAsync();
            // When the pipeline has no current user, currentUser is null and the id sent falls
            // back to 0; the other four arguments pass straight through from the input.
            var resp  = await api.Admin_EnableTeam_PUTAsync(
                            untrusted_user_id: p.currentUser?.id ?? 0,
                            projectId: input.ProjectId,
                            teamTelbevexId: input.TeamTelbevexId,
                            enabled: input.Enabled,
                            teamAeId: input.TeamAeId,
                            target: Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
            ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Admin/EnableTeam");
            return AEToolResult<ProjectTeamEnableResult>.Ok(
                       ProjectTeamWire.Result(resp?.Item2),
                       new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
        }
    }
}
