/*
 * Context menu for the hierarchy browser that keeps the browser's view model for its functions to
 * use. It adds three items, each wrapping a function built with this menu and the inherited ci
 * value.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls.BrowseByHierarchy;

namespace Telbevex.Desktop.GeneralControls.BrowseByHierarchy.ContextFunctions
{
    public class Menu:Telbevex.Desktop.ContextFunctions.BaseMenu
    {
        public BrowseByHierarchy_VM browse_vm{get;private set;}
        public Menu(BrowseByHierarchy_VM browse_vm):base()
        {
            this.browse_vm=browse_vm;

            this.Items.Add(new BaseMenuItem(new OpenWorldDetailsWindow(this),ci));
            this.Items.Add(new BaseMenuItem(new ShowActivitiesInSpreadsheet(this),ci));
            this.Items.Add(new BaseMenuItem(new RaiseNewActivity(this),ci));
        }
    }
}
