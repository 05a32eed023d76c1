/*
 * This is a dialog for choosing activity types and folders for a pivot tree filter, along with the
 * view models for its tree nodes, chosen rows and buttons. InitAsync loads the type tree, wraps it
 * and the current ids in a PivotTreeTypeFilterPicker, mirrors the picker's roots as TypeNode_VM
 * objects indexed by id in _nodes, and expands folders down to each pick. A tick goes from a
 * node's IsChecked setter to the owner's Toggle, into the picker, and then through Refresh, which
 * copies the picker's states back to every node and rebuilds Choice. The picker holds the picks,
 * and Result and ResultPicks read them together with the chosen mode.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CustomChromeLibrary;


namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
	/// <summary>
	/// Picks the activity types a pivot tree keeps: a list of types and/or folders (a folder stands for the
	/// whole of it, including types added to it later) and whether those should be the only ones shown or
	/// the ones left out.
	/// </summary>
	public partial class SelectActivityTypes : CustomChromeWindow
	{
		/// <summary>
		/// Created with the window; until InitAsync runs it holds an empty picker and no nodes.
		/// </summary>
		public SelectActivityTypes_VM VM { get; } = new SelectActivityTypes_VM();

		public SelectActivityTypes()
		{
			InitializeComponent();
			DataContext = VM;
			// DialogResult tells whoever showed the dialog whether OK or Cancel closed it.
			btnOk.Click += (_, _) => { DialogResult = true; Close(); };
			btnCancel.Click += (_, _) => { DialogResult = false; Close(); };
			Loaded += (_, _) => txtSearch.Focus();
		}
	}

	/// <summary>
	/// The view model of <see cref="SelectActivityTypes"/>.
	/// </summary>
	public sealed class SelectActivityTypes_VM : Telbevex.WpfInterop.Base_VM
	{
		/// <summary>
		/// Starts as an empty picker so HasChoice and ChoiceSummary can be read before InitAsync,
		/// which replaces it whole.
		/// </summary>
		private Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker _picker = new Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker(
			System.Array.Empty<Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.Node>(), null);
		/// <summary>
		/// Maps id to node view model, filled by Build, so Refresh and ApplySearch can walk every
		/// node without recursing through Roots.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<int, TypeNode_VM> _nodes = new System.Collections.Generic.Dictionary<int, TypeNode_VM>();
		/// <summary>
		/// Holds only Only or AllExcept; All appears only in Result, when nothing is picked.
		/// </summary>
		private Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes _mode = Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.Only;
		private string _searchText = string.Empty;
		private string _loadError = string.Empty;

		/// <summary>
		/// IsOnly and IsAllExcept act like a radio pair: setting either to false is ignored, so
		/// only the option being turned on changes the mode. IsOnly reads true for any mode other
		/// than AllExcept.
		/// </summary>
		public bool IsOnly
		{
			get => _mode != Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.AllExcept;
			set { if (value) SetMode(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.Only); }
		}
		public bool IsAllExcept
		{
			get => _mode == Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.AllExcept;
			set { if (value) SetMode(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.AllExcept); }
		}
		public string OnlyLabel => Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.ModeLabel(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.Only);
		public string AllExceptLabel => Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.ModeLabel(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.AllExcept);
		public string ModeExplanation => Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.ModeExplanation(_mode);

		/// <summary>
		/// Null becomes empty, an unchanged value does nothing, and every change re-runs the tree
		/// filter.
		/// </summary>
		public string SearchText
		{
			get => _searchText;
			set
			{
				if (_searchText == value) return;
				_searchText = value ?? string.Empty;
				RaisePropertyChanged(nameof(SearchText));
				ApplySearch();
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<TypeNode_VM> Roots { get; } = new System.Collections.ObjectModel.ObservableCollection<TypeNode_VM>();
		public System.Collections.ObjectModel.ObservableCollection<PickRow_VM> Choice { get; } = new System.Collections.ObjectModel.ObservableCollection<PickRow_VM>();

		/// <summary>
		/// Counts every picked id, including ids the tree no longer contains.
		/// </summary>
		public bool HasChoice => _picker.Picks.Count > 0;
		public string ChoiceSummary
		{
			get
			{
				if (!HasChoice) return "Nothing ticked. The pivot tree shows all activity types.";
				// Counts come from the picker. With total 40 and ResolvedTypeCount 12, Only reads
				// "12 of 40" and AllExcept reads "28 of 40".
				int total = _picker.TotalTypeCount, withActivities = _picker.ResolvedTypeCount;
				string head = _mode == Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.AllExcept
					? $"{total - withActivities} of {total} activity types are shown."
					: $"{withActivities} of {total} activity types are shown.";
				bool anyFolder = System.Linq.Enumerable.Any(Choice, c => c.IsFolder);
				return anyFolder
					? head + " Folders keep up with new activity types added to them."
					: head;
			}
		}

		public string LoadError { get => _loadError; private set { _loadError = value; RaisePropertyChanged(nameof(LoadError)); RaisePropertyChanged(nameof(HasLoadError)); } }
		public bool HasLoadError => LoadError.Length > 0;

		/// <summary>
		/// Each read returns a new command. Clearing empties the picks but keeps the mode.
		/// </summary>
		public System.Windows.Input.ICommand ClearCommand => new SimpleCommand(_ => { _picker.Clear(); Refresh(); });

		/// <summary>
		/// Any incoming mode other than AllExcept, including All, opens as Only. If the tree fails
		/// to load, the error is shown and the picker is built over an empty tree, still seeded
		/// with current.Ids.
		/// </summary>
		public async System.Threading.Tasks.Task InitAsync(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter current)
		{
			_mode = current.Mode == Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.AllExcept
				? Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.AllExcept
				: Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.Only;
			RaiseModeChanged();

			var tree = await Tools.AE.GetActivityTypeTreeAsync();
			if (tree == null)
			{
				LoadError = "The activity types could not be loaded. Close this window and try again.";
				tree = new System.Collections.Generic.List<Telbevex.L4.Toolbox.AE.Tools.Pivot.ActivityTypeTreeNode>();
			}

			_picker = new Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker(
				System.Linq.Enumerable.Select(tree, r => new Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.Node(
					r.Id, r.ParentId, r.IsFolder, r.Name, r.Seq)),
				current.Ids);
			// Cleared before rebuilding so a second InitAsync leaves no stale nodes behind.
			_nodes.Clear();
			Roots.Clear();
			foreach (var root in _picker.Roots) Roots.Add(Build(root, 0));

			// Open it down to where the chosen things sit, so one tick does not hide behind a closed folder.
			foreach (int id in _picker.Picks)
				foreach (int above in _picker.Ancestors(id))
					if (_nodes.TryGetValue(above, out var open)) open.IsExpanded = true;

			Refresh();
		}

		/// <summary>
		/// The chosen definition. An empty picker means "no filter", so untick every choice in <see cref="Choice"/>
		/// to get back to all activity types.
		/// </summary>
		public Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter Result =>
			new Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter(
				_picker.Picks.Count > 0 ? _mode : Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes.All,
				_picker.Picks);

		/// <summary>
		/// What was ticked, with the names it was ticked under.
		/// </summary>
		public System.Collections.Generic.List<Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Pick> ResultPicks => _picker.ToPicks();

		/// <summary>
		/// Called from a node's IsChecked setter; the value the checkbox wrote is ignored and the
		/// picker decides the new state.
		/// </summary>
		internal void Toggle(TypeNode_VM node)
		{
			_picker.Toggle(node.Id);
			Refresh();
		}

		/// <summary>
		/// ChoiceSummary is raised too, because the shown count flips between the resolved count
		/// and its complement.
		/// </summary>
		private void SetMode(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter.Modes mode)
		{
			if (_mode == mode) return;
			_mode = mode;
			RaiseModeChanged();
			RaisePropertyChanged(nameof(ChoiceSummary));
		}
		private void RaiseModeChanged()
		{
			RaisePropertyChanged(nameof(IsOnly));
			RaisePropertyChanged(nameof(IsAllExcept));
			RaisePropertyChanged(nameof(ModeExplanation));
		}

		/// <summary>
		/// Recursive: registers each node in _nodes before its children. Folders get their type
		/// count from the picker; types get 0 and an empty CountText.
		/// </summary>
		private TypeNode_VM Build(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.Node n, int depth)
		{
			var node = new TypeNode_VM(this, n.Id, n.Name, n.IsFolder, n.IsFolder ? _picker.TypeCountOf(n.Id) : 0);
			_nodes[n.Id] = node;
			foreach (var child in _picker.ChildrenOf(n.Id)) node.Children.Add(Build(child, depth + 1));
			return node;
		}

		/// <summary>
		/// Node states are pushed before Choice is rebuilt. A folder's detail reads "folder · 1
		/// type" or, for 3, "folder · 3 types", while a type shows the path above it. Picked ids
		/// the picker cannot Find are added afterwards as "No longer exists" rows, so they can
		/// still be removed. Each row's remove action captures its id and refreshes.
		/// </summary>
		private void Refresh()
		{
			foreach (var node in _nodes.Values) node.SetState(_picker.StateOf(node.Id));

			Choice.Clear();
			foreach (var p in _picker.ToPicks())
			{
				string detail = p.IsFolder
					? "folder · " + (p.TypeCount == 1 ? "1 type" : $"{p.TypeCount} types")
					: PathAbove(p.Path, p.Name);
				Choice.Add(new PickRow_VM(p.Id, p.Name, p.IsFolder, detail, p.Path, () => { _picker.Remove(p.Id); Refresh(); }));
			}
			foreach (int gone in System.Linq.Enumerable.Where(_picker.Picks, id => _picker.Find(id) == null))
				Choice.Add(new PickRow_VM(gone, "No longer exists", false, $"id {gone}",
					$"An activity type or folder that no longer exists ({gone})", () => { _picker.Remove(gone); Refresh(); }));

			RaisePropertyChanged(nameof(HasChoice));
			RaisePropertyChanged(nameof(ChoiceSummary));
		}

		/// <summary>The ancestor part of a path, or the whole path at a root, for a row's location.</summary>
		private static string PathAbove(string path, string name)
			=> path.EndsWith(name, StringComparison.Ordinal)
				? path[..^name.Length].TrimEnd(' ', '\\').Trim()
				: path;

		/// <summary>
		/// Visibility comes from the picker. While searching, visible folders are expanded, and
		/// clearing the search does not collapse them again.
		/// </summary>
		private void ApplySearch()
		{
			var visible = _picker.VisibleFor(SearchText);
			bool searching = !string.IsNullOrWhiteSpace(SearchText);
			foreach (var node in _nodes.Values)
			{
				node.IsVisible = visible.Contains(node.Id);
				if (searching && node.IsFolder && node.IsVisible) node.IsExpanded = true;
			}
		}
	}

	/// <summary>One node of the type tree, with its tick.</summary>
	public sealed class TypeNode_VM : Telbevex.WpfInterop.Base_VM
	{
		private readonly SelectActivityTypes_VM _owner;
		private Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States _state;
		private bool _isExpanded;

		public TypeNode_VM(SelectActivityTypes_VM owner, int id, string name, bool isFolder, int typeCount)
		{
			_owner = owner;
			Id = id;
			Name = name;
			IsFolder = isFolder;
			CountText = isFolder ? typeCount.ToString() : string.Empty;
		}

		public int Id { get; }
		public string Name { get; }
		public bool IsFolder { get; }
		public string CountText { get; }
		public System.Collections.ObjectModel.ObservableCollection<TypeNode_VM> Children { get; } = new System.Collections.ObjectModel.ObservableCollection<TypeNode_VM>();

		public Material.Icons.MaterialIconKind Icon => IsFolder ? Material.Icons.MaterialIconKind.FolderStarOutline : Material.Icons.MaterialIconKind.FileDocumentOutline;

		/// <summary>
		/// Picked and Implied both show as ticked, Partial as the indeterminate null, and every
		/// other state as unticked.
		/// </summary>
		public bool? IsChecked
		{
			get => _state switch
			{
				Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States.Picked => true,
				Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States.Implied => true,
				Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States.Partial => null,
				_ => false,
			};
			set => _owner.Toggle(this);
		}

		/// <summary>
		/// False only for Implied, which matches the tooltip telling the user to untick the folder
		/// above.
		/// </summary>
		public bool CanChange => _state != Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States.Implied;

		public string ToolTipText => _state == Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States.Implied
			? "Included with the folder above. Untick that folder to choose inside it."
			: IsFolder ? "Tick to take every activity type in this folder, including ones added later."
			           : "Tick to take this activity type.";
		public bool IsPicked => _state == Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States.Picked;

		public bool IsExpanded { get => _isExpanded; set { if (_isExpanded != value) { _isExpanded = value; RaisePropertyChanged(nameof(IsExpanded)); } } }
		private bool _isVisible = true;
		public bool IsVisible { get => _isVisible; set { if (_isVisible != value) { _isVisible = value; RaisePropertyChanged(nameof(IsVisible)); } } }

		/// <summary>
		/// Raises the dependent properties only when the state actually changes.
		/// </summary>
		internal void SetState(Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilterPicker.States state)
		{
			if (_state == state) return;
			_state = state;
			RaisePropertyChanged(nameof(IsChecked));
			RaisePropertyChanged(nameof(CanChange));
			RaisePropertyChanged(nameof(ToolTipText));
			RaisePropertyChanged(nameof(IsPicked));
		}
	}

	/// <summary>One thing on the chosen list, with a button to drop it.</summary>
	public sealed class PickRow_VM
	{
		/// <summary>
		/// Wraps the remove action in a SimpleCommand so each row's button drops that one pick.
		/// </summary>
		public PickRow_VM(int id, string name, bool isFolder, string detail, string path, System.Action remove)
		{
			Id = id; Name = name; IsFolder = isFolder; Detail = detail; Path = path;
			RemoveCommand = new SimpleCommand(_ => remove());
		}
		public int Id { get; }
		public string Name { get; }
		public bool IsFolder { get; }
		public string Detail { get; }
		public string Path { get; }
		public Material.Icons.MaterialIconKind Icon => IsFolder ? Material.Icons.MaterialIconKind.FolderStarOutline : Material.Icons.MaterialIconKind.FileDocumentOutline;
		public System.Windows.Input.ICommand RemoveCommand { get; }
	}

	/// <summary>A button that runs its action; no notion of can-execute here, the rows are valid when built.</summary>
	public sealed class SimpleCommand : System.Windows.Input.ICommand
	{
		private readonly System.Action<object?> _run;
		public SimpleCommand(System.Action<object?> run) => _run = run;
		/// <summary>
		/// The accessors are empty, so handlers are never stored and never called, which matches a
		/// CanExecute that never changes.
		/// </summary>
		public event EventHandler? CanExecuteChanged { add { } remove { } }
		public bool CanExecute(object? parameter) => true;
		public void Execute(object? parameter) => _run(parameter);
	}
}
