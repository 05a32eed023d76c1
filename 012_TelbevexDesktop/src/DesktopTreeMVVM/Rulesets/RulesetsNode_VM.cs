/*
 * Builds the WPF tree of folders and activity rulesets under a project or team object, then
 * decorates it. Each RulesetsNode_VM queries the RulesetViewFolders relation for its children,
 * adds them to Children through the dispatcher, and sorts them into folder and ruleset lists.
 * After ChildrenLoaded is set, it badges rulesets that have configuration problems and gives each
 * folder a tooltip taken from the project logo set. A failure in either decoration step is
 * swallowed. Rulesets_VM exposes the root's first load as RootLoaded and clears the cached logo
 * set before each refresh.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Documents;

using Telbevex.Base.ViewModels;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;
using Telbevex.WpfInterop.Tree;
using Telbevex.UI.Core;
using Telbevex.Base;
using Telbevex.Desktop.Exporting.Logos;
using Telbevex.Base.Exporting;
using Telbevex.Desktop.ConfigProblems;


namespace Telbevex.Desktop.DesktopTreeMVVM.Rulesets
{
    public class RulesetsNode_VM : ObjNode_VM
    {
        public const RelTypes rtA = RelTypes.RulesetViewFolders;
        private string _NodeToolTip;

        /// <summary>
        /// Raises PropertyChanged because tooltips are assigned after the node has already been
        /// added to the tree.
        /// </summary>
        public string NodeToolTip
        {
            get => _NodeToolTip;
            set
            {
                _NodeToolTip = value;
                RaisePropertyChanged(nameof(NodeToolTip));
            }
        }

        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            return new RulesetsNode_VM() { ParentNode = this };
        }

        public async override Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            int pid = this.Obj.id;

            // Fetches rows linked to this node's object id, limited to Folder and ActivityRuleset
            // types.
            List<Tier1> explorerData = await Tools.AE.GetTier1ForApiAsync((int)rtA, 0, pid, 0, new List<int> { (int)ObjTypes.Folder, (int)ObjTypes.ActivityRuleset }, null, null);
            //Enque this o the treeview.
            ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => { Children.Clear();  });

            // Children are also sorted into these two lists so the decoration steps after loading
            // can work on each kind separately.
            var folders = new List<RulesetsNode_VM>();
            var rulePages = new List<RulesetsNode_VM>();

            if (explorerData != null)
            {
                foreach (Tier1 t1 in explorerData)
                {
                    var child = (RulesetsNode_VM)NewChildNode(core);
                    child.InitObjAndChildren((WpfCore_VM)core, t1.o1, t1.hasChildren, t1.rel0);

                    // A row whose o1 is null, or of some other type, is still added as a child but
                    // gets neither a badge nor a tooltip.
                    if (t1.o1?.A == ObjTypes.Folder)
                        folders.Add(child);
                    else if (t1.o1?.A == ObjTypes.ActivityRuleset)
                        rulePages.Add(child);

                    ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => { Children.Add(child);  });
                }
            }

            ChildrenLoaded = true;

            // Add red dots to rule pages with configuration problems
            try
            {
                // Badging runs after ChildrenLoaded is set, so the tree is usable while validation
                // runs. Any UI work it does goes through the same dispatcher.
                await ConfigProblemBadges.BadgeNodesAsync(
                    rulePages,
                    onUi: a => ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(a));
            }
            catch
            {
                // Badges are decorative only; never fail tree loading if validation hiccups.
            }


            // With no folders, the logo set is never fetched.
            if (folders.Count > 0)
            {
                // Folder tooltips follow the logo set's own per-folder logo pick.
                try
                {
                    ProjectLogoSet logos = await GeneralContext.GetLogoSetAsync();
                    foreach (RulesetsNode_VM folderNode in folders)
                        folderNode.NodeToolTip = ProjectLogoRules.FolderTooltip(logos.LogoName(logos.PickOf(folderNode.Obj.id)));
                }
                catch
                {
                    // Tooltips are decorative only; never fail tree loading over them.
                }
            }
        }
    }

    public class Rulesets_VM: BaseWithTree_VM
    {
        public Obj proj_or_team { get; set; }
        /// <summary>
        /// Holds the task of the root's first LoadChildren, so callers can wait until the first
        /// level and its decorations are done.
        /// </summary>
        public Task RootLoaded { get; }

        public Rulesets_VM(Obj proj_or_team)
        {
            this.proj_or_team = proj_or_team;

            SupportsExpandedHierarchiesOnRefresh = true;
            Core = new WpfCore_VM();
            Core.CachedImages = new CachedImages();
            Core.CustomNodeTemplateSelector = new Desktop.Tree.TreeNodeTemplateSelector();
            Core.SelectionChanged +=Core_SelectionChanged;

            //build stuff -and populate child nodes!
            var root = new RulesetsNode_VM() { IsExpanded = true };
            root.InitObjAndChildren(Core, proj_or_team, true);
            Core.TreeRoot_DataNode = root;
            RootLoaded = root.LoadChildren(Core, System.Windows.Application.Current.Dispatcher);

            Core.NodeRightClicked += Core_NodeRightClicked;
            Core.RootRightClicked += Core_RootRightClicked;
            Core.SelectionChanged += Core_SelectionChanged;
        }



        public async override void RefreshClicked()
        {
            // The folder logos may have changed on another client — re-pull before rebuilding.
            await GeneralContext.ClearProjectLogo();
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
        

        public Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions.Menu menu { get; set; }
        public async void ShowMenu()
        {
            // With nothing selected, the menu acts on the project or team at the root.
            if (_selected == null)
                _selected = proj_or_team;

            if (_selecteds == null)
                _selecteds = new List<Obj> { _selected };

            if (await menu.PrepForPopupAsync(_selected, _selecteds))
                menu.IsOpen = true;
        }
    }
}
