/*
 * Context-menu command that deletes saved scopes and saved reports from the scopes tree.
 * IsValidAsync returns true only when every selected id is positive, the current scope container
 * allows report editing, and the primary selection is a saved scope or saved report. GoAsync then
 * sends each selected item of those two types to CascadeDeletePreview to confirm and delete. After
 * that it reloads the tree from its root.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls.Deletions;
using Telbevex.WpfInterop.Tree;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;


namespace Telbevex.Desktop.ScopesAndReports.ScopesTree
{
    public class Delete: BaseFunction
    {
        /// <summary>
        /// The owning menu, which holds the tree selection: selected is the primary item and
        /// selecteds is the whole multi-selection.
        /// </summary>
        Menu menu => (Menu)cm;

        public Delete(BaseMenu cm) : base(cm)
        {
            caption = "Delete";
            Icon = AppIcon.Delete;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.selected == null || menu.selected.id <= 0)
                return false;
            // Non-positive ids include the virtual scopes and pseudo reports that ScopeNode_VM
            // builds (-1, -2, -10). Any of them anywhere in the multi-selection disables the
            // command.
            if (menu.selecteds != null && menu.selecteds.Any(o => o.id <= 0))
                return false;

            if (!App.CurrentScopeContainer.AllowEditReports)
                return false;

            // Only the primary selection's type gates the command; GoAsync filters the rest of the
            // multi-selection by the same two types.
            switch (menu.selected.A)
            {
                case ObjTypes.PivotTreeSavedScope:
                case ObjTypes.PivotTreeSavedReport:
                    break;
                default: return false;
            }

            return true;
        }

        public override async Task GoAsync()
        {
            // Each target carries the item id, the current role as an int, the type name and the D
            // text. Items of other types in the selection are dropped here.
            var targets = menu.selecteds
                .Where(o => o.A == ObjTypes.PivotTreeSavedScope
                         || o.A == ObjTypes.PivotTreeSavedReport)
                .Select(o => new CascadeDeletePreview.Target(
                    o.id,
                    (int)App.CurrentRole,
                    o.A.ToString(),
                    o.D))
                .ToList();

            // If nothing of the two types is selected, the cascade delete is skipped.
            if (targets.Count > 0)
                await CascadeDeletePreview.ConfirmAndDeleteAsync(targets);

            // The root refresh runs even when targets was empty, so the tree is reloaded from the
            // server after every run of the command.
            await menu.vm.RefreshSomething(
                Application.Current.Dispatcher,
                BaseWithTree_VM.RefreshType.RefreshRoot,
                true);
        }
    }
}
