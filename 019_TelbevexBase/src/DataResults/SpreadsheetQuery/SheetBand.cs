using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>One column band in the editor sheet: a contiguous run of columns under one label; StartsSection marks a band that begins a section.</summary>
public sealed record SheetBand(int Start, int Span, string Label, string? SetName, int PlacementId)
{
	/// <summary>
	/// Set with an initializer because it is not part of the positional record, so it takes part in
	/// equality but not in deconstruction.
	/// </summary>
	public bool StartsSection { get; init; }
}
