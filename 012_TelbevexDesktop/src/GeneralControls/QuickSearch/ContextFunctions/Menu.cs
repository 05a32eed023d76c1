/*
 * Builds the quick-search context menu: it keeps the view model, then adds items built from
 * OpenActivityDetails, OpenWorldDetailsWindow and RaiseNewActivity, each given this menu, followed
 * by the change-status items.
 */
using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.GeneralControls.QuickSearch.ContextFunctions;

public class Menu : BaseMenu
{
    public QuickSearch_VM quickSearch_vm { get; private set; }

    public Menu(QuickSearch_VM quickSearch_vm)
    {
        this.quickSearch_vm = quickSearch_vm;
        Items.Add(new BaseMenuItem(new OpenActivityDetails(this), ci));
        Items.Add(new BaseMenuItem(new OpenWorldDetailsWindow(this), ci));
        Items.Add(new BaseMenuItem(new RaiseNewActivity(this), ci));
        AddChangeStatusItems(ci);
    }
}
