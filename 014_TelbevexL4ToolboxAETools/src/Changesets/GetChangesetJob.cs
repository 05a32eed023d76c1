using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Changesets;

/// <summary>
/// Asks for the progress of one change-set save <c>job</c>.
/// </summary>
/// <param name="JobId">The job to ask about.</param>
public sealed record GetChangesetJobInput(int JobId);

/// <summary>
/// Current progress of a save <c>job</c>. A job that doesn't come back is reported as a failure.
/// </summary>
public sealed class GetChangesetJobTool
    : IAETool<GetChangesetJobInput, ChangeSetJobInfo>
{
    /// <summary>The stable tool identifier.</summary>
    public string ToolId => "ae.changesets.get-job";

    /// <summary>This is a <see cref="ToolKind.Read"/>: it only reports; it starts nothing and changes nothing.</summary>
    public ToolKind Kind => ToolKind.Read;

    /// <summary>True: asking about a job changes nothing.</summary>
    public bool IsIdempotent => true;

    /// <summary>
    /// Requests the AE API connection from <see cref="ToolContext.Services"/>.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <summary>
    /// The Changeset tools wear the "composite" tag.
    /// </summary>
    public string[] Tags => ["composite"];

    /// <summary>"Checking the save..."</summary>
    public string BusyLabel(GetChangesetJobInput input) => "Checking the save...";

    /// <summary>
    /// Reports the job's progress counts and lists of saved and not-saved activities.
    /// </summary>
    /// <param name="input">The job id.</param>
    /// <param name="ctx">The tool's run context.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <exception cref="InvalidOperationException">The job didn't come back.</exception>
    public async Task<AEToolResult<ChangeSetJobInfo>> ExecuteAsync(
        GetChangesetJobInput input, ToolContext ctx, CancellationToken ct)
    {
        // The user, project and team ids used by the call all come from this pipeline, not from
        // the input; only the job id is chosen by the caller.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // Unlike the feed-read call, this one passes the cancellation token, so a cancelled wait
        // ends the request itself.
        var res = await api
            .ChangeSet_Job_GETAsync(input.JobId, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6, ct)
            .ConfigureAwait(false);

        // The label names the endpoint in the thrown fault, which keeps job failures apart from
        // other AE calls in logs.
        ApiShim.ThrowIfFaulted(res?.Item1, "AE/ChangeSet/Job");
        // After the fault check, a reply with no job still throws rather than returning an empty
        // result, so callers never see a null job from a successful call.
        var w = res?.Item2 ?? throw new InvalidOperationException(
            $"AE/ChangeSet/Job: no job #{input.JobId} came back.");

        // FromWire returns null only for null input, and null was ruled out above, so the result
        // here always holds a job.
        return AEToolResult<ChangeSetJobInfo>.Ok(FromWire(w), new(ToolId));
    }

    /// <summary>
    /// Copies a generated job progress into the clean model. The dates are converted to UTC;
    /// a missing name becomes empty and a missing list an empty one.
    /// </summary>
    internal static ChangeSetJobInfo? FromWire(Telbevex_Base_CompositeObjects_ChangeSetJobInfo? src) =>
        src is null ? null
            : new ChangeSetJobInfo
            {
                JobId = src.JobId,
                Name = src.Name ?? string.Empty,
                Status = (ChangeSetJobStatus)src.Status,
                BatchesDone = src.BatchesDone,
                BatchesTotal = src.BatchesTotal,
                ActivitiesTotal = src.ActivitiesTotal,
                ActivitiesSaved = src.ActivitiesSaved,
                // Empty lists, not null ones.
                SavedActivityIds = src.SavedActivityIds?.ToList() ?? [],
                NotSavedActivityIds = src.NotSavedActivityIds?.ToList() ?? [],
                Message = src.Message,
                StartedUtc = src.StartedUtc?.UtcDateTime,
                FinishedUtc = src.FinishedUtc?.UtcDateTime
            };
}
