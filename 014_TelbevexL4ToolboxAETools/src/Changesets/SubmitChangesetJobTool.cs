/*
 * Builds a change-set payload, posts it to the submit endpoint, and returns the job id the server
 * assigns. SubmitChangesetJobInput carries the same fields as UploadChangesetInput plus JobName.
 * AsUpload lets UploadChangesetTool.BuildPayload do the payload work, and JobName is set on the
 * payload afterwards. ExecuteAsync merges both parts of the response into one
 * TrafficRouterCallInfo and writes it to the scope's temp directory before deciding between Ok and
 * Failure.
 */
using System.IO;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Changesets;

/// <summary>
/// Submits a change-set asynchronously. The server records the request as a job and returns
/// a job id; the plugin then polls <see cref="ListChangesetJobsTool"/> for status.
/// </summary>
public sealed record SubmitChangesetJobInput(
    string? EmailSubject,
    List<ChangeSet> Changes,
    string? UdeSystemComments,
    string? UdeUserComments,
    List<FileAddition>? UdeFileAdditions,
    ChangeSetPayload.enSpecialCircumstances SpecialCircumstances,
    int TargetParentAE = 0,
    List<int>? TargetUserAeIds = null,
    string? TargetUserCategory = null,
    List<string>? Emails = null,
    string? IdempotencyActionId = null,
    long? SubmittedTicks = null,
    string? JobName = null)
{
    /// <summary>Forward to an <see cref="UploadChangesetInput"/> for payload building.</summary>
    public UploadChangesetInput AsUpload() => new(
        EmailSubject, Changes, UdeSystemComments, UdeUserComments,
        UdeFileAdditions, SpecialCircumstances, TargetParentAE,
        TargetUserAeIds, TargetUserCategory, Emails,
        IdempotencyActionId, SubmittedTicks);
}

/// <summary>
/// The int result is the server-assigned job id, valid only when positive.
/// </summary>
public sealed class SubmitChangesetJobTool : IAETool<SubmitChangesetJobInput, int>
{
    public string ToolId => "ae.changesets.submit-job";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string[] Tags => ["composite", "app-state-dependent"];

    public bool InvalidatesPivotTable => false;

    public string BusyLabel(SubmitChangesetJobInput _) => "Starting the save...";

    public async Task<AEToolResult<int>> ExecuteAsync(SubmitChangesetJobInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<AeApiPipeline>().Pipe;
        var scope = ctx.Services.Get<IScopeContext>();

        // AsUpload passes no JobName because UploadChangesetInput takes none, so it must be copied
        // onto the payload after building.
        var payload = UploadChangesetTool.BuildPayload(input.AsUpload(), scope);
        payload.JobName = input.JobName;

        var client = await pipeline.ApiAsync();
        var response = await client.ChangeSet_Submit_POSTAsync(
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            payload.SerializeToJson(), ct);

        // If the response, its second item or the conversion is null, a fresh call info already
        // flagged as an exception stands in, so the call ends as Failure.
        var callInfo = UploadChangesetTool.ConvertCallInfo(response?.Item2)
                       ?? new TrafficRouterCallInfo(ToolId) { exceptionEncountered = true };
        // The first response item carries a separate error status; its flag and messages are
        // folded into the call info so Failure reports them too.
        if (response?.Item1 is { ExceptionEncountered: true } legacy)
        {
            callInfo.exceptionEncountered = true;
            if (legacy.Msgs is { Count: > 0 } msgs)
                foreach (var m in msgs) callInfo.msgs.Add(m);
        }

        // Store the call info in the temp directory for debugging.
        callInfo.SerializeToPath(Path.Combine(scope.TempDirectory, $"{payload.Log_filename}_job.json"));

        // A job id of zero or below counts as failure even with no exception flag; e.g. result_int
        // 0 gives Failure(callInfo), while result_int 42 gives Ok(42).
        return callInfo.exceptionEncountered || callInfo.result_int <= 0
            ? AEToolResult<int>.Failure(callInfo)
            : AEToolResult<int>.Ok(callInfo.result_int, callInfo);
    }
}
