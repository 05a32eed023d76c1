namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// Input for a pivot-activities request.
/// </summary>
/// <param name="TempTableRef">
/// Caller-owned input temp table for driving data.
/// </param>
/// <param name="MaxResults">
/// Caller-supplied cap on the number of rows.
/// </param>
public sealed record GetPivotActivitiesInput(
    string TempTableRef,
    int MaxResults);
