/*
 * Creates parent–child relationship links through the activity exchange API, either as a bulk
 * batch or as a single link, and declares the input used to delete one link. Both tools follow the
 * same path: PrimitivePipe.Resolve turns the tool context and requested target into a session and
 * database target, the session supplies the API client, and a generated request body stamped with
 * the current user's id is posted. ApiShim.ThrowIfFaulted checks the response before any result is
 * read. The bulk tool returns the server's new ids, while the single tool builds a Rel object
 * locally from its own input plus the returned id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record CreateManyRelsInput(
    IReadOnlyList<CreateManyRelItem> Items,
    ToolDbTarget               Target = ToolDbTarget.AE);

public sealed class CreateManyRelsTool : IAETool<CreateManyRelsInput, List<int>>
{
    public string ToolId => "ae.rel.create-many";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public string[] Tags => new[] { "ae", "primitive", "rel", "bulk" };

    public string BusyLabel(CreateManyRelsInput input) => $"Saving {input.Items.Count} link(s)...";

    public async Task<AEToolResult<List<int>>> ExecuteAsync(CreateManyRelsInput input, ToolContext ctx, CancellationToken ct)
    {
        // A null or empty batch returns success with an empty id list at once, without resolving a
        // session or calling the API.
        if (input.Items is null || input.Items.Count == 0)
            return AEToolResult<List<int>>.Ok(new(), new TrafficRouterCallInfo(ToolId));

        var (session, dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
        var api  = await session.ApiAsync();
        // Items map one to one and keep their order; RtB and RtC are sent as RelTypeB and
        // RelTypeC.
        var list = new List<Telbevex_L3_Operations_RelCreateManyItem>(input.Items.Count);
        foreach (var item in input.Items)
            list.Add(new Telbevex_L3_Operations_RelCreateManyItem
            {
                ParentId   = item.ParentId,
                ChildId    = item.ChildId,
                RelTypeId  = item.RelTypeId,
                RelTypeB   = item.RtB,
                RelTypeC   = item.RtC,
                Seq        = item.Seq
            });

        var body = new Telbevex_L3_Operations_RelCreateManyInput
        {
            UserTelbevexId = session.currentUser.id,
            Items     = list
        };
        var resp = await api.Rel_CreateMany_POSTAsync(
            session.currentUser.id, session.proj_id, session.teamTelbevex_id, dbTarget, body);
        ApiShim.ThrowIfFaulted(resp?.Item1, "Primitives/Rel/CreateMany");
        // If the response or its NewRelIds is missing, the result is an empty list rather than
        // null; otherwise the ids are copied into a new list.
        var ids = resp?.Item2?.NewRelIds;
        return AEToolResult<List<int>>.Ok(
            ids is null ? new List<int>() : new List<int>(ids),
            new TrafficRouterCallInfo(ToolId));
    }
}

public sealed record CreateRelInput(
    int               ParentId,
    int               ChildId,
    int               RelTypeId,
    int               RtB,
    int               RtC,
    int               Seq,
    ToolDbTarget Target = ToolDbTarget.AE);

public sealed class CreateRelTool : IAETool<CreateRelInput, Rel>
{
    public string ToolId => "ae.rel.create";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public string[] Tags => new[] { "ae", "primitive", "rel" };

    public string BusyLabel(CreateRelInput _) => "Saving...";

    public async Task<AEToolResult<Rel>> ExecuteAsync(CreateRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var (session, dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
        var api  = await session.ApiAsync();
        var resp = await api.PrimitivesRel_Create_POSTAsync(
            session.currentUser.id, session.proj_id, session.teamTelbevex_id, dbTarget,
            new Telbevex_L3_Operations_RelCreateInput
            {
                UserTelbevexId = session.currentUser.id,
                ParentId  = input.ParentId,
                ChildId   = input.ChildId,
                RelTypeId = input.RelTypeId,
                RelTypeB  = input.RtB,
                RelTypeC  = input.RtC,
                Seq       = input.Seq
            });
        ApiShim.ThrowIfFaulted(resp?.Item1, "Primitives/Rel/Create");
        // A missing response body becomes id 0, which is treated as nothing created and returned
        // as a successful result whose value is null, so callers must check for null.
        var id = resp?.Item2 ?? 0;
        if (id == 0)
            return AEToolResult<Rel>.Ok(null!, new TrafficRouterCallInfo(ToolId));
        // The Rel subtype comes from casting RelTypeId to RelTypes; apart from id, every field is
        // copied from the input, not read back from the server.
        var rel = Rel.RelFromType((RelTypes)input.RelTypeId);
        rel.id    = id;
        rel.idP   = input.ParentId;
        rel.idC   = input.ChildId;
        rel.rtB   = input.RtB;
        rel.rtC   = input.RtC;
        rel.Seq   = input.Seq;
        return AEToolResult<Rel>.Ok(rel, new TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>
/// The link to delete is identified only by its id, with the target defaulting to AE.
/// </summary>
public sealed record DeleteRelInput(
    int Id,
    ToolDbTarget Target = ToolDbTarget.AE);
