using System.Collections.Generic;
using System.Windows;
using Telbevex.WpfInterop.List;
using Material.Icons;

namespace Telbevex.Desktop.ProjectControl.Attributes;

/// <summary>
/// One row of the attribute tree: a folder, a set, or an attribute.
/// </summary>
public sealed class AttributeTreeNode : System.ComponentModel.INotifyPropertyChanged
{
	public enum Kinds { Root, Folder, Set, Attribute }

	string _name;
	int _depth;
	/// <summary>
	/// Also used for a row's indent: depth 2 gives a left margin of 44.
	/// </summary>
	public const double IndentStep = 22;	// one depth step, and what the rows indent by

	public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	void Raise(string name) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));

	public List<AttributeTreeNode> Kids { get; } = new();

	/// <summary>Did this row match the current filter?</summary>
	internal bool Match { get; set; } = true;

	public AttributeTreeNode(Kinds kind, int id, string name, GenericListItem_VM row)
	{
		Kind = kind;
		Id = id;
		// A null name is kept as empty so Key, TickName and ToggleName never hold null.
		_name = name ?? "";
		Row = row;
		// Links the row back to its node so the row can reach its place in the tree.
		if (row is IAttributeTreeRow r) r.Node = this;
	}

	public Kinds Kind { get; }
	public int Id { get; }
	public GenericListItem_VM Row { get; }

	public string Name
	{
		get => _name;
		// Name feeds the tick and toggle captions, so those are raised with it.
		set { if (_name == value) return; _name = value ?? ""; Raise(nameof(Name)); Raise(nameof(TickName)); Raise(nameof(ToggleName)); }
	}

	/// <summary>Kind and id together.</summary>
	public string Key => Kind + ":" + Id;

	/// <summary>Folders and sets hold other rows. Attributes do not.</summary>
	public bool IsContainer => Kind is Kinds.Root or Kinds.Folder or Kinds.Set;

	/// <summary>Where the node sits.</summary>
	public AttributeTreeNode Parent { get; internal set; }

	/// <summary>True when this is an attribute placed on a set.</summary>
	public bool IsSetMember => Kind == Kinds.Attribute && Parent?.Kind == Kinds.Set;

	/// <summary>
	/// How many containers in the chain are above this row. Sets how far it
	/// indents, no matter what kind of row it is.
	/// </summary>
	public int Depth
	{
		get => _depth;
		// Indent is worked out from depth, so it must be raised whenever depth changes.
		internal set { if (_depth == value) return; _depth = value; Raise(nameof(Depth)); Raise(nameof(Indent)); }
	}
	public Thickness Indent => new(_depth * IndentStep, 0, 0, 0);

	/// <summary>This node and every node under it.</summary>
	public IEnumerable<AttributeTreeNode> SelfAndDescendants()
	{
		yield return this;
		foreach (var k in Kids)
			foreach (var n in k.SelfAndDescendants())
				yield return n;
	}

	/// <summary>True when <paramref name="other"/> is this node or sits anywhere inside it.</summary>
	public bool IsInside(AttributeTreeNode other)
	{
		// Walks up through parents, so a node counts as inside itself and inside every ancestor.
		for (var n = this; n != null; n = n.Parent)
			if (ReferenceEquals(n, other)) return true;
		return false;
	}

	/// <summary>Each row sits one step deeper than its parent; the root's rows sit at zero.</summary>
	internal void SetDepths()
	{
		foreach (var k in Kids)
		{
			// The root's own rows start at zero, so the root adds no step; a folder at depth 1
			// puts its rows at 2.
			k.Depth = Kind == Kinds.Root ? 0 : Depth + 1;
			k.SetDepths();
		}
	}

	bool _isExpanded;
	public event System.EventHandler ExpandedChanged;

	public bool IsExpanded
	{
		get => _isExpanded;
		set
		{
			// set by hand, so the filter no longer owns it
			OpenedByFilter = false;
			// The filter flag is cleared before this check, so setting the same value by hand
			// still takes ownership from the filter.
			if (_isExpanded == value) return;
			_isExpanded = value;
			RaiseExpanded();
		}
	}

	/// <summary>Put a remembered open state back after filtering.</summary>
	internal void RestoreExpanded(bool open)
	{
		// Writes the field directly so ExpandedChanged is not fired while a filter is being
		// undone.
		_isExpanded = open;
		OpenedByFilter = false;
		Raise(nameof(IsExpanded));
		Raise(nameof(ChevronKind));
	}

	// tells the chevron and any listeners that the row opened or closed
	void RaiseExpanded()
	{
		Raise(nameof(IsExpanded));
		Raise(nameof(ChevronKind));
		ExpandedChanged?.Invoke(this, System.EventArgs.Empty);
	}

	public Material.Icons.MaterialIconKind ChevronKind
		=> _isExpanded ? Material.Icons.MaterialIconKind.ChevronDown : Material.Icons.MaterialIconKind.ChevronRight;

	public string ToggleName => (_isExpanded ? "Close " : "Open ") + Name;

	/// <summary>Open because a filter reached something under it.</summary>
	public bool OpenedByFilter { get; private set; }

	/// <summary>
	/// Open this folder so a filter can reach what is inside. Does not
	/// remember that, so clearing the filter closes it again.
	/// </summary>
	internal void OpenForFilter()
	{
		// A row that was already open is left unmarked, so clearing the filter does not close what
		// the user opened.
		if (_isExpanded) return;
		_isExpanded = true;
		OpenedByFilter = true;
		Raise(nameof(IsExpanded));
		Raise(nameof(ChevronKind));
	}

	internal void CloseAfterFilter()
	{
		// Only rows the filter opened are closed; rows opened by hand stay open.
		if (!OpenedByFilter) return;
		OpenedByFilter = false;
		_isExpanded = false;
		Raise(nameof(IsExpanded));
		Raise(nameof(ChevronKind));
	}

	/// <summary>Has a row in this subtree that matched the filter.</summary>
	internal bool HasMatch { get; set; }

	/// <summary>Shown when this row matches or something under it does.</summary>
	internal bool Shown => Match || HasMatch;

	int _count;
	public int Count
	{
		get => _count;
		internal set { if (_count == value) return; _count = value; Raise(nameof(Count)); Raise(nameof(CountText)); }
	}
	public string CountText => _count.ToString("N0");

	internal System.Func<AttributeTreeNode, bool?> TickStateOf { get; set; }
	internal System.Action<AttributeTreeNode, bool?> SetTicks { get; set; }

	bool _showTick;
	public bool ShowTick
	{
		get => _showTick;
		internal set { if (_showTick == value) return; _showTick = value; Raise(nameof(ShowTick)); }
	}

	public string TickName => "Tick everything in " + Name;

	public bool? IsChecked
	{
		// With no tick source the box reads as unticked rather than blank.
		get => TickStateOf != null ? TickStateOf(this) : false;
		set
		{
			// The click value is turned into the state to apply, using the current state.
			var rolled = Telbevex.Base.Business.AttributeTreeRules.TickAllOnClick(value, IsChecked);

			SetTicks?.Invoke(this, rolled);
			// Raised at once, though the real tick may land later through RaiseTick.
			Raise(nameof(IsChecked));
		}
	}

	/// <summary>Tick lands later, so the box checks again once it has.</summary>
	internal void RaiseTick() => Raise(nameof(IsChecked));

	/// <summary>
	/// Attribute rows show the row's own text, falling back to the name; other kinds show the name.
	/// </summary>
	public override string ToString() => Kind == Kinds.Attribute ? Row?.ToString() ?? Name : Name;
}
