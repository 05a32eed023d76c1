namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>
/// Input for <see cref="ListPendingAccessRequestsTool"/>. No payload of its own — the route scopes by the live single-pipeline session's current user
/// (<c>user_id</c>), project and team (<c>proj_id</c>, <c>teamTelbevex_id</c>) and always targets <c>single_operational</c>. This carrier exists so
/// <see cref="Core.IAETool{TInput,TOutput}"/> is uniform across the catalog.
/// </summary>
public sealed record ListPendingAccessRequestsInput();
