using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// Typed input for <see cref="BuildPivotTreeTempTableTool"/>: the pivot tree filter
/// describing the view to build.
/// </summary>
public sealed record BuildPivotTreeTempTableInput(
    Telbevex.Base.Objects.PivotTree.PivotTreeFilter Filter);

/// <summary>
/// Materialises the pivot table for the user's current view filter as a SQL temp
/// table. Returns the temp table reference.
/// </summary>
public sealed class BuildPivotTreeTempTableTool
    : IAETool<BuildPivotTreeTempTableInput, string>
{
    public string ToolId => "ae.pivot.build-temp-table";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Declared non-idempotent, so each call is treated as building a separate temp table.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(Telbevex.Api.ActivityExchange.Session.AeApiPipeline)];
    public string BusyLabel(BuildPivotTreeTempTableInput _) => "Building activity table...";

    public async Task<AEToolResult<string>> ExecuteAsync(
        BuildPivotTreeTempTableInput input, ToolContext ctx, CancellationToken ct)
    {
        // The AeApiPipeline service must be registered in the context. It is listed in
        // RequiresPipelines for that reason.
        var pipe = ctx.Services.Get<Telbevex.Api.ActivityExchange.Session.AeApiPipeline>().Pipe;
        var api  = await pipe.ApiAsync();
        var f    = input.Filter;

        // The target is always V6 here; this tool has no input for choosing a DB. Null lists and
        // strings from the filter are sent as empty values. The int flags become bools where any
        // nonzero value is true, so 2 maps to true.
        var apiResult = await api.Pivot_BuildTable_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            new Telbevex_L3_Operations_AE_PivotBuildTableInput
            {
                LimitToTeamAE             = f.limitToTeamAE_id,
                LimitToUser               = f.limitToUserAE_id,
                AvailableActivityStates   = f.VisibleActivityStates ?? new List<int>(),
                ParentWhere               = f.parentWhere            ?? string.Empty,
                IncludeAttValue           = f.includeAttValue        != 0,
                IncludeRulesetInfo        = f.includeRulesetInfo     != 0,
                GroupResultsOnAttribute   = f.group_results_on_attribute ?? string.Empty,
                UserTelbevexId                 = pipe.currentUser.id,
                Category                  = (int)f.Category,
                Param1                    = f.param1 ?? string.Empty,
                Param2                    = f.param2 ?? string.Empty,
                Param3                    = f.param3 ?? string.Empty,
                ProjOrTeamAE_id           = f.Proj_or_Team_AE_id,
                PivotTreeId               = f.PivotTreeId
            });

        // Only a result that reports ExceptionEncountered becomes a Failure. A null apiResult
        // falls through to Ok with an empty string.
        if (apiResult is { Item1.ExceptionEncountered: true })
            return AEToolResult<string>.Failure(
                ApiShim.ToLegacyCallInfo(apiResult.Item1, ToolId),
                $"AE/Pivot/BuildTable failed: {ApiShim.FaultDetail(apiResult.Item1)}");

        // When the API gives no TempTableRef, the value is string.Empty. Callers should treat an
        // empty string as "no table" rather than as a table name.
        return AEToolResult<string>.Ok(
            apiResult?.Item2?.TempTableRef ?? string.Empty,
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>
/// Typed input for <see cref="BuildProjectPivotTableTool"/>. No parameters —
/// rebuild scope is determined by the project + team ids, which already live
/// on the pipeline.
/// </summary>
public sealed record BuildProjectPivotTableInput;

/// <summary>
/// Rebuilds the per-project pivot cache.
/// </summary>
public sealed class BuildProjectPivotTableTool : IAETool<BuildProjectPivotTableInput, bool>
{
    public string ToolId => "ae.pivot.build-project-pivot-table";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    /// <summary>
    /// The rebuild scope comes only from the pipeline's project and team ids, which is why the
    /// input record is empty.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(Telbevex.Api.ActivityExchange.Session.AeApiPipeline)];
    public string BusyLabel(BuildProjectPivotTableInput _) => "Building pivot table...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        BuildProjectPivotTableInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<Telbevex.Api.ActivityExchange.Session.AeApiPipeline>().Pipe;
        var api  = await pipe.ApiAsync();

        // A fault reported in the response's callinfo is thrown, so it becomes a Failure.
        var apiResult = await api.Pivot_RebuildProjectCache_PUTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(apiResult?.Item1, "AE/Pivot/RebuildProjectCache");

        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
