using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

// ============================================================================
// 1) Activities DeriveActivityDueDates — wraps Activity/DeriveDueDates
//
//   * Server-side, per call, the default activities of the work packages in
//     scope get their due window derived from the work package design
//     start/finish, and an event is raised per write.
//   * The call is repeated sequentially while the server reports remaining
//     activities and the last call still wrote something.
//   * Scope ids go in as the relevant work package instance ids and
//     DbTarget=DbSingle pins the call to this team.
// ============================================================================

/// <param name="ScopeObjIds">IDs of the <c>WorkPackages.Instance</c> rows to derive activity due dates for.</param>
/// <param name="ProjOrTeamAeId">Project-or-team <c>Tms.id</c> scoping the call.</param>
/// <param name="Overwrite">When <c>true</c>, re-derive and overwrite activity windows that already have one. Defaults to <c>false</c> (skip windows already set).</param>
public sealed record DeriveActivityDueDatesInput(List<int> ScopeObjIds, int ProjOrTeamAeId, bool Overwrite = false);

/// <param name="WorkPackagesInScope">Work packages examined for this call.</param>
/// <param name="WorkPackagesWithoutWindow">Work packages whose design has no start/finish — not usable for derivation.</param>
/// <param name="ActivitiesConsidered">Default activities inspected across the scope for this call window.</param>
/// <param name="ActivitiesWritten">Activities whose due window was written (StartDueDate set). Cumulative across tool chunked calls.</param>
/// <param name="ActivitiesUnchanged">Activities that already had a window and were skipped (no clobber).</param>
/// <param name="ActivitiesOverridden">Activities that already had a window but were re-derived because <c>Overwrite</c> was requested.</param>
/// <param name="EventsRaised">ActivityChange events raised for the writes. Cumulative across chunked calls.</param>
public sealed record DeriveActivityDueDatesResult(
    int WorkPackagesInScope,
    int WorkPackagesWithoutWindow,
    int ActivitiesConsidered,
    int ActivitiesWritten,
    int ActivitiesUnchanged,
    int ActivitiesOverridden,
    int EventsRaised);

/// <summary>
/// Wraps Activity/DeriveDueDates and returns the merged counts from all the continuation calls made
/// for one scope.
/// </summary>
public sealed class DeriveActivityDueDatesTool : IAETool<DeriveActivityDueDatesInput, DeriveActivityDueDatesResult>
{
    // Upper bound on the sequential continuation calls made for one scope.
    private const int MaxCallsPerScope = 500;

    public string ToolId => "ae.activities.derive-due-dates";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// A repeat run with Overwrite false skips windows that already exist; with Overwrite true it
    /// derives them again, and events are raised per write.
    /// </summary>
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(DeriveActivityDueDatesInput a) => "Deriving due dates from the schedule...";

    public async Task<AEToolResult<DeriveActivityDueDatesResult>> ExecuteAsync(
        DeriveActivityDueDatesInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipeline.ApiAsync();

        // Non-positive ids are skipped (never sent to the backend).
        // Distinct preserves first-seen order across the scope.
        var ids = (input.ScopeObjIds ?? new List<int>()).Where(id => id > 0).Distinct().ToList();

        // The scope-wide counts are overwritten by each reply, and the write and event counts are
        // summed, so with zero calls or a null first reply every field stays 0.
        int inScope = 0, withoutWindow = 0, considered = 0,
            writtenTotal = 0, changedTotal = 0, overriddenTotal = 0, eventsTotal = 0;
        // Only the latest call's writes are not yet counted as "unchanged" by a later call, so
        // this is the amount to leave in when correcting the unchanged count below. Example: with
        // writes of 40, 30 and 5, the last call sees 70 of its own windows as existing, so 75 - 5
        // = 70 is subtracted.
        int lastWritten = 0;

        // The calls run one after another because each one depends on the server's remaining count
        // from the previous call. The cap limits a scope to 500 round trips even if the server
        // keeps reporting work.
        for (int call = 0; call < MaxCallsPerScope; call++)
        {
            var reply = await api.Activity_DeriveDueDates_POSTAsync(
                untrusted_user_id:         pipeline.currentUser.id,
                proj_id:         pipeline.proj_id,
                teamTelbevex_id:         pipeline.teamTelbevex_id,
                projOrTeamAeId:    input.ProjOrTeamAeId,
                overwrite:         input.Overwrite,
                target:          Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                relevantWorkPackageInstanceObjIds: ids,
                cancellationToken: ct);
            // Faults throw before the payload is read, so a failed call never adds partial counts
            // to the totals.
            ApiShim.ThrowIfFaulted(reply?.Item1, "AE/Activity/DeriveDueDates");
            var outp = reply?.Item2;
            // A reply with no payload but no fault ends the loop with whatever totals are already
            // collected, and is not treated as an error.
            if (outp is null) break;

            // Scope-wide tallies are taken from the latest call; writes and
            // events accumulate across calls.
            inScope = outp.WorkPackagesInScope;
            withoutWindow = outp.WorkPackagesWithoutWindow;
            considered = outp.ActivitiesConsidered;
            changedTotal = outp.ActivitiesUnchanged;
            overriddenTotal = outp.ActivitiesOverridden;
            writtenTotal += outp.ActivitiesWritten;
            eventsTotal += outp.EventsRaised;

            lastWritten = outp.ActivitiesWritten;
            // Stop when nothing remains, or when a call wrote nothing, since repeating a call that
            // made no progress would spin until MaxCallsPerScope; the last reply's counts are kept
            // either way.
            if (outp.ActivitiesRemaining <= 0 || outp.ActivitiesWritten <= 0) break;   // done, or stalled on contention
        }

        // Activities written by earlier calls already have a window when the
        // last call inspects them and are counted "unchanged" there; take
        // them back out.
        changedTotal = Math.Max(0, changedTotal - (writtenTotal - lastWritten));

        return AEToolResult<DeriveActivityDueDatesResult>.Ok(
            new DeriveActivityDueDatesResult(inScope, withoutWindow, considered,
                writtenTotal, changedTotal, overriddenTotal, eventsTotal),
            new TrafficRouterCallInfo(ToolId));
    }
}
