using System;
using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.AE.Tools.Scopes;

/// <summary>
/// Seam over the AE user cache, so tools need no database binding.
/// </summary>
public interface IAEUserCache
{
    /// <summary>
    /// True when a cached user matches the predicate.
    /// </summary>
    bool Exists(Func<User, bool> predicate);
    /// <summary>
    /// Adds a user to the cache so later Exists checks can find it.
    /// </summary>
    void Add(User user);
}
