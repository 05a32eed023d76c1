using System.Collections.Generic;
using System.Linq;
namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Render-shaped rollup for ONE folder: folder identity, span accumulators, activity counts
/// and the aggregated state histogram. Produced by <see cref="GetWbsFolderRollupsTool"/>.
/// The Gantt renders this directly, with no client-side aggregation.
/// </summary>
public sealed record WbsFolderRollup(
    int FolderId,
    int? ParentId,
    int Level,
    string Name,
    bool HasChildren,
    int WpCount,
    long? MinPlannedStartTicks,
    long? MaxPlannedFinishTicks,
    long? MinActualStartTicks,
    long? MaxActualFinishTicks,
    int ActivityCount,
    int ApprovedCount,
    int StartedCount,
    long? MinDueDateTicks,
    long? MaxDueDateTicks,
    IReadOnlyDictionary<int, int> StateCounts,
    IReadOnlyDictionary<int, int>? ScopeStateCounts = null)
{
    /// <summary>
    /// Scope-narrowed state histogram; <c>null</c> when no scope was sent. Distinct from
    /// <see cref="StateCounts"/> (the all-activities rollup).
    /// </summary>
    public IReadOnlyDictionary<int, int>? ScopeStateCounts { get; init; } = ScopeStateCounts;

    /// <summary>
    /// The state histogram the Gantt should DISPLAY for this folder's strip, scope-aware —
    /// falls back to the (all-activities) <see cref="StateCounts"/> when no scope predicate
    /// was sent, so a caller that doesn't know about scope is unchanged.
    /// </summary>
    public IReadOnlyDictionary<int, int> ShownStateCounts => ScopeStateCounts ?? StateCounts;

    /// <summary>
    /// Total count the Gantt label should DISPLAY — scope-aware.
    /// <para>
    /// Equals the sum of <see cref="ScopeStateCounts"/> when a scope produced it.
    /// Falls back to <see cref="ActivityCount"/> (the unscoped all-activities rollup)
    /// when no scope was sent, so a caller that doesn't know about scope is unchanged.
    /// </para>
    /// </summary>
    public int ShownActivityCount =>
        ScopeStateCounts is not null ? ScopeStateCounts.Values.Sum() : ActivityCount;

    /// <summary>Folder id.</summary>
    public int FolderId { get; init; } = FolderId;

    /// <summary>Parent folder id; may be <c>null</c>.</summary>
    public int? ParentId { get; init; } = ParentId;

    /// <summary>Depth of the folder in the tree.</summary>
    public int Level { get; init; } = Level;

    /// <summary>Folder name; never <c>null</c> when produced by <see cref="GetWbsFolderRollupsTool"/>.</summary>
    public string Name { get; init; } = Name;

    /// <summary><c>true</c> when the folder has sub-folders.</summary>
    public bool HasChildren { get; init; } = HasChildren;

    /// <summary>Number of work packages in this folder.</summary>
    public int WpCount { get; init; } = WpCount;

    /// <summary>Ticks of the earliest planned start; null if none.</summary>
    public long? MinPlannedStartTicks { get; init; } = MinPlannedStartTicks;

    /// <summary>Ticks of the latest planned finish; null if none.</summary>
    public long? MaxPlannedFinishTicks { get; init; } = MaxPlannedFinishTicks;

    /// <summary>Ticks of the earliest actual start; null if none.</summary>
    public long? MinActualStartTicks { get; init; } = MinActualStartTicks;

    /// <summary>Ticks of the latest actual finish; null if none.</summary>
    public long? MaxActualFinishTicks { get; init; } = MaxActualFinishTicks;

    /// <summary>Number of activities in the rollup.</summary>
    public int ActivityCount { get; init; } = ActivityCount;

    /// <summary>Number of approved activities.</summary>
    public int ApprovedCount { get; init; } = ApprovedCount;

    /// <summary>Number of started activities.</summary>
    public int StartedCount { get; init; } = StartedCount;

    /// <summary>Smallest activity due-date, in <c>DateTime.Ticks</c>; null if none.</summary>
    public long? MinDueDateTicks { get; init; } = MinDueDateTicks;

    /// <summary>Largest activity due-date; null if none carry one.</summary>
    public long? MaxDueDateTicks { get; init; } = MaxDueDateTicks;

    /// <summary>Activity count keyed by state code.</summary>
    public IReadOnlyDictionary<int, int> StateCounts { get; init; } = StateCounts;
}
