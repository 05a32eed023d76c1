namespace Telbevex.Desktop.WBS.ProofCard
{
	/// <summary>
	/// One bar on the state ladder.
	/// </summary>
	public sealed class LadderRung_VM
	{
		/// <summary>The bubble tag.</summary>
		public string Label { get; init; } = "";

		/// <summary>
		/// Unlike the other text properties, this one has no default and may be null.
		/// </summary>
		public string LabelTooltip { get; init; }

		/// <summary>The counter text under the bubble.</summary>
		public string CountsAsText { get; init; } = "";
		public string CountsAsTooltip { get; init; } = "";

		/// <summary>What the rung contributes.</summary>
		public string ContributesText { get; init; } = "";
		public string ContributesTooltip { get; init; } = "";

		/// <summary>The brush of the rung's dot.</summary>
		public System.Windows.Media.Brush DotBrush { get; init; } = System.Windows.Media.Brushes.Gray;

		/// <summary>The state values that render on this rung.</summary>
		public int[] States { get; init; } = System.Array.Empty<int>();

		/// <summary>
		/// Opens the activities at this stage in a spreadsheet.
		/// </summary>
		public System.Windows.Input.ICommand? OpenInSpreadsheetCommand { get; set; }

		/// <summary>True when the rung has activities to open.</summary>
		public bool CanOpenInSpreadsheet => Count > 0;

		/// <summary>
		/// N0 groups thousands, for example 1234 shows as 1,234.
		/// </summary>
		public string OpenTooltip => $"Open the {Count:N0} activities at this stage in a spreadsheet";

		/// <summary>The number in the bubble.</summary>
		public int Count { get; init; }

		/// <summary>The rung's weight.</summary>
		public int Weight { get; init; }
	}
}
