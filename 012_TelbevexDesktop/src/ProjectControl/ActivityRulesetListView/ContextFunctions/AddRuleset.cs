/*
 * Context-menu command that adds an activity type. It initialises an AddNewRuleset dialog with the
 * view model's proj_or_team and selected object, takes the dialog's result as the ActivityRuleset,
 * passes it to AddOrEditRuleset.GoAsync and then refreshes the view.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class AddRuleset : BaseFunction
    {
        Menu menu => (Menu)cm;
        
        public AddRuleset(BaseMenu cm) : base(cm)
        {
            caption = "Add New Activity Type...";
            Icon = AppIcon.ActivityTemplate;
        }

        /// <summary>
        /// Uses the same enabling rule as AddFolder: only Folder, Team or Project selections.
        /// </summary>
        public override async Task<bool> IsValidAsync()
        {
            if (menu.selected is null) return false;
            if (menu.selected.A == ObjTypes.Folder || menu.selected.A == ObjTypes.Team) return true;
            if (menu.selected.A == ObjTypes.Project) return true;
            return false;
        }

        public override async Task GoAsync()
        {
            ActivityRuleset ruleset = null;
            bool? dlgResult = false;

            try
            {
                AddNewRuleset dlg = new();
                Obj output = menu.vm._selected;

                await dlg.InitAddAsync(menu.vm.proj_or_team, output);
                dlgResult = ModalDialog.Show(dlg);
                // A dialog that is not accepted returns here, before the workflow and the refresh
                // run.
                if (dlgResult != true) return;

                ruleset = dlg.result;
            }
            catch (Exception ex)
            {
                // An error while preparing or showing the dialog is reported as a notification
                // instead of propagating.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }

            // EditRuleset calls the same workflow with an existing ruleset and false.
            bool success = await AddOrEditRuleset.GoAsync(ruleset, true);
            dlgResult = success;
            menu.vm.RefreshClicked();
        }
    }
}
