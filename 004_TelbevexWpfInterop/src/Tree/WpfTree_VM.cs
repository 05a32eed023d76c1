// ObjNode_VM, TreeNodeTemplateSelector and WpfCore_VM joined from the older copy of this library (010 Tree/WpfTree_VM.cs).
using Telbevex.WpfInterop.TreeMVVM;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using System.Windows.Threading;
using System.ComponentModel;
using Material.Icons;
using System.Windows.Media;
using System.Linq;
using Telbevex.WpfInterop.Icons;
using Telbevex.WpfInterop.StateRollup;

namespace Telbevex.WpfInterop.Tree
{
	/// <summary>
	/// A tree node for one Obj. It shows the object's description, icon, state rollup and
	/// configuration badge, and it can record and replay which branches of the tree are expanded.
	/// </summary>
	public class ObjNode_VM : GenericNode_VM, INotifyPropertyChanged, IIconNode, IStateRollupNode
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// This overrides the base raiser, so changes that the base class reports also reach this
		/// node's PropertyChanged listeners.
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
		/// This is a plain auto-property, so bindings are not told when its value changes later.
		/// </summary>
		public Color FontIconColor { get; set; } = System.Windows.Media.Colors.DodgerBlue;

		private MaterialIconKind? _IconKind;
		public MaterialIconKind? IconKind { get { return _IconKind; } set { _IconKind = value; RaisePropertyChanged("IconKind"); } }

		private string _IconBrushKey;
		public string IconBrushKey { get { return _IconBrushKey; } set { _IconBrushKey = value; RaisePropertyChanged("IconBrushKey"); } }

		private Color? _IconColour;
		public Color? IconColour { get { return _IconColour; } set { _IconColour = value; RaisePropertyChanged("IconColour"); } }

		public bool HasStateSummary { get; private set; }
		public Brush StateRollupBrush { get; private set; }
		public string StateTotalText { get; private set; } = string.Empty;

		/// <summary>
		/// Shows the grouped state counts as the node's rollup bar and total; an empty rollup hides
		/// the summary.
		/// </summary>
		public void SetStateRollup(IEnumerable<ActivityStateForAppScope> groupedStateCounts)
		{
			(StateRollupBrush, StateTotalText) = StateRollupDisplay.BuildFromGrouped(groupedStateCounts);
			// HasStateSummary follows the brush and not the total text, so a null brush hides the
			// summary whatever text came back.
			HasStateSummary = StateRollupBrush != null;
			RaisePropertyChanged("StateRollupBrush");
			RaisePropertyChanged("StateTotalText");
			RaisePropertyChanged("HasStateSummary");
		}

		public bool HasConfigAlert { get; private set; }
		public Brush ConfigAlertBrush { get; private set; }
		public string ConfigAlertToolTip { get; private set; }

		/// <summary>
		/// Badges the node with its configuration problem: the colour from the severity bits, the
		/// tooltip from all the flags and the finding line. Flags with no problem leave it unbadged.
		/// </summary>
		public void SetConfigAlert(int objType, int flags, string findings)
		{
			// When the flags show no problem, the method returns at once and keeps any badge an
			// earlier call set. This method never clears HasConfigAlert.
			if (!ConfigAlert.HasProblem(flags))
				return;
			// Only the computed bits of the converted flags choose the badge colour. The tooltip
			// below still gets the full flags.
			ConfigAlert ca = new ConfigAlert(ConfigAlert.FromE(flags) & ConfigAlert.ComputedMask);
			var b = new SolidColorBrush(Color.FromRgb(ca.colorR, ca.colorG, ca.colorB));
			// Freezing makes the brush read-only, so WPF can share it and use it from other
			// threads.
			b.Freeze();
			ConfigAlertBrush = b;
			ConfigAlertToolTip = ConfigAlert.ToolTip(objType, flags, findings);
			HasConfigAlert = true;
			RaisePropertyChanged("ConfigAlertBrush");
			RaisePropertyChanged("ConfigAlertToolTip");
			RaisePropertyChanged("HasConfigAlert");
		}

		/// <summary>
		/// InitFromObj sets this, and it is null until then. The setter is protected, so only this
		/// class and its subclasses can replace it.
		/// </summary>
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

		/// <summary>
		/// Holds the relation passed to InitObjAndChildren. It has no setter, so only that call
		/// changes it.
		/// </summary>
		private Telbevex.Base.Rel.Rel _RelToMyParent;
		public Telbevex.Base.Rel.Rel RelToMyParent
		{
			get
			{
				return _RelToMyParent;
			}
		}

