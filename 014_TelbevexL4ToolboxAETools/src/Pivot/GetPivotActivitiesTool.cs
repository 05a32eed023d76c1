/*
 * Fetches the pivot-tree activity rows for a caller's temp-table chunk from the Activity Exchange
 * API and maps them to the legacy row shape. ExecuteAsync resolves the AeApiPipeline listed in
 * RequiresPipelines and posts the chunk reference and row cap, scoped by the pipeline's current
 * user, project and team. It then checks the call's status and rebuilds each returned activity as
 * an ActivityInstance before copying its fields into a row.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// AE: refresh the client-driven pivot-tree activity rows — the legacy <c>db.spPivot_Activities2</c>. The
/// chunk lives in the caller's <see cref="GetPivotActivitiesInput.TempTableRef"/> temp table; this returns
/// the materialized <see cref="PivotActivitiesPage"/> of <see cref="spPivot_Activities2_Row"/> rows.
/// <see cref="AEToolResult{T}.EventLogs"/> is always empty for this tool.
/// </summary>
public sealed class GetPivotActivitiesTool : IAETool<GetPivotActivitiesInput, PivotActivitiesPage>
{
    public string ToolId => "ae.pivot.get-activities";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public System.Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetPivotActivitiesInput a) => "Loading pivot activities...";

    public async Task<AEToolResult<PivotActivitiesPage>> ExecuteAsync(
        GetPivotActivitiesInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // A null TempTableRef is sent as an empty string, and MaxResults becomes the request's
        // MaxRows.
        var c = await (await pipe.ApiAsync()).Pivot_Activities_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6,
            new Telbevex_L3_Operations_AE_PivotGetActivitiesInput
            {
                TempTableRef = input.TempTableRef ?? string.Empty,
                MaxRows = input.MaxResults,
            });
        // The status in Item1 goes through ThrowIfFaulted, tagged with the route name, before
        // Item2 is read.
        ApiShim.ThrowIfFaulted(c?.Item1, "AE/Pivot/Activities");

        var rows = new List<spPivot_Activities2_Row>();
        // With no payload or no Activities list, the page is empty, MaxRows echoes the requested
        // MaxResults and TotalRows is 0.
        if (c?.Item2?.Activities is not { } fetched)
        {
            return AEToolResult<PivotActivitiesPage>.Ok(
                new PivotActivitiesPage(rows, input.MaxResults, 0),
                new TrafficRouterCallInfo(ToolId));
        }

        foreach (var r in fetched)
        {
            // Rebuild the hydrated ActivityInstance from the contract row's activity.
            Obj? obj = ApiShim.ToLegacyObjFromGeneric(r.Activity);
            if (obj != null) ApiShim.PopulateSystemAttsFromGeneric(obj, r.Activity?.SystemAtts);
            // Rows whose activity does not convert to an ActivityInstance are dropped, so rows can
            // hold fewer entries than the server returned.
            if (obj is not ActivityInstance ai) continue;

            rows.Add(new spPivot_Activities2_Row
            {
                id = ai.id,
                B = ai.B,
                C = ai.C,
                D = ai.D,
                E = ai.E,
                SystemAtts = ai.SystemAtts,
                Ruleset_id = r.RulesetId,
                Seq = r.Seq,
            });
        }

        // Reaching here means c and Item2 are non-null. MaxRows and TotalRows come from the
        // server, not from rows.Count, so with 5 fetched and 1 dropped the page holds 4 rows yet
        // reports the server's total.
        return AEToolResult<PivotActivitiesPage>.Ok(
            new PivotActivitiesPage(rows, c.Item2.MaxRows, c.Item2.TotalRows),
            new TrafficRouterCallInfo(ToolId));
    }
}
