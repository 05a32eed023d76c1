/*
 * View models and a dialog for a WPF tree of Obj items. WpfCore_VM holds the shared tree state
 * (the selected node list, multi-select mode, image cache and template selector) and turns node
 * activity into plain events. BaseWithTree_VM has handlers for those events: it copies the
 * selected nodes' Obj values into _selected and _selecteds, and reports busy status while nodes
 * load. ObjNode_VM fills a node from an Obj and can record its expanded branches by id and reopen
 * them later, which lets RefreshRoot keep open branches across a reload. SelectNodes2 reads the
 * selection of the BaseWithTree_VM set as its DataContext when OK is pressed.
 */
using Telbevex.WpfInterop.TreeMVVM;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using System.Windows.Threading;
using System.ComponentModel;
using Material.Icons;
using System.Windows.Media;
using System.Linq;

namespace Telbevex.WpfInterop.Tree
{
	/// <summary>
	/// Base view model for screens that host a tree through Core and keep the current selection as
	/// Obj values.
	/// </summary>
	public class BaseWithTree_VM : Base_VM
	{
		/// <summary>
		/// Chooses which part of the tree RefreshSomething reloads.
		/// </summary>
		public enum RefreshType
		{
			RefreshSelectedNodes,
			RefreshParentOfSelected,
			RefreshRoot
		}

		public WpfCore_VM Core { get; set; }
		/// <summary>
		/// When true and the root is an ObjNode_VM, RefreshRoot records which branches are open
		/// before the reset and reopens them afterwards.
		/// </summary>
		public bool SupportsExpandedHierarchiesOnRefresh { get; set; }

		public virtual void Core_NodeRightClicked(object sender, EventArgs e)
		{
			return;
		}

		public virtual void Core_RootLeftClicked(object sender, EventArgs e)
		{
			return;
		}

		public virtual void Core_RootRightClicked(object sender, EventArgs e)
		{
			return;
		}

