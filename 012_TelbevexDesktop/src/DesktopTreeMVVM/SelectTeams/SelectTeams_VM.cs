/*
 * Builds the view model for a team-selection tree. It creates the tree core, hooks the selection
 * and loading-count events, roots the tree at the current project and starts loading teams under
 * it. LoadChildren is not awaited, so the constructor returns while the children are still being
 * fetched.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.Tree;
using Telbevex.WpfInterop.Tree;
using System.Windows;
using System.Windows.Controls;
using Desktop = Telbevex.Desktop;

namespace Telbevex.Desktop.DesktopTreeMVVM.SelectTeams
{
    public class SelectTeams_VM:Telbevex.WpfInterop.Tree.BaseWithTree_VM
    {
        public SelectTeams_VM(string title, WpfInterop.TreeMVVM.Tree.MultiSelectOptions multiSelectOptions, bool onlyApproved)
        {
            Title = title;

            Core = new Telbevex.WpfInterop.Tree.WpfCore_VM();
            Core.SelectionChanged += new System.EventHandler(Core_SelectionChanged);
            Core.NumberOfLoadingNodesHasChanged += Core_NumberOfLoadingNodesHasChanged;
            Core.CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector();

            SelectTeamsNode_VM rootNode = new SelectTeamsNode_VM();
            // OnlyApproved is set before the root loads, so the root and, through NewChildNode,
            // every child use the same filter.
            rootNode.OnlyApproved = onlyApproved;
            rootNode.InitObjAndChildren(Core, GeneralContext.proj);


            Core.TreeRoot_DataNode = rootNode;
            
            rootNode.LoadChildren(Core, Application.Current.Dispatcher);

            Core.AllowMultiSelect = multiSelectOptions;
        }
    }
}
