/*
 * Exposes the current User and an async token refresh; PipelineAPI implements both members.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Api.ActivityExchange.Session;

public interface ICurrentUserContext
{
    User currentUser { get; }
    Task RefreshTokenIfNeeded();
}
