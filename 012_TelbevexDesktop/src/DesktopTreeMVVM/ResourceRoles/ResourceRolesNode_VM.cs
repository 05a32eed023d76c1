/*
 * Builds a WPF tree of folders and resource roles under a project or team object. ResourceRoles_VM
 * creates the WpfCore_VM, roots the tree at that object and starts loading its first level. Each
 * ResourceRolesNode_VM loads its own children by querying the ResourceRoleViewFolders relation
 * through Tools.AE and adding one child node per returned row. Changes to Children go through the
 * passed dispatcher, so LoadChildren can resume off the UI thread. Right-clicks on the root or on
 * a node open the same context menu.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Telbevex.Base.ViewModels;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop.Tree;
using Telbevex.UI.Core;
using Telbevex.Base;


namespace Telbevex.Desktop.DesktopTreeMVVM.ResourceRoles
{
    public class ResourceRolesNode_VM : ObjNode_VM
    {
        /// <summary>
        /// Relation type passed to the query in LoadChildren; it picks which view-folder links make
        /// up this tree.
        /// </summary>
        public const RelTypes rtA = RelTypes.ResourceRoleViewFolders;
        public ResourceRolesNode_VM()
        {
        }

        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            // Each child is the same node type, so every level loads its own children the same
            // way.
            return new ResourceRolesNode_VM() { ParentNode = this };
        }

        public async override Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            int pid = this.Obj.id;

            // Asks for rows linked to this node's object id, keeping only Folder and ResourceRole
            // object types.
            List<Tier1> explorerData = await Tools.AE.GetTier1ForApiAsync((int)rtA, 0, pid, 0, new List<int> { (int)ObjTypes.Folder, (int)ObjTypes.ResourceRole }, null, null);
            //Enque this o the treeview.
            ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => { Children.Clear(); });


            // A null result leaves Children empty, but the node is still marked loaded below.
            if (explorerData != null)
            {
                foreach (Tier1 t1 in explorerData)
                {
                    var child = (ResourceRolesNode_VM)NewChildNode(core);
                    child.InitObjAndChildren((WpfCore_VM)core, t1.o1, t1.hasChildren, t1.rel0);

                    ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => { Children.Add(child); });
                }
            }
            ChildrenLoaded = true;
        }
    }

    public class ResourceRoles_VM : BaseWithTree_VM
    {
        public Obj proj_or_team { get; set; }
        public ResourceRoles_VM(Obj proj_or_team)
        {
            this.proj_or_team = proj_or_team;

            SupportsExpandedHierarchiesOnRefresh = true;
            Core = new WpfCore_VM();
            Core.CachedImages = new CachedImages();
            Core.CustomNodeTemplateSelector = new Desktop.Tree.TreeNodeTemplateSelector();
            Core.SelectionChanged +=Core_SelectionChanged;

            //build stuff -and populate child nodes!
            var root = new ResourceRolesNode_VM() { IsExpanded = true };
            root.InitObjAndChildren(Core, proj_or_team, true);
            Core.TreeRoot_DataNode = root;
            // The returned task is not awaited, so the constructor returns before the first level
            // has arrived.
            root.LoadChildren(Core, System.Windows.Application.Current.Dispatcher);

            Core.NodeRightClicked += Core_NodeRightClicked;
            Core.RootRightClicked += Core_RootRightClicked;
            Core.SelectionChanged += Core_SelectionChanged;
        }



        public async override void RefreshClicked()
        {
            await RefreshRoot(System.Windows.Application.Current.Dispatcher);

        }

        public override void  Core_RootRightClicked(object sender, EventArgs e)
        {
            ShowMenu();
        }


        public override void Core_NodeRightClicked(object sender, EventArgs e)
        {
            ShowMenu();            
        }
        

        public Desktop.ProjectControl.ResourceRoleListView.ContextFunctions.Menu menu { get; set; }
        public async void ShowMenu()
        {
            // With nothing selected, the menu acts on the project or team at the root.
            if (_selected == null)
                _selected = proj_or_team;

            if (_selecteds == null)
                _selecteds = new List<Obj> { _selected };

            // The menu property has to be set before any right-click, and it opens only when
            // PrepForPopupAsync returns true.
            if (await menu.PrepForPopupAsync(_selected, _selecteds))
                menu.IsOpen = true;
        }
    }
}
