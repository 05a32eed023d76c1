/*
 * Looks up where an attribute set is used through the Activity Exchange API and returns summary
 * counts plus placement rows. The tool is registered as read-only and idempotent, and it needs the
 * AeApiPipeline. ExecuteAsync takes that pipeline from the tool context and calls the used-on
 * endpoint with the pipeline's current user, project and team ids plus the input ids. It passes
 * the response status to ApiShim.ThrowIfFaulted, then maps the payload into an AttributeSetUsage
 * record.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Attributes;

/// <summary>
/// AttributeId defaults to 0 and is sent to the endpoint unchanged.
/// </summary>
public sealed record AttributeSetUsageInput(int SetId, int AttributeId = 0);

public sealed record AttributeSetPlacementInfo(
    int HeaderId, int TemplateId, string TypeName, string Section, string Label,
    int Slot, bool Comments, int CommentCount);

public sealed record AttributeSetUsage(int SetId, string SetName, int MemberCount,
    int Types, int Placements, int Comments, int CapturedValues, int Shadows, int LooseTypes,
    IReadOnlyList<AttributeSetPlacementInfo> Rows);

public sealed class GetAttributeSetUsageTool : IAETool<AttributeSetUsageInput, AttributeSetUsage>
{
    public string ToolId => "ae.attribute-sets.used-on";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(AttributeSetUsageInput input) => "Finding where the set is used...";

    public async Task<AEToolResult<AttributeSetUsage>> ExecuteAsync(AttributeSetUsageInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();
        var result = await client.AttributeSet_UsedOn_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.SetId,
            input.AttributeId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            ct);
        // The status in Item1 is checked before the payload in Item2 is read.
        ApiShim.ThrowIfFaulted(result?.Item1, "AE/AttributeSet/UsedOn");
        var o = result?.Item2;
        // A null result or payload gives an all-zero usage for the requested SetId, with an empty
        // name and no rows. Otherwise a null SetName becomes "".
        var usage = o == null
            ? new AttributeSetUsage(input.SetId, "", 0, 0, 0, 0, 0, 0, 0, Array.Empty<AttributeSetPlacementInfo>())
            : new AttributeSetUsage(o.SetId, o.SetName ?? "", o.MemberCount, o.Types, o.Placements, o.Comments,
                o.CapturedValues, o.Shadows, o.LooseTypes, AttributeSetToolMapping.Rows(o.Rows));
        // The call info is tagged with this tool's ToolId.
        return AEToolResult<AttributeSetUsage>.Ok(usage, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
