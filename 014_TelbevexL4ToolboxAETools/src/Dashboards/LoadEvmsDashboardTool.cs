/*
 * Calls the AE Evms dashboard endpoint once for the current pipe user, project and team and
 * rebuilds the payload as local EvmsDashboardData records. After a fault check, the KPI strip,
 * folder rollup, drill rows, weekly BCWP/ACWP deltas, BCWS anchors and sign-off markers are each
 * copied field by field in API order. Anything missing in the payload becomes a zero or an empty
 * list instead of failing. The two static helpers turn the API's DateTimeOffset values into
 * DateOnly, dropping the offset and the time of day.
 */
using Telbevex.Base.Business.Evms;
using Telbevex.Base.DataResults.Evms;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;

/// <summary>
/// Input for Earned Value dashboard. <see cref="TempTableRef"/> names the temp table
/// holding the EVMS data.
/// </summary>
public sealed record LoadEvmsDashboardInput(
    string TempTableRef,
    int    MaxDrillRows      = 500,
    bool   IncludeTimeSeries = true);

/// <summary>
/// Loads the EVMS Earned Value dashboard:
/// KPI strip, folder rollup, activity drill-down, plus weekly BCWP/ACWP velocity
/// + BCWS anchors for the client-side curve, plus the
/// in-window sign-off markers the client overlays on the curve.
/// </summary>
public sealed class LoadEvmsDashboardTool : IAETool<LoadEvmsDashboardInput, EvmsDashboardData>
{
    /// <summary>
    /// The same ToolId is also put into the TrafficRouterCallInfo attached to the result, so
    /// renaming it changes how results are labelled too.
    /// </summary>
    public string         ToolId          => "ae.dashboards.evms.load";
    public ToolKind       Kind            => ToolKind.Read;
    public bool           IsIdempotent    => true;
    /// <summary>
    /// ExecuteAsync fetches this same AeApiPipeline type from ctx.Services.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(Telbevex.Api.ActivityExchange.Session.AeApiPipeline)];
    public string[]       Tags            => ["composite"];
    public string         BusyLabel(LoadEvmsDashboardInput _) => "Loading Earned Value dashboard...";

