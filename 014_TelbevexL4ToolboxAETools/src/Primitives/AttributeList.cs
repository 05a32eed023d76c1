/*
 * Fetches attribute entries, optionally filtered by category, for the current user, project and
 * team, and turns each returned tuple into a Tuple4_DataAttIntIntInt. Session and target are
 * resolved first, and the reply's fault part is checked before the result list is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Category defaults to null and is passed to the endpoint unchanged; Target defaults to AE.
/// </summary>
public sealed record AttributeListInput(string? Category = null,
                                        ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>getAttributeList — Tuple4_DataAttIntIntInt by optional Category.</summary>
public sealed class AttributeListTool
    : IAETool<AttributeListInput, List<Tuple4_DataAttIntIntInt>>
{
    public string ToolId => "ae.attribute.list";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[]? Tags => new[] { "ae", "primitive", "attribute" };
    public string BusyLabel(AttributeListInput i) => "Loading...";

    public async Task<AEToolResult<List<Tuple4_DataAttIntIntInt>>> ExecuteAsync(
        AttributeListInput input, ToolContext ctx, CancellationToken ct)
    {
        var (session, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await session.ApiAsync();
        var raw = await client.Attribute_List_GETAsync(
            session.currentUser.id, session.proj_id, session.teamTelbevex_id,
            input.Category, target);
        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Attribute/List");

        var result = new List<Tuple4_DataAttIntIntInt>();
        // A null reply or payload leaves the list empty.
        if (raw?.Item2 is { } coll)
        {
            // Each Item1 is wrapped in a one-element array so the list converter can be reused,
            // and its first converted entry is taken (default if none comes back); the three
            // integers are copied unchanged.
            foreach (var t in coll)
                result.Add(new Tuple4_DataAttIntIntInt(
                    ApiShim.ToLegacyDataAttListFromTelbevexDto(new[] { t.Item1 }).FirstOrDefault(),
                    t.Item2, t.Item3, t.Item4));
        }
        return AEToolResult<List<Tuple4_DataAttIntIntInt>>.Ok(
            result, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
