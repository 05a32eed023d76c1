/*
 * Runs one filtered Obj query against the resolved target and returns the matches as a list. The
 * input's match pairs are copied into a fresh dictionary and wrapped, with ordering and an
 * optional row cap, in a row filter. That filter is sent in a single POST, and each returned item
 * is converted to the legacy Obj type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>Dynamic Obj-by-Filter — one filter → many Objs.
/// The success value is the list.</summary>
public sealed class QueryObjsTool : IAETool<QueryObjsInput, List<Telbevex.Base.Objects.Obj>>
{
    public string ToolId => "ae.obj.query";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "obj", "query" };

    public string BusyLabel(QueryObjsInput a) => "Loading...";

    public async Task<AEToolResult<List<Telbevex.Base.Objects.Obj>>> ExecuteAsync(
        QueryObjsInput input, ToolContext ctx, CancellationToken ct)
    {
        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();

        // A null Match leaves this dictionary empty rather than null, so the filter always carries
        // a map; indexer assignment means a repeated key keeps its last value.
        var match = new Dictionary<string, object?>();
        if (input.Match is not null)
            foreach (var kv in input.Match) match[kv.Key] = kv.Value;

        var filter = new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L0_Storage_MSSQL_Model_RowFilter
        {
            Match = match,
            OrderBy = input.OrderBy,
            Descending = input.Descending,
        };
        // Top is assigned only when the input has one, so a null Top leaves the filter's own
        // default in place.
        if (input.Top is int top) filter.Top = top;

        var res = await api.Obj_Query_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target,
            new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_ObjQueryInput
            {
                ObjTypeId = input.ObjTypeId,
                Filter = filter,
            });

        // The fault part of the response is checked before any items are read.
        ApiShim.ThrowIfFaulted(res?.Item1, "Primitives/Obj/Query");

        // A null item list yields an empty result, and items that convert to null are dropped, so
        // the list can be shorter than what the API returned.
        var rows = new List<Telbevex.Base.Objects.Obj>();
        var items = res?.Item2;
        if (items is not null)
            foreach (var g in items)
            {
                var o = ApiShim.ToLegacyObjFromGeneric(g);
                if (o is not null) rows.Add(o);
            }

        return AEToolResult<List<Telbevex.Base.Objects.Obj>>.Ok(rows,
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
