namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>
/// Input for <see cref="RequestAccessTool"/> (<c>GET AppStartup/RequestAccess</c>, single_operational): the activation code to file an access request
/// with, plus a short message sent along with it. No <c>pipeline</c> field — the tool resolves the session from <see cref="Core.ToolContext"/>.
/// </summary>
/// <param name="ActivationCode">The activation code — the route's <c>ActivationCode</c> query parameter.</param>
/// <param name="ShortMessage">The short message sent with the request — the route's <c>short_msg</c> query parameter.</param>
public sealed record RequestAccessInput(string ActivationCode, string ShortMessage);
