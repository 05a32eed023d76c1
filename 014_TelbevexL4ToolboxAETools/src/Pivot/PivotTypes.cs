using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

// Inputs and result records for the AE pivot-tree tools. The tools read rows back from a server-side
// temp-table chunk and return the row shapes of the legacy pivot stored procedures.

#region GetPivotFolders

/// <summary>Input for <see cref="GetPivotFoldersTool"/> — the legacy call-processor parameters.</summary>
public sealed record GetPivotFoldersInput(string TempTableRef, int Level, int IsFinalLevel, int SortOnPivotTree);

#endregion

#region GetPivotActivities

/// <summary>
/// Result of <see cref="GetPivotActivitiesTool"/>: the freshly materialized pivot-tree activity chunk —
/// the legacy <c>spPivot_Activities2</c> row shape, <see cref="TotalRows"/> the count in the materialized
/// chunk, and <see cref="MaxRows"/> the chunk size.
/// </summary>
public sealed record PivotActivitiesPage(List<spPivot_Activities2_Row> Activities, int MaxRows, int TotalRows);

#endregion

#region GetPivotStateCounts

/// <summary>Input for <see cref="GetPivotStateCountsTool"/> — the legacy call-processor parameters.</summary>
public sealed record GetPivotStateCountsInput(string TempTableRef, IReadOnlyList<int> VisibleActivityStates);

#endregion
