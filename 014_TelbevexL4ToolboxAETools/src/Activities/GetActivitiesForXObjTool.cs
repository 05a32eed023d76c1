/*
 * Reads the activities linked to one extended object for the pipeline's current user, project and
 * team, then turns the reply into a list of activity instances. The pipeline supplies both the API
 * client and the identity values, so it must be set up before the call. The endpoint is called
 * once, a reported fault throws, and the converted list is returned with call info tagged by the
 * tool id.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

// ============================================================================
// "List the activities linked to an extended object (typically a work package)
// for the logged-in user and their current project and team" — wraps
// Activity/MyForXObj.
// ============================================================================

public sealed record GetActivitiesForXObjInput(int XObjId);

public sealed class GetActivitiesForXObjTool : IAETool<GetActivitiesForXObjInput, List<ActivityInstance>>
{
    public string ToolId => "ae.activities.get-for-xobj";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(GetActivitiesForXObjInput a) => "Loading activities for object...";

    public async Task<AEToolResult<List<ActivityInstance>>> ExecuteAsync(
        GetActivitiesForXObjInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipeline.ApiAsync();

        // The object id goes out unfiltered, unlike scope ids elsewhere, and the call uses the
        // fixed V6 target.
        var reply = await api.Activity_MyForXObj_GETAsync(
            xObjId:            input.XObjId,
            untrusted_user_id:         pipeline.currentUser.id,
            proj_id:         pipeline.proj_id,
            teamTelbevex_id:         pipeline.teamTelbevex_id,
            target:          Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(reply?.Item1, "AE/Activity/MyForXObj");
        // This stays null when the reply itself is null; the converter receives it unchecked.
        var outp = reply?.Item2;

        return AEToolResult<List<ActivityInstance>>.Ok(
            ApiShim.ActivitiesFromMyForXObj(outp), new TrafficRouterCallInfo(ToolId));
    }
}
