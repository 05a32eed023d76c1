/*
 * Delete command for the resource role list's context menu. It is offered only when every selected
 * object has a positive id and is a resource role or work package type. After confirmation, each
 * selection is removed depth first: a work package type's child types and roles go before it. Each
 * object's relations are cleared before the object itself is deleted, and the list is refreshed
 * once at the end.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
    public class Delete : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public Delete(BaseMenu cm) : base(cm) { caption = "Delete"; Icon = AppIcon.Delete; }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.selecteds == null || menu.selecteds.Count == 0) return false;
            foreach (Obj o in menu.selecteds)
            {
                if (o.id <= 0) return false;
                if (o.A != ObjTypes.ResourceRole && o.A != ObjTypes.WorkPackageType) return false;
            }
            return true;
        }

        public override async Task GoAsync()
        {
            if (Display2.QuestionDialog("Delete?", "Are you sure you wish to delete?") != System.Windows.MessageBoxResult.Yes) return;
            foreach (Obj o in menu.selecteds)
                await DeleteNodeAsync(o);
            menu.vm.RefreshClicked();
        }

        private async Task DeleteNodeAsync(Obj o)
        {
            if (o == null || o.id <= 0) return;

            // Recursively delete children (resource roles under work package types)
            if (o.A == ObjTypes.WorkPackageType)
            {
                // Fetches this work package type's children that are work package types or
                // resource roles; recursing on each removes whole subtrees.
                List<Tier1> children = await Tools.AE.GetTier1ForApiAsync(
                    111, 0, o.id, 0,
                    new[] { (int)ObjTypes.WorkPackageType, (int)ObjTypes.ResourceRole },
                    null, null, null, null);
                if (children != null)
                    foreach (Tier1 t1 in children)
                        if (t1.o1 != null) await DeleteNodeAsync(t1.o1);
            }

            // The view-folder and project relations matched on this object's id are removed before
            // the object is deleted.
            await Tools.AE.DeleteRelMatchesAsync((int)Telbevex.Base.Rel.RelTypes.ResourceRoleViewFolders, 0, 0, 0, o.id);
            await Tools.AE.DeleteRelMatchesAsync((int)Telbevex.Base.Rel.RelTypes.Project_ResourceRole, 0, 0, 0, o.id);
            await Tools.AE.DeleteObjAsync(o.id);
        }
    }
}
