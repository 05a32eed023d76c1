/*
 * View model that owns the WpfCore_VM tree for one context, either Scopes or Reports. The
 * constructor configures multi-select and LoadAllChildren and subscribes to the core's click and
 * selection events. Right-clicks open a Menu built from the inherited _selected and _selecteds
 * state. Refresh_CAP_Has_Changed builds a new ScopeNode_VM root from the current project or team
 * and loads it. RefreshRoot relies on the base refresh and then expands the folders again. Dispose
 * unsubscribes handlers and releases the core.
 */
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Tree;
using Telbevex.UI.Core;
using Telbevex.Base.ViewModels;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Telbevex.WpfInterop.TreeMVVM;
using System;
using System.Threading.Tasks;
using System.Windows;
using static Telbevex.WpfInterop.Tree.BaseWithTree_VM;

namespace Telbevex.Desktop.ScopesAndReports.ScopesTree
{
    ///<inheritdoc cref="ScopesTreeControl"/>
    public class ScopesTree_VM : BaseWithTree_VM, IDisposable
    {
        public Contexts Context { get; private set; }
        public bool IncludeCounts { get; set; } = true;

        public ScopesTree_VM(Contexts context)
        {
            Context = context;

            Core = new WpfCore_VM
            {
                AllowMultiSelect = Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.AllowMulti_All,
                CachedImages = new CachedImages(),
                CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector(),
                LoadAllChildren = true
            };
            // Dispose removes only the root-click and selection handlers.
            Core.NodeRightClicked += Core_NodeRightClicked;
            Core.RootLeftClicked += Core_RootLeftClicked;
            Core.RootRightClicked += Core_RootRightClicked;
            Core.SelectionChanged += Core_SelectionChanged;
        }

        public override async void Core_NodeRightClicked(object? sender, EventArgs e)
        {
            await ShowMenu(); ;
        }

        /// <summary>
        /// Makes the root the only selection and puts its Obj into _selected, so menu commands act
        /// on the current project or team.
        /// </summary>
        public override async void Core_RootRightClicked(object? sender, EventArgs e)
        {
            var dn = (ScopeNode_VM)Core.TreeRoot_DataNode;
            Core.ClearSelectedNodes(Application.Current.MainWindow.Dispatcher);
            Core.AddSelectedNode(dn);
            Core.IsTreeRootSelected = true;
            _selected = dn.Obj;

            await ShowMenu(); ;
        }

        public async Task ShowMenu()
        {
            var menu = new Menu(this);
            // The popup opens only when PrepForPopupAsync returns true.
            if (await menu.PrepForPopupAsync(_selected, _selecteds))
                menu.IsOpen = true;
        }

        #region IDisposable
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing. Core is set to null
            // afterwards, so any later member that uses Core will fail.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Core is not null)
                    {
                        Core.RootLeftClicked -= Core_RootLeftClicked;
                        Core.RootRightClicked -= Core_RootRightClicked;
                        Core.SelectionChanged -= Core_SelectionChanged;
                        Core.Dispose();
                        Core = null;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public override async void RefreshClicked()
        {
            await RefreshSomething(Application.Current.MainWindow.Dispatcher, RefreshType.RefreshRoot, true);
        }

        //the root is the current project or team
        public async Task Refresh_CAP_Has_Changed()
        {
            // With no project or team, the method returns and the existing root stays in place.
            if (App.Proj_or_TeamAE() is null)
                return; //leave. This should probably never happen but it did in Dev...

            // IncludeCounts is set on the root, and NewChildNode then copies it to every node
            // below.
            var root = new ScopeNode_VM(Context) { IncludeCounts = IncludeCounts };
            root.IsRootNode = true;
            root.InitObjAndChildren(
                Core,
                App.Proj_or_TeamAE()!,
                hasChildren: true,
                rel0: null);

            // The root is installed on the core before its children load. LoadChildren performs
            // its UI work on the dispatcher passed in here.
            Core.TreeRoot_DataNode = root;
            await root.LoadChildren(Core, Application.Current.Dispatcher);
            root.IsExpanded = true;
            // In the Reports context this expands the folders; in the Scopes context it expands
            // any server-provided rows that have children.
            foreach (ScopeNode_VM kid in root.Children)
                if (kid.HasChildren)
                    kid.IsExpanded = true;
        }

        public async override Task RefreshRoot(System.Windows.Threading.Dispatcher? dispatcher)
        {
            await base.RefreshRoot(dispatcher);
            // The root is read again after the base refresh, so the expansion applies to the root
            // as it stands at that point.
            var root = (ScopeNode_VM)Core.TreeRoot_DataNode;
            root.IsExpanded = true;
            foreach (ScopeNode_VM kid in root.Children)
                if (kid.HasChildren)
                    kid.IsExpanded = true;
        }
    }
}
