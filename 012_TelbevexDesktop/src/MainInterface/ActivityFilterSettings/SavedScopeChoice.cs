using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Desktop.MainInterface.ActivityFilterSettings;

    /// <summary>One entry in the "load a saved scope" picker — a stored <see cref="SavedScope"/> plus the
    /// <see cref="Label"/> shown for it.</summary>
    public sealed record SavedScopeChoice(SavedScope Scope, string Label);
