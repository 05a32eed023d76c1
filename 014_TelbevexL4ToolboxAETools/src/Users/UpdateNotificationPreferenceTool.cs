/*
 * Saves one notification preference for the signed-in user by posting the flags integer, as a
 * string, as the value of the system attribute named by DataAttId. It uses
 * PipelineActivityExchange directly, not the AeApiPipeline wrapper, and targets
 * DbTarget.ActivityExchange instead of V6. Ok(true) is returned once the fault check passes.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Users;

/// <summary>Write: <c>DataRec_SetOwnSystemAtt_POST</c>. Stores one notification
/// preference value for the currently-logged-in user.</summary>
public sealed record UpdateNotificationPreferenceInput(int DataAttId, int FlagsValue);

public sealed class UpdateNotificationPreferenceTool : IAETool<UpdateNotificationPreferenceInput, bool>
{
    public string ToolId => "ae.users.update-notification-preference";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Marked idempotent: a repeated call sends the identical attribute id and value.
    /// </summary>
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[]? Tags => new[] { "cross-pipeline" };

    public string BusyLabel(UpdateNotificationPreferenceInput a)
        => "Saving preference...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        UpdateNotificationPreferenceInput input, ToolContext ctx, CancellationToken ct)
    {
        // The service itself is the pipe here, unlike the tools that read a Pipe property from
        // AeApiPipeline.
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var client = await pipe.ApiAsync();
        var postOut = await client.DataRec_SetOwnSystemAtt_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            attId: input.DataAttId,
            valueAsString: input.FlagsValue.ToString(),
            target: DbTarget.ActivityExchange);
        // Throws on a faulted reply before the success result is built.
        ApiShim.ThrowIfFaulted(postOut?.Item1, "Telbevex/DataRec/SetOwnSystemAtt");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
