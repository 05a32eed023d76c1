namespace Telbevex.Desktop.WBS.ProofCard;

/// <summary>
/// View model for a single sparkline point in the inline timeline.
/// </summary>
public sealed class SparkBar_VM
{
	/// <summary>
	/// Upper bound for bar height in the sparkline; setting BarHeight does not enforce it.
	/// </summary>
	public const double MaxHeight = 32;
	public double BarHeight { get; init; }
	public bool IsGhost { get; init; }
	public string Tooltip { get; init; } = "";
}
