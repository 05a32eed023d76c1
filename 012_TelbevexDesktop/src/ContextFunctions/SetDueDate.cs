/*
 * Asks for a date in a modal window and applies it to the due dates of all selected activities, in
 * one call for the current project or team. A date left empty is sent as year, month and day 0.
 * Those zeros go to the same call with the same ids. The number of activities changed picks one of
 * three notices. When the host is an activity-details menu, its window is refreshed afterwards.
 */
using Telbevex.Base.Objects;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Desktop.Spreadsheet.Editors.Popups;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ContextFunctions
{
    /// <summary>
    /// Sets the due date of the selected activities. No date clears it. The function only offers
    /// itself where the current scope allows setting due dates (see AppScopeContainer.AllowSetDueDate).
    /// </summary>
    public class SetDueDate : BaseFunction
    {
        private BaseMenu menu => (BaseMenu)cm;

        public SetDueDate(BaseMenu cm) : base(cm) { caption = "Set Due Date"; Icon = AppIcon.FieldDate; }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.Selected_Activities_And_TeamRelations == null || menu.Selected_Activities_And_TeamRelations.Count <= 0)
                return false;

            // Only where the project allows it.
            if (!App.CurrentScopeContainer.AllowSetDueDate)
                return false;

            if (menu.Selected_Activities().Count == 0)
                return false;

            return true;
        }

        public override async Task GoAsync()
        {
            var win = new SelectDateWindow();
            // Any result other than true, such as a cancel, leaves the due dates untouched.
            if (CustomChromeLibrary.ModalDialog.Show(win, null) != true)
                return;

            var ais = menu.Selected_Activities();
            var ids = ais.ids();

            int set;
            // Year, month and day are all sent as 0 when no date was chosen.
            if (win.SelectedDate == null)
                set = await Tools.AE.SetActivityDueDateAsync(ids, App.Proj_or_TeamAE().id, 0, 0, 0);
            else
                set = await Tools.AE.SetActivityDueDateAsync(ids, App.Proj_or_TeamAE().id,
                    win.SelectedDate.Value.Year, win.SelectedDate.Value.Month, win.SelectedDate.Value.Day);

            // The count returned decides the notice: 0 gives "Nothing changed", a count below the
            // number of ids gives a partial notice (3 of 5 gives "3 of 5 due dates were set."),
            // and the full count gives "Success".
            if (set == 0)
                Display.Notify("Nothing changed", "No due dates were set. If this project is planned in P6, dates come from the imported schedule and cannot be edited here.", Display2.Category.Info);
            else if (set < ids.Count)
                Display.Notify("Partly set", $"{set} of {ids.Count} due dates were set.", Display2.Category.Info);
            else
                Display.Notify("Success", set == 1 ? "Due date set." : $"{set} due dates set.", Display2.Category.Success);

            // Only an activity-details host is refreshed; other hosts show the new dates only
            // after their own reload.
            if (menu is Desktop.ActivityDetails.ContextFunctions.Menu)
                ((Desktop.ActivityDetails.ContextFunctions.Menu)menu).adw.Refresh();
        }
    }
}
