using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// The per-type form an editor sheet is laid out from: its sections, each a run of items.
/// </summary>
public sealed class SheetTypeForm
{
	/// <summary>The type a form is for.</summary>
	public required int RulesetId { get; init; }
	public string Name { get; init; } = "";
	public List<SheetFormSection> Sections { get; } = new();
	/// <summary>
	/// Flattens the sections in order, so item order follows section order then item order within a
	/// section.
	/// </summary>
	public IEnumerable<SheetFormItem> Items => Sections.SelectMany(s => s.Items);
}

/// <summary>One labelled run of a form.</summary>
public sealed class SheetFormSection
{
	public string? Title { get; init; }
	public List<SheetFormItem> Items { get; } = new();
}

/// <summary>
/// One item of a form: its label and fields, with the placement and set it comes from where it has one.
/// </summary>
public sealed class SheetFormItem
{
	public int RulesetId { get; init; }
	public string Label { get; init; } = "";
	public List<DataAtt> Fields { get; } = new();
	public int PlacementId { get; init; }
	public string? SetName { get; init; }
	/// <summary>The item's key within its type, given to each of its columns.</summary>
	public string? SectionKey { get; init; }

	/// <summary>Whether the item comes from a placement.</summary>
	public bool IsPlacement => PlacementId > 0;

	/// <summary>The item's fields as query columns: each under the section key, and for a placement also with its placement, ruleset, label and set.</summary>
	public List<QueryAttributeDataAtt> Columns() {
		// Only a positive PlacementId counts as a placement; zero and negatives take the plain
		// path.
		if (!IsPlacement)
			return Fields.Select(f => new QueryAttributeDataAtt(f) { SectionKey = SectionKey }).ToList();
		// A placement's columns carry the item's RulesetId, not the form's.
		return Fields.Select(f => new QueryAttributeDataAtt(f).ForPlacement(PlacementId, RulesetId, Label, SetName, SectionKey)).ToList();
	}
}
