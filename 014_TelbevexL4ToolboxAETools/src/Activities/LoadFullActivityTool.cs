using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.LinkedData;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>AE activity full-detail load. Calls the API pipeline directly.
/// The WorldMatch (branch comparison) wrapper is resolved only when the loaded header carries
/// a branch reference and the input asks for it; otherwise that step is skipped.</summary>
public sealed class LoadFullActivityTool : IAETool<LoadFullActivityInput, ActivityFullyLoaded>
{
    public string ToolId => "ae.activities.load-fully-loaded";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public System.Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string[] Tags => ["app-state-dependent"];
    public string BusyLabel(LoadFullActivityInput _) => "Loading activity...";

    public async Task<AEToolResult<ActivityFullyLoaded>> ExecuteAsync(
        LoadFullActivityInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;

        // The DAD pipeline is optional: a host without it still runs.
        var dadPipe = ctx.Services.TryGet<DadApiPipeline>(out var dadSlot) ? dadSlot?.Pipe : null;
        var scopeCtx = ctx.Services.Get<IScopeContext>();
        // With no team in scope, 0 is sent as the team id rather than failing the load.
        int teamId = scopeCtx.TeamAE?.id ?? 0;
        TelbevexConstants.TelbevexRoles role = scopeCtx.CurrentRole;

        // The loaded activity and its last-modified ticks are requested in parallel.
        var client = await pipe.ApiAsync();
        // Both calls are started before either is awaited, so the two requests overlap; WhenAll
        // then waits for both even if one faults.
        var loadedTask = client.Activity_Loaded_GETAsync(input.ActivityId, teamId, pipe.currentUser!.id,
            pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        var lastModifiedTask = client.Activity_LastModifiedTicks_GETAsync(
            input.ActivityId, pipe.currentUser!.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        await System.Threading.Tasks.Task.WhenAll(loadedTask, lastModifiedTask).ConfigureAwait(false);

        // Reading Result here cannot block, because WhenAll has already completed.
        var loadedResult = loadedTask.Result;

        // The header call's fault is checked first, so a failed load is reported even when the
        // last-modified call also failed.
        if (FailureIfFaulted(loadedResult?.Item1, "AE/Activity/Loaded", ToolId) is { } failure)
        {
            return failure;
        }

        var loadedPayload = loadedResult?.Item2;

        // A missing payload without a fault yields an empty success result, and the last-modified
        // result is then never inspected.
        if (loadedPayload is null)
        {
            return AEToolResult<ActivityFullyLoaded>.Ok(new ActivityFullyLoaded(),
                new TrafficRouterCallInfo(ToolId));
        }

        var lastModifiedResult = lastModifiedTask.Result;

        if (FailureIfFaulted(lastModifiedResult?.Item1, "AE/Activity/LastModifiedTicks", ToolId) is
            { } lastModifiedFailure)
        {
            return lastModifiedFailure;
        }

        // A null result or payload leaves lastModified null; it is passed on as is, not replaced
        // by zero.
        long? lastModified = lastModifiedResult?.Item2?.Ticks;

        var adapted = AflProjections.BuildLegacyAfl(loadedPayload, lastModified, teamId, role);

        // The wrapper exists only when the header carries a WorldMatch reference.
        // Scopes whose world DB is of the Kedge category use the LinkedThing relation.
        if (adapted.WorldMatch is not null && input.IncludeDadWrapper)
        {
            int worldMatchId = adapted.WorldMatch.rtB;
            var legacySingleDb = scopeCtx.Project?.dbInfoWorld;
            // The legacy LinkedThing route is chosen only for the Kedge category; a null project or
            // DB info falls back to the DAD route (which itself falls back to LinkedThing).
            bool useLegacyLinkedThing = legacySingleDb?.B is DbConnInfo.Category.Kedge;
            // Both loaders are passed as delegates, so only the route ResolveAsync picks makes a
            // request. The null-forgiving dadPipe is guarded by hasDadReader.
            adapted.DadWrapper = await LinkedObjectWrapperLoad.ResolveAsync(
                    isDadShape: !useLegacyLinkedThing,
                    hasDadReader: dadPipe is not null,
                    readDad: () => LoadDadWrapperViaApi(dadPipe!, worldMatchId),
                    readKedge: () => LoadKedgeWrapperViaLinkedThing(pipe, input.ActivityId));
        }

        return AEToolResult<ActivityFullyLoaded>.Ok(adapted, new TrafficRouterCallInfo(ToolId));
    }

    // Isolated access: a faulted call or any exception yields null, never a thrown failure.
    private static async Task<DadObjectWrapper?> LoadDadWrapperViaApi(
        PipelineActivityExchange dadPipe, int xObjId)
    {
        // Ids of zero or below skip the request entirely and give no wrapper.
        if (xObjId <= 0)
        {
            return null;
        }

        try
        {
            var client = await dadPipe.ApiAsync();
            var result = await client.Obj_DadWrapper_GETAsync(
                dadPipe.currentUser!.id, dadPipe.proj_id, dadPipe.teamTelbevex_id, xObjId,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);

            // A faulted call gives null rather than a partial wrapper, so wrapper failure never
            // fails the whole load.
            return result?.Item1?.ExceptionEncountered == true
                ? null
                : DadWrapperProjections.BuildLegacyDadWrapper(result?.Item2);
        }
        catch
        {
            return null;
        }
    }

    // The dedicated /LinkedThing/Get endpoint against the main DB connection.
    // Isolated - a fault returns null.
    private static async Task<DadObjectWrapper?> LoadKedgeWrapperViaLinkedThing(
        PipelineActivityExchange pipe, int activityId)
    {
        // The lookup is keyed by the activity id, not the WorldMatch id, and non-positive ids give
        // no wrapper.
        if (activityId <= 0)
        {
            return null;
        }

        try
        {
            var client = await pipe.ApiAsync();
            var result = await client.LinkedThing_Get_GETAsync(
                activityId, pipe.currentUser!.id, pipe.proj_id, pipe.teamTelbevex_id,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
            return result?.Item1?.ExceptionEncountered == true
                ? null
                : DadWrapperProjections.BuildKedgeWrapper(result?.Item2);
        }
        catch
        {
            return null;
        }
    }

    // Failure of a loaded-activity companion call: null = success. Every fault is
    // reported uniformly as 'failed', with the call-info's fault detail.
    private static AEToolResult<ActivityFullyLoaded>? FailureIfFaulted(
        Telbevex_Base_TrafficRouterCallInfo? callinfo, string operationLabel, string toolId) =>
        callinfo?.ExceptionEncountered == true
            ? AEToolResult<ActivityFullyLoaded>.Failure(
                ApiShim.ToLegacyCallInfo(callinfo, toolId),
                $"{operationLabel} failed: {ApiShim.FaultDetail(callinfo)}")
            : null;
}
