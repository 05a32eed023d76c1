/*
 * Exposes an object's cascade delete as two tools that share one plan shape. The preview tool
 * calls the GET preview endpoint and the execute tool calls the PUT delete endpoint. Each call
 * sends the object id and the caller's role, the user, project and team ids from the API pipeline,
 * and the V6 database target. Both tools pass the returned tuple through the shared Project
 * method. Project fails when the call info reports an exception and copies plan actions into
 * tool-surface rows. Only the execute path turns a disallowed plan into a failure.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.AE.Tools.Deletions;

/// <summary>One cascade action, denormalized for the tool surface (no generated client types).</summary>
public sealed record CascadeDeleteActionRow(
    string Verb,
    int TargetId,
    int TypeId,
    string TypeName,
    string Description,
    bool ImplicitViaObjDelete = false);

/// <summary>Typed result for both the preview and the execute path.</summary>
public sealed record CascadeDeletePlanResult(
    bool Allowed,
    string? RefusalReason,
    IReadOnlyList<CascadeDeleteActionRow> Actions,
    int ObjectsToDelete,
    int RelationshipsToDelete,
    bool Executed,
    int ExecutedCount);

/// <summary>objId + the role the caller passed.</summary>
public sealed record CascadeDeleteInput(int ObjId, int Role);

/// <summary>Dry-run of the delete cascade. Read-only — no confirmation needed.</summary>
public sealed class CascadeDeletePreviewTool : IAETool<CascadeDeleteInput, CascadeDeletePlanResult>
{
    public string ToolId => "ae.deletions.cascade-preview";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(CascadeDeleteInput a) => "Previewing delete...";

    public async Task<AEToolResult<CascadeDeletePlanResult>> ExecuteAsync(CascadeDeleteInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var tuple = await api.Obj_CascadeDeletePreview_GETAsync(
            input.ObjId, untrusted_user_id: pipe.currentUser.id, proj_id: pipe.proj_id, teamTelbevex_id: pipe.teamTelbevex_id,
            role: input.Role, target: Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // Preview passes refuseOnNotAllowed false, so a plan with Allowed false still comes back
        // Ok, letting the caller see the refusal reason and the actions the delete would have
        // taken.
        return Project(tuple, ToolId, "Unable to preview the delete operation.", refuseOnNotAllowed: false);
    }

    /// <summary>Shared projection: tuple → AEToolResult&lt;CascadeDeletePlanResult&gt;.</summary>
    internal static AEToolResult<CascadeDeletePlanResult> Project(
        Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_CascadeDeletePlan? tuple,
        string toolId,
        string faultMessage,
        bool refuseOnNotAllowed)
    {
        // The call info is built fresh from the tool id; only the exception flag and the messages
        // are carried over from the server's call info.
        var callinfo = new TrafficRouterCallInfo(toolId);

        // The exception check runs before the plan is read, so a faulted response fails even when
        // it also carries a plan, and the server's messages are forwarded.
        if (tuple is not null && tuple.Item1?.ExceptionEncountered == true)
        {
            callinfo.exceptionEncountered = true;
            if (tuple.Item1.Msgs is not null)
                foreach (var m in tuple.Item1.Msgs) callinfo.msgs.Add(m);
            return AEToolResult<CascadeDeletePlanResult>.Failure(callinfo, faultMessage);
        }

        var plan = tuple?.Item2;
        // A null tuple, or one without a plan, fails with the same fault message but with no
        // messages attached.
        if (plan is null)
            return AEToolResult<CascadeDeletePlanResult>.Failure(callinfo, faultMessage);

        // A null Actions list becomes an empty list, so the result's Actions is never null.
        var actions = (plan.Actions ?? new List<Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Deletions_CascadeAction>())
            .Select(a => new CascadeDeleteActionRow(
                a.Verb, a.TargetId, a.TypeId, a.TypeName, a.Description, a.ImplicitViaObjDelete))
            .ToList();

        var result = new CascadeDeletePlanResult(
            plan.Allowed, plan.RefusalReason, actions,
            plan.ObjectsToDelete, plan.RelationshipsToDelete,
            plan.Executed, plan.ExecutedCount);

        // With refusal on, the built result is discarded. For example, Allowed false with
        // RefusalReason null gives Failure("Delete refused.").
        if (refuseOnNotAllowed && !plan.Allowed)
            return AEToolResult<CascadeDeletePlanResult>.Failure(callinfo, plan.RefusalReason ?? "Delete refused.");

        return AEToolResult<CascadeDeletePlanResult>.Ok(result, callinfo);
    }
}

/// <summary>Execute the delete cascade. Destructive — requires confirmation.</summary>
public sealed class CascadeDeleteTool : IAETool<CascadeDeleteInput, CascadeDeletePlanResult>
{
    public string ToolId => "ae.deletions.cascade";
    public ToolKind Kind => ToolKind.Destructive;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    /// <summary>
    /// Flags this tool as invalidating the pivot table, which the preview tool does not declare.
    /// </summary>
    public bool InvalidatesPivotTable => true;

    public string BusyLabel(CascadeDeleteInput a) => "Deleting...";
    public string ConfirmPrompt(CascadeDeleteInput a) => "Are you sure you wish to delete this and everything under it?";

    public async Task<AEToolResult<CascadeDeletePlanResult>> ExecuteAsync(CascadeDeleteInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var tuple = await api.Obj_CascadeDelete_PUTAsync(
            input.ObjId, untrusted_user_id: pipe.currentUser.id, proj_id: pipe.proj_id, teamTelbevex_id: pipe.teamTelbevex_id,
            role: input.Role, target: Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // Reuses the preview's projection with refusal on, so a plan the server marks not allowed
        // reaches the caller as a failure carrying its refusal reason instead of a result.
        return CascadeDeletePreviewTool.Project(tuple, ToolId, "Unable to perform the delete operation.", refuseOnNotAllowed: true);
    }
}