		public ObjNode_VM()
			: base()
		{
			// The node reads Loading... until InitFromObj replaces the text; placeholder children
			// show the same text.
			this._Description = "Loading...";
		}

		/// <summary>
		/// Binds the node to its object and relation. When the caller says the node has children,
		/// it also adds one placeholder child, so the tree shows an expander before any real child
		/// is loaded.
		/// </summary>
		public virtual
			void InitObjAndChildren(WpfCore_VM core, Obj o, bool hasChildren = false, Telbevex.Base.Rel.Rel rel0 = null)
		{
			_RelToMyParent = rel0;
			InitFromObj(core, o);
			this.HasChildren = hasChildren;
			if (hasChildren)
			{
				// The placeholder comes from NewChildNode, so a subclass gets a placeholder of
				// whatever type its override returns, already parented to this node.
				ObjNode_VM loadingPlaceHolder = (ObjNode_VM)NewChildNode(core);
				loadingPlaceHolder.Description = "Loading...";
				this.Children.Add(loadingPlaceHolder);
			}
		}

		public virtual void InitFromObj(WpfCore_VM core, Obj o)
		{
			Obj = o;
			// Both texts are reset first. A null object leaves the node reading (null), with its
			// icon properties unchanged.
			Description = "(null)";
			SubDescription = "";
			if (o == null)
				return;
			Description = o.D;
			// The catalog icon of the object's type, plus the cached image for views that show one.
			IconStyle ic = IconCatalog.ForObjType(o.A, o.B, o.C);
			IconKind = ic.Kind;
			IconBrushKey = ic.BrushKey;
			IconColour = ic.Colour;
			Icon = core.CachedImages.GetIconFromObj(o.A, o.B, o.C);
		}

		/// <summary>
		/// Replays a saved expansion tree from this node down. If the ids match, it loads the
		/// children if needed, expands the node, and recurses into each saved child it finds among
		/// its children by object id. Saved children that are no longer present are skipped. The
		/// result is the node found for the last saved child at this level, or null if there is
		/// none.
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
				// A child whose Obj is null never matches.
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
			// Collapsed nodes and nodes without loaded children return null, so only expanded
			// branches are recorded. Example: a root with child 7 expanded and child 9 collapsed
			// gives {root, children: [{7}]}, provided 7 has loaded children.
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
		/// Inserts this node's description at the front, then climbs ParentNode to the root, so the
		/// list reads from the root first. Example: node B under root A, given an empty list,
		/// returns [A, B]. The list passed in is changed and returned.
		/// </summary>
		public List<string> GetParentHierarchy(List<string> input)
		{
			input.Insert(0, Description);
			if (this.ParentNode != null)
				return ((ObjNode_VM)ParentNode).GetParentHierarchy(input);
			else
				return input;
		}

		/// <summary>
		/// Children link back to this node through ParentNode, which GetParentHierarchy follows
		/// upward.
		/// </summary>
		public override GenericNode_VM NewChildNode(GenericCore_VM core)
		{
			return new ObjNode_VM() { ParentNode = this };
		}

		/// <summary>
		/// A plain node has nothing to load; subclasses fetch their own children.
		/// </summary>
		public override Task LoadChildren(GenericCore_VM core, object dispatcher)
		{
			return Task.CompletedTask;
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
	/// Holds the tree-wide state behind the object nodes: the shared image cache, the node template
	/// selector, the multi-select mode and the list of selected nodes. It also raises events for
	/// clicks, selection changes and changes in the number of loading nodes.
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
			// Multi-select starts limited to siblings; SetMultiSelectOptions can change this
			// later.
			this.AllowMultiSelect = Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.AllowMulti_SiblingsOnly;
			base.RefreshChildrenOnEveryExpandNode = true;
		}

		/// <summary>
		/// Drops the image cache and the template selector. After this, InitFromObj with this core
		/// can no longer reach CachedImages for a non-null object.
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
		/// Like the other Raise methods here, it sends this core as the sender, with null event
		/// args.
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

		/// <summary>
		/// GetIsClearingOrChangingNodes returns true while ClearSelectedNodes is running.
		/// </summary>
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
		/// IsTreeRootSelected is reset even when no node was selected. SelectionChanged fires only
		/// if the list held nodes, after each node has been deselected and the list cleared.
		/// </summary>
		public void ClearSelectedNodes(Dispatcher dispatcher)
		{
			this.SetIsClearingOrChangingNodes(true);
			this.IsTreeRootSelected = false;
			// Invoke blocks until the delegate has run on the dispatcher's thread, so the flag is
			// lowered only after the nodes are deselected.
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
		/// Collapsing or expanding any node clears the whole selection, the root flag included.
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
