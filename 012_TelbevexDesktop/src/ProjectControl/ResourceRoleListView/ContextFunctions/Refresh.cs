/*
 * Refresh command for the resource role list's context menu; it is always offered and reloads the
 * list through the view model's RefreshClicked.
 */
using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
    public class Refresh : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public Refresh(BaseMenu cm) : base(cm) { caption = "Refresh"; Icon = Telbevex.Base.Objects.AppIcon.Refresh; }

        public override async Task<bool> IsValidAsync()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            menu.vm.RefreshClicked();
        }
    }
}
