/*
 * Removes a column from a spreadsheet temp table through the AE API pipeline. ExecuteAsync sends a
 * DELETE with the pipeline's user, project and team, the column type, Param1 and the temp table
 * reference, checks the reply status, and reports success.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

using System;
using System.Threading;
using System.Threading.Tasks;

using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

// "Remove spreadsheet column" tool. Not idempotent.
public sealed class RemoveSpreadsheetColumnTool : IAETool<RemoveSpreadsheetColumnInput, bool>
{
    public string ToolId => "ae.spreadsheet.column.remove";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(RemoveSpreadsheetColumnInput _) => "Removing column...";

    public async Task<AEToolResult<bool>> ExecuteAsync(RemoveSpreadsheetColumnInput input, ToolContext ctx, CancellationToken ct)
    {
        var pAPI = ctx.Services.Get<AeApiPipeline>();

        var pipe = pAPI.Pipe;

        // A null TempTableRef is sent as an empty string, and the target is always DbTarget V6.
        var apiRes = await (await pipe.ApiAsync()).Spreadsheet_RemoveColumn_DELETEAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                input.ColType, input.Param1, input.TempTableRef ?? string.Empty, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(apiRes?.Item1, "AE/Spreadsheet/Column");

        // The value is always true; a faulted reply is left to ThrowIfFaulted above.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
