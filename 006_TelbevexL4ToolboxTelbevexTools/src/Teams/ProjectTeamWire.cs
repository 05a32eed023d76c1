using Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams;

/// <summary>
/// Wire (<c>Telbevex_*</c>) -> toolbox decode for team back-fill and enable. Nullable fields
/// are normalized here so callers never hand-roll defaults.
/// </summary>
internal static class ProjectTeamWire
{
    /// <summary>
    /// Decodes a (project, team) link-projection back-fill result.
    /// </summary>
    public static ProjectTeamBackfillResult Backfill(Telbevex_L3_Operations_Telbevex_ProjectTeamBackfillOutput? o)
    {
        // A missing body is treated as an error rather than as a project with no links, so a check
        // never silently reports nothing to do.
        if (o is null)
        {
            throw new InvalidOperationException("The server returned no result for the team-record backfill.");
        }

        // Missing rows decode to an empty list, and null text fields become empty strings, so
        // callers can read every line without null checks.
        var lines = o.Rows?.Select(r => new ProjectTeamBackfillLine(
            r.RelId,
            r.TeamTelbevexId,
            r.TeamName ?? string.Empty,
            r.Enabled,
            r.RtCBefore,
            r.TeamAeIdAfter,
            r.TeamAeNameAfter ?? string.Empty,
            r.Action ?? string.Empty,
            r.Note ?? string.Empty,
            r.Written)).ToList() ?? [];

        // Totals come from the server, not from counting the rows; when they are absent every
        // count is 0, so HasWork is then false even if rows exist.
        var t = o.Totals;
        return new ProjectTeamBackfillResult(
            o.ProjectId,
            o.ProjectName ?? string.Empty,
            o.Applied,
            lines,
            t?.Keep ?? 0,
            t?.Fix ?? 0,
            t?.Map ?? 0,
            t?.Create ?? 0,
            t?.Skip ?? 0,
            t?.Unreachable ?? 0,
            t?.Written ?? 0,
            t?.MapByName ?? 0);
    }

    /// <summary>
    /// Decodes a share-link enable (join-table re-enable or link create) result.
    /// </summary>
    public static ProjectTeamEnableResult Result(Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_EnableTeamResponse? r)
    {
        // Same rule as the back-fill: no response is an error, not a default result.
        if (r is null)
        {
            throw new InvalidOperationException("The server returned no result for the team enable.");
        }

        return new ProjectTeamEnableResult(
            r.RelId,
            r.RelCreated,
            r.Enabled,
            r.TeamAeId,
            r.TeamAeCreated);
    }

    /// <summary>
    /// Decodes the real AE team objects list for a project.
    /// </summary>
    public static List<ProjectTeamObject> Objects(Telbevex_L3_Operations_Telbevex_ProjectTeamListAeObjectsOutput? o) =>
        o?.Objects?.Select(x => new ProjectTeamObject(x.Id, x.Name ?? string.Empty, x.MappedTeamTelbevexId)).ToList()
        ?? [];
}
