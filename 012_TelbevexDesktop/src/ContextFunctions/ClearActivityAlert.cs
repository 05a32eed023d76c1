/*
 * Clears activity alerts on the selected activities, acting only on those whose E the alert rules
 * mark as needing an alert. The function applies only when the current role may clear alerts and
 * at least one selected activity is alerted. GoAsync passes that alerted subset, with an empty
 * user message, to the shared ClearForActivities. The static ClearForActivities lets other callers
 * clear alerts with their own progress host.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.Desktop.Spreadsheet.RowContextFunctions;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class ClearActivityAlert : BaseFunction
    {
        /// <summary>
        /// The function must be attached to a menu of type Menu, because GoAsync reads that menu's
        /// row_vm; any other menu type makes this cast throw.
        /// </summary>
        private Menu menu => (Menu)cm;

        public ClearActivityAlert(BaseMenu cm) : base(cm)
        {
            caption = "Clear Activity Alert";
            Icon = AppIcon.Refresh;
        }

        /// <summary>
        /// Filters the prepared selection each time it is called, so IsValidAsync and GoAsync each
        /// recompute it.
        /// </summary>
        private List<ActivityInstance> GetAlertedActivities()
        {
            List<ActivityInstance> ais = menu.Selected_Activities();
            List<ActivityInstance> alerted = new List<ActivityInstance>();

            foreach (ActivityInstance ai in ais)
            {
                if (ActivityAlertRules.NeedsAlert(ai.E))
                    alerted.Add(ai);
            }

            return alerted;
        }

        public override async Task<bool> IsValidAsync()
        {
            // The role check comes first, so roles that may not clear alerts never look at the
            // selection.
            if (!ActivityAlertRules.CanClearAlert(App.CurrentRole))
                return false;

            if (menu.Selected_Activities_And_TeamRelations == null || menu.Selected_Activities_And_TeamRelations.Count <= 0)
                return false;

            if (GetAlertedActivities().Count == 0)
                return false;

            return true;
        }

        public override async Task GoAsync()
        {
            var alerted = GetAlertedActivities();
            // The returned bool is not inspected, so the finished notice is shown whatever the
            // clearing reports.
            await ClearForActivities(menu.row_vm.ss_vm.spreadsheet.vm, alerted, "");
            Display.Notify("Finished", $"{caption} function has completed.", Telbevex.WpfInterop.Display2.Category.Info);
        }

        /// <summary>
        /// Clears any activity alert for the given AIs, passing <paramref name="userMessage"/> along;
        /// false when the clearing failed and its error was shown.
        /// </summary>
        public static Task<bool> ClearForActivities(Telbevex.L4.Toolbox.Core.IProgressHost vm,
            List<ActivityInstance> ais, string userMessage)
        {
            // Wires the desktop's AE tools, general tools, session and notification services into
            // the shared alert action.
            return Telbevex.UI.Core.ActivityDetails.AlertActions.ClearForActivitiesAsync(
                vm, ais, userMessage,
                Tools.AE, GeneralContext.Tools, Telbevex.Desktop.Interop.CoreServices.Session, Telbevex.Desktop.Interop.CoreServices.Notifications);
        }
    }
}
