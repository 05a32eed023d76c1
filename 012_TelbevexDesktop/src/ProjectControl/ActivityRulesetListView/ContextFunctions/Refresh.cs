/*
 * Context-menu command, always enabled, that calls RefreshClicked on the view model, the same call
 * the other commands make after they change something.
 */
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class Refresh : BaseFunction
    {
        Menu menu => (Menu)cm;

        public Refresh(BaseMenu cm) : base(cm)
        {
            caption = "Refresh";
            Icon = Telbevex.Base.Objects.AppIcon.Refresh;
        }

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
