/*
 * Posts a final-results query for a spreadsheet temp table to the ActivityExchange API and returns
 * the answer as legacy QueryResults. ExecuteAsync gets the AeApiPipeline and a client from it. It
 * builds a FinalResultsParameter from the pipeline's user, project and team ids and the caller's
 * query attributes and temp table reference, then sends it as JSON to the V6 target. It checks the
 * fault part of the response before converting the payload.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

/// <summary>
/// Loads final results for a given set of query attributes and temp table reference.
/// Returns QueryResults as a typed AE tool.
/// </summary>
public sealed class LoadSpreadsheetFinalResultsTool
    : IAETool<LoadSpreadsheetFinalResultsInput, QueryResults>
{
    public string ToolId => "ae.spreadsheet.load-final-results";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(LoadSpreadsheetFinalResultsInput _) => "Loading spreadsheet results...";

    public async Task<AEToolResult<QueryResults>> ExecuteAsync(
        LoadSpreadsheetFinalResultsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var apiClient = await pipe.ApiAsync();

        // Qabs is passed through as given, and only a null TempTableRef is replaced, by an empty
        // string.
        var payload = new FinalResultsParameter
        {
            untrusted_user_id = pipe.currentUser.id,
            proj_id = pipe.proj_id,
            teamTelbevex_id = pipe.teamTelbevex_id,
            qabs = input.Qabs,
            tempTableRef = input.TempTableRef ?? string.Empty
        };

        var response = await apiClient.Spreadsheet_FinalResults_POSTAsync(
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            payload.SerializeToJson());

        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Spreadsheet/FinalResults");

        // The parentheses make the extension method run even on a null payload, so the converter
        // always receives the value, including null.
        var legacy = (response?.Item2).ToLegacyQueryResults();

        return AEToolResult<QueryResults>.Ok(legacy, new TrafficRouterCallInfo(ToolId));
    }
}

public sealed record LoadSpreadsheetFinalResultsInput(
    List<QueryAttributeBase> Qabs,
    string TempTableRef);
