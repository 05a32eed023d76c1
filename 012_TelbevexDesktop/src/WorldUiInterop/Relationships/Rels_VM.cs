/*
 * Builds the relationships view for a loaded object: a tree of related objects, plus grids that
 * list each layer's links split into pages that fit a given height. Rels_VM wraps the object's
 * relationship tree nodes in a RelsCore, hooks the core's right-click and selection events, and
 * creates a root RelsNode_VM; InitAsync must be called afterwards to fill the tree. RelsNode_VM
 * fills its children according to the world database category: for v13 it walks nested ChildNodes
 * lists, and for v14 it looks up a flat list by parent id. Every change to Children goes through
 * the UI dispatcher passed in, while the recursion runs on the caller's thread. Right-clicks open
 * one shared context menu for the current selection, and Dispose unhooks the events.
 */
using Material.Icons;
using Telbevex.Base;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.Dad;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.Tree;
using Telbevex.Desktop.WorldUiInterop.ContextFunctions;
using Telbevex.L4.Toolbox.Dad;
using Telbevex.WpfInterop.Tree;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.WorldUiInterop.Relationships
{
    /// <summary>
    /// Tree node for one related object; under v13 the field rels holds the nested items that this
    /// node's parent handed down.
    /// </summary>
    public class RelsNode_VM : ObjNode_VM
    {
        /// <summary>
        /// Stays null on the root, which reads core.rels instead, and on v14 nodes.
        /// </summary>
        private List<Relationships_Item> rels = null;

        /// <summary>
        /// The body is empty, so this constructor does not keep the core argument.
        /// </summary>
        public RelsNode_VM(RelsCore core) { }

        /// <summary>
        /// Setting ParentNode links each child back to the node that created it.
        /// </summary>
        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            return new RelsNode_VM((RelsCore)core) { ParentNode = this };
        }

        /// <summary>
        /// Any other category, or a missing project or connection info, leaves the children
        /// untouched.
        /// </summary>
        public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            var c = (RelsCore)core;

            switch (GeneralContext.proj?.dbInfoWorld?.B)
            {
                case DbConnInfo.Category.DAD_v13:
                    await LoadChildren_v13(c, dispatcher);
                    break;
                case DbConnInfo.Category.DAD_v14:
                    await LoadChildren_v14(c, dispatcher);
                    break;
            }
        }

        /// <summary>
        /// v13 items carry their own nested ChildNodes, so the root reads the top-level list from
        /// the core and each deeper node reads the list its parent copied into rels.
        /// </summary>
        private async Task LoadChildren_v13(RelsCore core, object dispatcher)
        {
            var uiDispatcher = (System.Windows.Threading.Dispatcher)dispatcher;
            // Clearing first makes a reload replace the children rather than append duplicates.
            uiDispatcher.Invoke(new Action(delegate { Children.Clear(); }));

            if (Obj.A == ObjTypes.Root)
            {
                if (core.rels != null)
                {
                    foreach (var item in core.rels)
                    {
                        var child = (RelsNode_VM)NewChildNode(core);
                        // Invoke is synchronous, so initialisation finishes on the UI thread
                        // before the icon properties are set below.
                        uiDispatcher.Invoke(new Action(delegate { child.InitObjAndChildren(core, item.xobj, item.HasChildren, null); }));
                        var icon = IconCatalog.ForXObj(DbConnInfo.Category.DAD_v13, item.xobj.B, item.xobj.C);
                        child.IconKind = icon.Kind;
                        child.IconBrushKey = icon.BrushKey;
                        child.IconColour = icon.Colour;

                        // Only items with a non-empty ChildNodes list are recursed into and
                        // expanded; the others keep the HasChildren flag given at init.
                        if (item.ChildNodes != null && item.ChildNodes.Count > 0)
                        {
                            // ToList gives the child its own list instance to walk.
                            child.rels = item.ChildNodes.ToList();
                            await child.LoadChildren(core, dispatcher);
                            child.HasChildren = true;
                            child.IsExpanded = true;
                        }
                        // The child is added only after its whole subtree is built, so the UI
                        // receives each branch complete.
                        uiDispatcher.Invoke(new Action(delegate { Children.Add(child); }));
                    }
                }
            }
            else
            {
                // Mirrors the root branch, but reads this node's own rels.
                if (rels != null)
                {
                    foreach (var item in rels)
                    {
                        var child = (RelsNode_VM)NewChildNode(core);
                        uiDispatcher.Invoke(new Action(delegate { child.InitObjAndChildren(core, item.xobj, item.HasChildren, null); }));
                        var icon = IconCatalog.ForXObj(DbConnInfo.Category.DAD_v13, item.xobj.B, item.xobj.C);
                        child.IconKind = icon.Kind;
                        child.IconBrushKey = icon.BrushKey;
                        child.IconColour = icon.Colour;

                        if (item.ChildNodes != null && item.ChildNodes.Count > 0)
                        {
                            child.rels = item.ChildNodes.ToList();
                            await child.LoadChildren(core, dispatcher);
                            child.HasChildren = true;
                            child.IsExpanded = true;
                        }
                        uiDispatcher.Invoke(new Action(delegate { Children.Add(child); }));
                    }
                }
            }
        }

        /// <summary>
        /// v14 items form one flat list linked by idParent, and each node picks its direct children
        /// by matching its own Obj.id, using the same list at every depth. Example: with root id 5,
        /// A (idParent 5) and B (idParent A.id), the root picks A and A's call picks B.
        /// </summary>
        private async Task LoadChildren_v14(RelsCore core, object dispatcher)
        {
            var uiDispatcher = (System.Windows.Threading.Dispatcher)dispatcher;
            uiDispatcher.Invoke(new Action(delegate { Children.Clear(); }));

            // Checked after the clear, so a null core leaves the node empty.
            if (core is null) return;

            List<Relationships_Item> children = core.rels.FindAll(x => x.idParent == this.Obj.id);
            if (children is null) return;
            
            foreach (var item in children)
            {
                var child = (RelsNode_VM)NewChildNode(core);
                // The as cast gives null when xobj is not an Obj.
                uiDispatcher.Invoke(new Action(delegate { child.InitObjAndChildren(core, item.xobj as Obj, item.HasChildren, null); }));

                var icon = IconCatalog.ForXObj(DbConnInfo.Category.DAD_v14, item.xobj.B, item.xobj.C);
                child.IconKind = icon.Kind;
                child.IconBrushKey = icon.BrushKey;
                child.IconColour = icon.Colour;
                // Unlike v13, recursion and expansion here follow the item's HasChildren flag.
                if (item.HasChildren)
                {
                    child.HasChildren = true;
                    child.IsExpanded = true;
                    await child.LoadChildren(core, dispatcher);
                }
                uiDispatcher.Invoke(new Action(delegate { Children.Add(child); }));
            }
        }

    }
    /// <summary>
    /// Shows the object's links to relationships, if there are any to show.
    /// </summary>
    public class Rels_VM : BaseWithTree_VM, IDisposable
    {
        /// <summary>
        /// One grid per page of a layer's links; a long layer spans several consecutive grids.
        /// </summary>
        public ObservableCollection<LayerLinksGrid_VM> LayerGrids { get; private set; } = new ObservableCollection<LayerLinksGrid_VM>();
        public DadObjectWrapper sow { get; set; }

        /// <summary>
        /// Created once in the constructor and reused for every right-click.
        /// </summary>
        private ContextFunctions.Menu _menu;

        #region constructor
        /// <summary>
        /// maxHeight is the space the grids may fill; zero or a negative value means no row limit.
        /// </summary>
        public Rels_VM(DadObjectWrapper Loaded_sow, double maxHeight)
        {
            sow = Loaded_sow;
            
            #region available max number of rows
            int maxRows;

            // Rows are counted at 31 units each: maxHeight 100 gives Truncate(3.22), so 3 rows per
            // grid.
            if (maxHeight > 0)
                maxRows = (int)Math.Truncate(maxHeight / 31);
            else
                maxRows = Int32.MaxValue;

            #endregion
            // Without relationships Core stays null, and InitAsync then returns at once.
            if (sow.Relationships != null)
            {
                Core = new RelsCore(sow.Relationships.TreeNodes.ToList());
                Core.CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector();
                Core.NodeRightClicked += Core_NodeRightClicked;
                Core.RootRightClicked += Core_RootRightClicked;
                Core.SelectionChanged += Core_SelectionChanged;
                var root = new RelsNode_VM((RelsCore)Core);
                // The root stands for the wrapped object itself; its id lets the v14 lookup by
                // idParent find the top-level items.
                root.InitObjAndChildren(Core, new Root() { id = sow.Obj.id }, true);
                Core.TreeRoot_DataNode = root;
                Core.AllowMultiSelect = Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.AllowMulti_All;
            }
            if (sow.Relationships != null && sow.Relationships.LayerLinks != null)
            {
                // One image cache is shared by every grid built below.
                CachedImages cache = new CachedImages();

                //Loop through relationship groups
                foreach (Relationships_Layer relsLayer in sow.Relationships.LayerLinks)
                {
                    Relationships_Layer tmp = new Relationships_Layer(relsLayer.Layer_id, relsLayer.Layer_Name);
                    //Loop through relationship items
                    foreach (Relationships_Item item in relsLayer.Items)
                    {
                        // A full page is emitted and a new one starts with the same layer id and a
                        // continued title. Example: 7 items with maxRows 3 give pages of 3, 3 and
                        // 1.
                        if(tmp.Items.Count >= maxRows)
                        {
                            LayerGrids.Add(new LayerLinksGrid_VM(tmp, cache));
                            tmp = new Relationships_Layer(relsLayer.Layer_id, $"{relsLayer.Layer_Name} continued...");
                        }
                        tmp.Items.Add(item);
                    }
                    // The final partial page is added only if it holds items.
                    if (tmp.Items.Count > 0)
                        LayerGrids.Add(new LayerLinksGrid_VM(tmp, cache));
                }
            }
            
            _menu = new ContextFunctions.Menu();
        }
        #endregion

        #region initAsync
        /// <summary>
        /// With awaitThis false, loading starts and the method returns at once; the dispatcher
        /// comes from Application.Current.
        /// </summary>
        public async Task InitAsync(bool awaitThis)
        {
            if (Core is null)
                return;

            RelsNode_VM node = (RelsNode_VM)Core.TreeRoot_DataNode;

            if (node is null)
                return; 

            if (awaitThis)
                await node.LoadChildren(Core, Application.Current.Dispatcher);
            else
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                node.LoadChildren(Core, Application.Current.Dispatcher);
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
        }
        #endregion

            #region Dispose
            /// <summary>
            /// Prevents the handlers from being unhooked a second time.
            /// </summary>
            private bool disposedValue;

        /// <summary>
        /// Only managed cleanup happens here: removing the handlers stops the core from calling
        /// back into this view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Core is not null)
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
        #endregion

        /// <summary>
        /// Node and root right-clicks both open the same menu.
        /// </summary>
        public override async void Core_NodeRightClicked(object sender, EventArgs e)
        {
            await ShowMenu();
        }
        public override async void Core_RootRightClicked(object sender, EventArgs e)
        {
            await ShowMenu();
        }

        /// <summary>
        /// The menu opens only when PrepForPopupAsync returns true for the items in _selecteds.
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
