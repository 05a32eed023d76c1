/*
 * Runs an activity search on the server through the AE API pipeline and turns the reply into
 * legacy activity objects. ExecuteAsync builds a generated request from the input and posts it
 * with the pipeline's current user, project and team. It checks the reply status, then converts
 * each returned activity and keeps the ActivityInstance ones. The result pairs those activities
 * with the server's pre-cap row count.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Search;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Search;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

// Server-side search for activities. Returns the distinct activities and the total row
// count reported before the cap was applied.
public sealed class SearchActivitiesTool : IAETool<SearchActivitiesInput, Tuple2_ListActivityInstanceInt>
{
    public string ToolId => "ae.search.activities";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(SearchActivitiesInput _) => "Searching activities...";

    public async Task<AEToolResult<Tuple2_ListActivityInstanceInt>> ExecuteAsync(SearchActivitiesInput input, ToolContext ctx, CancellationToken ct)
    {
        var pAPI = ctx.Services.Get<AeApiPipeline>();

        var pipe = pAPI.Pipe;

        // Null states become an empty list and null text an empty string, so the request never
        // carries nulls for these fields; MaxResults is passed unchanged.
        var req = new Telbevex_L3_Operations_AE_SearchActivitiesInput
        {
            ProjOrTeamAeId = input.ProjOrTeamAE_id,
            VisibleActivityStates = input.VisibleActivityStates?.ToList() ?? [],
            SearchText = input.SearchText ?? string.Empty,
            MaxResults = input.MaxResults,
        };

        var api = await pipe.ApiAsync();

        var apiRes = await api.Activity_Search_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            input: req);

        // The status item is handed to ThrowIfFaulted with the endpoint label before any payload
        // is read.
        ApiShim.ThrowIfFaulted(apiRes?.Item1, "AE/Activity/Search");

        // Convert from Generated -> Legacy
        var activities = new List<ActivityInstance>();
        // A missing reply, payload or activity list gives an empty loop, so the result is an empty
        // list rather than an exception.
        foreach (var item in apiRes?.Item2?.Activities ?? [])
        {
            var obj = ApiShim.ToLegacyObjFromGeneric(item.Activity);
            if (obj is not null)
            {
                // System attributes are filled on every converted object, even one that the type
                // test below then drops.
                ApiShim.PopulateSystemAttsFromGeneric(obj, item.Activity?.SystemAtts);

                if (obj is ActivityInstance ai)
                {
                    activities.Add(ai);
                }
            }
        }

        // The collected list, in server order, is passed through SearchResultRules.DistinctById
        // before it is returned.
        var items = SearchResultRules.DistinctById(activities);

        // This count comes from the server, not from items.Count, so it can exceed the list
        // length; a missing reply or payload yields 0.
        var total_rows = apiRes?.Item2?.TotalRowsBeforeCap ?? 0;

        return AEToolResult<Tuple2_ListActivityInstanceInt>.Ok(
                    new Tuple2_ListActivityInstanceInt(items, total_rows),
                    new TrafficRouterCallInfo(ToolId));
    }
}
