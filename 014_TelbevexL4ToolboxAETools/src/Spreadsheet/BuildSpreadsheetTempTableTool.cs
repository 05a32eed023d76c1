/*
 * Builds the per-team spreadsheet temp table from a source activity table with one GET on the AE
 * API pipeline. It returns the table's reference, which the column-add tools take as TempTableRef,
 * so this runs before columns are added.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

public sealed record BuildSpreadsheetTempTableInput(int TeamAeId, string SourceActivityTable);

/// <summary>
/// Build the per-team spreadsheet to be edited, returning the temp table ref
/// that the column-add calls carry.
/// </summary>
public sealed class BuildSpreadsheetTempTableTool : IAETool<BuildSpreadsheetTempTableInput, string>
{
    public string ToolId => "ae.spreadsheet.build-temp-table";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(BuildSpreadsheetTempTableInput _) => "Building spreadsheet table...";

    public async Task<AEToolResult<string>> ExecuteAsync(BuildSpreadsheetTempTableInput input, ToolContext ctx, CancellationToken ct)
    {
        // A null or empty source table is rejected before any API call is made.
        if (string.IsNullOrEmpty(input.SourceActivityTable))
            throw new ArgumentException("Invalid spreadsheet reference (SourceActivityTable was empty).", nameof(input));

        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var res = await (await pipe.ApiAsync()).Spreadsheet_TempTable_GETAsync(
            pipe.currentUser!.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.TeamAeId, input.SourceActivityTable, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(res?.Item1, "AE/Spreadsheet/TempTable");
        // A fault has already thrown above; a missing payload or ref comes back as an empty
        // string, not null, so callers should test for empty.
        return AEToolResult<string>.Ok(res?.Item2?.TempTableRef ?? string.Empty, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
