/*
 * Fetches the data attributes the ActivityExchange API reports for a spreadsheet temp table and
 * returns them as legacy DataAtt objects. ExecuteAsync gets the AeApiPipeline from the tool
 * context and an API client from it. It then calls the GET endpoint with the current user, project
 * and team ids, the temp table reference and the V6 database target. It checks the fault part of
 * the response before converting the payload.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

/// <summary>
/// Lists the data attributes available for the given spreadsheet temp table.
/// </summary>
public sealed class FindAllAvailableSpreadsheetDataAttsTool
    : IAETool<FindAllAvailableSpreadsheetDataAttsInput, List<DataAtt>>
{
    public string ToolId => "ae.spreadsheet.find-available-data-atts";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(FindAllAvailableSpreadsheetDataAttsInput _) => "Loading available attributes...";

    public async Task<AEToolResult<List<DataAtt>>> ExecuteAsync(
        FindAllAvailableSpreadsheetDataAttsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var apiClient = await pipe.ApiAsync();
        var response = await apiClient.Spreadsheet_AvailableDataAtts_GETAsync(
            (int?)pipe.currentUser.id, (int?)pipe.proj_id, (int?)pipe.teamTelbevex_id,
            input.TempTableRef ?? string.Empty, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // Item1 and Item2 are read through ?. so a null response reaches both ApiShim calls as
        // null instead of throwing here.
        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Spreadsheet/AvailableDataAtts");

        var result = ApiShim.ToLegacyDataAttListFromTelbevexDto(response?.Item2);
        return AEToolResult<List<DataAtt>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
