namespace Telbevex.Base.ViewModels.LinkedData;

/// <summary>
/// Picks which UI panel the user sees in the Linked Data centre column.
/// Values are 1-indexed ordinals that match the legacy
/// `Utilities.cs::SubPanelVisibilityTracker` ordering so the numeric values
/// remain stable across the WinForms / XamForms / MAUI / Blazor surfaces.
/// </summary>
public enum LinkedDataSubTab {
	/// <summary>
	/// The values start at 1, so default(LinkedDataSubTab) is 0 and matches no named tab. Treat 0
	/// as unset when reading stored values.
	/// </summary>
	Summary = 1,
	Data = 2,
	Files = 3,
	Relations = 4,
	Activities = 5,
	Children = 6,
	Connections = 7,
	Geo = 8
}
