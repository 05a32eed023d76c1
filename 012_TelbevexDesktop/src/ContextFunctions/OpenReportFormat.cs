/*
 * Lets the user pick a saved report layout in a modal dialog, then opens a spreadsheet in that
 * layout for whatever the host menu shows. The function is offered whenever the reports tree has
 * any entries, whatever is selected. GoAsync checks the menu's runtime type and calls the matching
 * opener: feed items by their user-driven event ids, inboxes, quick-search results, work history,
 * and pivot-tree scopes. A cancelled dialog or a menu of some other type leads to no action.
 */
using Telbevex.Base.Objects;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.ScopesAndReports.SelectReportFormat;
using Telbevex.Desktop.Dashboard.Feed;
using Telbevex.Desktop.Dashboard.Inboxes;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.ContextFunctions;
using Telbevex.Desktop.GeneralControls.QuickSearch.ContextFunctions;
using Telbevex.Desktop.GeneralControls.WorkHistory.ContextFunctions;
using CustomChromeLibrary;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class OpenReportFormat : BaseFunction
    {
        private BaseMenu menu => (BaseMenu)cm;

        public OpenReportFormat(BaseMenu cm) : base(cm) { caption = "Open in Report Format..."; Icon = AppIcon.OpenReport; }

        public override async Task<bool> IsValidAsync()
        {
            // Only the reports tree is checked; the selection is not.
            return App.CurrentScopeContainer.ReportsTree_VM.Core.TreeRoot_DataNode.Children.Count > 0;
        }

        public override async Task GoAsync()
        {
            var selected_layout = GetSavedLayout();
            // A null layout means the dialog was cancelled, and the spreadsheet is not opened.
            if (selected_layout != null)
            {
                if (menu is Telbevex.Desktop.Dashboard.Feed.Menu)
                {
                    var feeditem = menu as Telbevex.Desktop.Dashboard.Feed.Menu;
                    // Feed items are opened by their user-driven event ids, copied into a list.
                    await AppWorkflows.OpenSpreadsheet.Go_FromUserDrivenEvents(feeditem.Item.UdeIds.ToList(), selected_layout);
                }
                else if (menu is Dashboard.Inboxes.Menu)
                {
                    var item = menu as Dashboard.Inboxes.Menu;
                    await item.Inbox.OpenSpreadsheet(selected_layout);
                }
                else if (menu is GeneralControls.QuickSearch.ContextFunctions.ResultsMenu)
                {
                    var item = menu as GeneralControls.QuickSearch.ContextFunctions.ResultsMenu;
                    await item.quickSearch_vm.OpenAESpreadsheet(selected_layout);
                }
                else if (menu is GeneralControls.WorkHistory.ContextFunctions.Menu)
                {
                    var item = menu as GeneralControls.WorkHistory.ContextFunctions.Menu;
                    await item.Work_vm.OpenSpreadsheet(selected_layout);
                }
                else if (menu is DesktopTreeMVVM.PivotWPF.ContextFunctions.Menu)
                {
                    var item = menu as Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.ContextFunctions.Menu;
                    await item.ptsd.OpenSpreadsheet(selected_layout);
                }
            }
        }

        /// <summary>
        /// Shows the dialog centred on the screen. It returns the layout chosen in the dialog's
        /// view model only when the dialog result is true; a false or null result, such as a closed
        /// window, gives null.
        /// </summary>
        public static Base.Objects.PivotTree.SavedReport GetSavedLayout()
        {
            SelectReportFormatWindow dlg = new SelectReportFormatWindow();
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            bool? result = ModalDialog.Show(dlg, null);
            if (result == true)
            {
                SelectReportFormat_VM vm = dlg.DataContext as SelectReportFormat_VM;
                return vm.SelectedReportFormat;
            }
            else
                return null;
        }
    }
}
