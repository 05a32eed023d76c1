/*
 * Loads the full view of one work package's activities. It takes the user, project and team IDs
 * from the shared AE API pipeline and makes one API call. It then maps the returned activity rows
 * and weekly signature rows into a WbsWorkPackageActivities record along with the aggregate row
 * counts and timestamps. A null result still produces a record, with empty lists, MaxRows taken
 * from the input and TotalRows of 0.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Full per-WorkPackage screen data — calls <c>Wbs_WorkPackageActivities_GET</c>
/// and maps the result into <see cref="WbsWorkPackageActivities"/>.
/// </summary>
public sealed class GetWbsWorkPackageActivitiesTool
    : IAETool<GetWbsWorkPackageActivitiesInput, WbsWorkPackageActivities>
{
    public string           ToolId         => "ae.wbs.get-work-package-activities";
    public ToolKind         Kind           => ToolKind.Read;
    public bool             IsIdempotent   => true;
    public Type[]           RequiresPipelines => [typeof(AeApiPipeline)];
    public string[]         Tags           => ["composite"];

    public string BusyLabel(GetWbsWorkPackageActivitiesInput _) => "Loading activities...";

    public async Task<AEToolResult<WbsWorkPackageActivities>> ExecuteAsync(
        GetWbsWorkPackageActivitiesInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();

        // The session context comes from the pipeline, so the input only supplies the work package
        // and the row cap.
        var tuple = await client.Wbs_WorkPackageActivities_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            WorkPackageId: input.WorkPackageId,
            MaxRows: input.MaxRows);
        // The fault part of the tuple is checked before Item2 is read, and a null tuple reaches
        // the check as null.
        ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/Wbs/WorkPackageActivities");
        var result = tuple?.Item2;

        var activities = new List<WbsActivityWithTimes>();
        if (result?.Activities is { } actCollection)
        {
            foreach (var row in actCollection)
            {
                // Each row's fields are copied into a simple-object row so the shared converter
                // can build the legacy object. A row whose conversion is not an ActivityInstance
                // is dropped, so Activities.Count can be smaller than the number of rows returned.
                if (ApiShim.ToLegacyObjFromSimple(new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_AE_SimpleObjRow
                {
                    Id = row.Id,
                    A  = row.A,
                    B  = row.B,
                    C  = row.C,
                    D  = row.D,
                    E  = row.E
                }) is ActivityInstance ai)
                {
                    // The per-instance ticks stay nullable and are passed through unchanged beside
                    // the converted activity.
                    activities.Add(new WbsActivityWithTimes(ai, row.StartedTicks, row.AcceptedTicks));
                }
            }
        }

        var signatures = new List<WbsWeeklySignature>();
        if (result?.Signatures is { } sigCollection)
        {
            foreach (var row in sigCollection)
            {
                // Week start ticks become a DateTime of unspecified kind; for example, 0 ticks
                // gives midnight on 1 January of year 1.
                signatures.Add(new WbsWeeklySignature(new DateTime(row.WeekStartTicks), row.Count));
            }
        }

        // Null-coalescing keeps the record complete when the result is null: MaxRows falls back to
        // input.MaxRows, TotalRows falls back to 0, and the aggregate timestamps stay null.
        return AEToolResult<WbsWorkPackageActivities>.Ok(
            new WbsWorkPackageActivities(
                activities,
                result?.MaxRows ?? input.MaxRows,
                result?.TotalRows ?? 0,
                result?.StartedTicks,
                result?.AcceptedTicks,
                result?.LastSignedTicks,
                signatures),
            new TrafficRouterCallInfo(ToolId));
    }
}
