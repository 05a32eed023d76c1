/*
 * Fills a shared user cache with users fetched by id from the activity-exchange API, skipping ids
 * the cache already holds. ExecuteAsync returns early for a null or empty list and filters out
 * cached ids and duplicates. It then requests the remaining ids in chunks produced by SplitList
 * with a size of 100. Each returned row is rebuilt into a legacy User, given its system attributes
 * and added to the cache. Rows that don't rebuild as a User are skipped. Every return path reports
 * true.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Scopes;

public sealed record UpdateCachedAEUsersInput(List<int> TelbevexIds);

/// <summary>
/// Tool that dedups incoming ids against <see cref="IAEUserCache"/>, invokes the wrapper API
/// in batches of 100, and populates the cache with rebuilt legacy <see cref="Telbevex.Base.Objects.User"/> instances.
/// </summary>
public sealed class UpdateCachedAEUsersTool : IAETool<UpdateCachedAEUsersInput, bool>
{
    public string ToolId => "ae.scopes.update-cached-ae-users";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[] Tags => new[] { "composite", "cache" };

    public string BusyLabel(UpdateCachedAEUsersInput _) => "Loading AE users...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        UpdateCachedAEUsersInput input, ToolContext ctx, CancellationToken ct)
    {
        // Null or empty input is a no-op that reports true before any service or API client is
        // resolved.
        if (input.TelbevexIds is null || input.TelbevexIds.Count == 0)
            return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        IAEUserCache              cache = ctx.Services.Get<IAEUserCache>();
        ActivityExchangeApiClient api  = await pipe.ApiAsync();

        // dedup against cache inputs
        var toFetch = input.TelbevexIds
            .Where(id => !cache.Exists(u => u.C == id))
            .Distinct()
            .ToList();

        // Cached users are matched by their C field against each id. For example, ids [7, 7, 9]
        // with 9 cached leave [7]; when every id is cached, no request is made.
        if (toFetch.Count == 0)
            return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        // Chunks are posted one after another, so users from earlier chunks are already in the
        // cache when a later chunk is requested.
        foreach (List<int> batch in Telbevex.Base.Helpers.SplitList(toFetch, 100))
        {
            var tuple = await api.User_FromTelbevexIds_POSTAsync(
                untrusted_user_id: pipe.currentUser.id,
                proj_id: pipe.proj_id,
                teamTelbevex_id: pipe.teamTelbevex_id,
                target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                ids: batch);

            ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/User/FromTelbevexIds");

            // A batch whose response has no Users list adds nothing, and the loop moves on to the
            // next batch.
            if (tuple?.Item2?.Users is not null)
            {
                foreach (Telbevex_L3_Operations_AE_UserRow row in tuple.Item2.Users)
                {
                    var legacy = ApiShim.ToLegacyObjFromSimple(row.User) as Telbevex.Base.Objects.User;
                    if (legacy is null) continue;
                    ApiShim.PopulateSystemAttsFromSimple(legacy, row.SystemAtts);
                    cache.Add(legacy);
                }
            }
        }

        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
