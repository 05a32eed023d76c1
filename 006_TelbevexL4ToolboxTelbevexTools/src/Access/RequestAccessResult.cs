namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>
/// Output of <c>GET AppStartup/RequestAccess</c>: the <c>Status</c> and <c>Reason</c> codes of the access result carried in the route's tuple
/// (Item1 = infra <c>TrafficRouterCallInfo</c>, Item2 = the access result).
/// </summary>
/// <param name="Status">The route's numeric status code. Deliberately NOT an enum: the wire value stays visible.</param>
/// <param name="Reason">The route's numeric reason code. Deliberately NOT an enum: the wire value stays visible.</param>
public sealed record RequestAccessResult(int Status, int Reason = default);
