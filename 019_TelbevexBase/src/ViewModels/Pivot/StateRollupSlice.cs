using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Base.ViewModels.Pivot
{
    // (scope, start, end).
    // Immutable by type: a slice is built whole and forwarded.
    public sealed record StateRollupSlice(
        ActivityStateForAppScope Scope,
        double Start,
        double End);
}
