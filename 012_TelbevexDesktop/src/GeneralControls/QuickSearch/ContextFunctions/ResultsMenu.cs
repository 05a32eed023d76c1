/*
 * Builds the results context menu: it keeps the quick-search view model, then adds one item built
 * from OpenReportFormat, given this menu.
 */
using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.GeneralControls.QuickSearch.ContextFunctions;

public class ResultsMenu : BaseMenu
{
    public QuickSearch_VM quickSearch_vm { get; private set; }

    public ResultsMenu(QuickSearch_VM quickSearch_vm)
    {
        this.quickSearch_vm = quickSearch_vm;
        Items.Add(new BaseMenuItem(new OpenReportFormat(this), ci));
    }
}
