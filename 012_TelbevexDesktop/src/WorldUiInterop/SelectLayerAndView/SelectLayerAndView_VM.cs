using Telbevex.Desktop.GeneralControls.BrowseByHierarchy;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Telbevex.Base.External;
using GenericCore_VM = Telbevex.Base.ViewModels.GenericCore_VM;
using Material.Icons;
using System.Windows.Media;
using System.Windows.Threading;


namespace Telbevex.Desktop.WorldUiInterop.SelectLayerAndView;

/// <summary>
/// Tree node for picking a layer and then a view; the root lists layers, a layer node lists its
/// views, and every other node has no children.
/// </summary>
public class SelectLayerAndViewNode_VM: MaterialNode_VM
	{
	/// <summary>
	/// Returns a context with Parent1 set to the first cached layer and Parent2 set to its first
	/// view named "Location", "Component Location" or "Key View"; either may stay unset.
	/// </summary>
	public async Task<BrowseByHierarchyContext> LoadDefaultContext (SelectLayerAndViewCore_VM core)
		{
		BrowseByHierarchyContext context = new() { ContextType = BrowseByHierarchyContext.ContextTypes.dad };

// Grab the first layer. 
// On second thought... might as well set up the second level view as well.

		List<XObj> layers = App.CurrentScopeContainer.CachedLayers;
		// With no cached layers the context comes back with both parents unset.
		if ( layers.Count == 0 ) return context;

		context.Parent1_id = layers [0].id;
		context.Parent1_desc = layers [0].D;

		IList<XObj> views = await App.CurrentScopeContainer.GetDADViewsForLayer ( context.Parent1_id, true );
		foreach ( XObj view in views )
			{
			// Views are tested in the order returned, so the first of the three names to appear
			// wins, not the earliest name in this list.
			if ( view.D == "Location" || view.D == "Component Location" || view.D == "Key View" )
				{
				context.Parent2_id = view.id;
				context.Parent2_desc = view.D;
				break;
				}
			}

		return context;
		}

	/// <summary>
	/// Creates 'preset' child node, sets it as loaded, returns reference to it.
	/// </summary>
	SelectLayerAndViewNode_VM NewChild ( SelectLayerAndViewCore_VM core, SelectLayerAndViewNode_VM parent, string description )
		{
		// The cast holds only while NewChildNode builds this same node type for this core.
		SelectLayerAndViewNode_VM child = (SelectLayerAndViewNode_VM) NewChildNode ( core );
		child.Description = description;
		// Marked loaded so that expanding this node does not run LoadChildren on a node whose
		// description is already set.
		child.IsLoaded = true;
		parent.Children.Add ( child );
		return child;
		}

	async Task LoadChildren_Layers ( SelectLayerAndViewCore_VM core, object dispatcher )
		{
		foreach ( XObj layer in App.CurrentScopeContainer.CachedLayers )
			{
			// Null entries in the cached layer list are skipped and produce no node.
			if ( layer == null ) continue;

			// The layer's description gets a " Layer" suffix, so a layer "Site" shows as "Site
			// Layer".
			SelectLayerAndViewNode_VM viewNode = NewChild ( core, this, layer.D + " Layer" );
			viewNode.Obj = layer;
			viewNode.HasChildren = true;
			viewNode.FontIconContent = MaterialIconKind.Layers;
			viewNode.FontIconColor = Brushes.DodgerBlue;
			viewNode.IsFontIconVisible = true;
			}
		}

	async Task LoadChildren_Views ( SelectLayerAndViewCore_VM core, object dispatcher )
		{
		// Views are fetched for this node's own object, so this is called only on a layer node.
		IList<XObj> views = await App.CurrentScopeContainer.GetDADViewsForLayer ( Obj.id, true );

		foreach ( XObj view in views )
			{
			if ( view == null ) continue;

			SelectLayerAndViewNode_VM viewNode = NewChild ( core, this, view.D );
			viewNode.Obj = view;
			viewNode.HasChildren = true;
			viewNode.FontIconContent = MaterialIconKind.TableOfContents;
			viewNode.FontIconColor = Brushes.DodgerBlue;
			viewNode.IsFontIconVisible = true;
			}
		}

	/// <summary>
	/// This could actually be part of the browser. Not sure if worth the effort.
	/// </summary>
	public override async Task LoadChildren ( GenericCore_VM core, object dispatcher )
		{
		((Dispatcher)dispatcher).Invoke ( ( ) =>
			{
			Children.Clear ();
			}
		);

		// This cast fails if the tree is driven by any core other than SelectLayerAndViewCore_VM.
		SelectLayerAndViewCore_VM core_VM = (SelectLayerAndViewCore_VM) core;

		if ( IsRootNode )
			{
			await LoadChildren_Layers ( core_VM, dispatcher );
			return;
			}

		// Class 98 is the layer node that LoadChildren_Views expands; any other class falls
		// through as a leaf.
		if ( Obj.C == 98 ) // For the DAD model. Later probably others.
			{
			// Add views here.

			await LoadChildren_Views ( core_VM, dispatcher );
			return;
			}

		// If we get here, there are no children. Probably not necessary to do anything.
		ChildrenLoaded = true;
		}

	}

public class SelectLayerAndView_VM: Base_VM
	{
	public string SelectedContextString { get; set; }
	public String SourceLabel { get; set; } = "Context";
	public bool IsDad { get; set; } = true;
	public SelectLayerAndViewCore_VM Core { get; private set; }
	public BrowseByHierarchyContext CurrentContext { get; private set; }

	public SelectLayerAndView_VM ()
		{
		// The core is built once here and is the core LoadDefaultContext receives.
		Core = new SelectLayerAndViewCore_VM ( AE_selection_context.SelectFromHierarchy );
		}

	public async Task SetCurrentContext ()
		{
		// When the world store (kedge) is the active channel, hierarchy (D-A-D level-1/2
		// FK fields) doesn't exist at all — the legacy three-level browser must be bypassed,
		// not seeded from it. The kedge container is a single synthetic context.
		if ( GeneralContext.SupportsKedgeOperations )
			{
			// The world-store context has only a display name; no ids are set and Parent2 is
			// empty.
			string kedgeName = BrowseByHierarchyContext.KedgeWorldDisplayName ();
			IsDad = false;
			CurrentContext = new BrowseByHierarchyContext
				{
				ContextType = BrowseByHierarchyContext.ContextTypes.kedge,
				Parent1_desc = kedgeName,
				Parent2_desc = string.Empty
				};
			SourceLabel = "World store";
			SelectedContextString = kedgeName;
			// These setters raise no notifications themselves, so each change is announced by name
			// here after all three are assigned.
			RaisePropertyChanged ( "SourceLabel" );
			RaisePropertyChanged ( "IsDad" );
			RaisePropertyChanged ( "SelectedContextString" );
			return;
			}
		SelectLayerAndViewNode_VM node = new ();
		BrowseByHierarchyContext breadcrumb = await node.LoadDefaultContext ( Core );
		CurrentContext = breadcrumb;
		IsDad = true;

		SourceLabel = "Context";
		// An unset view still yields text, for example "Site layer / " when Parent2_desc is empty.
		SelectedContextString = CurrentContext.Parent1_desc + " layer / " + CurrentContext.Parent2_desc;
		RaisePropertyChanged ( "SourceLabel" );
		RaisePropertyChanged ( "IsDad" );
		RaisePropertyChanged ( "SelectedContextString" );
		}
	}
