using System;
using System.Collections.Generic;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop.List;
using System.Linq;
using Material.Icons;

namespace Telbevex.Desktop.ProjectControl.Attributes;

/// <summary>
/// One placement of a set: its header row and the attribute rows under it.
/// </summary>
public sealed class SetPlacement_VM : AttributeListItem_VM
{
	public const MaterialIconKind SetIconKind = MaterialIconKind.FileTableOutline;

	readonly Telbevex.WpfInterop.CachedImages _ci;
	string _sectionTitle;
	bool _isEditing;

	public override bool IsPlacement => true;

	public List<AttributeListItem_VM> Members { get; }

	public string SetName => da.SetName ?? "";
	public int SetId => da.SetId ?? 0;
	public IReadOnlyList<DataAtt> Masters { get; private set; }

	/// <summary>
	/// A slot of zero or below counts as the first placement, so only slots 2 and up are repeats.
	/// </summary>
	public int Slot => da.Slot > 0 ? da.Slot : 1;
	public bool IsRepeat => Slot > 1;

	int _copiesOnType = 1;
	int _copyOrdinal = 1;

	public SetPlacement_VM(DataAtt header, IEnumerable<DataAtt> members, Telbevex.WpfInterop.CachedImages ci, IEnumerable<DataAtt> masters = null) : base(header, ci)
	{
		_ci = ci;
		Members = members.Select(m => new AttributeListItem_VM(m, ci)).ToList();
		// With no masters given, the members double as masters.
		Masters = (masters ?? members).ToList();
		// Starts the sort text from the header description so it matches Label before any edit.
		ShortDescription = header.D;
	}

	/// <summary>The set this placement makes if the work goes ahead.</summary>
	public Telbevex.Base.Business.PasteStepsRules.NewSet PendingNewSet { get; set; }

	/// <summary>True when the set, or any attribute in it, has no row yet.</summary>
	public bool IsPending => SetId < 0 || Members.Any(m => (m.da?.id ?? 0) <= 0);

	/// <summary>
	/// Settles a pending placement once it has ids.
	/// </summary>
	public void Resolve(int setId, string setName, IReadOnlyList<DataAtt> masters, IReadOnlyList<DataAtt> members)
	{
		// The header row is changed in place, so the same placement keeps its place in lists bound
		// to it.
		da.SetId = setId;
		da.SetName = setName;
		Masters = masters.ToList();
		// Members are rebuilt from the saved rows; OnlyField and FieldTip read them, so both are
		// raised after.
		Members.Clear();
		Members.AddRange(members.Select(m => new AttributeListItem_VM(m, _ci)));
		PendingNewSet = null;
		RaisePropertyChanged(nameof(OnlyField));
		RaisePropertyChanged(nameof(FieldTip));

		RaiseCaptionChanged();
	}

	/// <summary>
	/// A repeat carries its slot in the default label, for example "Sizes 2"; slots below one are
	/// stored as 1.
	/// </summary>
	public static DataAtt NewHeader(int setId, string setName, int slot = 1) => new()
	{
		id = 0,
		C = DataAtt.DataTypes.SetHeader,
		D = slot > 1 ? $"{setName} {slot}" : setName,
		E = DataAtt.Category.ActivityTemplate,
		SetId = setId,
		SetName = setName,
		Slot = slot < 1 ? 1 : slot
	};

	/// <summary>A set placement for the tree.</summary>
	public static SetPlacement_VM NewPlacement(int setId, string setName, IReadOnlyList<DataAtt> masters, IEnumerable<DataAtt> members, int slot, Telbevex.WpfInterop.CachedImages ci)
		=> new(NewHeader(setId, setName, slot), members, ci, masters);

	/// <summary>
	/// The label in the header's Description cell.
	/// Writing it keeps the sort text and the tool tip in step.
	///
	/// Blanking it puts the set name back.
	/// </summary>
	public string Label
	{
		get => da.D ?? "";
		set
		{
			// Surrounding spaces are dropped; an empty result falls back to the set name, so the
			// label is never blank.
			var v = (value ?? "").Trim();
			if (v.Length == 0) v = SetName;
			if (v == da.D) return;

			da.D = v;
			// Keeps the sort text matching the label.
			ShortDescription = v;
			RaisePropertyChanged(nameof(Label));
			RaisePropertyChanged(nameof(LabelTip));
			RaiseRepeatHintChanged();
		}
	}

	/// <summary>The nearest title above, for the hint that goes with it.</summary>
	public string SectionTitle
	{
		get => _sectionTitle;
		set { if (_sectionTitle == value) return; _sectionTitle = value; RaiseRepeatHintChanged(); }
	}

	/// <summary>
	/// The hint said under the Label box, or null when there is none.
	/// </summary>
	public string RepeatHint => Telbevex.Base.Business.TypeDesignerText.RepeatHint(da, _sectionTitle);

	public bool HasRepeatHint => RepeatHint != null;

	public string RepeatHintTip => "The form shows the section title once, so this label is left out on the Work tab, the portal and the PDF. Its attributes still show.";

	void RaiseRepeatHintChanged()
	{
		RaisePropertyChanged(nameof(RepeatHint));
		RaisePropertyChanged(nameof(HasRepeatHint));
	}