		/// <summary>
		/// With no selected nodes, the root's Obj stands in as the single selection. Otherwise the
		/// first selected node is the primary one, and every selected node's Obj is listed in
		/// Core's order. Any exception here, such as a node that is not an ObjNode_VM or a null
		/// root, leaves both selection fields null.
		/// </summary>
		public void Core_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				Obj selected = null;
				List<Obj> selecteds = new List<Obj>();
				if (Core.SelectedNodes.Count == 0)
				{
					selected = ((ObjNode_VM)Core.TreeRoot_DataNode).Obj;
					selecteds.Add(selected);
				}
				else
				{
					selected = ((ObjNode_VM)Core.SelectedNodes[0]).Obj;

					foreach (var obj in Core.SelectedNodes)
					{
						selecteds.Add(((ObjNode_VM)obj).Obj);
					}
				}
				this.UpdateSelection(selected, selecteds);
			}
			catch (Exception)
			{
				this.UpdateSelection(null, null);
			}
		}

		/// <summary>
		/// Busy stays on while at least one node is still loading.
		/// </summary>
		public void Core_NumberOfLoadingNodesHasChanged(object sender, EventArgs e)
		{
			if (Core.NumberOfLoadingNodes > 0)
				Update_Busy_Status(true, "Loading...");
			else
				Update_Busy_Status(false, "");
		}

		public virtual async Task RefreshRoot(Dispatcher dispatcher)
		{
			/* Find the root */
			base.RefreshClicked();
			GenericNode_VM root = Core.TreeRoot_DataNode;
			if (root == null)
				return;
			/* Clear */
			ParentChildInts expanded = null;
			// The snapshot must be taken before ResetChildren, because the reset discards the
			// nodes whose IsExpanded state it reads.
			if (this.SupportsExpandedHierarchiesOnRefresh && root is ObjNode_VM)
			{
				expanded = ((ObjNode_VM)root).GetExpandedHierarchies();
			}
			/* Reload */
			await root.ResetChildren(Core, dispatcher, true);
			await root.LoadChildren(Core, dispatcher);
			/* Reexpand in same path */
			if (expanded != null)
			{
				/* Disable automatic refresh on expanded */
				bool auto = Core.RefreshChildrenOnEveryExpandNode;
				// Expanding nodes during the restore would otherwise reload children again. The
				// previous setting is put back afterwards.
				Core.RefreshChildrenOnEveryExpandNode = false;
				await ((ObjNode_VM)root).ExpandTheseHierarchies(Core, dispatcher, expanded);
				Core.RefreshChildrenOnEveryExpandNode = auto;
			}
		}

		public async Task RefreshSomething(
			Dispatcher dispatcher,
			RefreshType refreshType,
			bool clearSelectionAfterRefresh = true)
		{
			switch (refreshType)
			{
				case RefreshType.RefreshSelectedNodes:
					/* Refresh selected nodes. Write each selected node's children. */
					if (Core.SelectedNodes != null)
					{
						// Work from a copy, since setting IsExpanded may lead to
						// ItemIsBeingExpanded, which clears Core.SelectedNodes while it is being
						// enumerated.
						List<GenericNode_VM> selecteds = new List<GenericNode_VM>();
						selecteds.AddRange(Core.SelectedNodes);
						foreach (GenericNode_VM node in selecteds)
						{
							await node.LoadChildren(Core, dispatcher);
							node.IsExpanded = true; /* Causes LoadChildren to be called */
						}
					}
					break;
				case RefreshType.RefreshParentOfSelected:
					/* Refresh the parents of the selected nodes. Write each selected node's siblings. */
					if (Core.SelectedNodes != null && Core.SelectedNodes.Count > 0)
					{
						// Only the first selected node's parent is reloaded. Under the default
						// AllowMulti_SiblingsOnly mode, every selected node shares that parent.
						ObjNode_VM selected = (ObjNode_VM)Core.SelectedNodes[0];
						int rowID = selected.Obj.id;
						ObjNode_VM parent_node = (ObjNode_VM)(Core.SelectedNodes[0] as ObjNode_VM).ParentNode;
						await parent_node.LoadChildren(Core, dispatcher);
						parent_node.IsExpanded = true; /* Causes LoadChildren to be called */
						foreach (ObjNode_VM child in parent_node.Children)
						{
							// Reopens placeholder children that have no Obj, and reopens the
							// previously selected row, matched by id, when it has children.
							if (child.Obj == null || (child.Obj.id == rowID && child.HasChildren))
								child.IsExpanded = true;
						}
					}
					break;
				case RefreshType.RefreshRoot:
					await RefreshRoot(dispatcher);
					break;
			}
			if (clearSelectionAfterRefresh == true)
				Core.ClearSelectedNodes(dispatcher);
		}

		/// <summary>
		/// Stores the selection first so that subclass overrides of
		/// SelectionChanged_EnableDisableButtons see the new values.
		/// </summary>
		protected void UpdateSelection(Obj selected, List<Obj> selecteds)
		{
			this._selected = selected;
			this._selecteds = selecteds;
			SelectionChanged_EnableDisableButtons();
		}

		// In this model's implementation of user controls, subclasses override this method instead of
		//  refereneing the UI user controls. That allows the VM to be used across other controls.
		protected virtual void SelectionChanged_EnableDisableButtons()
		{
			return;
		}

		/// <summary>
		/// Read by SelectNodes2 when OK is pressed. Both fields are null after a failed selection
		/// update.
		/// </summary>
		public Obj _selected;
		public List<Obj> _selecteds;
	}

	/// <summary>
	/// Adds Material icon settings as plain properties with no change notification. FontIconSize
	/// defaults to 28, and this FontIconColor is a Brush that hides ObjNode_VM's Color property of
	/// the same name.
	/// </summary>
	public class MaterialNode_VM : ObjNode_VM
	{
		public double FontIconSize { get; set; } = 28;

		public bool IsFontIconVisible { get; set; }
		public Brush FontIconColor { get; set; }
		public MaterialIconKind FontIconContent { get; set; }
	}

	public class ObjNode_VM : GenericNode_VM, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies only when a handler is attached. Description, Icon and SubDescription use it;
		/// Obj and FontIconColor do not.
		/// </summary>
		protected override void RaisePropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		private string _Description;
		public string Description
		{
			get
			{
				return _Description;
			}
			set
			{
				_Description = value;
				RaisePropertyChanged("Description");
			}
		}

		private ImageSource _Icon;
		public ImageSource Icon
		{
			get
			{
				return _Icon;
			}
			set
			{
				_Icon = value;
				RaisePropertyChanged("Icon");
			}
		}

		private string _SubDescription;
		public string SubDescription
		{
			get
			{
				return _SubDescription;
			}
			set
			{
				_SubDescription = value;
				RaisePropertyChanged("SubDescription");
			}
		}
		/// <summary>
		/// Set by InitFromObj from the Obj's RGB triple when the Obj has an icon font; it raises no
		/// change event.
		/// </summary>
		public Color FontIconColor { get; set; } = System.Windows.Media.Colors.DodgerBlue;

		private Obj _Obj;
		public Obj Obj
		{
			get
			{
				return _Obj;
			}
			protected set
			{
				_Obj = value;
			}
		}

		private Telbevex.Base.Rel.Rel _RelToMyParent;
		public Telbevex.Base.Rel.Rel RelToMyParent
		{
			get
			{
				return _RelToMyParent;
			}
		}

		/// <summary>
		/// Writes the field directly, so a new node starts as "Loading..." without raising
		/// PropertyChanged.
		/// </summary>
		public ObjNode_VM()
			: base()
		{
			this._Description = "Loading...";
		}

		/// <summary>
		/// Sets the relation before InitFromObj runs. When hasChildren is true, it adds one
		/// placeholder child whose Obj is null.
		/// </summary>
		public virtual
			void InitObjAndChildren(WpfCore_VM core, Obj o, bool hasChildren, Telbevex.Base.Rel.Rel relToMyParent)
		{
			_RelToMyParent = relToMyParent;
			InitFromObj(core, o);
			this.HasChildren = hasChildren;
			if (hasChildren)
			{
				// The placeholder gives the node a child, so it can be shown as expandable before
				// its real children are loaded.
				ObjNode_VM loadingPlaceHolder = (ObjNode_VM)NewChildNode(core);
				loadingPlaceHolder.Description = "Loading...";
				this.Children.Add(loadingPlaceHolder);
			}
		}

		/// <summary>
		/// A null Obj leaves Description as "(null)" and sets no icon. An Obj with an icon font
		/// gets a font glyph, colour and second font; any other Obj gets an image from
		/// core.CachedImages keyed by its A, B and C values.
		/// </summary>
		public virtual void InitFromObj(WpfCore_VM core, Obj o)
		{
			Obj = o;
			Description = "(null)";
			SubDescription = "";
			if (o == null)
				return;
			Description = o.D;
			this.IconFont1 = o.GetIconFont1();
			if (this.IconFont1 != null)
			{
				Tuple<byte, byte, byte> t = o.GetIconFontColorRGB();
				FontIconColor = Color.FromRgb(t.Item1, t.Item2, t.Item3);
				this.IconFont2 = o.GetIconFont2();
			}
			else
			{
				Icon = core.CachedImages.GetIconFromObj(o.A, o.B, o.C);
			}
		}

		/// <summary>
		/// Works only when this node's Obj id equals toExpand.id. It loads children if needed,
		/// expands, then recurses into each recorded child found by id. It returns the child
		/// matched for the last recorded entry. For example, with {5: [7, 9]} where only 7 exists,
		/// node 7 is expanded but null is returned.
		/// </summary>
		public async Task<ObjNode_VM> ExpandTheseHierarchies(GenericCore_VM core, Object dispatcher, ParentChildInts toExpand)
		{
			if (Obj == null)
				return null;
			if (Obj.id != toExpand.id)
				return null;
			if (!ChildrenLoaded)
				await LoadChildren(core, dispatcher);
			if (!this.IsExpanded)
				this.IsExpanded = true;
			if (toExpand.children == null || toExpand.children.Count == 0)
				return null; // Done

			if (Children == null || Children.Count == 0)
				return null; // No children, impossible to carry on
			ObjNode_VM expandedChild = null;
			foreach (ParentChildInts child in toExpand.children)
			{
				// Placeholders have a null Obj, so they never match a recorded id.
				expandedChild = (ObjNode_VM)Children.FirstOrDefault(n => ((ObjNode_VM)n).Obj?.id == child.id);
				if (expandedChild != null)
					await expandedChild.ExpandTheseHierarchies(core, dispatcher, child);
			}
			return expandedChild;
		}

		/*
		 * Return a whole hierarchy of data that includes the information about all nodes that are expanded
		 *  under the current one.
		 */
		public ParentChildInts GetExpandedHierarchies()
		{
			// Returns null for a collapsed, unloaded or childless node. An expanded node with no
			// expanded children returns its id with a null children list. For example, if root 1
			// is open with child 4 open beneath it, the result is {1: [{4}]}.
			if (!IsExpanded || Obj == null)
				return null;
			if (!ChildrenLoaded || Children == null || Children.Count == 0)
				return null;
			ParentChildInts toReturn = new ParentChildInts() { id = Obj.id };
			foreach (GenericNode_VM gen_child in Children)
			{
				ParentChildInts child_expanded = ((ObjNode_VM)gen_child).GetExpandedHierarchies();
				if (child_expanded != null)
				{
					if (toReturn.children == null)
						toReturn.children = new List<ParentChildInts>();
					toReturn.children.Add(child_expanded);
				}
			}
			return toReturn;
		}

		/// <summary>
		/// Inserts each Description at the front while walking up, so from B under A under Root the
		/// list gains Root, A, B in that order ahead of any existing items. The list passed in is
		/// changed and returned.
		/// </summary>
		public List<string> GetParentHierarchy(List<string> input)
		{
			input.Insert(0, Description);
			if (this.ParentNode != null)
				return ((ObjNode_VM)ParentNode).GetParentHierarchy(input);
			else
				return input;
		}

		public override GenericNode_VM NewChildNode(GenericCore_VM core)
		{
			return new ObjNode_VM() { ParentNode = this };
		}
    }

	/// <summary>
	/// Interaction logic for SelectNodes2.xaml
	/// </summary>
	public partial class SelectNodes2 : Window
	{
		public Obj _selected;
		public List<Obj> _selecteds;

		private List<ObjTypes> _validTypesForSelection;

		/// <summary>
		/// Write-only switch: false collapses the None button, and true shows it.
		/// </summary>
		public bool set_NoneButtonVisible
		{
			set
			{
				if (value == false)
					btnNone.Visibility = Visibility.Collapsed;
				else
					btnNone.Visibility = Visibility.Visible;
			}
		}
		/// <summary>
		/// Null after None is pressed, or when the view model's selection update failed.
		/// </summary>
		public List<Obj> Results
		{
			get
			{
				return _selecteds;
			}
		}

		/// <summary>
		/// Valid only after Init has set the DataContext; OK depends on it.
		/// </summary>
		BaseWithTree_VM vm
		{
			get
			{
				return (BaseWithTree_VM)this.DataContext;
			}
		}
		public SelectNodes2()
		{
			InitializeComponent();

			btnNone.Click += OnBtnNone_Click;
			btnOk.Click += OnOk_Click;
			btnCancel.Click += OnCancel_Click;

		}

		public void Init(BaseWithTree_VM vm)
		{
			/* Init Core */
			this.DataContext = vm;
		}

		void OnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// Ends with DialogResult true but an empty selection, which tells None apart from Cancel.
		/// </summary>
		void OnBtnNone_Click(object sender, RoutedEventArgs e)
		{
			_selected = null;
			_selecteds = null;
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Copies the view model's current selection, which may be the root's Obj when no nodes
		/// were selected.
		/// </summary>
		void OnOk_Click(object sender, RoutedEventArgs e)
		{
			_selected = vm._selected;
			_selecteds = vm._selecteds;
			DialogResult = true;
			Close();
		}
	}

	public class TreeNodeTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Every item uses the same resource; it throws if "TelbevexNodeTemplate" cannot be found
		/// from the container.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
		{
			return (System.Windows.DataTemplate)((FrameworkElement)container).FindResource("TelbevexNodeTemplate");
		}
	}

	/// <summary>
	/// Shared tree state. Other tree code reads and changes the selection through the
	/// Get/Set/Add/Remove methods, and node activity is announced through argument-less events.
	/// </summary>
	public class WpfCore_VM : GenericCore_VM,
		IMouseInteraction,
		System.ComponentModel.INotifyPropertyChanged, IDisposable
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected override void RaisePropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		public CachedImages CachedImages { get; set; }
		public DataTemplateSelector CustomNodeTemplateSelector { get; set; }
		public List<GenericNode_VM> SelectedNodes { get; private set; } = new List<GenericNode_VM>();

		public WpfCore_VM()
		{
			CachedImages = new CachedImages();
			CustomNodeTemplateSelector = new TreeNodeTemplateSelector();
			// By default, multi-select is limited to siblings and children reload every time a
			// node expands.
			this.AllowMultiSelect = Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.AllowMulti_SiblingsOnly;
			base.RefreshChildrenOnEveryExpandNode = true;
		}

		/// <summary>
		/// Only drops references; it closes nothing.
		/// </summary>
		public void Dispose()
		{
			this.CachedImages = null;
			this.CustomNodeTemplateSelector = null;
		}

		public event EventHandler NodeRightClicked;
		public event EventHandler RootLeftClicked;
		public event EventHandler RootRightClicked;
		public event EventHandler SelectionChanged;

		/// <summary>
		/// The clicked node is not passed on, and handlers receive null event args.
		/// </summary>
		public virtual void RaiseNodeRightClicked(GenericNode_VM node)
		{
			if (this.NodeRightClicked != null)
				this.NodeRightClicked(this, null);
		}

		public virtual void RaiseRootLeftClicked()
		{
			if (this.RootLeftClicked != null)
				this.RootLeftClicked(this, null);
		}

		public virtual void RaiseRootRightClicked()
		{
			if (this.RootRightClicked != null)
				this.RootRightClicked(this, null);
		}

		public virtual void RaiseSelectionChanged()
		{
			if (this.SelectionChanged != null)
				this.SelectionChanged(this, null);
		}

		public virtual void RaiseShowContextMenu(MouseButtonEventArgs e, GenericNode_VM node)
		{
			;
		}

        public event EventHandler NumberOfLoadingNodesHasChanged;
		/// <summary>
		/// Forwards the base class's loading-count notification as a public event.
		/// </summary>
		protected override void NumberOfLoadingNodesChanged()
		{
			if (this.NumberOfLoadingNodesHasChanged != null)
				this.NumberOfLoadingNodesHasChanged(this, null);
		}

		public Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions AllowMultiSelect { get; set; }
		public Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions GetMultiSelectOptions()
		{
			return this.AllowMultiSelect;
		}
		public void SetMultiSelectOptions(Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions options)
		{
			this.AllowMultiSelect = options;
		}

		private bool _IsClearingOrChangingNodes;
		public bool GetIsClearingOrChangingNodes()
		{
			return _IsClearingOrChangingNodes;
		}
		public void SetIsClearingOrChangingNodes(bool b)
		{
			_IsClearingOrChangingNodes = b;
		}

		public bool IsTreeRootSelected { get; set; }
		public void AddSelectedNode(GenericNode_VM node)
		{
			this.SelectedNodes.Add(node);
		}
		/// <summary>
		/// The clearing flag stays set during the whole operation, because Dispatcher.Invoke runs
		/// synchronously. SelectionChanged is raised only if something was actually selected.
		/// </summary>
		public void ClearSelectedNodes(Dispatcher dispatcher)
		{
			this.SetIsClearingOrChangingNodes(true);
			this.IsTreeRootSelected = false;
			dispatcher.Invoke(new Action(() =>
			{
				if (this.SelectedNodes != null && this.SelectedNodes.Count > 0)
				{
					foreach (GenericNode_VM vm in this.SelectedNodes)
						vm.IsSelected = false;
					this.SelectedNodes.Clear();
					RaiseSelectionChanged();
				}
			}));
			this.SetIsClearingOrChangingNodes(false);
		}
		public List<GenericNode_VM> GetSelectedNodes()
		{
			return this.SelectedNodes;
		}
		public void RemoveSelectedNode(GenericNode_VM node)
		{
			this.SelectedNodes.Remove(node);
		}
		/// <summary>
		/// Collapsing a node or expanding a node always drops the whole selection.
		/// </summary>
		public void ItemIsBeingCollapsed(Dispatcher dispatcher, GenericNode_VM node_vm)
		{
			this.ClearSelectedNodes(dispatcher);
		}
		public void ItemIsBeingExpanded(Dispatcher dispatcher)
		{
			this.ClearSelectedNodes(dispatcher);
		}
	}
}
