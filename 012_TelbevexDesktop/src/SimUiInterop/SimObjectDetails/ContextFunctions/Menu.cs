/*
 * Context menu for one wrapped sim object, with a show-on-map entry and a raise-new-activity
 * entry. ShowOnMap is valid only when the project has DAD SIM enabled and the wrapper carries
 * coordinates other than empty or "0,0,0". Running it opens a map URL built from the first two
 * comma-separated values of those coordinates.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.TrafficRouter.DesktopDAD;
using System;
using System.Threading.Tasks;

namespace Telbevex.Desktop.SimUiInterop.SimObjectDetails.ContextFunctions
{
    public class Menu : BaseMenu
    {
        public SimObjectWrapper? sw { get; private set; }

        public Menu(SimObjectWrapper? sw)
        {
            this.sw = sw;

            this.Items.Add(new BaseMenuItem(new ShowOnMap(this), ci));
            this.Items.Add(new BaseMenuItem(new Telbevex.Desktop.ContextFunctions.RaiseNewActivity(this), ci));
        }
    }

    public class ShowOnMap : BaseFunction
    {
        /// <summary>
        /// The cast assumes this function was constructed with a Menu; any other BaseMenu would
        /// throw here.
        /// </summary>
        Menu menu { get { return (Menu)cm; } }

        public ShowOnMap(BaseMenu cm) : base(cm)
        {
            caption = "Show On Map";
            tooltip = $" (via browser)";
            icon_string = "ic_pin_blue.png";
        }

        public override async Task<bool> IsValidAsync()
        {
            if (GeneralContext.proj.IsDADSIMEnabled() == false)
                return false;
            // The comparison is an exact string match, so "0,0,0" counts as no location but "0, 0,
            // 0" passes as valid.
            if (menu.sw != null &&
                menu.sw.GeoCoords != null &&
                menu.sw.GeoCoords.Length > 0 &&
                menu.sw.GeoCoords != "0,0,0")
                return true;
            else
                return false;
        }

        public override async Task GoAsync()
        {
            // GoAsync dereferences sw and GeoCoords without checks, so it depends on IsValidAsync
            // having returned true first.
            var latLong = menu.sw.GeoCoords.Split(',');

            if (latLong.Length < 2)
                Display.Notify("Error", "Invalid lat/long format.");
            else
            {
                // Only the first two parts are kept and their spaces are removed, so "51.5, -0.12,
                // 30" becomes "51.5,-0.12" and the third value is dropped.
                string geo = latLong[0].Replace(" ", "") + "," + latLong[1].Replace(" ", "");

                // The same coordinate is passed as both q and ll, with z fixed at 19, and the URL
                // is handed to FileOperations.OpenFileOnWindows.
                FileOperations.OpenFileOnWindows($"https://maps.google.com/?q={geo}&ll={geo}&z={19}");
            }
        }
    }
}
