/*
 * View model for the relationships panel of one loaded object. The constructor builds a RelsCore
 * tree rooted at the object's id from Relationships.TreeNodes, and splits each layer's links into
 * LayerLinksGrid_VMs that hold no more rows than fit in maxHeight. Tree children are loaded later
 * by InitAsync. Right-clicks on a node or on the root open the context menu for the current
 * selection, and Dispose unsubscribes from Core's events.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop.Tree;
using Telbevex.Desktop.Tree;
using System;
using Telbevex.Base.External;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using Telbevex.Desktop.SimUiInterop.ContextFunctions;
using System.Threading.Tasks;

namespace Telbevex.Desktop.SimUiInterop.Relationships
{
    public class Rels_VM : BaseWithTree_VM, IDisposable
    {
        public ObservableCollection<LayerLinksGrid_VM> LayerGrids { get; private set; } = new ObservableCollection<LayerLinksGrid_VM>();
        public SimObjectWrapper sow { get; set; }

        private Menu _menu;
        private bool disposedValue;

        /// <summary>
        /// Loaded_sow must not be null, because its Relationships and Obj are read without a check.
        /// </summary>
        public Rels_VM(SimObjectWrapper? Loaded_sow,
                       double maxHeight)
        {
            sow = Loaded_sow;

            int depth;

            // Depth is the number of rows per grid. For example, a maxHeight of 200 divided by 31
            // is 6.45, which truncates to 6 rows. A maxHeight of 0 or less means a layer is never
            // split.
            if (maxHeight > 0d)
                depth = (int)Math.Truncate(maxHeight / LayerLinksRow_VM.ROW_HEIGHT);
            else
                depth = int.MaxValue;

            if (this.sow.Relationships != null)
            {
                Core = new RelsCore(this.sow.Relationships.TreeNodes.ToList());
                Core.CustomNodeTemplateSelector = new TreeNodeTemplateSelector();

                Core.NodeRightClicked += Core_NodeRightClicked;
                Core.RootRightClicked += Core_RootRightClicked;
                Core.SelectionChanged += Core_SelectionChanged;

                RelsNode_VM tree_root_node = new RelsNode_VM((RelsCore)Core);
                // The root carries the loaded object's id, which the Mmx loading path matches
                // against idParent to find the top-level children.
                tree_root_node.InitObjAndChildren(Core, new Telbevex.Base.Objects.Root() { id = this.sow.Obj.id }, true, null);

                Core.TreeRoot_DataNode = tree_root_node;
                Core.AllowMultiSelect = Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.ON;
            }

            if (this.sow.Relationships != null && this.sow.Relationships.LayerLinks != null)
            {
                CachedImages ci = new CachedImages();

                // Split each layer into grids of at most "depth" rows...
                foreach (Relationships_Layer layer in this.sow.Relationships.LayerLinks)
                {
                    Relationships_Layer newLayer = new Relationships_Layer(layer.Layer_id, layer.Layer_Name);

                    foreach (Relationships_Item item in layer.Items)
                    {
                        // When the current chunk is full it is flushed as a grid, and a new chunk
                        // starts with the same layer id and a "continued..." name. For example, 14
                        // items with a depth of 6 give grids of 6, 6 and 2 rows.
                        if (newLayer.Items.Count >= depth)
                        {
                            this.LayerGrids.Add(new LayerLinksGrid_VM(newLayer, ci));
                            newLayer = new Relationships_Layer(layer.Layer_id, $"{layer.Layer_Name} continued...");
                        }
                        newLayer.Items.Add(item);
                    }

                    // The final partial chunk is added here. A layer with no items produces no
                    // grid.
                    if (newLayer.Items.Count > 0)
                    {
                        this.LayerGrids.Add(new LayerLinksGrid_VM(newLayer, ci));
                    }
                }
            }
            _menu = new Menu();
        }

        /// <summary>
        /// When awaitThis is false, loading starts but is not awaited, so the method returns before
        /// the tree is filled. Without relationships Core is null and nothing is loaded.
        /// </summary>
        public async Task InitAsync(bool awaitThis)
        {
            if (Core == null)
                return;
            RelsNode_VM r_node = (RelsNode_VM)Core.TreeRoot_DataNode;
            if (awaitThis)
                await r_node.LoadChildren(Core, Application.Current.Dispatcher);
            else
                r_node.LoadChildren(Core, Application.Current.Dispatcher);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Core is null when the object had no relationships, and in that case no
                    // handlers were attached.
                    if (Core != null)
                    {
                        Core.NodeRightClicked -= Core_NodeRightClicked;
                        Core.RootRightClicked -= Core_RootRightClicked;
                        Core.SelectionChanged -= Core_SelectionChanged;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public override async void Core_NodeRightClicked(object sender, EventArgs e)
        {
            await ShowMenu();
        }

        public override async void Core_RootRightClicked(object sender, EventArgs e)
        {
            await ShowMenu();
        }

        /// <summary>
        /// The menu is built from the base class's current selection and opens only if
        /// PrepForPopupAsync returns true.
        /// </summary>
        public async Task ShowMenu()
        {
            if (_menu == null)
                return;
            if (await _menu.PrepForPopupAsync(_selecteds))
                _menu.IsOpen = true;
        }
    }
}
