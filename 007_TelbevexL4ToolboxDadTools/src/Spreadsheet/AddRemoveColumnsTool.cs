/*
 * Sends one request that adds and removes query columns on a temp table, identified by a reference
 * string, through the DAD API pipeline. ExecuteAsync takes the pipeline from the tool context and
 * gets its API client. It packs the pipe's user, project and team ids, together with the
 * serialised attribute lists, into a parameter object and posts it as JSON. The fault check on the
 * response runs before the success result is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;

/// <summary>
/// Add/remove query columns on the temp table referenced by
/// <paramref name="TempTableRef"/>.
/// </summary>
public sealed record AddRemoveColumnsInput(
    string TempTableRef,
    IReadOnlyList<QueryAttributeBase> NeedToRemove,
    IReadOnlyList<QueryAttributeBase> NeedToAdd);

public sealed class AddRemoveColumnsTool : IAETool<AddRemoveColumnsInput, bool>
{
    public string ToolId => "dad.spreadsheet.add-remove-columns";

    public ToolKind Kind => ToolKind.Write;

    public bool IsIdempotent => false;

    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };

    public string[] Tags => new[] { "dad", "spreadsheet" };

    public string BusyLabel(AddRemoveColumnsInput _) => "Updating columns...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        AddRemoveColumnsInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        Api.ActivityExchange.Client.Generated.ActivityExchangeApiClient api = await pipe.ApiAsync();

        // A null NeedToAdd or NeedToRemove list stays null here rather than becoming an empty
        // list, because the null-conditional Select short-circuits; each attribute is serialised
        // on its own through Serialise.
        var p = new AddRemoveColsParameter
        {
            untrusted_user_id = pipe.currentUser.id,
            proj_id           = pipe.proj_id,
            teamTelbevex_id        = pipe.teamTelbevex_id,
            tempTableRef      = input.TempTableRef,
            needToAdd         = input.NeedToAdd?.Select(x => x.Serialise()).ToList(),
            needToRemove      = input.NeedToRemove?.Select(x => x.Serialise()).ToList(),
        };

        // The same three ids go both into the call arguments and into the JSON body, and the
        // database target is fixed at DB_NONE.
        var result = await api.Spreadsheet_AddRemoveColumns_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE,
            p.SerializeToJson());
        // Only Item1 of the response is checked and Item2 is never read, so the tool's value is
        // true whenever this check returns.
        ApiShim.ThrowIfFaulted(result?.Item1, "DAD/Spreadsheet/AddRemoveColumns");

        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
