/*
 * Loads the email-option attributes for a given project or team id and maps each returned row into
 * a new DataAtt. The id and B are copied directly, DataType and E are cast to DataAtt enums, and a
 * null D is replaced with an empty string. The output keeps the server's row order.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Attributes;

public sealed record GetEmailAttributesInput(int ProjOrTeamAEId);

public sealed class GetEmailAttributesTool : IAETool<GetEmailAttributesInput, List<DataAtt>>
{
    public string ToolId => "ae.attributes.get-email-attributes";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines { get; } = [typeof(AeApiPipeline)];

    public string BusyLabel(GetEmailAttributesInput _) => "Loading email attributes...";

    public async Task<AEToolResult<List<DataAtt>>> ExecuteAsync(
        GetEmailAttributesInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe!;
        // The caller's ProjOrTeamAEId is sent in addition to the project and team ids already held
        // by the pipe.
        var raw = await (await pipe.ApiAsync()).EmailOptions_Attributes_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.ProjOrTeamAEId, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/EmailOptions/Attributes");

        var result = new List<DataAtt>();
        // A null at any level (response, payload or Attributes) leads to an empty list below.
        var rows = raw?.Item2?.Attributes;
        if (rows is null)
            return AEToolResult<List<DataAtt>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        foreach (var row in rows)
        {
            // The enum casts do not validate, so a server integer with no named member is kept as
            // that raw number instead of throwing.
            result.Add(new DataAtt
            {
                id       = row.Id,
                B        = row.B,
                C        = (DataAtt.DataTypes)row.DataType,
                D        = row.D ?? string.Empty,
                E        = (DataAtt.Category)row.E
            });
        }
        return AEToolResult<List<DataAtt>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
