/*
 * Fetches the data attributes that match the string D for the current user, project and team and
 * returns them converted to DataAtt objects. Session and target come from the context, the reply's
 * fault part is checked, and the payload goes straight to the list converter.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// D has no default and must be given; Target defaults to AE.
/// </summary>
public sealed record AttributeMatchingDInput(
    string D,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>getAttributeMatchingD.</summary>
public sealed class AttributeMatchingDTool
    : IAETool<AttributeMatchingDInput, List<DataAtt>>
{
    public string ToolId => "ae.attribute.matching-d";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[]? Tags => new[] { "ae", "primitive", "attribute" };
    public string BusyLabel(AttributeMatchingDInput i) => "Loading...";

    public async Task<AEToolResult<List<DataAtt>>> ExecuteAsync(
        AttributeMatchingDInput input, ToolContext ctx, CancellationToken ct)
    {
        var (session, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await session.ApiAsync();
        // A null D is sent as an empty string, so the endpoint never receives null.
        var raw = await client.Attribute_MatchingD_GETAsync(
            session.currentUser.id, session.proj_id, session.teamTelbevex_id,
            input.D ?? string.Empty, target);
        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Attribute/MatchingD");
        return AEToolResult<List<DataAtt>>.Ok(
            ApiShim.ToLegacyDataAttListFromTelbevexDto(raw?.Item2),
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
