/*
 * Adds a general-data column to an existing spreadsheet temp table with a single POST through the
 * shared AE API pipeline, and returns true once the response carries no fault. The user and team
 * ids come from the pipeline's session state, while the project id comes from the input.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

public sealed record AddSpreadsheetGeneralDataColumnInput(int ProjId, int TeamAeId, string TempTableRef, int GdId);

public sealed class AddSpreadsheetGeneralDataColumnTool : IAETool<AddSpreadsheetGeneralDataColumnInput, bool>
{
    public string ToolId => "ae.spreadsheet.column.add-general-data";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(AddSpreadsheetGeneralDataColumnInput _) => "Adding column...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AddSpreadsheetGeneralDataColumnInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // A null TempTableRef is sent as an empty string, and currentUser is assumed to be set by
        // the time a tool runs.
        var res = await (await pipe.ApiAsync()).Spreadsheet_AddGeneralDataColumn_POSTAsync(pipe.currentUser!.id, input.ProjId, pipe.teamTelbevex_id, input.GdId, input.TeamAeId, input.TempTableRef ?? string.Empty, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(res?.Item1, "AE/Spreadsheet/Column/GeneralData");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
