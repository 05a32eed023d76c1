namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>
/// Input for answering a pending access request: the access-request RELATION row to answer (its <c>Rel_ID</c>) plus the new status
/// (<c>PendingSt</c>) and the role the answering trade will carry (<c>LRoleTr</c>).
/// </summary>
/// <param name="RelId">The access-request RELATION row to answer.</param>
/// <param name="NewStatus">The new status of the request entry.</param>
/// <param name="NewRole">The role the ANSWERING trade will carry when the request is accepted.</param>
public sealed record RespondToAccessRequestInput(int RelId, int NewStatus, int NewRole);
