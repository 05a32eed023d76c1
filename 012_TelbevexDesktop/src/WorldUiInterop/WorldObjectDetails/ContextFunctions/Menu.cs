/*
 * Context menu for a single wrapped object, offering a map lookup and a new-activity function.
 * ShowOnMap reads the menu's wrapper through its cm reference. It enables itself only for a
 * DAD-enabled project whose coordinates are non-empty and not "0,0,0". It then opens a browser map
 * centred on the first two coordinate parts.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;

using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.WorldUiInterop.WorldObjectDetails.ContextFunctions
{
    public class Menu : BaseMenu
    {
        public DadObjectWrapper sw    { get; private set; }
        
        public Menu(DadObjectWrapper sw) :base()
        {
            this.sw = sw;

            Items.Add(new BaseMenuItem(new ShowOnMap(this),                                                 ci));
            Items.Add(new BaseMenuItem(new RaiseNewActivity(this),  ci));
        }
    }

    public class ShowOnMap : BaseFunction
    {
        /// <summary>
        /// Casts the owning menu back to Menu; building ShowOnMap with any other BaseMenu makes
        /// this throw on first use.
        /// </summary>
        Menu menu { get { return (Menu)cm; } }

        public ShowOnMap(BaseMenu cm) :base(cm)
        {
            caption = "Show On Map";
            tooltip = " (via browser)";

            this.Icon = Base.Objects.AppIcon.Gps;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (!GeneralContext.proj.IsDadEnabled())
                return false;

            if( menu.sw != null && menu.sw.GeoCoords != null && menu.sw.GeoCoords.Length > 0 && menu.sw.GeoCoords != "0,0,0" )
                return true;

            return false;
        }

        public override async Task GoAsync()
        {
            var parts = menu.sw.GeoCoords.Split(',');
            if (parts.Length < 2)
            {
                Display.Notify("Error", "Invalid lat/long format.", WpfInterop.Display2.Category.Error);
                return;
            }
            
            // Only the first two comma parts are used, with spaces stripped: "51.5, -0.12, 0"
            // becomes "51.5,-0.12", which the map URL uses as both the query and the view centre
            // at zoom 19.
            var zippedGeoCoords = $"{parts[0].Replace(" ", "")},{parts[1].Replace(" ", "")}";

            AppWorkflows.FileOperations.OpenFileOnWindows($"https://maps.google.com/?q={zippedGeoCoords}&ll={zippedGeoCoords}&z=19");
        }
    }
}
