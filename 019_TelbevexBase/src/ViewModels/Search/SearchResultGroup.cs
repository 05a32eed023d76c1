namespace Telbevex.Base.ViewModels.Search;

/// <summary>
/// Buckets a stereo result row into one of the four groups the SearchResults page
/// renders. Determined upstream by <see cref="Telbevex.Base.ViewModels.Search.Search.GuessResultGroup"/>
/// from the per-kind columns the SPs emit (ActivityAssurance vs Code vs
/// CableRefA/B vs SavedScopeType). Keep the <see cref="System.Int32"/> values stable so
/// any persisted ordering helper compares consistently across
/// surfaces.
/// </summary>
public enum SearchResultGroup {
	/// <summary>
	/// The values start at 1, so 0 is not a valid group. The numbers also set the group order
	/// whenever results are sorted by value.
	/// </summary>
	Activities		= 1,
	Components		= 2,
	Cables			= 3,
	SavedLayouts	= 4,
}
