/*
 * Builds the context menu of an activity details window and the actions in it. The Menu
 * constructor keeps the window, then adds each action wrapped in a BaseMenuItem in display order,
 * with a separator between two groups, and appends the status-change items. Each action reaches
 * the window through its menu property, which casts the base cm to Menu. IsValidAsync reports
 * whether an action applies, using the project flag, the role, the activity's world match or the
 * menu's selection. GoAsync does the work, mostly through the window, its afl data or the AE
 * tools.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.ViewModels.Data;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.UI.Core.ActivityDetails.Data;
using Telbevex.UI.Core;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System.Windows.Controls;
using System.Windows;

namespace Telbevex.Desktop.ActivityDetails.ContextFunctions
{
    public class Menu : BaseMenu
    {
        public Menu(ActivityDetailsWindow2 adw)
        {
            // Stored before the items are built, because the actions receive this menu and read
            // adw from it when they run.
            this.adw = adw;

            this.Items.Add(new BaseMenuItem(new SetDueDate(this), ci));
            this.Items.Add(new BaseMenuItem(new Export(this), ci));
            this.Items.Add(new BaseMenuItem(new CopyActivityLinkToClipboard(this), ci));
            this.Items.Add(new BaseMenuItem(new ShowLastEditHistory(this), ci));


            this.Items.Add(new Separator());
            this.Items.Add(new BaseMenuItem(new ShowOnMap(this), ci));
            this.Items.Add(new BaseMenuItem(new OpenWorldDetailsWindow(this), ci));
            this.Items.Add(new BaseMenuItem(new UnlinkFromWorldObject(this), ci));
            this.Items.Add(new BaseMenuItem(new Refresh(this), ci));

            AddChangeStatusItems(ci);

        }

        public ActivityDetailsWindow2 adw { get; private set; }
        public PaginatedDataSections_VM data_vm
        {
            get
            {
                // Looked up afresh on every access from the window's actDetails DataContext, which
                // must be a DataRowsAndActivityStatus_VM or the cast throws.
                return ((DataRowsAndActivityStatus_VM)this.adw.actDetails.DataContext).sections_vm;
            }
}
    }

    public class ShowLastEditHistory : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public ShowLastEditHistory(BaseMenu cm) : base(cm)
        {
            this.caption = "Toggle Last Edit History";
            this.Icon = AppIcon.Edit;
        }
        public async override Task<bool> IsValidAsync()
        {
            return true;
        }

        public async override Task GoAsync()
        {
            // Passes the negation of the current ShowLastEditInfo flag, so each click switches the
            // last-edit info on or off.
            await this.menu.data_vm.ChangeLastEditInfoVisibility(!this.menu.data_vm.ShowLastEditInfo);
        }
    }

    public class ShowOnMap : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public ShowOnMap(BaseMenu cm) : base(cm)
        {
            this.caption = "Show On Map";
            this.tooltip = " (via browser)";
            this.Icon = AppIcon.Gps;
        }

        public async override Task<bool> IsValidAsync()
        {
            // No map entry when IsDadEnabled is false for the current project.
            if (!GeneralContext.proj.IsDadEnabled())
            {
                return false;
            }

          
            // The && chain stops at the first failing test, so GeoCoords is only read once its
            // wrapper is known to be non-null; an empty string or the literal "0,0,0" also returns
            // false.
            if (this.menu.adw.afl.WorldMatch != null
                && this.menu.adw.afl.DadWrapper != null
                && this.menu.adw.afl.DadWrapper.GeoCoords != null
                && this.menu.adw.afl.DadWrapper.GeoCoords.Length > 0
                && this.menu.adw.afl.DadWrapper.GeoCoords != "0,0,0")
            {
                return true;
            }

            return false;
        }

        public async override Task GoAsync()
        {
            // GoAsync does not repeat the null checks and relies on IsValidAsync having passed.
            string[] coords = this.menu.adw.afl.DadWrapper.GeoCoords.Split(',');

            // At least two comma-separated parts are needed; any third part is ignored, e.g.
            // "51.5, -0.1, 12" uses only "51.5" and "-0.1".
            if (coords.Length < 2)
            {
                Display.Notify("Error", "Invalid lat/long format.", Display2.Category.Error);
                return;
            }
                 
            // Spaces are stripped so the query reads "51.5,-0.1" rather than "51.5, -0.1".
            string lat = coords[0].Replace(" ", "");
            string lng = coords[1].Replace(" ", "");
            string latlng = lat + "," + lng;

            // Open Google Maps with the coordinates
            string mapUrl = $"https://maps.google.com/?q={latlng}&ll={latlng}&z=19";

            Telbevex.Desktop.AppWorkflows.FileOperations.OpenFileOnWindows(mapUrl);
        }
    }

    public class UnlinkFromWorldObject : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public UnlinkFromWorldObject(BaseMenu cm) : base(cm)
        {
            // The caption is built once at construction from the current world object noun.
            this.caption = "Unlink From " + GeneralContext.WorldObjectNoun;


            this.Icon = AppIcon.Unlinked;
            this.IconColour = System.Windows.Media.Color.FromRgb(255, 0, 0);
        }

        public async override Task<bool> IsValidAsync()
        {
            // Only the PC, PCA and PE roles reach the checks below; every other role falls through
            // to false.
            switch (App.CurrentRole)
            {
                case TelbevexConstants.TelbevexRoles.PC:
                case TelbevexConstants.TelbevexRoles.PCA:
                case TelbevexConstants.TelbevexRoles.PE:

                    if (!GeneralContext.proj.IsDadEnabled())
                    {
                        return false;
                    }

                    // These roles also need Activity.B to be AdHoc and a current world match.
                    if( this.menu.adw.Activity.B == ActivityRuleset.Category.AdHoc && this.menu.adw.afl.WorldMatch != null)
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        public async override Task GoAsync()
        {
            // After confirmation the steps run in order: delete the relation, rename the activity,
            // create an event and link it. An exception stops at the failing step, leaves the
            // earlier steps done and is shown as an error notification.
            if (Display2.QuestionDialog("Are you sure?", "Are you sure you wish to remove the link from this activity to its " + GeneralContext.WorldObjectNounLower + "?") == MessageBoxResult.Yes)
            {
                try
                {
                    ActivityInstance ai = this.menu.adw.Activity;
                    ActivityRuleset ruleset = this.menu.adw.afl.ActivityRuleset;
                    // The cast expects WorldMatch to be this relation type; otherwise it throws,
                    // and the catch reports the error.
                    Telbevex.Base.Rel.Rel_ActivityInstance_WorldObj rel = (Telbevex.Base.Rel.Rel_ActivityInstance_WorldObj)this.menu.adw.afl.WorldMatch;

                    // delete any link between this activity and a world object
                    await Tools.AE.DeleteRelAsync(GeneralContext.userAE.id, rel.id);

                    // update the activity name
                    string ahd = ai.SystemAtts[6].DataRec.vString();
                    // Example: Verb "Inspect" and the attribute string "Pump 4" give "Inspect:
                    // Pump 4".
                    string new_name = ruleset.Verb + ": " + ahd;
                    await Tools.AE.UpdateObjDAsync(ai.id, "", new_name);
                    // Keeps the in-memory activity in step with the name just stored.
                    ai.D = new_name;

                    // add user driven event
                    UserDrivenEvent ude = await Tools.AE.CreateUserDrivenEventInstanceAsync(6, 0, (int)ai.C, (int)ai.C, $"Activity unlinked from {GeneralContext.WorldObjectNounLower} and renamed to '{new_name}'.", "");

                    // link the activity and ude
                    Telbevex.Base.Rel.Rel_ActivityInstance_UserDrivenEvent rel2 = new Telbevex.Base.Rel.Rel_ActivityInstance_UserDrivenEvent() { idP = ai.id, idC = ude.id };
                    await Tools.AE.CreateRelAsync(rel2);

                }
                catch (Exception ex)
                {
                    Telbevex.WpfInterop.Globals.Display.Notify_Error($"Error during '{this.caption}'. " + ex.Message, ex);
                }
            }

            // This refresh runs whether or not the user confirmed, and after a caught failure too.
            this.menu.adw.Refresh();
        }
}

    public class Refresh : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public Refresh(BaseMenu cm) : base(cm)
        {
            this.caption = "Refresh";
            this.Icon = AppIcon.Refresh;
        }
        public async override Task<bool> IsValidAsync()
        {
            return true;
        }

        public async override Task GoAsync()
        {
            await this.menu.adw.RefreshAfterAskingAsync();
        }
    }

    public class Export : BaseFunction
    {
        private Menu menu => (Menu)cm;
        public Export(BaseMenu cm) : base(cm)
        {
            this.caption = "Generate PDF Report";
            this.Icon = AppIcon.ExportPdf;
        }
        public async override Task<bool> IsValidAsync()
        {
            // Export applies only when the menu has a selection; a null or empty collection gives
            // false.
            if (this.menu.Selected_Activities_And_TeamRelations == null || this.menu.Selected_Activities_And_TeamRelations.Count == 0)
            {
                return false;
            }
            return true;
        }

        public async override Task GoAsync()
        {
            Telbevex.Desktop.AppWorkflows.ExportGateway.ExportActivities(this.menu.Selected_Activities(), true);
        }
    }

}
