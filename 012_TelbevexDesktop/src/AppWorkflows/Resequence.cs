/*
 * Opens a modal resequence dialog for the children of a parent object. The three public entry
 * points gather the parent and children from a list view model, a tree view model or direct
 * arguments, and all of them pass into GoGeneric. The result is true only when the dialog returns
 * true.
 */
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView;
using Telbevex.Desktop.Resequence;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.Desktop.AppWorkflows
{
    public static class Resequence
    {
        public static async Task<bool> Go(ListView_VM vm, RelTypes rtA)
        {
            var parent = vm._proj_or_team;
            var children = vm._pivotTree_objs;
            return await GoGeneric(parent, children, rtA);
        }

        /// <summary>
        /// Uses the first selected node as the parent, or the tree root when nothing is selected;
        /// further selected nodes are ignored.
        /// </summary>
        public static async Task<bool> Go(BaseWithTree_VM vm, object dispatcher, RelTypes rtA)
        {
            List<Obj> children = new List<Obj>();
            ObjNode_VM parent;
            if (vm.Core.SelectedNodes.Count == 0)
            {
                parent = (ObjNode_VM)vm.Core.TreeRoot_DataNode;
            }
            else
            {
                parent = (ObjNode_VM)vm.Core.SelectedNodes[0];
            }

            // Loading first keeps an unexpanded node from reporting zero children and being
            // rejected as too small.
            if (!parent.ChildrenLoaded)
            {
                await parent.LoadChildren(vm.Core, dispatcher);
            }

            if (parent.Children != null && parent.Children.Count > 0)
            {
                // Children keep the order of the node's Children collection.
                foreach (ObjNode_VM child in parent.Children)
                {
                    children.Add(child.Obj);
                }
            }

            return await GoGeneric(parent.Obj, children, rtA);
        }

        public static async Task<bool> Go(Obj parent, List<Obj> children, RelTypes rtA)
        {
            return await GoGeneric(parent, children, rtA);
        }

        private static async Task<bool> GoGeneric(Obj parent, List<Obj> children, RelTypes rtA)
        {
            // With zero or one child there is nothing to reorder, so no dialog opens and the
            // result is false.
            if (children.Count <= 1)
            {
                Display.Notify("Uh-oh", "There are not enough elements to resequence.", Display2.Category.Info);
                return false;
            }

            Nullable<bool> dlgResult = null;

            try
            {
                DesktopResequence_VM vm = new DesktopResequence_VM(parent, children, rtA);
                ResequenceWindow rw = new ResequenceWindow();
                rw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                rw.DataContext = vm;

                // Init is awaited before the modal is shown, so the window is ready when it
                // appears.
                await rw.Init();

                dlgResult = CustomChromeLibrary.ModalDialog.Show(rw);
            }
            catch (Exception e)
            {
                Display.Notify("Error", e.Message, Display2.Category.Error);
            }

            // A dialog result of null, false, or a failure caught above all give false.
            if (dlgResult == true) return true;
            else return false;
        }
    }
}
