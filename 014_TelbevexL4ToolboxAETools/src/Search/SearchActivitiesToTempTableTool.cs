/*
 * Runs a server-side activity search whose matches go into a temp table, and returns a reference
 * to that table. ExecuteAsync gets the API pipeline from the context, calls the search endpoint,
 * checks the response for a fault, and then wraps the reference in a successful result.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Search;

/// <summary>
/// Searches activities into a server temp table and returns the table's name.
/// Requires an authenticated AE session (see `IAETool.RequiresPipelines`).
/// </summary>
public sealed class SearchActivitiesToTempTableTool : IAETool<SearchActivitiesToTempTableInput, string>
{
    /// <inheritdoc/>
    public string ToolId => "ae.search.activities-to-temp-table";

    /// <inheritdoc/>
    public ToolKind Kind => ToolKind.Write;

    /// <inheritdoc/>
    public bool IsIdempotent => false;

    /// <inheritdoc/>
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <inheritdoc/>
    public string BusyLabel( SearchActivitiesToTempTableInput a ) => "Searching activities...";

    /// <inheritdoc/>
    public async Task<AEToolResult<string>> ExecuteAsync( SearchActivitiesToTempTableInput input, ToolContext ctx, CancellationToken ct )
    {
        // The pipeline supplies the API client plus the user, project and team ids passed below.
        var ep = ctx.Services.Get<AeApiPipeline>().Pipe;
        // A null state list or search text is sent as an empty list or string, never as null.
        var r = await ( await ep.ApiAsync().ConfigureAwait( false ) )
            .Activity_SearchToTempTable_POSTAsync( ep.currentUser.id, ep.proj_id, ep.teamTelbevex_id, Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_AE_SearchActivitiesToTempTableInput {
                    ProjOrTeamAeId = input.ProjOrTeamAE_id,
                    VisibleActivityStates = input.VisibleActivityStates?.ToList() ?? new List<int>(),
                    SearchText = input.SearchText ?? string.Empty,
                    UserTelbevexId = ep.currentUser.id,
                } ).ConfigureAwait( false );
        // The fault check runs before the table reference is read.
        ApiShim.ThrowIfFaulted( r?.Item1, "AE/Activity/SearchToTempTable" );
        // A null response or payload still yields success, carrying an empty string.
        return AEToolResult<string>.Ok( r?.Item2?.TempTableRef ?? string.Empty, new Base.TrafficRouterCallInfo( ToolId ) );
    }
}
