using Telbevex.Base.DataResults.Operations;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;

/// <summary>
/// The Operations-Dashboard bundle: KPI headline, aging buckets, the
/// expected-volume forecast, and the one-row forecast diagnostics.
/// </summary>
public sealed record OperationsDashboardData(
    spOps_Kpis_Row Kpis,
    List<spOps_AgingBucket_Row> Aging,
    List<spOps_ForecastMonth_Row> Forecast,
    spOps_ForecastDiagnostics_Row ForecastDiagnostics);
