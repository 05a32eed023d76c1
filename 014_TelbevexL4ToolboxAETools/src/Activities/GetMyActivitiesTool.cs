/*
 * Reads the current user's activities around one world object. ExecuteAsync resolves the
 * AeApiPipeline and makes a single GET to the MyForXObj endpoint, passing the input id as xObjId
 * together with the pipeline's user, project and team ids against the V6 target. After the status
 * check, ApiShim turns the whole payload into the activity list that is returned.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// WorldObjId is sent to the API as xObjId.
/// </summary>
public sealed record GetMyActivitiesInput(int WorldObjId);

/// <summary>
/// Load the current user's activity history (ActivityMyForXObj) by world
/// object id. Returns activities the user has performed/claimed around the
/// given work object.
///
/// <para>Pure READ. Idempotent.</para>
/// <para><b>Requires:</b> <see cref="AeApiPipeline"/>.</para>
/// </summary>
public sealed class GetMyActivitiesTool : IAETool<GetMyActivitiesInput, List<ActivityInstance>>
{
    public string ToolId => "ae.activities.get-my-activities";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetMyActivitiesInput _) => "Loading work history...";

    public async Task<AEToolResult<List<ActivityInstance>?>> ExecuteAsync(
        GetMyActivitiesInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();

        var gen = await client.Activity_MyForXObj_GETAsync(
            xObjId: input.WorldObjId,
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // The status in Item1 is checked before the payload is handed on for conversion.
        ApiShim.ThrowIfFaulted(gen?.Item1, "AE/Activity/MyForXObj");

        // The whole payload, which is null if the response was null, goes to ApiShim in one call.
        var list = ApiShim.ActivitiesFromMyForXObj(gen?.Item2);
        return AEToolResult<List<ActivityInstance>?>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
