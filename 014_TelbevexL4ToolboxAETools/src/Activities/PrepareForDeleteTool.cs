/*
 * Wraps the server's prepare-for-delete call as a confirmable destructive tool. ExecuteAsync takes
 * the Activity Exchange pipeline from the tool context's services and calls
 * Obj_PrepareForDelete_PUT with the input's object id and role plus the pipeline's user, project
 * and team ids against the V6 target. The response is then mapped to a tool result. A flagged
 * exception gives a failure with the server's messages, and a payload whose Succeeded is false
 * gives a failure with its error text. Anything else is Ok with the success flag and message pair.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// Quick delete. Calls <c>Obj_PrepareForDelete_PUT</c> with the pipeline's own user
/// id and surfaces the server's decision as a <c>Tuple2&lt;bool,string&gt;</c> result.
/// A refusal from the server is reported as a failure carrying its error message.
/// </summary>
public sealed class PrepareForDeleteTool : IAETool<PrepareForDeleteInput, Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString>
{
    public string ToolId => "ae.activities.prepare-for-delete";
    public ToolKind Kind => ToolKind.Destructive;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public bool InvalidatesPivotTable => true;

    public string BusyLabel(PrepareForDeleteInput _) => "Deleting...";
    public string ConfirmPrompt(PrepareForDeleteInput _) => "Are you sure you wish to delete?";

    public async Task<AEToolResult<Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString>> ExecuteAsync(
        PrepareForDeleteInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_ObjPrepareForDeleteOutput? outp =
            await api.Obj_PrepareForDelete_PUTAsync(
                input.ObjId, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                input.Role, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // One call info, keyed by the tool id, serves both failure paths and the Ok result.
        TrafficRouterCallInfo info = new(ToolId);
        // Comparing with true lets a null response or null Item1 fall through to the payload
        // checks instead of failing.
        if (outp?.Item1?.ExceptionEncountered == true)
        {
            info.exceptionEncountered = true;
            // A null message list leaves the call info's messages as constructed.
            if (outp.Item1.Msgs is not null) foreach (string s in outp.Item1.Msgs) info.msgs.Add(s);
            return AEToolResult<Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString>.Failure(info,
                "Unable to perform the delete operation.");
        }

        Telbevex_L3_Operations_AE_ObjPrepareForDeleteOutput? payload = outp?.Item2;
        // With no payload this becomes (false, ""). It still reaches Ok, because the refusal check
        // below needs a non-null payload.
        var result = new Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString(
            payload?.Succeeded ?? false,
            payload?.ErrorMessage ?? string.Empty);

        if (payload is not null && !payload.Succeeded)
        {
            // A refusal with no error message is reported as "Operation refused."
            return AEToolResult<Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString>.Failure(info,
                payload.ErrorMessage ?? "Operation refused.");
        }
        return AEToolResult<Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString>.Ok(result, info);
    }
}
