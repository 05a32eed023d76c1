/*
 * Adds a planned column to a spreadsheet temp table with one POST on the AE API pipeline, taking
 * the user, project and team ids from the pipeline session rather than from the input.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

public sealed record AddSpreadsheetPlannedColumnInput(string TempTableRef, int RsId);

public sealed class AddSpreadsheetPlannedColumnTool : IAETool<AddSpreadsheetPlannedColumnInput, bool>
{
    public string ToolId => "ae.spreadsheet.column.add-planned";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Marked non-idempotent because each run sends another POST.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(AddSpreadsheetPlannedColumnInput _) => "Adding planned column...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AddSpreadsheetPlannedColumnInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var res = await (await pipe.ApiAsync()).Spreadsheet_AddPlannedColumn_POSTAsync(pipe.currentUser!.id, pipe.proj_id, pipe.teamTelbevex_id, input.RsId, input.TempTableRef ?? string.Empty, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // Throws on a faulted response, so reaching the Ok below means the POST succeeded; the
        // string tags where a failure came from.
        ApiShim.ThrowIfFaulted(res?.Item1, "AE/Spreadsheet/Column/Planned");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
