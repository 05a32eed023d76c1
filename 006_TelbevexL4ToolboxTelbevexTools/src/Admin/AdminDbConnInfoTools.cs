/*
 * Wraps four admin endpoints of the Activity Exchange API as toolbox tools, each declaring an id,
 * a read or write kind, an idempotency flag, its required pipeline and tags. Every ExecuteAsync
 * gets the PipelineActivityExchange from the context services and awaits ApiAsync for the client.
 * It then calls one endpoint with the current user's id and the ActivityExchange database target.
 * Except in the verify tool, the first tuple item goes to ApiShim.ThrowIfFaulted before a result
 * is built, and each result is wrapped by AEToolResult.Ok with a TrafficRouterCallInfo carrying
 * the tool's ToolId.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

// -----------------------------------------------------------------------------
//  ADD

/// <summary>
/// AE: add a DB connection under a parent project.
/// </summary>
public sealed class AdminDbConnInfoAddTool : IAETool<AdminDbConnInfoAddInput, int>
{
    public string ToolId => "telbevex.admin.dbconninfo-add";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// The only tool in this file declared non-idempotent; update, verify and timeline all report
    /// true.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "dbconninfo", "create"];

    public string BusyLabel(AdminDbConnInfoAddInput a) => "Adding connection...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        AdminDbConnInfoAddInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        // ApiAsync is awaited first to obtain the client, and then the endpoint call is awaited.
        // The null-conditional on currentUser sends 0 instead of throwing when no user is set.
        var result = await (await pipe.ApiAsync()).Admin_DbConnInfoAdd_PUTAsync(
            pipe.currentUser?.id ?? 0,
            input.ParentProjId,
            input.B,
            input.D,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // The fault check takes the tuple's first item, and the label names the endpoint. A null
        // tuple passes null here.
        ApiShim.ThrowIfFaulted(result?.Item1, "Telbevex/Admin/DbConnInfoAdd");
        // The second tuple item is the returned value. When the tuple or that item is null the
        // tool reports 0, so a real 0 cannot be told apart from a missing result.
        return AEToolResult<int>.Ok(result?.Item2 ?? 0, new TrafficRouterCallInfo(ToolId));
    }
}

// -----------------------------------------------------------------------------
//  UPDATE

/// <summary>Inputs for <see cref="AdminDbConnInfoUpdateTool"/>.</summary>
public sealed record AdminDbConnInfoUpdateInput(
    int Id,
    int B,
    string S,
    string D,
    string U,
    string P);

/// <summary>AE: update an existing DB connection by id.</summary>
public sealed class AdminDbConnInfoUpdateTool : IAETool<AdminDbConnInfoUpdateInput, bool>
{
    public string ToolId => "telbevex.admin.dbconninfo-update";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "dbconninfo", "update"];

    public string BusyLabel(AdminDbConnInfoUpdateInput a) => "Saving connection...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        AdminDbConnInfoUpdateInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        // Forwards Id, then B, S, D, U and P positionally, so this order must match the parameter
        // order of the generated client method.
        var result = await (await pipe.ApiAsync()).Admin_DbConnInfoUpdate_PUTAsync(
            pipe.currentUser?.id ?? 0,
            input.Id,
            input.B,
            input.S,
            input.D,
            input.U,
            input.P,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(result?.Item1, "Telbevex/Admin/DbConnInfoUpdate");
        // Returns true whenever execution gets past the fault check; the tuple's second item, if
        // any, is never read.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}

// -----------------------------------------------------------------------------
//  VERIFY PROJECT CONFIG

/// <summary>Inputs for <see cref="AdminVerifyProjectConfigTool"/>.</summary>
public sealed record AdminVerifyProjectConfigInput(int ProjId);

/// <summary>
/// AE: confirm the project's DB metadata is consistent with the underlying server. Returns the
/// converted <see cref="TrafficRouterCallInfo"/>, or <c>null</c> when the server returned none.
/// </summary>
public sealed class AdminVerifyProjectConfigTool : IAETool<AdminVerifyProjectConfigInput, TrafficRouterCallInfo>
{
    public string ToolId => "telbevex.admin.verify-project-config";
    /// <summary>
    /// Declared a read, and unlike the other tools its returned tuple is never passed to
    /// ApiShim.ThrowIfFaulted.
    /// </summary>
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "verify"];

    public string BusyLabel(AdminVerifyProjectConfigInput a) => "Verifying project...";

    public async Task<AEToolResult<TrafficRouterCallInfo>> ExecuteAsync(
        AdminVerifyProjectConfigInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var tup = await (await pipe.ApiAsync()).Admin_VerifyProjectConfig_GETAsync(
            pipe.currentUser?.id ?? 0,
            input.ProjId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // A null tuple or null first item yields Ok with a null value; otherwise
        // AdminConvert.CallInfo converts it. The second TrafficRouterCallInfo is this tool's own
        // call record, separate from the converted value.
        return AEToolResult<TrafficRouterCallInfo>.Ok(
            tup?.Item1 is null ? null : AdminConvert.CallInfo(tup.Item1),
            new TrafficRouterCallInfo(ToolId));
    }
}

// -----------------------------------------------------------------------------
//  TIMELINE GET

/// <summary>Inputs for <see cref="AdminTimelineGetTool"/>.</summary>
public sealed record AdminTimelineGetInput(int ProjId);

/// <summary>AE: fetch the activity-state timeline rows for a project.</summary>
public sealed class AdminTimelineGetTool
    : IAETool<AdminTimelineGetInput, List<ActivityStateTimelineRow>>
{
    public string ToolId => "telbevex.admin.timeline-get";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "timeline", "read"];

    public string BusyLabel(AdminTimelineGetInput a) => "Loading timeline...";

    public async Task<AEToolResult<List<ActivityStateTimelineRow>>> ExecuteAsync(
        AdminTimelineGetInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var result = await (await pipe.ApiAsync()).Admin_TimelineGet_GETAsync(
            pipe.currentUser?.id ?? 0,
            input.ProjId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(result?.Item1, "Telbevex/Admin/TimelineGet");
        // If AdminConvert.TimelineRows returns null, a new empty list is returned instead, so
        // callers always receive a non-null list.
        return AEToolResult<List<ActivityStateTimelineRow>>.Ok(
            AdminConvert.TimelineRows(result?.Item2) ?? new List<ActivityStateTimelineRow>(),
            new TrafficRouterCallInfo(ToolId));
    }
}

// -----------------------------------------------------------------------------
//  TIMELINE REBUILD

public sealed record AdminTimelineRebuildInput(int ProjId);
