/*
 * Code-behind for a dashboard feed list and the right-click menu over its rows. Selecting a row
 * marks it read through the DashboardFeed_VM in DataContext. A link click marks the row read and
 * then opens its activity details. A right-click selects the row and shows a Menu whose entries
 * depend on whether the row is bulk and whether it has a positive ActivityId. Each menu function
 * reaches its row by casting its menu back to Menu and reading Item. The control also reports the
 * list host's height to the view model whenever either one changes.
 */
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.MainInterface;
using Telbevex.WpfInterop;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.Dashboard.Feed
    {
    /// <summary>
    /// Interaction logic for DashboardFeedControl.xaml
    /// </summary>
    public partial class DashboardFeedControl : UserControl
        {
        public DashboardFeedControl()
            {
            InitializeComponent();

            // Report the list host's actual height to the view model.
            listHost.SizeChanged += (s, e) => TellHeight();
            // A newly assigned view model would otherwise get no height until the next resize.
            DataContextChanged += (s, e) => TellHeight();
            }

        private void lstFeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            // Both checks must pass. When the selection is cleared, SelectedItem is null, so
            // nothing is marked.
            if (DataContext is DashboardFeed_VM host && lstFeed.SelectedItem is Telbevex.UI.Core.Dashboard.Feed.DashboardFeedItem item)
                host.MarkReadAsync(item);
            }

        /// <summary>
        /// Static so that the OpenDetails menu function can share it. A null ActivityId, or an id
        /// of 0 or below, returns silently. Any exception from the details workflow is shown as an
        /// error notification and does not propagate.
        /// </summary>
        internal static void OpenActivity(Telbevex.UI.Core.Dashboard.Feed.DashboardFeedItem item)
            {
            if (item.ActivityId is not int id || id <= 0) return;
            try { AppWorkflows.OpenActivityDetails.Go(id); }
            catch (System.Exception ex) { Display.Notify("Could not open the activity.", ex.Message, Display2.Category.Error); }
            }

        private void OpenLink_Click(object sender, RoutedEventArgs e)
            {
            // The clicked element inherits the row's feed item as its DataContext. Any other
            // sender is ignored.
            if ((sender as FrameworkElement)?.DataContext is not Telbevex.UI.Core.Dashboard.Feed.DashboardFeedItem item) return;
            if (DataContext is DashboardFeed_VM host)
                host.MarkReadAsync(item);
            // The row is marked read before the open is attempted, so it stays read even if
            // opening fails.
            OpenActivity(item);
            }

        private void lstFeed_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
            {
            // ContainerFromElement walks up from the clicked element to its ListBoxItem. A click
            // on empty list space yields null and is ignored.
            if (ItemsControl.ContainerFromElement(lstFeed, e.OriginalSource as DependencyObject) is not ListBoxItem container) return;
            if (container.DataContext is not Telbevex.UI.Core.Dashboard.Feed.DashboardFeedItem item) return;
            // If the row was not already selected, this changes SelectedItem, which raises
            // SelectionChanged, so the right-clicked row is also marked read.
            container.IsSelected = true;
            // Same conditions that Menu uses to add entries, so the menu is never shown empty.
            if (item.IsBulk || (item.ActivityId is int id && id > 0))
                {
                var cm = new Menu(item);
                cm.PlacementTarget = container;
                cm.IsOpen = true;
                }
            // Marked handled even when no menu opens.
            e.Handled = true;
            }

        /// <summary>
        /// Does nothing until the DataContext is a DashboardFeed_VM.
        /// </summary>
        private void TellHeight()
            {
            if (DataContext is DashboardFeed_VM host)
                host.SetListHeight(listHost.ActualHeight);
            }
        }

    //*********************************************************************************************
    //*********************************************************************************************

    public class Menu : BaseMenu
        {
        public Telbevex.UI.Core.Dashboard.Feed.DashboardFeedItem Item { get; private set; }

        /// <summary>
        /// A bulk row gets three entries, and a row with a positive ActivityId gets the details
        /// entry. A row that is both gets all four, with the bulk entries first.
        /// </summary>
        public Menu(Telbevex.UI.Core.Dashboard.Feed.DashboardFeedItem item)
            {
            Item = item;

            if (item.IsBulk)
                {
                Items.Add(new BaseMenuItem(new OpenInSpreadsheet(this), ci));
                Items.Add(new BaseMenuItem(new OpenIn(this), ci));
                Items.Add(new BaseMenuItem(new OpenReportFormat(this), ci));
                }

            if (item.ActivityId is int id && id > 0)
                Items.Add(new BaseMenuItem(new OpenDetails(this), ci));
            }
        }

    //*********************************************************************************************
    //*********************************************************************************************

    public class OpenInSpreadsheet : BaseFunction
        {
        /// <summary>
        /// The cast throws if this function was built for a menu that is not a Menu.
        /// </summary>
        private Menu menu => (Menu)cm;

        public OpenInSpreadsheet(BaseMenu cm) : base(cm)
            {
            caption = "Open in Spreadsheet";
            Icon = Telbevex.Base.Objects.AppIcon.Grid;
	        // The tooltip is computed once, from ActivityCount at construction time.
	        tooltip = Telbevex.Base.ViewModels.Dashboard.RecentActivityRules.OpenInSpreadsheetTip(menu.Item.ActivityCount);
            }

        public override async Task<bool> IsValidAsync()
            { return true; }

        public override async Task GoAsync()
            {
            try
                {
                // Failures are reported as a notification, not rethrown.
                await AppWorkflows.OpenSpreadsheet.Go_FromUserDrivenEvents(menu.Item.UdeIds.ToList());
                }
            catch (System.Exception ex)
                { Display.Notify("Could not open those activities", ex.Message, Display2.Category.Error); }
            }
        }

    //*********************************************************************************************
    //*********************************************************************************************

    public class OpenIn : BaseFunction
        {
        private Menu menu => (Menu)cm;

        public OpenIn(BaseMenu cm) : base(cm)
            {
            caption = "Open in...";
            Icon = Telbevex.Base.Objects.AppIcon.Copy;
            tooltip = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetSheetRules.MaxPickedCaption;
            }

        public override async Task<bool> IsValidAsync()
            { return true; }

        public override async Task GoAsync()
            {
            try
                {
                // When the count is refused as too many, the method returns before the scope is
                // built or the context is switched.
                if (Spreadsheet.RowContextFunctions.OpenSelectedInNewSpreadsheet.RefusedAsTooMany(menu.Item.ActivityCount)) return;

                // Switch to Reports, then hand it a saved scope to open.
                var new_scope = new SavedScope() { D = menu.Item.Headline };
                // Fills the new scope with the row's user-driven event ids; its description is the
                // row headline.
                SavedScopeChanges.Populate_UserDrivenEvents(new_scope, menu.Item.UdeIds.ToList());

                // The switch to Reports comes first, so the Reports view model receives the scope
                // after its context is active.
                App.CurrentScopeContainer.gcw.SwitchContext_Reports();
                await ((MainWindow_VM)App.Current.MainWindow.DataContext).ScopesAndReports_VM.SwitchedHereFromTree(new_scope);
                }
            catch (System.Exception ex)
                { Display.Notify("Could not open those activities", ex.Message, Display2.Category.Error); }
            }
        }

    //*********************************************************************************************
    //*********************************************************************************************

    public class OpenDetails : BaseFunction
        {
        private Menu menu => (Menu)cm;

        public OpenDetails(BaseMenu cm) : base(cm)
            {
            caption = "Open Activity Details";
            Icon = Telbevex.Base.Objects.AppIcon.View;
            }

        public override async Task<bool> IsValidAsync()
            { return true; }

        /// <summary>
        /// Reuses the shared guard, so a row without a positive ActivityId does nothing.
        /// </summary>
        public override async Task GoAsync()
            { DashboardFeedControl.OpenActivity(menu.Item); }
        }
    }
