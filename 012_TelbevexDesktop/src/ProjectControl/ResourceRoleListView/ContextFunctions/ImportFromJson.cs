/*
 * Import command that reads resource roles from a JSON file into the current project or team under
 * the chosen parent, then refreshes the list.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
    public class ImportFromJson : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public ImportFromJson(BaseMenu cm) : base(cm) { caption = "Import From Json"; Icon = AppIcon.Upload; }

        public override async Task<bool> IsValidAsync()
        {
            Obj? o = menu.vm._selected;
            // Offered only when the selection is a project or a work package type.
            return o != null && (o.A == ObjTypes.Project || o.A == ObjTypes.WorkPackageType);
        }

        public override async Task GoAsync()
        {
            // Falls back to the project or team as parent when nothing is selected.
            Obj parent = menu.vm._selected ?? menu.vm.proj_or_team!;
            if (parent == null || menu.vm.proj_or_team == null) return;

            await ImportResourceRolesFromFile.Go(menu.vm, menu.vm.proj_or_team.id, parent.id);
            menu.vm.RefreshClicked();
        }
    }
}
