/*
 * Context-menu command that opens the selected activity type in the shared AddOrEditRuleset
 * workflow and refreshes the list only when that workflow reports success.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using System;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class EditRuleset : BaseFunction
    {
        Menu menu => (Menu)cm;

        public EditRuleset(BaseMenu cm) : base(cm)
        {
            caption = "Edit";
            Icon = AppIcon.Edit;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Reads vm._selected rather than the menu's stored selection, and accepts only the
            // ActivityRuleset A value.
            if (menu.vm._selected is not null)
            {
                if (menu.vm._selected.A == ObjTypes.ActivityRuleset) 
                { 
                    return true; 
                }
                return false;
            }
            return false; 
        }

        public override async Task GoAsync()
        {
            // The cast relies on IsValidAsync having admitted only ActivityRuleset selections.
            ActivityRuleset ruleset = (ActivityRuleset)menu.vm._selected;
            if (ruleset is null)
            {
                return;
            }

            bool? dlgResult = await AddOrEditRuleset.GoAsync(ruleset, false);
            // A false result from the workflow leaves the list as it is, without a refresh.
            if (dlgResult != true)
            {
                return;
            }

            menu.vm.RefreshClicked();
        }
    }
}