    public async Task<AEToolResult<EvmsDashboardData>> ExecuteAsync(
        LoadEvmsDashboardInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipe provides the user, project and team ids sent with the request; only the temp
        // table, row cap and time-series flag come from the input.
        var pipe = ctx.Services.Get<Telbevex.Api.ActivityExchange.Session.AeApiPipeline>().Pipe;
        // A null TempTableRef is sent as an empty string.
        var r    = await (await pipe.ApiAsync()).Evms_Dashboard_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.TempTableRef ?? "", input.MaxDrillRows, input.IncludeTimeSeries,
            Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // The fault check runs before any part of the payload is read, yet every later access
        // still uses ?. because the payload or its parts may be null.
        ApiShim.ThrowIfFaulted(r?.Item1, "AE/Evms/Dashboard");

        // Each KPI the payload lacks becomes 0, so a missing Kpis object gives a strip of all
        // zeros.
        var kpis = r?.Item2?.Kpis;
        var drillKpis = new EvmsDashboardKpis(
            TotalActivities: kpis?.TotalActivities ?? 0,
            WithLinesCount: kpis?.WithLinesCount  ?? 0,
            WithActualsCount: kpis?.WithActualsCount ?? 0,
            AcceptedCount:  kpis?.AcceptedCount   ?? 0,
            BacHours:       kpis?.BacHours        ?? 0,
            BacDollars:     kpis?.BacDollars      ?? 0,
            BcwpHours:      kpis?.BcwpHours       ?? 0,
            BcwpDollars:    kpis?.BcwpDollars     ?? 0,
            AcwpHours:      kpis?.AcwpHours       ?? 0,
            AcwpDollars:    kpis?.AcwpDollars     ?? 0);

        // Folders and drill rows are copied one to one in the order the API returns them; a null
        // collection leaves the list empty but never null.
        var folders = new List<EvmsDashboardFolder>();
        var apiFolders = r?.Item2?.Folders;
        if (apiFolders is not null)
        {
            foreach (var f in apiFolders)
            {
                folders.Add(new EvmsDashboardFolder(
                    f.FolderLabel, f.ActivityCount, f.WithLinesCount,
                    f.BacHours, f.BacDollars, f.BcwpHours, f.BcwpDollars, f.AcwpHours, f.AcwpDollars));
            }
        }

        var drill = new List<EvmsDashboardActivityRow>();
        var apiDrill = r?.Item2?.DrillRows;
        if (apiDrill is not null)
        {
            foreach (var d in apiDrill)
            {
                drill.Add(new EvmsDashboardActivityRow(
                    d.ActivityId, d.ActivityName, d.FolderLabel, d.ActivityState, d.EvTechnique,
                    d.LineCount, d.PctComplete, d.BcwpFactor,
                    d.BcwsHours, d.BcwsDollars, d.BcwpHours, d.BcwpDollars, d.AcwpHours, d.AcwpDollars));
            }
        }

        // Both series go through MapWeekly, so a missing series becomes an empty list rather than
        // null.
        var bcwpWeekly = MapWeekly(r?.Item2?.BcwpWeekly);
        var acwpWeekly = MapWeekly(r?.Item2?.AcwpWeekly);

        // Window start, finish and due date may be absent on an anchor; ToDateOnly keeps them null
        // instead of inventing a date.
        var bcwsAnchors = new List<EvmsBcwsAnchor>();
        var apiAnchors  = r?.Item2?.BcwsAnchors;
        if (apiAnchors is not null)
        {
            foreach (var a in apiAnchors)
            {
                bcwsAnchors.Add(new EvmsBcwsAnchor(
                    ActivityId:   a.ActivityId,
                    BcwsHours:    a.BcwsHours,
                    BcwsDollars:  a.BcwsDollars,
                    WindowStart:  ToDateOnly(a.WindowStart),
                    WindowFinish: ToDateOnly(a.WindowFinish),
                    WindowDurationDays: a.WindowDurationDays,
                    DueDate:      ToDateOnly(a.DueDate)));
            }
        }

        // SignedAt keeps the wall-clock time as sent and drops the offset, so it is not converted
        // to UTC or to local time.
        var markers = new List<EvmsSignoffMarker>();
        var apiMarkers = r?.Item2?.Markers;
        if (apiMarkers is not null)
        {
            foreach (var m in apiMarkers)
            {
                markers.Add(new EvmsSignoffMarker(
                    ActivityId:  m.ActivityId,
                    ActivityName: m.ActivityName,
                    StateBefore: m.StateBefore,
                    StateAfter:  m.StateAfter,
                    SignedAt:    m.SignedAt.DateTime,
                    SignedBy:    m.SignedBy));
            }
        }

        // Each of the five lists handed over here is non-null, even when the API sent nothing for
        // it.
        return AEToolResult<EvmsDashboardData>.Ok(new EvmsDashboardData(
            Kpis: drillKpis, Folders: folders, Rows: drill,
            BcwpWeekly: bcwpWeekly,
            AcwpWeekly: acwpWeekly,
            BcwsAnchors: bcwsAnchors,
            Markers: markers),
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }

    /// <summary>
    /// Turns each API row into a week start and the hour and dollar deltas; for a week start of
    /// 00:00 at offset +02:00 the date stays that calendar day rather than shifting to the UTC day
    /// before.
    /// </summary>
    private static List<EvmsWeeklyDelta> MapWeekly(
        ICollection<Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_AE_EvmsWeeklyDeltaRow>? rows)
    {
        var list = new List<EvmsWeeklyDelta>();
        if (rows is null) return list;
        foreach (var r in rows)
        {
            list.Add(new EvmsWeeklyDelta(
                WeekStart:    DateOnly.FromDateTime(r.WeekStart.DateTime),
                HoursDelta:   r.HoursDelta,
                DollarsDelta: r.DollarsDelta));
        }
        return list;
    }

    /// <summary>
    /// Null stays null; otherwise the offset and the time of day are dropped, so only the calendar
    /// date as sent remains.
    /// </summary>
    private static DateOnly? ToDateOnly(DateTimeOffset? value)
        => value is null ? (DateOnly?)null : DateOnly.FromDateTime(value.Value.DateTime);
}
