using System.Collections.Generic;

using Telbevex.Base.Business.Evms;

namespace Telbevex.Base.DataResults.Evms
{
    /// <summary>
    /// The shape the EVMS dashboard controller renders into: current-state
    /// KPIs, folder cards with activity rows, weekly BCWP/ACWP deltas for the
    /// charts, BCWS anchors, and sign-off markers for the BCWP chart.
    /// </summary>
    public sealed record EvmsDashboardData(
        EvmsDashboardKpis Kpis,
        IReadOnlyList<EvmsDashboardFolder> Folders,
        IReadOnlyList<EvmsDashboardActivityRow> Rows,
        IReadOnlyList<EvmsWeeklyDelta> BcwpWeekly,
        IReadOnlyList<EvmsWeeklyDelta> AcwpWeekly,
        IReadOnlyList<EvmsBcwsAnchor> BcwsAnchors,
        IReadOnlyList<EvmsSignoffMarker> Markers);
}
