/*
 * Adds a template-attribute column to a spreadsheet temp table through one POST on the AE API
 * pipeline, then reports true. The project, user and team ids are read from the pipeline session,
 * and only DaId and the temp table ref come from the input.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

public sealed record AddSpreadsheetTemplateAttributeDataColumnInput(string TempTableRef, int DaId);

public sealed class AddSpreadsheetTemplateAttributeDataColumnTool : IAETool<AddSpreadsheetTemplateAttributeDataColumnInput, bool>
{
    public string ToolId => "ae.spreadsheet.column.add-template-att";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(AddSpreadsheetTemplateAttributeDataColumnInput _) => "Adding attribute column...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AddSpreadsheetTemplateAttributeDataColumnInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // A null TempTableRef is replaced by an empty string before the call, so no local null
        // check stops it.
        var res = await (await pipe.ApiAsync()).Spreadsheet_AddTemplateAttributeDataColumn_POSTAsync(pipe.currentUser!.id, pipe.proj_id, pipe.teamTelbevex_id, input.DaId, input.TempTableRef ?? string.Empty, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(res?.Item1, "AE/Spreadsheet/Column/TemplateAtt");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
