namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>
/// Output of answering a pending access request: whether the answer succeeded, plus the recorded status and role.
/// </summary>
/// <param name="Success">True when the route answered with the OK result.</param>
/// <param name="NewStatus">The recorded numeric status code. Deliberately NOT an enum: the wire value stays visible.</param>
/// <param name="NewRole">The wire role value of the ANSWERING trade.</param>
public sealed record RespondToAccessRequestResult(bool Success, int NewStatus, int NewRole);
