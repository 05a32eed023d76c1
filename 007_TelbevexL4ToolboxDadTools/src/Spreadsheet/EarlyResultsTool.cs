/*
 * Reads early spreadsheet results for a temp table as a read-only, idempotent tool. The client
 * comes from the DadApiPipeline's ApiAsync. The call passes the current user, project and team ids
 * with the temp-table reference and the DB_NONE target, and the reply's first item is handed to
 * ThrowIfFaulted. Its second item is then converted to Tuple2_ListWorldAttributeRowPivotEs by
 * RoundTripJson.
 */
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;

public sealed record EarlyResultsInput(string TempTableRef);

/// <summary>
///     See <see cref="EarlyResultsInput"/> for the input.
/// </summary>
public sealed class EarlyResultsTool : IAETool<EarlyResultsInput, Tuple2_ListWorldAttributeRowPivotEs>
{
    public string ToolId                                  => "dad.spreadsheet.early-results";
    public ToolKind Kind                                  => ToolKind.Read;
    public bool IsIdempotent                              => true;
    public System.Type[] RequiresPipelines                => new[] { typeof(DadApiPipeline) };
    public string[] Tags                                  => new[] { "dad", "spreadsheet" };
    public string BusyLabel(EarlyResultsInput input)     => "Loading...";

    public async Task<AEToolResult<Tuple2_ListWorldAttributeRowPivotEs>> ExecuteAsync(EarlyResultsInput input, ToolContext ctx, CancellationToken ct)
    {
        var api = ctx.Services.Get<DadApiPipeline>().Pipe;
        var resp = await (await api.ApiAsync()).Spreadsheet_EarlyResults_GETAsync(api.currentUser.id, api.proj_id, api.teamTelbevex_id, input.TempTableRef, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        ApiShim.ThrowIfFaulted(resp?.Item1, "DAD/Spreadsheet/EarlyResults");
        // resp?.Item2 is passed even when resp is null, leaving that case to RoundTripJson.
        return AEToolResult<Tuple2_ListWorldAttributeRowPivotEs>.Ok(DadWrapperProjections.RoundTripJson<Tuple2_ListWorldAttributeRowPivotEs>(resp?.Item2), new TrafficRouterCallInfo(ToolId));
    }
}
