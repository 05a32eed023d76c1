/*
 * Builds the spreadsheet's right-click menu: export, status, activity and report functions, a Zoom
 * submenu, refresh and closing. The zoom level is read from and written to static members of
 * EditorGrid, so the submenu keeps no zoom state of its own. It is built showing the current level
 * and brought back in line with it each time it opens. CloseSheet casts cm back to this Menu and
 * asks its spreadsheet to close.
 */
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Telbevex.Desktop.Spreadsheet.SpreadsheetContextFunctions
{
    public class Menu : ContextFunctions.BaseMenu
    {
        public SpreadsheetControl spreadsheet { get; private set; }

        // Zoom levels offered in the Zoom menu. The zoom itself lives in the grid.
        public static readonly int[] ZoomMenuLevels = { 70, 85, 100, 125, 150 };

        /// <summary>
        /// Example: with ZoomPercent at 125, the header reads "Zoom (125%)", the 125% item is
        /// ticked and Reset zoom is enabled. A level outside ZoomMenuLevels, such as 110, ticks no
        /// item.
        /// </summary>
        private static MenuItem ZoomMenu()
        {
            int level = Editors.EditorGrid.ZoomPercent;
            var zoom = new MenuItem
            {
                Header = $"Zoom ({level}%)",
                ToolTip = "Make the spreadsheet bigger or smaller. Ctrl + mouse wheel over the sheet does the same."
            };
            // Automation ids name the menu and each of its items; the level items are found again by them when the submenu opens.
            System.Windows.Automation.AutomationProperties.SetAutomationId(zoom, "Spreadsheet.Zoom");
            System.Windows.Automation.AutomationProperties.SetName(zoom, "Zoom");

            foreach (int zoomLevel in ZoomMenuLevels)
            {
                var item = new MenuItem
                {
                    Header = $"{zoomLevel}%",
                    IsChecked = zoomLevel == level
                };
                System.Windows.Automation.AutomationProperties.SetAutomationId(item, $"Spreadsheet.Zoom.{zoomLevel}");
                System.Windows.Automation.AutomationProperties.SetName(item, $"Zoom {zoomLevel}%");
                // The foreach variable is new on each pass, so each item's handler sets its own
                // level rather than the last one in the list.
                item.Click += (s, e) => Editors.EditorGrid.SetZoomPercent(zoomLevel);
                zoom.Items.Add(item);
            }
            zoom.Items.Add(new Separator());
            // Disabled at 100%, where resetting would change nothing.
            var reset = new MenuItem
            {
                Header = "Reset zoom",
                IsEnabled = level != 100
            };
            System.Windows.Automation.AutomationProperties.SetAutomationId(reset, "Spreadsheet.Zoom.Reset");
            System.Windows.Automation.AutomationProperties.SetName(reset, "Reset zoom");
            reset.Click += (s, e) => Editors.EditorGrid.SetZoomPercent(100);
            zoom.Items.Add(reset);

            // The header and the check marks reflect the level the moment the menu opens, so they
            // stay honest however the zoom changed since it was last used.
            zoom.SubmenuOpened += (s, e) =>
            {
                int current = Editors.EditorGrid.ZoomPercent;
                zoom.Header = $"Zoom ({current}%)";
                foreach (object obj in zoom.Items)
                {
                    // Entries that are not MenuItems, such as the separator, are skipped. Reset is
                    // matched by its id first. Every other id is parsed after the prefix; for
                    // example, "Spreadsheet.Zoom.85" gives 85, which is ticked only when it equals
                    // the current level.
                    if (!(obj is MenuItem item)) continue;
                    string aid = System.Windows.Automation.AutomationProperties.GetAutomationId(item);
                    if (aid == "Spreadsheet.Zoom.Reset") item.IsEnabled = (current != 100);
                    else if (aid.StartsWith("Spreadsheet.Zoom.") && int.TryParse(aid.Substring("Spreadsheet.Zoom.".Length), out int l))
                        item.IsChecked = (l == current);
                }
            };
            return zoom;
        }

        /// <summary>
        /// Items appear in the order they are added here. The same ci is passed to every
        /// BaseMenuItem and to AddChangeStatusItems.
        /// </summary>
        public Menu(SpreadsheetControl spreadsheet)
        {
            this.spreadsheet = spreadsheet;
            Items.Add(new ContextFunctions.BaseMenuItem(new ExportToPdf(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new ExportToIndividualPdfs(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new ExportToExcel(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new ExportSelectedToExcel(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new ExportToDADAPI(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new ExportCoordinates(this), ci)); 
            Items.Add(new Separator());
            AddChangeStatusItems(ci);
            Items.Add(new Separator());
            Items.Add(new ContextFunctions.BaseMenuItem(new ContextFunctions.RaiseNewActivity(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new ImportRowsFromExcel(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new OpenReportFormat(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new CreateNewReportFormat(this), ci));
            Items.Add(new Separator());
            Items.Add(ZoomMenu());
            Items.Add(new ContextFunctions.BaseMenuItem(new Refresh(this), ci));
            Items.Add(new Separator());
            Items.Add(new ContextFunctions.BaseMenuItem(new CloseSheet(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new CloseAllSheets(this), ci)); 
        }
    }

    /// <summary>
    /// Always offered. Closing is awaited on the spreadsheet this menu was built for.
    /// </summary>
    public class CloseSheet : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public CloseSheet(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Close";
            Icon = Telbevex.Base.Objects.AppIcon.Dashboard;
        }

        public override async Task<bool> IsValidAsync()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            await menu.spreadsheet.CloseThisSheet();
        }
    }


}
