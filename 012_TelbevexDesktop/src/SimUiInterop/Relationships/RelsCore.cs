/*
 * Builds the relationship tree shown in the panel. RelsCore carries the relationship items shared
 * by every node of one tree, and each RelsNode_VM loads its children from them using one of two
 * strategies, chosen by the data source category. For Sim, nested ChildNodes lists are walked: the
 * root node takes core.rels and every other node takes the list its parent assigned to it. For
 * Mmx, the flat core.rels list is searched for items whose idParent equals the node's object id.
 * Loading recurses depth-first, and every change to Children goes through the dispatcher passed
 * in.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.WpfInterop.Tree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Telbevex.Base.Objects.DbConnInfo;

#nullable disable

namespace Telbevex.Desktop.SimUiInterop.Relationships
{
    public class RelsCore : WpfCore_VM
    {
        public List<Relationships_Item> rels { get; set; }
        public RelsCore(List<Relationships_Item> rels)
        {
            this.rels = rels;
        }
    }

    public class RelsNode_VM : ObjNode_VM
    {
        /// <summary>
        /// Used only by the Sim path, where the parent assigns it before calling LoadChildren on
        /// this node.
        /// </summary>
        private List<Relationships_Item> rels;

        /// <summary>
        /// The core argument is not stored; nodes get the core again through each LoadChildren
        /// call.
        /// </summary>
        public RelsNode_VM(RelsCore core)
        {
        }

        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            return new RelsNode_VM((RelsCore)core) { ParentNode = this };
        }

        /// <summary>
        /// Categories other than Sim and Mmx leave the existing children untouched, since only the
        /// two branches below clear them.
        /// </summary>
        public async override Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            RelsCore typedCore = (RelsCore)core;

            switch (GeneralContext.pipeDAD.DataSourceCategory)
            {
                case Category.Sim:
                    {
                        await LoadChildren_v13(typedCore, dispatcher);
                        break;
                    }
                case Category.Mmx:
                    {
                        await LoadChildren_v14(typedCore, dispatcher);
                        break;
                    }
            }
        }

        /// <summary>
        /// The dispatcher argument must be a WPF Dispatcher or the cast throws. Clearing first
        /// means a reload replaces children instead of duplicating them.
        /// </summary>
        private async Task LoadChildren_v13(RelsCore core, object dispatcher)
        {
            System.Windows.Threading.Dispatcher treeNodeDispatcher = (System.Windows.Threading.Dispatcher)dispatcher;
            treeNodeDispatcher.Invoke(() => { this.Children.Clear(); });

            // Only the placeholder root, whose object verb is RELATIONSHIPS, reads core.rels.
            // Every other node reads its own rels list.
            if (this.Obj.A == Verb.RELATIONSHIPS)
            {
                // This is the placeholder root node...
                //
                // Loop the parents, creating new RelsNode_VM's for each and adding the
                // child node(s)...

                if (core.rels != null)
                {
                    foreach (Relationships_Item item in core.rels)
                    {
                        // Recursively populate the children -> grand children, etc.
                        RelsNode_VM parentNode = (RelsNode_VM)NewChildNode(core);
                        treeNodeDispatcher.Invoke(() => { parentNode.InitObjAndChildren(core, item.xobj, item.HasChildren, null); });

                        parentNode.Icon = core.CachedImages.GetIcon(item.IconName).ImageSource;

                        // The child's rels must be set before its LoadChildren runs, because that
                        // call reads this.rels. HasChildren and IsExpanded are set only after the
                        // whole subtree has loaded, and only when the nested list is non-empty.
                        if (item.ChildNodes != null && item.ChildNodes.Count > 0)
                        {
                            parentNode.rels = item.ChildNodes.ToList();

                            // Load the children
                            await parentNode.LoadChildren(core, dispatcher);
                            parentNode.HasChildren = true;
                            parentNode.IsExpanded = true;
                        }

                        // A node is added to its parent only after its entire subtree is built.
                        treeNodeDispatcher.Invoke(() => { this.Children.Add(parentNode); });
                    }
                }
            }
            else
            {
                // Recursively populate the children -> grand children, etc.
                //
                // Loop the rels collection and find all that match the current tree node...
                if (this.rels != null)
                {
                    // Same steps as the root branch, but reading the nested list this node
                    // received from its parent.
                    foreach (Relationships_Item rel_item in this.rels)
                    {
                        // Create a new node...
                        RelsNode_VM child = (RelsNode_VM)NewChildNode(core);
                        treeNodeDispatcher.Invoke(() => { child.InitObjAndChildren(core, rel_item.xobj, rel_item.HasChildren, null); });

                        child.Icon = core.CachedImages.GetIcon(rel_item.IconName).ImageSource;

                        if (rel_item.ChildNodes != null && rel_item.ChildNodes.Count > 0)
                        {
                            child.rels = rel_item.ChildNodes.ToList();

                            // Load the children
                            await child.LoadChildren(core, dispatcher);

                            child.HasChildren = true;
                            child.IsExpanded = true;
                        }
                        treeNodeDispatcher.Invoke(() => { this.Children.Add(child); });
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the Sim path, child lists here come from searching core.rels by idParent. For
        /// example, items with idParent 7 become children of the node whose object id is 7, and
        /// each of those then searches for its own id in turn.
        /// </summary>
        private async Task LoadChildren_v14(RelsCore core, object dispatcher)
        {
            System.Windows.Threading.Dispatcher treeNodeDispatcher = (System.Windows.Threading.Dispatcher)dispatcher;
            treeNodeDispatcher.Invoke(() => { this.Children.Clear(); });

            if (core == null) return;

            // Find all of the matching parents...
            List<Relationships_Item> rel_item_children = core.rels.FindAll(x => x.idParent == this.Obj.id);
            if (rel_item_children == null)
                return;

            foreach (Relationships_Item rel_item_child in rel_item_children)
            {
                // Create a new node for the child...
                RelsNode_VM child = (RelsNode_VM)NewChildNode(core);
                treeNodeDispatcher.Invoke(() => { child.InitObjAndChildren(core, rel_item_child.xobj, rel_item_child.HasChildren, null); });

                child.Icon = core.CachedImages.GetIcon(rel_item_child.IconName).ImageSource;

                // This branch follows the item's HasChildren flag rather than any found children,
                // and it expands the node before loading it.
                if (rel_item_child.HasChildren)
                {
                    // Load the children
                    child.HasChildren = true;
                    child.IsExpanded = true;
                    await child.LoadChildren(core, dispatcher);
                }

                treeNodeDispatcher.Invoke(() => { this.Children.Add(child); });
            }
        }
    }
}
