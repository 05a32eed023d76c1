/*
 * Fetches the change-set jobs for the current user, project and team from the ActivityExchange API
 * and returns them as ChangeSetJobInfo objects. ExecuteAsync gets the AeApiPipeline from the tool
 * context and awaits its API client. It then calls the jobs endpoint against the V6 target and
 * hands the response status to the fault check. Each wire entry is converted with
 * GetChangesetJobTool.FromWire.
 */
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Changesets;

/// <summary>
/// Lists in-progress change-set jobs visible to the current user. Used by the plugin's
/// save-in-progress UI to poll the backend.
/// </summary>
public sealed class ListChangesetJobsTool : IAETool<ListChangesetJobsInput, List<ChangeSetJobInfo>>
{
    public string ToolId => "ae.changesets.list-jobs";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string[] Tags => ["composite"];

    public string BusyLabel(ListChangesetJobsInput _) => "Checking for saves in progress...";

    public async Task<AEToolResult<List<ChangeSetJobInfo>>> ExecuteAsync(ListChangesetJobsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipeline.ApiAsync();
        var response = await client.ChangeSet_Jobs_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, ct);
        // A null response passes null through to the fault check instead of failing on a member
        // access here.
        Shims.ApiShim.ThrowIfFaulted(response?.Item1, "AE/ChangeSet/Jobs");

        var jobs = new List<ChangeSetJobInfo>();
        // A null response or null job list yields an empty list, which is still returned as Ok.
        if (response?.Item2 is { } wireJobs)
        {
            foreach (var w in wireJobs)
            {
                var reader = GetChangesetJobTool.FromWire(w);

                // Entries that FromWire cannot convert are skipped, so one bad record does not
                // fail the whole listing.
                if (reader != null)
                    jobs.Add(reader);
            }
        }

        return AEToolResult<List<ChangeSetJobInfo>>.Ok(jobs, new TrafficRouterCallInfo(ToolId));
    }
}
