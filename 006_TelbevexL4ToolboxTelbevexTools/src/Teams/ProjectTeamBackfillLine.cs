namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams
{
    /// <summary>One backfill row — written or skipped.</summary>
    public sealed record ProjectTeamBackfillLine(
        int    RelId,
        int    TeamTelbevexId,
        string TeamName,
        bool   Enabled,
        int    RtCBefore,
        int    TeamAeIdAfter,
        string TeamAeNameAfter,
        string Action,
        string Note,
        bool   Written);
}
