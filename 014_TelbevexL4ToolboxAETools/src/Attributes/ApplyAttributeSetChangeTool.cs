/*
 * Wraps a remote attribute-set change as a non-idempotent write tool. ExecuteAsync gets the API
 * pipeline from the context services and posts the caller's input along with the session's user,
 * project and team ids. It then checks the reply for a fault and maps the returned counts and
 * placement rows into local records. DryRun is passed through to the request unchanged, and here
 * it only changes the busy label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Attributes;

public sealed record AttributeSetChangeInput(
    int SetId, int Mode, IReadOnlyList<int>? AttributeIds = null, int Position = 0,
    IReadOnlyList<int>? MemberOrder = null, bool DryRun = false);

public sealed record AttributeSetChangeResult(
    bool Applied, string? Refusal, string? Warning, int Types, int Placements,
    int RowsAdded, int RowsRemoved, int RowsMoved, int ValuesToArchive, int CopiesToMake,
    int LooseTypes, int MemberCount, IReadOnlyList<AttributeSetPlacementInfo> Placed);

public sealed class ApplyAttributeSetChangeTool : IAETool<AttributeSetChangeInput, AttributeSetChangeResult>
{
    public string ToolId => "ae.attribute-sets.apply-change";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[]? RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[]? Tags => new[] { "ae", "attributes", "attribute-sets" };
    public string? BusyLabel(AttributeSetChangeInput input) =>
        input.DryRun ? "Checking the set's placements..." : "Changing the set on every type...";

    public async Task<AEToolResult<AttributeSetChangeResult>> ExecuteAsync(AttributeSetChangeInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // The first await obtains the API client and the second awaits the POST. Null id lists are
        // sent as empty lists, so the request never carries a null list.
        var ex = await (await pipe.ApiAsync()).AttributeSet_Change_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            new Telbevex_L3_Operations_AE_ApplyAttributeSetChangeInput
            {
                SetId = input.SetId, Mode = input.Mode, AttributeIds = (input.AttributeIds ?? Array.Empty<int>()).ToList(),
                Position = input.Position, MemberOrder = (input.MemberOrder ?? Array.Empty<int>()).ToList(), DryRun = input.DryRun
            }, ct);
        // Item1 goes to the fault check before Item2 is read. A null reply or a null Item2 ends in
        // the InvalidOperationException on the next line.
        ApiShim.ThrowIfFaulted(ex?.Item1, "AE/AttributeSet/Change");
        var result = ex?.Item2 ?? throw new InvalidOperationException("AE/AttributeSet/Change returned no result.");
        // An empty Refusal or Warning becomes null, so an empty string and a missing value look
        // the same to callers. The counts are copied unchanged.
        var data = new AttributeSetChangeResult(
            result.Applied, string.IsNullOrEmpty(result.Refusal) ? null : result.Refusal,
            string.IsNullOrEmpty(result.Warning) ? null : result.Warning, result.Types, result.Placements,
            result.RowsAdded, result.RowsRemoved, result.RowsMoved, result.ValuesToArchive, result.CopiesToMake,
            result.LooseTypes, result.MemberCount, AttributeSetToolMapping.Rows(result.Placed));
        return AEToolResult<AttributeSetChangeResult>.Ok(data, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}

internal static class AttributeSetToolMapping
{
    /// <summary>
    /// A null row list yields an empty list. In each row, null text fields become "" while ids,
    /// slot and comment values are copied as they are.
    /// </summary>
    public static IReadOnlyList<AttributeSetPlacementInfo> Rows(IEnumerable<Telbevex_L3_Operations_AE_AttributeSetPlacement>? rows) =>
        (rows ?? Array.Empty<Telbevex_L3_Operations_AE_AttributeSetPlacement>()).Select(r => new AttributeSetPlacementInfo(
            r.HeaderId, r.TemplateId, r.TypeName ?? "", r.Section ?? "", r.Label ?? "", r.Slot, r.Comments, r.CommentCount)).ToList();
}
