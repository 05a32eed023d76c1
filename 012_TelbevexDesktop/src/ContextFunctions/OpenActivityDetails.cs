/*
 * Opens the activity details view for the first selected activity whenever at least one activity
 * is selected.
 */
using Telbevex.Base.Objects;
using System.Threading.Tasks;
using Telbevex.Desktop.ActivityDetails;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class OpenActivityDetails : BaseFunction
    {
        private BaseMenu menu => (BaseMenu)cm;

        public OpenActivityDetails(BaseMenu cm) : base(cm) { caption = "Open Activity Details"; Icon = AppIcon.View; }

        public override async Task<bool> IsValidAsync()
        {
            return menu.Selected_Activities_And_TeamRelations != null && menu.Selected_Activities_And_TeamRelations.Count > 0;
        }

        public override async Task GoAsync()
        {
            if (menu.Selected_Activities_And_TeamRelations == null || menu.Selected_Activities_And_TeamRelations.Count == 0)
                return;

            // Only the first selected activity is opened, even when several are selected.
            AppWorkflows.OpenActivityDetails.Go(menu.Selected_Activity_ids()[0]);
        }
    }
}
