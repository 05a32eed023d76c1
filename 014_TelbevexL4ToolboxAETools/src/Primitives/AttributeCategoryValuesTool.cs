/*
 * Fetches the category values for the current user, project and team from the API and returns them
 * as a list of strings in a successful tool result. The session and database target are resolved
 * from the context first, and the reply's fault part is checked before its payload is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>AE/Attribute/CategoryValues — data.Category values in the activity exchange.</summary>
public sealed class AttributeCategoryValuesTool : IAETool<AttributeCategoryValuesInput, List<string>>
{
    public string ToolId => "ae.attribute.category-values";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[]? Tags => new[] { "ae", "primitive", "attribute" };
    public string BusyLabel(AttributeCategoryValuesInput i) => "Loading...";

    public async Task<AEToolResult<List<string>>> ExecuteAsync(AttributeCategoryValuesInput input, ToolContext ctx, CancellationToken ct)
    {
        var (session, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await session.ApiAsync();
        var raw = await client.Attribute_CategoryValues_GETAsync(session.currentUser.id, session.proj_id, session.teamTelbevex_id, target);
        ApiShim.ThrowIfFaulted(raw?.Item1, "AE/Attribute/CategoryValues");
        // A null reply or a null payload gives an empty list, never null.
        return AEToolResult<List<string>>.Ok(raw?.Item2?.ToList() ?? new List<string>(), new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
