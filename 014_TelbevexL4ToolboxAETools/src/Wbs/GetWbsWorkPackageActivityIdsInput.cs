namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <param name="WorkPackageId">Work package to read activity IDs from.</param>
/// <param name="States">State IDs to filter against. Null or empty = no state filter is sent.</param>
public sealed record GetWbsWorkPackageActivityIdsInput(
    int WorkPackageId,
    IReadOnlyList<int>? States = null);
