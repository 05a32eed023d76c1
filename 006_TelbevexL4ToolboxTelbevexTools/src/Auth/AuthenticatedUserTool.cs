using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Auth;

/// <summary>
/// Input for <see cref="AuthenticatedUserTool"/>. Identity claims sent verbatim
/// to the server.
/// </summary>
public sealed record AuthenticatedUserInput(
    string AadIdKey,
    string AadIdentityProvider,
    string DisplayableId,
    string Email,
    string FamilyName,
    string GivenName);

/// <summary>
/// Output mirror of <c>Telbevex_L3_Operations_Telbevex_AuthenticatedUserOutput</c>.
/// </summary>
public sealed record AuthenticatedUserResult(
    int UserObjId,
    string DisplayName,
    string? MinDesktopVersion = null);

/// <summary>
/// Calls <c>AppStartup/AuthenticatedUser</c> to open the platform session for the
/// caller.
/// </summary>
public sealed class AuthenticatedUserTool : IAETool<AuthenticatedUserInput, AuthenticatedUserResult>
{
    /// <inheritdoc />
    public string ToolId => "telbevex.auth.authenticated-user";
    /// <inheritdoc />
    public ToolKind Kind => ToolKind.Read;
    /// <inheritdoc />
    public bool IsIdempotent => true;
    /// <inheritdoc />
    public System.Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    /// <inheritdoc />
    public string[] Tags => new[] { "telbevex", "auth", "app-state-dependent" };

    /// <inheritdoc />
    public string BusyLabel(AuthenticatedUserInput _) => "Signing in...";

    /// <summary>
    /// Executes the tool. See <see cref="AuthenticatedUserTool"/> for details.
    /// </summary>
    /// <param name="input">Identity claims sent to the server.</param>
    /// <param name="ctx">Tool context object (client services).</param>
    /// <param name="ct">Cancellation Token</param>
    /// <returns>Result holding the user's id, display name and minimum desktop version.</returns>
    public async Task<AEToolResult<AuthenticatedUserResult>> ExecuteAsync(
        AuthenticatedUserInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipeline and its API client must be available before the call. This tool lists that
        // pipeline in RequiresPipelines so it is set up first.
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();

        // The claims go out in the order the generated client declares them. All six are strings,
        // so reordering them here would compile and send the wrong claims.
        var call = await api.AppStartup_AuthenticatedUser_GETAsync(
            input.AadIdKey,
            input.AadIdentityProvider,
            input.DisplayableId,
            input.Email,
            input.FamilyName,
            input.GivenName,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // A fault reported by the server throws here, before any result is built, so a failed
        // sign-in never yields an Ok result with default values.
        ApiShim.ThrowIfFaulted(call?.Item1, "AppStartup/AuthenticatedUser");

        var output = call?.Item2;
        // When the server returns no output, the result still comes back Ok, with user id 0 and an
        // empty display name. Callers must treat id 0 as "no user", not as a real id.
        var result = new AuthenticatedUserResult(
            UserObjId: output?.UserObjId ?? 0,
            DisplayName: output?.DisplayName ?? string.Empty,
            MinDesktopVersion: output?.MinDesktopVersion);

        return AEToolResult<AuthenticatedUserResult>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
