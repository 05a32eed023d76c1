/*
 * Hosts a WPF user control and the view model that builds its tree according to the context picked
 * by the layer-and-view view model. Init must run first: it awaits that context, then either
 * builds a dad tree rooted at Parent2_id with a shared context menu, or a kedge tree under a root
 * with id 0 that is named after the project. Right-clicks split by mode. Dad nodes and the dad
 * root go through ShowMenu, which filters the selection before showing the shared menu. Kedge
 * nodes get a menu built fresh on each click from the single selected thing.
 */
using System.Windows.Controls;
using Telbevex.Desktop.WorldUiInterop.SchemaDriven;
using Telbevex.Desktop.WorldUiInterop.SelectLayerAndView;
using Telbevex.WpfInterop;


namespace Telbevex.Desktop.GeneralControls.BrowseByHierarchy
{
    public partial class BrowseByHierarchyControl : UserControl
    {
        public BrowseByHierarchyControl()
        {
            InitializeComponent();
        }
    }

    public class BrowseByHierarchy_VM : Telbevex.WpfInterop.Tree.BaseWithTree_VM
    {
        public SelectLayerAndView_VM LayerAndViewContext { get; set; }

        public BrowseByHierarchy_VM() : base()
        {
           // Created here so that Init and ShowMenu can dereference it without null checks.
           // ShowMenu reads its CurrentContext, so ShowMenu relies on Init having run.
           LayerAndViewContext = new SelectLayerAndView_VM();
        }

        /// <summary>
        /// Builds the tree that the current layer/view context calls for: the DAD tree
        /// under the context's parents, or, in world mode, the kedge hierarchy under a World root.
        /// </summary>
        public async System.Threading.Tasks.Task Init()
        {
            // This must complete before CurrentContext is read. The switch has no default, so a
            // context type other than dad or kedge leaves Core unchanged.
            await LayerAndViewContext.SetCurrentContext();

            var ctx = LayerAndViewContext.CurrentContext;
            switch (ctx.ContextType)
            {
                case BrowseByHierarchyContext.ContextTypes.dad:
                    {
                        int p1 = ctx.Parent1_id;
                        int p2 = ctx.Parent2_id;

                        // The cast throws InvalidCastException if the layer/view tree root is not
                        // a SelectLayerAndViewNode_VM.
                        await ((SelectLayerAndViewNode_VM)LayerAndViewContext.Core.TreeRoot_DataNode)
                            .LoadDefaultContext(LayerAndViewContext.Core);

                        //Construct the options to describe the tree
                        Core = new DesktopTreeMVVM.DAD.DADCore_VM(Telbevex.Base.DataResults.DAD.Contexts.FoldersAndComponentsForView, p1, p2);
                        Core.NodeRightClicked += Core_NodeRightClicked;
                        Core.RootRightClicked += Core_RootRightClicked;
                        Core.SelectionChanged += Core_SelectionChanged;
                        Core.NumberOfLoadingNodesHasChanged += Core_NumberOfLoadingNodesHasChanged;
                        Core.CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector();
                        // The menu is created only in this branch. ShowMenu uses it only when the
                        // context is dad, so kedge mode never touches a null menu.
                        menu = new ContextFunctions.Menu(this);

                        //Load the root of the tree 
                        DesktopTreeMVVM.DAD.DADNode_VM root = new DesktopTreeMVVM.DAD.DADNode_VM() { IsRootNode = true };
                        // The root is built from an XObj that carries only id p2, so the visible
                        // tree starts at the second parent. p1 reaches only the core's
                        // constructor.
                        root.InitFromObj(Core, new Telbevex.Base.External.XObj() { id = p2 });
                        Core.TreeRoot_DataNode = root;
                        root.LoadChildren(Core, System.Windows.Application.Current.Dispatcher);

                        Core.AllowMultiSelect = Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.None;
                        // Core has been replaced, so bindings must be told to read it again.
                        RaisePropertyChanged(nameof(Core));
                        break;
                    }
                case BrowseByHierarchyContext.ContextTypes.kedge:
                    {
                        // Falls back to KedgeSchema.Empty when there is no scope container or no
                        // current schema, so the kedge core always receives a schema.
                        var schema = App.CurrentScopeContainer?.CurrentKedgeSchema ?? Telbevex.Base.Kedge.KedgeSchema.Empty;
                        var extCore = new DesktopTreeMVVM.Kedge.KedgeCore_VM(schema);
                        Core = extCore;
                        Core.SelectionChanged += Core_SelectionChanged;
                        // Right-click on a kedge node: open details, show in spreadsheet,
                        // plus copy id/name.
                        Core.NodeRightClicked += (s, e) => ShowKedgeMenu(extCore, schema);
                        Core.NumberOfLoadingNodesHasChanged += Core_NumberOfLoadingNodesHasChanged;
                        Core.CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector();

                        // World mode: the hierarchy root is the World.
                        var root = new DesktopTreeMVVM.Kedge.KedgeNode_VM() { IsRootNode = true };
                        var worldName = BrowseByHierarchyContext.KedgeWorldDisplayName();
                        root.InitFromObj(Core, new Telbevex.Base.Objects.Obj { id = 0, D = worldName });
                        root.Description = worldName;
                        // Marks the synthetic root as expandable before any child is known,
                        // because id 0 is not a real stored object.
                        root.HasChildren = true;
                        Core.TreeRoot_DataNode = root;
                        root.LoadChildren(Core, System.Windows.Application.Current.Dispatcher);

                        Core.AllowMultiSelect = Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.None;
                        RaisePropertyChanged(nameof(Core));
                        break;
                    }
            }
        }

