/*
 * Loads the blob files linked to a list of activity ids, using up to two API calls. A null or
 * empty id list returns an empty list without touching the pipeline. Otherwise the ids are posted
 * to the blob endpoint, and each returned row is converted and kept only if it becomes a BlobFile.
 * If any blobs were kept, one batch call fetches system attributes for all of them and copies them
 * onto the files with matching ids. Both responses are status-checked before their payloads are
 * read.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// ActivityIds may be null; ExecuteAsync treats that the same as an empty list.
/// </summary>
public sealed record GetBlobsForActivitiesInput(List<int> ActivityIds);

/// <summary>
/// GET blobs for a set of activity instances via
/// <c>Activity_Blobs_POSTAsync</c>. Returns the typed blob list (empty when no
/// blobs are linked).
///
/// <para>Pure READ. Idempotent.</para>
/// </summary>
public sealed class GetBlobsForActivitiesTool : IAETool<GetBlobsForActivitiesInput, List<BlobFile>>
{
    public string ToolId => "ae.activities.get-blobs-for-activities";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetBlobsForActivitiesInput _) => "Loading activity blobs...";

    public async Task<AEToolResult<List<BlobFile>?>> ExecuteAsync(
        GetBlobsForActivitiesInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var result = new List<BlobFile>();
        // Returning early skips both the pipeline lookup and the network calls when there is
        // nothing to ask for.
        if (input.ActivityIds is null || input.ActivityIds.Count == 0)
        {
            return AEToolResult<List<BlobFile>?>.Ok(result, new TrafficRouterCallInfo(ToolId));
        }

        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var gen = await api.Activity_Blobs_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            requestBody: input.ActivityIds);

        ApiShim.ThrowIfFaulted(gen?.Item1, "AE/Activity/Blobs");

        if (gen?.Item2?.Blobs is not null)
        {
            foreach (var row in gen.Item2.Blobs)
            {
                var legacy = ApiShim.ToLegacyObjFromSimple(row);
                // Rows that convert to anything other than a BlobFile are dropped without an
                // error.
                if (legacy is BlobFile bf) result.Add(bf);
            }
        }

        // The rows carry no system atts, while callers read each file's extension and name
        // (IsPdf, IsImage, the cache file name), so those come in one batch.
        if (result.Count > 0)
        {
            // Every kept blob id goes into a single request tagged with the BlobFile object type,
            // so three blobs cost one call rather than three.
            var atts = await api.Data_GetSystemAttsBatch_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                new Telbevex_L3_Operations_DataGetSystemAttsManyInput { ObjIds = result.Select(b => b.id).ToList(), ObjTypeId = (int)ObjTypes.BlobFile });
            ApiShim.ThrowIfFaulted(atts?.Item1, "Primitives/Data/SystemAttsBatch");
            // A null attribute payload iterates as empty. Null rows and rows whose ObjId matches
            // no kept blob are skipped, and Find takes the first match, so only one of two blobs
            // sharing an id would be filled.
            foreach (var row in atts?.Item2 ?? [])
                if (row != null && result.Find(b => b.id == row.ObjId) is BlobFile bf)
                    ApiShim.PopulateSystemAtts(bf, ApiShim.ToLegacyDataAttsFromSystemAtts(row.SystemAtts, (int)ObjTypes.BlobFile));
        }

        // The same list built above is returned, in the order the blob endpoint sent the rows.
        return AEToolResult<List<BlobFile>?>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
