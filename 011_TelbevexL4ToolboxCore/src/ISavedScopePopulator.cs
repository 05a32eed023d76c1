namespace Telbevex.L4.Toolbox.Core;

using Telbevex.Base.Objects.PivotTree;

/// <summary>
/// Repopulates a <see cref="SavedScope"/> from the host's current state.
/// The invalidation flow calls this when the user chooses to repopulate flagged
/// scopes. The host plugin (e.g. AE) provides the impl since it owns the SavedScope
/// tree state plus the Project / Team / IScopeContext dependency graph.
/// </summary>
public interface ISavedScopePopulator
{
    /// <summary>
    /// Fills the given scope in place and returns nothing.
    /// </summary>
    void PopulateFromCurrentState(SavedScope target);
}
