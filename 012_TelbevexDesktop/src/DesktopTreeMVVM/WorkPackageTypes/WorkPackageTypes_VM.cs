/*
 * Shows a tree of the folders and work package types under one project or team. The view model
 * builds a WpfCore_VM, wraps the project or team in an expanded root WorkPackageTypesNode_VM and
 * loads its first level straight away. Each node loads its children with one Tier1 query keyed on
 * its own object id, turns each row into a child of the same node type, and changes Children
 * through the dispatcher. Right-clicking the root or a node opens the context menu for the current
 * selection, falling back to the project or team. Refresh reloads everything from the root.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.WorkPackageTypeListView.ContextFunctions;
using Telbevex.Desktop.Tree;
using Telbevex.UI.Core;
using Telbevex.Base.ViewModels;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Telbevex.Desktop.DesktopTreeMVVM.WorkPackageTypes;
    public class WorkPackageTypesNode_VM : ObjNode_VM
    {
        public const Telbevex.Base.Rel.RelTypes rtA = Telbevex.Base.Rel.RelTypes.WorkPackage_WorkPackageType;



        public WorkPackageTypesNode_VM ()
        {
        }

        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            // The child is the same node type, so expanding it later runs this same query with the
            // child's own object id.
            return new WorkPackageTypesNode_VM() { ParentNode = this };
        }

        public override async Task LoadChildren(GenericCore_VM core, Object dispatcher)
        {


            // Obj must already be set by InitObjAndChildren, or reading its id throws.
            int targetID = this.Obj.id;
            int parentTypeID = 106;
            
            int targetTypeID = 0;       // 0 : Means dont filter by type - just return all types.
            
            List<int> parentRels = new List<int>() { (int)ObjTypes.Folder, (int)ObjTypes.WorkPackageType } ;   // Only folders and work package types are returned.

            List<int> childRelTypes = null;  // No filter
            List<int> parentTypes  = null;  // No filter
            List<int> childTypes = null;  // No filter
            List<int> attIDs = null;  // No filter

            List<Telbevex.Base.CompositeObjects.Tier1> list = await Tools.AE.GetTier1ForApiAsync(parentTypeID, targetTypeID, targetID, 0, parentRels, childRelTypes, parentTypes, childTypes, attIDs);


            ((Dispatcher)dispatcher).Invoke(() => this.Children.Clear());

            // A null result still leaves the node empty, because Children was cleared above, and
            // still marks it as loaded.
            if (list != null)
            {
                
                foreach (Tier1 t2 in list)
                {
                    // NewChildNode always returns a WorkPackageTypesNode_VM, so this cast cannot
                    // fail.
                    WorkPackageTypesNode_VM child = (WorkPackageTypesNode_VM)this.NewChildNode(core);

                    // The row's object, its has-children flag and its relation are taken as they
                    // are, so the node knows whether it can expand without loading first.
                    child.InitObjAndChildren((WpfCore_VM)core, t2.o1, t2.hasChildren, t2.rel0);

                    ((Dispatcher)dispatcher).Invoke(() => this.Children.Add(child));
                }
            }

            // This is set only after every row has been added, so a true value means the list is
            // complete.
            this.ChildrenLoaded = true;
        }


    }

    public class WorkPackageTypes_VM : BaseWithTree_VM
    {

        public Obj proj_or_team { get; set; }

        /// <summary>
        /// The core must exist before the root node is built, because the node is initialised
        /// against it. The root is passed true for has-children and a null relation, then made the
        /// tree root before its children are loaded.
        /// </summary>
        public WorkPackageTypes_VM(Obj proj_or_team)
        {
            this.proj_or_team = proj_or_team;

            this.SupportsExpandedHierarchiesOnRefresh = true;



            this.Core = new WpfCore_VM();
            this.Core.CachedImages = new CachedImages();
            this.Core.CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector();
            this.Core.SelectionChanged += this.Core_SelectionChanged;


            var node = new WorkPackageTypesNode_VM();
            node.IsExpanded = true;
            node.InitObjAndChildren(this.Core, this.proj_or_team, true, null);



            this.Core.TreeRoot_DataNode = node;
            // The first level is loaded at once on the application dispatcher, so the expanded
            // root shows its contents without a click.
            node.LoadChildren(this.Core, Application.Current.Dispatcher);

            
            this.Core.NodeRightClicked += Core_NodeRightClicked;
            this.Core.RootRightClicked += Core_RootRightClicked;
            this.Core.SelectionChanged += Core_SelectionChanged;

        }

        public override async void RefreshClicked()
        {
            // RefreshRoot reloads the tree from the root, which is set up to keep expanded
            // branches open.
            await this.RefreshRoot(Application.Current.Dispatcher);
        }



        // When right click anywhere over the tree root rather than over a specific tree node
        public override void Core_RootRightClicked(object sender, EventArgs e)
        {

            this.ShowMenu();


        }

        //When right click one a specific node instesd of the tree root
        public override void Core_NodeRightClicked(object sender, EventArgs e)
        {
            this.ShowMenu();
        }

        public Telbevex.Desktop.ProjectControl.WorkPackageTypeListView.ContextFunctions.Menu menu { get; set; }
        public async void ShowMenu()
        {


            // With nothing selected, the project or team becomes the selection. The value is
            // stored in the field, so it is still there the next time the menu opens.
            if (_selected == null)
            {
                _selected = this.proj_or_team;
            }

            // The multi-selection falls back to a list holding only the single selected object.
            if (_selecteds == null)
            {
                _selecteds = new List<Base.Objects.Obj>() { this._selected };
            }



            // The popup opens only when the menu's preparation returns true.
            if (await this.menu.PrepForPopupAsync(_selected, _selecteds))
            {
                menu.IsOpen = true;
            }
        }




    }
