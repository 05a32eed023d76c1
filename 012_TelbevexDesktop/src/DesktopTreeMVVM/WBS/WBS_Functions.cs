/*
 * Context menu commands for the WBS tree, each a BaseFunction that reaches the WBSMenu's
 * selection, level data and view model through a cast of its base menu reference. IsValidAsync
 * decides whether a command applies to the current selection, and GoAsync then runs a dialog or
 * server calls and usually refreshes the view model. Folders may be added level by level until the
 * last level, and work packages only under a folder at that last level. Work packages keep their
 * project or team id in field C, which the activity assignment later reads back.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.GeneralControls.Deletions;
using Telbevex.Desktop.WBS;
using Telbevex.UI.Core.Features;
using CustomChromeLibrary;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.DesktopTreeMVVM.WBS
{
    /// <summary>
    /// Context menu function: Add a new WBS Folder level under the WBS view, a team, or a folder
    /// that is not yet at the last level.
    /// </summary>
    public class AddFolder : BaseFunction
    {
        /// <summary>
        /// Casts the base menu back to WBSMenu, the type the constructor accepts, to reach
        /// selected, levelCount and vm.
        /// </summary>
        private WBSMenu menu => (WBSMenu)cm;

        public AddFolder(WBSMenu cm) : base(cm)
        {
            caption = "Add Folder...";
            Icon = AppIcon.Folder;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.selected == null)
                return false;

            switch (menu.selected.A)
            {
                case ObjTypes.Project:
                    return true;
                case ObjTypes.Folder:
                    // A folder may take a child folder only while it is below the last level; with
                    // levelCount 3, a folder at level 1 passes (1 < 2) but one at level 2 does
                    // not.
                    return menu.GetSelectedFolderLevel() < menu.levelCount - 1;
                case ObjTypes.Team:
                    return true;
            }

            return false;
        }

        public override async Task GoAsync()
        {
            if (menu.selected == null)
                return;

            int newLevel;
            switch (menu.selected.A)
            {
                case ObjTypes.Project:
                case ObjTypes.Team:
                    // Children of a project or team root start at level 1, so root and folder
                    // cases share the same numbering used by the checks above.
                    newLevel = 1;
                    break;
                case ObjTypes.Folder:
                    newLevel = menu.GetSelectedFolderLevel() + 1;
                    break;
                default:
                    return;
            }

            string levelLabel = GetLevelLabel(newLevel);
            CreateNewObj d = new CreateNewObj();
            // The folder is linked below, so the dialog makes no relation itself.
            d.Init(ObjTypes.Folder, (int)Folder.Category.WBS, null);
            d.PlaceName = menu.selected.D;
            d.Title = "Add " + levelLabel;

            // A cancelled dialog or a missing id list ends the command without writing anything.
            if (ModalDialog.Show(d) != true || d.result_ids == null)
                return;

            foreach (int id in d.result_ids)
            {
                // The level is written to field C of each new folder before it is linked, so level
                // checks on that folder see its place in the hierarchy.
                await Tools.AE.UpdateObjXAsync("C", id, newLevel);

                Rel_WBSViewFolders l = new Rel_WBSViewFolders()
                {
                    idP = menu.selected.id,
                    idC = id
                };
                // Every created folder gets its own parent link to the selected node; the dialog
                // may return several ids.
                await Tools.AE.CreateRelAsync(l);
            }

            Display.Notify("Success", $"{d.result_ids.Count} folder(s) added.", Display2.Category.Success);
            // The tree is refreshed once, after all folders are updated and linked.
            menu.vm.RefreshClicked();
        }

        private string GetLevelLabel(int level)
        {
            // Without WBS settings the label falls back to a plain numbered name, e.g. "Level 2".
            return menu.vm.wbsSettings != null
                ? menu.vm.wbsSettings.GetLevelLabel(level)
                : $"Level {level}";
        }
    }

    /// <summary>
    /// Context menu function: Add a Work Package under a leaf folder, tied to the current project or team.
    /// </summary>
    public class AddWorkPackage : BaseFunction
    {
        private WBSMenu menu => (WBSMenu)cm;

        public AddWorkPackage(WBSMenu cm) : base(cm)
        {
            caption = "Add Work Package...";
            Icon = AppIcon.PackageAdd;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.selected == null || menu.selected.A != ObjTypes.Folder)
                return false;

            // Only folders at the last level (levelCount − 1, where AddFolder stops) accept work
            // packages; with levelCount 3 that is level 2.
            return menu.GetSelectedFolderLevel() == menu.levelCount - 1;
        }

        public override async Task GoAsync()
        {
            if (menu.selected == null || menu.selected.A != ObjTypes.Folder)
                return;

            // The dialog query depends on the current root: 1 for a project, 2 for a team.
            int query = 1;
            if (menu.vm.proj_or_team.A == ObjTypes.Team)
                query = 2;

            int projOrTeamId = menu.vm.proj_or_team.id;

            CreateNewObj d = new CreateNewObj();
            d.Init(ObjTypes.WorkPackage, query, null);
            d.PlaceName = menu.selected.D;
            d.Title = "Add Work Package";

            if (ModalDialog.Show(d) != true || d.result_ids == null)
                return;

            foreach (int id in d.result_ids)
            {
                // Field C receives the project or team id; AssignActivities and the drop handler
                // later read it back as projOrTeamId.
                await Tools.AE.UpdateObjXAsync("C", id, projOrTeamId);

                Rel_WBSViewFolders l = new Rel_WBSViewFolders()
                {
                    idP = menu.selected.id,
                    idC = id
                };
                await Tools.AE.CreateRelAsync(l);
            }

            Display.Notify("Success", $"{d.result_ids.Count} work package(s) added.", Display2.Category.Success);
            menu.vm.RefreshClicked();
        }
    }

    /// <summary>
    /// Context menu function: Rename a WBS Folder or Work Package.
    /// </summary>
    public class Rename : BaseFunction
    {
        private WBSMenu menu => (WBSMenu)cm;

        public Rename(WBSMenu cm) : base(cm)
        {
            caption = "Rename";
            Icon = AppIcon.Rename;
        }

        public override async Task<bool> IsValidAsync()
        {
            // This check uses the view model's own selection rather than menu.selected, and
            // GoAsync renames that same object.
            if (menu.vm._selected == null)
                return false;

            switch (menu.vm._selected.A)
            {
                case ObjTypes.Folder:
                case ObjTypes.WorkPackage:
                    return true;
            }

            return false;
        }

        public override async Task GoAsync()
        {
            RenameObject d = new RenameObject();
            d.Init(menu.vm._selected);
            // The tree refreshes only when the rename dialog reports success.
            if (ModalDialog.Show(d) == true)
                menu.vm.RefreshClicked();
        }
    }

    /// <summary>
    /// Context menu function: Delete the selected WBS node(s).
    /// </summary>
    public class Delete : BaseFunction
    {
        private WBSMenu menu => (WBSMenu)cm;

        public Delete(WBSMenu cm) : base(cm)
        {
            caption = "Delete";
            Icon = AppIcon.Delete;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.selecteds == null || menu.selecteds.Count == 0)
                return false;

            foreach (Obj sel in menu.selecteds)
            {
                // Any selected item without a positive id, or of a type other than Folder or
                // WorkPackage, disables Delete for the whole selection.
                if (sel.id <= 0)
                    return false;

                switch (sel.A)
                {
                    case ObjTypes.Folder:
                    case ObjTypes.WorkPackage:
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }

        public override async Task GoAsync()
        {
            if (menu.selecteds == null || menu.selecteds.Count == 0)
                return;

            // Each target carries the id, the current role, the type name and the display name for
            // the cascade preview.
            List<CascadeDeletePreview.Target> targets = menu.selecteds.Select(o =>
                new CascadeDeletePreview.Target(o.id, (int)App.CurrentRole, o.A.ToString(), o.D)).ToList();

            // A refresh happens only when ConfirmAndDeleteAsync returns true.
            if (await CascadeDeletePreview.ConfirmAndDeleteAsync(targets))
                menu.vm.RefreshClicked();
        }
    }

    /// <summary>
    /// Context menu function: Assign selected Activity instances from the Pivot Tree to the selected Work Package.
    /// </summary>
    public class AssignActivities : BaseFunction
    {
        private WBSMenu menu => (WBSMenu)cm;

        public AssignActivities(WBSMenu cm) : base(cm)
        {
            caption = "Assign Activities from Pivot Tree";
            Icon = AppIcon.Linked;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.selected == null || menu.selected.A != ObjTypes.WorkPackage)
                return false;

            // The activities come from the pivot tree's selection in the current scope container,
            // not from the WBS tree.
            PivotCoreWPF_VM pivotCore = App.CurrentScopeContainer?.CurrentPivotCore;
            if (pivotCore?.SelectedNodes == null || pivotCore.SelectedNodes.Count == 0)
                return false;

            foreach (GenericNode_VM gn in pivotCore.SelectedNodes)
            {
                // One eligible activity instance is enough to enable the command; other selected
                // pivot nodes are ignored here and filtered out in GoAsync.
                if (gn is PivotNodeWPF_VM pivotNode && pivotNode.Obj?.A == ObjTypes.ActivityInstance && pivotNode.Obj.id > 0)
                    return true;
            }

            return false;
        }

        public override async Task GoAsync()
        {
            if (menu.selected == null || menu.selected.A != ObjTypes.WorkPackage)
                return;

            PivotCoreWPF_VM pivotCore = App.CurrentScopeContainer?.CurrentPivotCore;
            if (pivotCore?.SelectedNodes == null)
                return;

            // The pivot selection is read again at run time and filtered the same way, so the
            // error notice below covers a selection with no eligible nodes.
            List<int> activityIds = new List<int>();
            foreach (GenericNode_VM gn in pivotCore.SelectedNodes)
            {
                if (gn is PivotNodeWPF_VM pivotNode && pivotNode.Obj?.A == ObjTypes.ActivityInstance && pivotNode.Obj.id > 0)
                {
                    activityIds.Add(pivotNode.Obj.id);
                }
            }

            if (activityIds.Count == 0)
            {
                Display.Notify("No Activities", "No activity instances are selected in the Pivot Tree.", Display2.Category.Error);
                return;
            }

            int wpId = menu.selected.id;
            // Field C of the work package holds the project or team id set by AddWorkPackage and
            // is passed on for the new links.
            int projOrTeamId = menu.selected.C;

            // The shared helper replaces any prior work package link and skips activities already
            // in this one, yet the notice below counts all collected ids.
            await WBSCore_VM.AssignActivitiesToWorkPackage(activityIds, wpId, projOrTeamId);

            Display.Notify("Activities Assigned", $"{activityIds.Count} activity(s) assigned to {menu.selected.D}.", Display2.Category.Success);
            menu.vm.RefreshClicked();
        }
    }

    /// <summary>
    /// Context menu function: open the dependency manager for the selected work package and,
    /// when requested from there, the dependency maps.
    /// </summary>
    public class ViewDependencies : BaseFunction
    {
        private WBSMenu menu => (WBSMenu)cm;

        public ViewDependencies(WBSMenu cm) : base(cm)
        {
            caption = "Dependencies...";
            Icon = AppIcon.VectorLink;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.selected == null) return false;
            // A disabled DependencyMaps feature hides the command even for work packages.
            if (FeatureGate.IsDisabled(AppFeature.DependencyMaps)) return false;
            return menu.selected.A == ObjTypes.WorkPackage;
        }

        public override async Task GoAsync()
        {
            if (menu.selected == null || menu.selected.A != ObjTypes.WorkPackage)
                return;

            DependencyListWindow d = new DependencyListWindow();
            await d.InitAsync(menu.selected);
            ModalDialog.Show(d);

            // The maps open only after the modal dialog closes, and only when the dialog set its
            // request flag.
            if (d.OpenDependencyMapsRequested)
                menu.vm.OpenDependencyMaps();
        }
    }

    /// <summary>
    /// Context menu function: Refresh the tree.
    /// </summary>
    public class Refresh : BaseFunction
    {
        private WBSMenu menu => (WBSMenu)cm;

        public Refresh(WBSMenu cm) : base(cm)
        {
            caption = "Refresh";
            Icon = AppIcon.Refresh;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Refresh applies to any selection, including none.
            return true;
        }

        public override async Task GoAsync()
        {
            menu.vm.RefreshClicked();
        }
    }
}
