/*
 * Copies an ExportToApiRow into the generated API row type and posts it to the write-row endpoint,
 * returning the server's integer result. The pipeline's user, project and team ids go in the call
 * arguments, separate from the ids carried inside the row itself. A faulted status throws before
 * any result is built.
 */
using Telbevex.Base.Objects.Dad;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Dad.Tools.Writes;

public sealed record InsertRowInput(ExportToApiRow Row);

public sealed class InsertRowTool : IAETool<InsertRowInput, int>
{
    public string ToolId => "dad.write.row";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Not idempotent, so repeating a call posts the row again.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "write"];
    public string BusyLabel(InsertRowInput _) => "Saving...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        InsertRowInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // A null row returns 0 at once, without resolving the pipeline or calling the API.
        if (input.Row is null) return AEToolResult<int>.Ok(0, new TrafficRouterCallInfo(ToolId));
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var row = input.Row;
        // Nullable string fields become empty strings, so the request body never carries null
        // text. The id fields and columns_for_insert are copied unchanged.
        var apiRow = new Telbevex_Base_Objects_Dad_ExportToApiRow
        {
            Untrusted_user_id = row.untrusted_user_id, Proj_id = row.proj_id,
            TeamTelbevex_id = row.teamTelbevex_id,
            Columns_for_insert = row.columns_for_insert, External_to_dad_id = row.external_to_dad_id,
            TagName = row.tagName ?? string.Empty, LayerName = row.layerName ?? string.Empty,
            Match_type = row.match_type ?? string.Empty, Match_value = row.match_value ?? string.Empty,
            Column_values = row.column_values ?? string.Empty,
            LocationHierarchy = row.locationHierarchy ?? string.Empty,
            TypeHierarchy = row.typeHierarchy ?? string.Empty
        };
        var response = await api.Write_Row_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE, apiRow);
        ApiShim.ThrowIfFaulted(response?.Item1, "DAD/Write/Row");
        // A null response or result gives 0.
        return AEToolResult<int>.Ok(response?.Item2 ?? 0, new TrafficRouterCallInfo(ToolId));
    }
}
