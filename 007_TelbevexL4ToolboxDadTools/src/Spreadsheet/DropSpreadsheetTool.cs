/*
 * Drops the spreadsheet temp table named by the input through the DAD API's GET drop route. It
 * uses the user, project and team ids held by the DadApiPipeline. It is marked idempotent, and
 * once the reply passes ThrowIfFaulted it returns true; the reply's second item is not read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;

public sealed record DropSpreadsheetInput(string TempTableRef);

/// <summary>
///     See <see cref="DropSpreadsheetInput"/> for the input.
/// </summary>
public sealed class DropSpreadsheetTool : IAETool<DropSpreadsheetInput, bool>
{
    public string ToolId                                  => "dad.spreadsheet.drop";
    public ToolKind Kind                                  => ToolKind.Write;
    public bool IsIdempotent                              => true;
    public Type[] RequiresPipelines                       => new[] { typeof(DadApiPipeline) };
    public string[] Tags                                  => new[] { "dad", "spreadsheet" };
    public string BusyLabel(DropSpreadsheetInput input)  => "Cleaning up...";

    public async Task<AEToolResult<bool>> ExecuteAsync(DropSpreadsheetInput input, ToolContext ctx, CancellationToken ct)
    {
        var api = ctx.Services.Get<DadApiPipeline>().Pipe;
        // Unlike the build call, no id list is sent: only the temp-table reference and the DB_NONE
        // target.
        var resp = await (await api.ApiAsync()).Spreadsheet_Drop_GETAsync(api.currentUser.id, api.proj_id, api.teamTelbevex_id, input.TempTableRef, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        ApiShim.ThrowIfFaulted(resp?.Item1, "DAD/Spreadsheet/Drop");
        // The true is fixed, so a failed drop can surface only through ThrowIfFaulted, never as a
        // false result.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
