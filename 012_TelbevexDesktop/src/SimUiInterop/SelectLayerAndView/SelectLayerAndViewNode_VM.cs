/*
 * Tree node view model for picking a layer and then one of its views. The root node fills itself
 * with one node per cached layer. A node whose object's C is not AT.dad_view fills itself with the
 * views fetched for its object's id. Any other node just marks its children as loaded. Every child
 * is created through the same helper, which adds it to the parent and flags it loaded.
 * LoadDefaultContext works apart from the tree: it builds a starting context from the first cached
 * layer and its first matching view.
 */
using Telbevex.Base.External;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.GeneralControls.BrowseByHierarchy;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Media;

namespace Telbevex.Desktop.SimUiInterop.SelectLayerAndView
{
    public class SelectLayerAndViewNode_VM : MaterialNode_VM
    {
        /// <summary>
        /// If no view name matches, Parent2 is left unset and the context carries only the layer.
        /// For example, with views "Schematic", "Key View", "Location" in that order, the loop
        /// picks "Key View", because the first view in list order that matches any listed name
        /// wins.
        /// </summary>
        public async Task<BrowseByHierarchyContext> LoadDefaultContext(SelectLayerAndViewCore_VM core)
        {
            BrowseByHierarchyContext c = new BrowseByHierarchyContext()
            {
                ContextType = BrowseByHierarchyContext.ContextTypes.dad
            };

            List<XObj> layers = App.CurrentScopeContainer.CachedLayers;

            // With no cached layers the caller gets a context holding only ContextType, with no
            // Parent ids or descriptions.
            if (layers.Count == 0)
                return c;

            // Default to the first cached layer, then pick its location view
            c.Parent1_id = layers[0].id;
            c.Parent1_desc = layers[0].D;

            var views = await App.CurrentScopeContainer.GetDADViewsForLayer(c.Parent1_id);
            foreach (var v in views)
            {
                // Names are compared exactly and case-sensitively, so "location" would not match.
                if (v.D == "Location" ||
                    v.D == "Component Location" ||
                    v.D == "Key View")
                {
                    c.Parent2_id = v.id;
                    c.Parent2_desc = v.D;
                    break;
                }
            }

            return c;
        }

        #region Tree handling
        /// <summary>
        /// The cast requires NewChildNode to return a SelectLayerAndViewNode_VM; otherwise it
        /// throws InvalidCastException. Setting IsLoaded and adding to parent.Children here saves
        /// each caller from doing it.
        /// </summary>
        SelectLayerAndViewNode_VM n(SelectLayerAndViewCore_VM core, SelectLayerAndViewNode_VM parent, string d)
        {
            var baseNode = this.NewChildNode(core);

            SelectLayerAndViewNode_VM n = (SelectLayerAndViewNode_VM)baseNode;
            n.Description = d;
            n.IsLoaded = true; // This vs calling await Load, just sets the property
            parent.Children.Add(n);

            return n;
        }

        /// <summary>
        /// Each non-null cached layer becomes a child labelled with its D plus " Layer", so D
        /// "Electrical" gives "Electrical Layer". HasChildren is set so the tree offers expansion,
        /// and expanding the node later runs LoadChildren, which fetches that layer's views.
        /// </summary>
        private async Task LoadChildren_Layers(SelectLayerAndViewCore_VM core, object dispatcher)
        {
            var layers = App.CurrentScopeContainer.CachedLayers;

            foreach (XObj xo in layers)
            {
                if (xo != null)
                {                    
                    var node = n(core, this, $"{xo.D} Layer");
                    node.Obj = xo;
                    node.HasChildren = true;
                    node.FontIconContent = MaterialIconKind.LayersOutline;
                    node.FontIconColor = Brushes.DodgerBlue;
                    node.IsFontIconVisible = true;
                }
            }

        }

        private async Task LoadChildren_Views(SelectLayerAndViewCore_VM core, object dispatcher)
        {
            // this.Obj must be set; LoadChildren reaches this method only after checking Obj !=
            // null.
            var views = await App.CurrentScopeContainer.GetDADViewsForLayer(this.Obj.id);

            foreach (XObj xo in views)
            {
                if (xo != null)
                {
                    var node = n(core, this, xo.D);
                    node.Obj = xo;
                    // Views are also marked as having children. If a view's C is AT.dad_view,
                    // expanding it reaches the last branch of LoadChildren and adds nothing.
                    node.HasChildren = true;
                    node.FontIconContent = MaterialIconKind.View;
                    node.FontIconColor = Brushes.DodgerBlue;
                    node.IsFontIconVisible = true;
                }
            }
        }


        /// <summary>
        /// Children are cleared on the dispatcher first, so a reload does not duplicate nodes. Only
        /// the root and layer (non dad view) nodes return before ChildrenLoaded is set.
        /// </summary>
        public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() =>
            {
                this.Children.Clear();
            });

            // The core passed in must be a SelectLayerAndViewCore_VM, or the cast throws.
            SelectLayerAndViewCore_VM c = (SelectLayerAndViewCore_VM)core;
            // The root check comes first, so a root node lists layers whatever its Obj holds.
            if (this.IsRootNode)
            {
                await LoadChildren_Layers(c, dispatcher);
                return;
            }

            if (this.Obj != null && this.Obj.C != (int)AT.dad_view)
            {
                await LoadChildren_Views(c, dispatcher);
                return;
            }

            this.ChildrenLoaded = true;
        }
        #endregion
    }


}
