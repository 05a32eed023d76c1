using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams;

/// <summary>
/// <see cref="ProjectTeamBackfillResult"/> is the decoded Keep/Fix/Map/Create/Skip/
/// Unreachable classification and, on apply, what was written - one row per
/// existing share link.
/// </summary>
public sealed record ProjectTeamBackfillResult(
    int ProjectId,
    string ProjectName,
    bool Applied,
    List<ProjectTeamBackfillLine> Lines,
    int Keep, int Fix, int Map, int Create, int Skip, int Unreachable, int Written, int MapByName = 0)
{
    /// <summary>
    /// True when the run found links that need a Fix, Map, MapByName or Create,
    /// i.e. an apply is needed.
    /// </summary>
    public bool HasWork => Fix + Map + MapByName + Create > 0;

    /// <summary>
    /// The number of links an apply would write (Fix + Map + MapByName + Create).
    /// It excludes Unreachable.
    /// </summary>
    public int ToWrite => Fix + Map + MapByName + Create;
}

/// <summary>What to back-fill and how.</summary>
public sealed record ProjectTeamBackfillInput(int ProjectId, bool Apply, bool MatchByName = false);

/// <summary>
/// Checks, and with <see cref="ProjectTeamBackfillInput.Apply"/> repairs, the AE team
/// links of a project. <see cref="ProjectTeamBackfillInput.MatchByName"/> adds the
/// name-equality fallback.
/// </summary>
public sealed class AdminBackfillTeamsTool
    : IAETool<ProjectTeamBackfillInput, ProjectTeamBackfillResult>
{
    /// <inheritdoc/>
    public string ToolId => "telbevex.admin.backfill-teams";
    /// <inheritdoc/>
    public ToolKind Kind => ToolKind.Write;
    /// <inheritdoc/>
    public bool IsIdempotent => false;
    /// <inheritdoc/>
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    /// <inheritdoc/>
    public string[] Tags => ["telbevex", "admin", "teams", "update"];

    /// <summary>
    /// Reads as a check when <see cref="ProjectTeamBackfillInput.Apply"/> is false,
    /// and as a backfill otherwise.
    /// </summary>
    public string? BusyLabel(ProjectTeamBackfillInput i) =>
        i.Apply ? "Backfilling team records..." : "Checking team records...";

    /// <inheritdoc/>
    public async Task<AEToolResult<ProjectTeamBackfillResult>> ExecuteAsync(
        ProjectTeamBackfillInput input, ToolContext ctx, CancellationToken ct)
    {
        // The exchange pipeline must be registered, since RequiresPipelines lists it; the API
        // client is obtained per call from it.
        var ape = ctx.Services.Get<PipelineActivityExchange>();
        var api = await ape.ApiAsync();

        // With no signed-in user the server receives user id 0. The same call both checks and
        // writes; only input.Apply decides whether anything is changed, and MatchByName adds the
        // name-equality fallback on the server side.
        var res = await api.Admin_BackfillTeams_PUTAsync(
            ape.currentUser?.id ?? 0,
            input.ProjectId,
            input.Apply,
            input.MatchByName,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange,
            ct);
        // A faulted response throws here before decoding, so a failure is never reported as an
        // empty result.
        ApiShim.ThrowIfFaulted(res?.Item1, "Telbevex/Admin/BackfillTeams");
        // A null payload is left to the decoder, which throws rather than returning zero totals.
        return AEToolResult<ProjectTeamBackfillResult>.Ok(ProjectTeamWire.Backfill(res?.Item2),
            new TrafficRouterCallInfo(ToolId));
    }
}
