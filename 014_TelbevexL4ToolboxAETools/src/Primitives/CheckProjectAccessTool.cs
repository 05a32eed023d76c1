using Telbevex.L4.Toolbox.Core;
using COA = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Verifies the connected project is authorised for the given user.
/// </summary>
/// <remarks>
/// Ok=false is DATA (denied access is the expected branch), never an exception.
/// </remarks>
/// <param name="UserTelbevexId">The user to check — impersonated for the probe query.</param>
/// <param name="TeamTelbevexId">Optional team/role-call id; 0 = none.</param>
public sealed record CheckProjectAccessInput(
    int UserTelbevexId,
    int TeamTelbevexId = 0);

/// <summary>Result of <see cref="CheckProjectAccessTool"/>.</summary>
public sealed record AccessProbeResult(
    bool Ok,
    string? Reason);

/// <summary>
/// The project connection gate as a toolbox tool. Impersonated query of object type 503:
/// success ⇒ the user is authorised on the project; a failure reported by the server ⇒
/// <c>Ok=false</c> with the server's reason.
/// </summary>
public sealed class CheckProjectAccessTool : IAETool<CheckProjectAccessInput, AccessProbeResult>
{
    public string ToolId => "ae.access.check";

    public ToolKind Kind => ToolKind.Read;

    /// <summary>A read — safe to re-check any time.</summary>
    public bool IsIdempotent => true;

    public string[] Tags => new[] { "ae", "primitive", "access", "auth" };

    public string BusyLabel(CheckProjectAccessInput _) => "Checking access...";

    public async Task<AEToolResult<AccessProbeResult>> ExecuteAsync(
        CheckProjectAccessInput input, ToolContext ctx, CancellationToken ct)
    {
        var (pipe, target) = PrimitivePipe.Resolve(ctx, ToolDbTarget.AE);
        var api = await pipe.ApiAsync();

        // Top = 1 with an empty match keeps the probe to a single row, because only whether the
        // query succeeds matters, not what it returns.
        var search = new COA.Telbevex_L0_Storage_MSSQL_Model_RowFilter { Match = new Dictionary<string, object>(), Top = 1 };
        var result = await api.Obj_Query_POSTAsync(
            baseCallUserTelbevexId: input.UserTelbevexId,
            proj_id: pipe.proj_id,
            baseCallTeamTelbevexId: input.TeamTelbevexId,
            target: target,
            requestBody_: new COA.Telbevex_L3_Operations_ObjQueryInput
            {
                ObjTypeId = (int)Telbevex.Base.Objects.ObjTypes.User,
                Filter = search,
            });

        var call = result?.Item1;
        // Only a call that reports an exception counts as denied; a null result or a missing call
        // is treated as allowed.
        return call?.ExceptionEncountered == true
            ? AEToolResult<AccessProbeResult>.Ok(
                new AccessProbeResult(false, CleanReason(call.Msgs, pipe.proj_id)),
                new(ToolId))
            : AEToolResult<AccessProbeResult>.Ok(new AccessProbeResult(true, null), new(ToolId));
    }

    /// <summary>
    /// Boil the server's messages down to the actual failure reason.
    /// Prefers the <c>"Exception: &lt;message&gt;"</c> text; falls back to a fixed
    /// message (never the raw dump).
    /// </summary>
    private static string CleanReason(ICollection<string>? msgs, int projectId)
    {
        const string generic = "not authorised on project {0} (user not resolved, or not a project member)";
        // Null or empty messages give the generic reason with the project id filled in.
        if (msgs is not { Count: > 0 })
        {
            return string.Format(generic, projectId);
        }

        // Messages are joined with spaces, so the regex sees a single line unless a message itself
        // holds a line break.
        var joined = string.Join(" ", msgs);
        // Lazy capture after "Exception:" stops at the first " at " (the start of a stack frame),
        // a line break, or the end of the text, so only the message is kept.
        var m = System.Text.RegularExpressions.Regex.Match(
            joined, @"Exception:\s*(?<msg>.+?)(\s+at\s|\r|\n|$)",
            System.Text.RegularExpressions.RegexOptions.Singleline);

        if (m.Success)
        {
            // Trailing dots and spaces are trimmed so the reason reads as a fragment and can sit
            // inside a longer sentence.
            var msg = m.Groups["msg"].Value.Trim().Trim('.', ' ');
            if (msg.Length > 0)
            {
                // Longer reasons are cut to 180 characters and marked with an ellipsis.
                return msg.Length <= 180 ? msg : msg[..180] + "…";
            }
        }

        return string.Format(generic, projectId);
    }
}