	/// <summary>How many placements of this set the type has, and which one this is.</summary>
	public int CopiesOnType
	{
		get => _copiesOnType;
		// Count and ordinal both feed the caption, for example copy 2 of 3.
		set { if (_copiesOnType == value) return; _copiesOnType = value; RaisePropertyChanged(nameof(CopiesOnType)); RaiseCaptionChanged(); }
	}
	public int CopyOrdinal
	{
		get => _copyOrdinal;
		set { if (_copyOrdinal == value) return; _copyOrdinal = value; RaisePropertyChanged(nameof(CopyOrdinal)); RaiseCaptionChanged(); }
	}

	public string SetCaptionText => Telbevex.Base.Business.TypeDesignerText.PlacementCaption(SetName, CopyOrdinal, CopiesOnType, HasComments);

	/// <summary>One member is just a field, and it reads as one.</summary>
	public bool IsCompact => Members.Count == 1;

	/// <summary>The lone member's row, for where it runs as a plain field.</summary>
	public AttributeListItem_VM OnlyField => Members.Count == 1 ? Members[0] : null;

	// the label on one line, the caption under it
	public string LabelTip => Label + Environment.NewLine + SetCaptionText;
	public string FieldTip => OnlyField?.da?.D ?? "";

	void RaiseCaptionChanged()
	{
		RaisePropertyChanged(nameof(SetCaptionText));
		RaisePropertyChanged(nameof(LabelTip));
	}

	/// <summary>Kept on the header row.</summary>
	public bool HasComments
	{
		get => da.HasComments();
		set
		{
			// Only a real change is written to the header row and raised.
			if (da.HasComments() == value) return;
			da.SetHasComments(value);
			RaisePropertyChanged(nameof(HasComments));
			RaiseCaptionChanged();
		}
	}

	/// <summary>Where the label is open for typing.</summary>
	public bool IsEditing
	{
		get => _isEditing;
		set { if (_isEditing == value) return; _isEditing = value; RaisePropertyChanged(nameof(IsEditing)); RaisePropertyChanged(nameof(NotEditing)); }
	}

	public bool NotEditing => !_isEditing;

	/// <summary>
	/// Every DataAtt the placement shows: the label, then its fields.
	/// One place to ask "is this row already on the form".
	/// </summary>
	public IEnumerable<DataAtt> FlatRows()
	{
		yield return da;
		foreach (var m in Members) yield return m.da;
	}

	/// <summary>
	/// Turns the raw rows into picker items: a header followed by its fields
	/// becomes one set placement, everything else stays a plain item.
	/// </summary>
	public static List<AttributeListItem_VM> BuildItems(IEnumerable<DataAtt> atts, IReadOnlyDictionary<int, AttributeSetDef> defs, Telbevex.WpfInterop.CachedImages ci)
	{
		// Copied to a list so the loop can move ahead over a header's fields by index.
		var rows = atts.ToList();
		var items = new List<AttributeListItem_VM>();

		for (var r = 0; r < rows.Count; r++)
		{
			var a = rows[r];
			if (a.C != DataAtt.DataTypes.SetHeader) { items.Add(new AttributeListItem_VM(a, ci)); continue; }

			var id = a.SetId ?? 0;
			// Without a set definition the header stays a plain item.
			if (id <= 0 || defs == null || !defs.TryGetValue(id, out var def))
			{
				items.Add(new AttributeListItem_VM(a, ci));
				continue;
			}

			// The header's own run: its fields, up to the next header or a row of another set.
			var fields = new List<DataAtt>();
			// A run ends at the next set header, a group header, or a row whose set id differs.
			while (r + 1 < rows.Count && rows[r + 1].C != DataAtt.DataTypes.SetHeader && rows[r + 1].C != DataAtt.DataTypes.SectionHeader && rows[r + 1].SetId == id)
			{
				// Moves the outer index past each field taken, so those rows are not added again
				// as plain items.
				fields.Add(rows[++r]);
			}

			// Same rule as Slot: zero or below is the first placement.
			var slot = a.Slot <= 0 ? 1 : a.Slot;
			IReadOnlyList<DataAtt> shown;
			// The first placement follows the set's members; a repeat follows its shadow list for
			// that slot.
			if (slot <= 1)
			{
				shown = def.Members;
			}
			else if (def.ShadowsBySlot.TryGetValue(slot, out var list))
			{
				shown = list;
			}
			else
			{
				// A repeat with no shadows yet shows its own rows as they are.
				items.Add(new SetPlacement_VM(a, fields, ci, def.Members));
				continue;
			}

			// Put the fields in the order the set lists them; one that is
			// missing falls back to the set's own row.
			var lookup = fields
				.GroupBy(r => slot > 1 ? (r.ShadowOfId ?? r.id) : r.id)
				.ToDictionary(g => g.Key, g => g.First());

			var ordered = new List<DataAtt>();
			foreach (var m in shown)
			{
				var key = slot > 1 ? (m.ShadowOfId ?? m.id) : m.id;
				// A set member with no row on the form is filled in with the set's own row, so the
				// placement always lists every member.
				ordered.Add(lookup.TryGetValue(key, out var rr) ? rr : m);
			}

			items.Add(new SetPlacement_VM(a, ordered, ci, def.Members));
		}

		return items;
	}
}
