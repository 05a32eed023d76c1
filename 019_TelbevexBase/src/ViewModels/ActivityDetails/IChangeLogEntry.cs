using System;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// Polymorphic contract for both <see cref="ActivityDetails_StateChangeEvent_VM"/>
/// and <see cref="ActivityDetails_PropertyChangeEvent_VM"/>; the Activity
/// Details Changes sub-tab, the event-bar State Change chip strip and the
/// Export Changes List report all read instances through this interface so
/// neither carries a per-type switch. The <see cref="HistoryIconSlot"/>
/// pair is the History-Report glyph slot from the Telbevex Wiki
/// "Colour Icons" section applied to this entry kind.
/// </summary>
public interface IChangeLogEntry {

	/// <summary>
	/// Each entry exposes its time as a local DateTime, so day grouping follows the local calendar.
	/// </summary>
	DateTime			LocalWhen			{ get; }

	/// <summary>
	/// Consumers use this flag to tell the two kinds of entry apart without checking the concrete
	/// type.
	/// </summary>
	bool				IsStateChange		{ get; }

	/// <summary>
	/// The Before and After slots form the pair of glyphs shown for one change.
	/// </summary>
	HistoryIconSlot		BeforeSlot			{ get; }

	HistoryIconSlot		AfterSlot			{ get; }

	/// <summary>
	/// Set by the sub-tab loaders: true for the first entry of
	/// each local day only. Lets the Changes panel draw a day banner without
	/// comparing the previous entry inside the row builder. Defaults false.
	/// </summary>
	public bool			ShowDayHeader		{ get; set; }

	/// <summary>
	/// Set by the sub-tab loaders: true for the first entry of
	/// the panel. Lets the per-row clipping chrome (level-1 styling, before
	/// the tick / line / actor) be suppressed without comparing the previous
	/// entry inside the row builder groups. Defaults false.
	/// </summary>
	public bool			IsFirstInLog		{ get; set; }

	/// <summary>
	/// Set by the sub-tab loaders: true for the last entry of
	/// the panel. Lets the per-row clipping chrome (level-1 styling, after
	/// the tick / line) be suppressed without comparing the next entry
	/// inside the row builder groups. Defaults false.
	/// </summary>
	public bool			IsLastInLog			{ get; set; }

}
