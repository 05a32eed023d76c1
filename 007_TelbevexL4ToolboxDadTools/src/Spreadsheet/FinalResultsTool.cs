/*
 * Fetches the final spreadsheet results for a temporary table reference from the DAD API and
 * returns them as a PivotEs. The call uses the API client and the user, project and team ids from
 * the context's DadApiPipeline. The reply status goes through ApiShim.ThrowIfFaulted before the
 * payload is used.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.Base;
using Telbevex.Base.PivotData;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;

public sealed class FinalResultsTool : IAETool<FinalResultsInput, PivotEs>
{
    public string ToolId      => "dad.spreadsheet.final-results";
    public ToolKind Kind      => ToolKind.Read;
    public bool IsIdempotent  => true;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags      => ["dad", "spreadsheet"];
    public string BusyLabel(FinalResultsInput e) => "Loading...";

    public async Task<AEToolResult<PivotEs>> ExecuteAsync(
        FinalResultsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api  = await pipe.ApiAsync();
        var r = await api.Spreadsheet_FinalResults_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.TempTableRef, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        ApiShim.ThrowIfFaulted(r?.Item1, "DAD/Spreadsheet/FinalResults");
        // The payload is converted to PivotEs with DadWrapperProjections.RoundTripJson. When that
        // gives null, a new empty PivotEs is returned, so the Ok result never carries a null
        // value.
        return AEToolResult<PivotEs>.Ok(
            DadWrapperProjections.RoundTripJson<PivotEs>(r?.Item2) ?? new PivotEs(),
            new TrafficRouterCallInfo(ToolId));
    }
}
