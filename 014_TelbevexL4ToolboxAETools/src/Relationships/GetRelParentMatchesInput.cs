namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

/// <summary>
/// Input of <see cref="GetRelParentMatchesTool"/>: the child ids and the relationship type.
/// </summary>
public sealed record GetRelParentMatchesInput(List<int> IdCs, int RtA);