        public ContextFunctions.Menu menu { get; set; }

        public override void Core_RootRightClicked(object sender, System.EventArgs e)
        {
            ShowMenu();
        }

        public override void Core_NodeRightClicked(object sender, System.EventArgs e)
        {
            ShowMenu();
        }

        /// <summary>
        /// The single selected thing in a kedge tree, or null when the selection is not one thing.
        /// </summary>
        private static DesktopTreeMVVM.Kedge.KedgeNode_VM? SingleSelectedThing(
            DesktopTreeMVVM.Kedge.KedgeCore_VM core)
        {
            // Returns null for zero or several selected nodes, and for a node that is not a
            // KedgeNode_VM, is not a thing, or has a null Obj. The property pattern `Obj: { }`
            // requires a non-null Obj.
            if (core.SelectedNodes.Count != 1
                || core.SelectedNodes[0] is not DesktopTreeMVVM.Kedge.KedgeNode_VM { IsThing: true, Obj: { } })
                return null;
            return (DesktopTreeMVVM.Kedge.KedgeNode_VM)core.SelectedNodes[0];
        }

        /// <summary>
        /// Context menu for the kedge world tree: open details / show in spreadsheet, plus copy
        /// id and copy name — for the thing under the right-click.
        /// </summary>
        private void ShowKedgeMenu(
            DesktopTreeMVVM.Kedge.KedgeCore_VM core, Telbevex.Base.Kedge.KedgeSchema schema)
        {
            var node = SingleSelectedThing(core);
            // A right-click on a non-thing node, or with a multiple selection, shows no menu at
            // all.
            if (node == null) return;
            // The null-forgiving operator holds because SingleSelectedThing has already checked
            // that Obj is non-null.
            var obj = node.Obj!;

            var m = new System.Windows.Controls.ContextMenu();
            // The custom style is applied only if the resource exists and is a Style; otherwise
            // the menu keeps the default look.
            if (System.Windows.Application.Current.TryFindResource("CustomContextMenu")
                    is System.Windows.Style menuStyle)
                m.Style = menuStyle;

            var mOpenDetails = new System.Windows.Controls.MenuItem { Header = "Open External Object Details" };
            // The handlers capture obj and node as they were at right-click time, so a later
            // selection change does not alter what a click acts on.
            mOpenDetails.Click += (_, _) =>
                KedgeObjectDetailsWindow.Show(obj.id, schema);
            m.Items.Add(mOpenDetails);

            var mOpenSpreadsheet = new System.Windows.Controls.MenuItem
            {
                Header = "Show activities in a spreadsheet"
            };
            mOpenSpreadsheet.Click += async (_, _) =>
                await AppWorkflows.OpenSpreadsheet.Go_FromWorkHistory(
                    obj.id, savedReport: null);
            m.Items.Add(mOpenSpreadsheet);

            m.Items.Add(new System.Windows.Controls.Separator());
            var mCopyId = new System.Windows.Controls.MenuItem { Header = "Copy id" };
            mCopyId.Click += (_, _) => System.Windows.Clipboard.SetText(obj.id.ToString());
            m.Items.Add(mCopyId);
            var mCopyName = new System.Windows.Controls.MenuItem { Header = "Copy name" };
            // Falls back from Description to obj.D, then to an empty string, because
            // Clipboard.SetText throws on null.
            mCopyName.Click += (_, _) =>
                System.Windows.Clipboard.SetText(node.Description ?? obj.D ?? string.Empty);
            m.Items.Add(mCopyName);

            m.IsOpen = true;
        }

        /// <summary>
        /// async void because it is called from event handlers, so no caller can await it or
        /// observe its exceptions. In kedge mode it does nothing.
        /// </summary>
        public async void ShowMenu()
        {
            if (LayerAndViewContext.CurrentContext.ContextType == BrowseByHierarchyContext.ContextTypes.dad)
            {
                //Convert selected things to what is expected for the menu
                System.Collections.Generic.List<Telbevex.Base.External.XObj> selectedThings = new();
                // Items with B equal to file_cats_graph_gui or file_cat_gui are always kept. Items
                // with B equal to file_view_gui are kept only when C equals file_regfile_gui, and
                // all others are dropped. Each kept item is cast to XObj, which throws if it is
                // not one.
                foreach (var thing in _selecteds)
                {
                    switch (thing.B)
                    {
                        case (int)Telbevex.D.RegB.file_cats_graph_gui:
                        case (int)Telbevex.D.RegB.file_cat_gui:
                            {
                                selectedThings.Add((Telbevex.Base.External.XObj)thing);
                                break;
                            }
                        case (int)Telbevex.D.RegB.file_view_gui:
                            {
                                if (thing.C == (int)Telbevex.D.RegC.file_regfile_gui)
                                    selectedThings.Add((Telbevex.Base.External.XObj)thing);
                                break;
                            }
                    }

                }


                // The menu opens only when preparation reports success. The list may be empty if
                // nothing in the selection passed the filter.
                if (await menu.PrepForPopupAsync(selectedThings)) { menu.IsOpen = true; }
            }
        }
    }
}
