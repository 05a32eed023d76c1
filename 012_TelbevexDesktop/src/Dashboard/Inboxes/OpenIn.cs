/*
 * Context-menu function that opens every activity of an inbox card as a report scope. It is
 * offered only when the card has items. When run, it checks the count against the spreadsheet
 * limit and fetches the card's activity ids. It then builds a SavedScope titled with the card
 * header, switches to the reports context and hands the scope to the scopes-and-reports view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.MainInterface;
using Telbevex.Base.Business;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.Base.ViewModels.Pivot;
using Activities = System.Collections.Generic.Dictionary<int, Telbevex.Base.Objects.ActivityInstance>;
using Activity = Telbevex.Base.Objects.ActivityInstance;
using Telbevex.Desktop.Spreadsheet.RowContextFunctions;
using Telbevex.Base.DataResults.SpreadsheetQuery;

namespace Telbevex.Desktop.Dashboard.Inboxes;

// ******************************************************************************** OpenIn
public class OpenIn : BaseFunction
{
    // ******************************************************************** context_menu
    private Menu menu => ((Menu)cm);

    // ******************************************************************** constructor
    public OpenIn(BaseMenu cm)
        : base(cm)
    {
        caption = "Open in...";
        Icon = AppIcon.ExportExcel;
        tooltip = SpreadsheetSheetRules.MaxPickedCaption;
    }

	// ******************************************************************** IsValidAsync
	public async override Task<bool> IsValidAsync()
    {
        return menu.Inbox.ItemCount > 0;
    }

	// ******************************************************************** GoAsync
	public async override Task GoAsync()
	{
		try
		{
			if (OpenSelectedInNewSpreadsheet.RefusedAsTooMany(menu.Inbox.ItemCount)) return;                       // card exceeds SpreadShowMax.
            List<int> activityIds = await menu.Inbox.GetAllActivityIdsAsync();                                      // ids straight from server
            // An empty id list stops here with an error notice, so an empty scope is never opened.
            if (activityIds.Count == 0)
            {   Display.Notify("Nothing to open", "This card's activities could not be read. Refresh the dashboard and try again.", Display2.Category.Error);
                return;
            }
            SavedScope savedScope = new SavedScope { D = menu.Inbox.Header };
			SavedScopeChanges.Populate_ActivityIds(savedScope, activityIds);
            // The reports context is switched before the scope is passed on. The main window and
            // its DataContext are cast directly, so any other types throw and land in the catch.
            App.CurrentScopeContainer.gcw.SwitchContext_Reports();
            await ((MainWindow_VM)((MainDesktopWindow)System.Windows.Application.Current.MainWindow).DataContext).ScopesAndReports_VM.SwitchedHereFromTree(savedScope);                       // same jump as Go to report
        }
		catch (System.Exception e)
		{   Display.Notify("Could not open the card", e.Message, Display2.Category.Error);
		}
	}
}
