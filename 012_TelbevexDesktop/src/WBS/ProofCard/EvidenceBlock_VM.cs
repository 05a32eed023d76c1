using System.Windows.Media;

namespace Telbevex.Desktop.WBS.ProofCard;

/// <summary>
/// View model for a single evidence block in the proof card.
/// </summary>
public sealed class EvidenceBlock_VM
{
	/// <summary>
	/// Defaults to gray so a block built without a fill still renders visibly.
	/// </summary>
	public Brush Fill { get; init; } = Brushes.Gray;
	public string Tooltip { get; init; } = "";
}
