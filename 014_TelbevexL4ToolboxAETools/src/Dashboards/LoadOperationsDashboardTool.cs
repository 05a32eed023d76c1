/*
 * Loads the Operations dashboard through the AE API pipeline with a single call and turns the
 * generated response into the Base operations row types. The call is scoped by the pipeline's
 * current user, project and Telbevex team, plus an AE team id taken from the input. The response
 * status goes through the shim before any payload is read. KPI counts, aging buckets, forecast
 * months and forecast diagnostics are then copied field by field, with missing parts replaced by
 * zeros, empty lists or null, and returned in one OperationsDashboardData.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;

/// <summary>
/// Fetches every widget on the Operations dashboard from the
/// <c>Operations_Dashboard_GET</c> action in one round trip. Returns all widget data
/// in one <see cref="OperationsDashboardData" /> so the caller has a single typed
/// result to render from.
/// </summary>
public sealed class LoadOperationsDashboardTool : IAETool<LoadOperationsDashboardInput, OperationsDashboardData>
{
    public string ToolId => "ae.dashboards.operations.load";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// The pipeline listed here is the one that ExecuteAsync resolves from ctx.Services.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string[] Tags => ["composite"];

    public string BusyLabel(LoadOperationsDashboardInput _) => "Loading operations dashboard...";

    public async Task<AEToolResult<OperationsDashboardData>> ExecuteAsync(
        LoadOperationsDashboardInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The same pipe object supplies both the API client and the user, project and team ids
        // passed below.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // Only a Team input gives a non-zero AE team id: a Team with id 42 sends teamAe 42, while
        // any other object or null sends 0.
        int projTeamId = input.ProjectOrTeam is Telbevex.Base.Objects.Team t ? t.id : 0;

        var call = await api.Operations_Dashboard_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            teamAe: projTeamId,
            tempTableRef: input.TempTableRef ?? string.Empty,
            target: Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // The status part of the result goes to the shim with a route label before Item2 is
        // touched.
        Shims.ApiShim.ThrowIfFaulted(call?.Item1, "AE/Operations/Dashboard");

        var data = call?.Item2;
        var kpisRow = data?.Kpis;
        // A missing Kpis block yields a row whose counts are all zero, while MaxDaysOverdue and
        // AvgDaysOverdue stay null instead of becoming 0.
        var kpis = new Telbevex.Base.DataResults.Operations.spOps_Kpis_Row
        {
            TotalActivities = kpisRow?.TotalActivities ?? 0,
            ActiveCount = kpisRow?.ActiveCount ?? 0,
            FlaggedCount = kpisRow?.FlaggedCount ?? 0,
            AcceptedCount = kpisRow?.AcceptedCount ?? 0,
            OverdueCount = kpisRow?.OverdueCount ?? 0,
            AtRiskCount = kpisRow?.AtRiskCount ?? 0,
            OnTrackCount = kpisRow?.OnTrackCount ?? 0,
            NoDueDateCount = kpisRow?.NoDueDateCount ?? 0,
            MaxDaysOverdue = kpisRow?.MaxDaysOverdue,
            AvgDaysOverdue = kpisRow?.AvgDaysOverdue
        };

        // The list starts empty, so a response without AgingBuckets gives an empty list rather
        // than null. Bucket order is kept as returned.
        var aging = new List<Telbevex.Base.DataResults.Operations.spOps_AgingBucket_Row>();
        if (data?.AgingBuckets is { } abs)
        {
            foreach (var r in abs)
            {
                aging.Add(new Telbevex.Base.DataResults.Operations.spOps_AgingBucket_Row
                {
                    BucketOrder = r.BucketOrder,
                    BucketLabel = r.BucketLabel ?? string.Empty,
                    ActivityCount = r.ActivityCount,
                    TotalDaysOverdue = r.TotalDaysOverdue,
                    MaxDaysOverdue = r.MaxDaysOverdue,
                });
            }
        }

        var forecast = new List<Telbevex.Base.DataResults.Operations.spOps_ForecastMonth_Row>();
        if (data?.Forecast is { } fms)
        {
            foreach (var r in fms)
            {
                // DateTimeOffset.DateTime keeps the clock time and drops the offset, so MonthStart
                // carries DateTimeKind.Unspecified.
                forecast.Add(new Telbevex.Base.DataResults.Operations.spOps_ForecastMonth_Row
                {
                    MonthOrder = r.MonthOrder,
                    MonthStart = r.MonthStart.DateTime,
                    MonthLabel = r.MonthLabel ?? string.Empty,
                    CommittedCount = r.CommittedCount,
                    ProjectedCount = r.ProjectedCount,
                    TotalCount = r.TotalCount,
                    CommittedActivities = r.CommittedActivities,
                });
            }
        }

        // Unlike the KPIs, diagnostics stay null when the response has none, so callers must check
        // before reading them.
        Telbevex.Base.DataResults.Operations.spOps_ForecastDiagnostics_Row? forecastDiagnostics = null;
        var fdr = data?.ForecastDiagnostics;
        if (fdr is not null)
        {
            forecastDiagnostics = new Telbevex.Base.DataResults.Operations.spOps_ForecastDiagnostics_Row
            {
                ActivitiesInScope = fdr.ActivitiesInScope,
                RecurringActivities = fdr.RecurringActivities,
                ProjectedOccurrences = fdr.ProjectedOccurrences,
                CommittedOccurrences = fdr.CommittedOccurrences,
                TruncatedActivities = fdr.TruncatedActivities,
                MaxOccurrencesPerActivity = fdr.MaxOccurrencesPerActivity,
                WindowStart = fdr.WindowStart.DateTime,
                WindowEnd = fdr.WindowEnd.DateTime,
            };
        }

        var output = new OperationsDashboardData(
            kpis,
            aging,
            forecast,
            forecastDiagnostics);

        // The call info carries this tool's ToolId.
        return AEToolResult<OperationsDashboardData>.Ok(output, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
