/*
 * Runs a spreadsheet build on the DAD API as a write tool. The input's temp-table reference and id
 * list are sent together with the current user, project and team ids taken from the shared
 * DadApiPipeline, and the integer in the reply becomes the tool result. IsIdempotent is false, so
 * a repeated call is not declared harmless.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;

/// <summary>
/// Ids may be null; ExecuteAsync then sends an empty list in its place.
/// </summary>
public sealed record BuildSpreadsheetInput(string TempTableRef, List<int> Ids);

/// <summary>
///     See <see cref="BuildSpreadsheetInput"/> for the input.
/// </summary>
public sealed class BuildSpreadsheetTool : IAETool<BuildSpreadsheetInput, int>
{
    public string ToolId                                  => "dad.spreadsheet.build";
    public ToolKind Kind                                  => ToolKind.Write;
    public bool IsIdempotent                              => false;
    public Type[] RequiresPipelines                       => new[] { typeof(DadApiPipeline) };
    public string[] Tags                                  => new[] { "dad", "spreadsheet" };
    public string BusyLabel(BuildSpreadsheetInput input) => "Building spreadsheet...";

    public async Task<AEToolResult<int>> ExecuteAsync(BuildSpreadsheetInput input, ToolContext ctx, CancellationToken ct)
    {
        var api = ctx.Services.Get<DadApiPipeline>().Pipe;
        // The awaited ApiAsync yields the client, and DB_NONE is passed as the database target;
        // the reply is used as a pair, with Item1 checked for faults and Item2 returned.
        var resp = await (await api.ApiAsync()).Spreadsheet_Build_POSTAsync(api.currentUser.id, api.proj_id, api.teamTelbevex_id, input.TempTableRef, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE, input.Ids ?? new List<int>());
        ApiShim.ThrowIfFaulted(resp?.Item1, "DAD/Spreadsheet/Build");
        // If resp itself is null, the result falls back to 0, the default int.
        return AEToolResult<int>.Ok(resp?.Item2 ?? default, new TrafficRouterCallInfo(ToolId));
    }
}
