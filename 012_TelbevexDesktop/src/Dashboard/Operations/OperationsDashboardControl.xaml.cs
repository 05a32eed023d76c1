using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.Operations
{
    public partial class OperationsDashboardControl : UserControl
    {
        public OperationsDashboardControl()
        {
            InitializeComponent();
        }

        // One handler shared by all four KPI "Open in Spreadsheet" links, since each button only
        // differs by its Tag string ("Total"/"Overdue"/"AtRisk"/"Flagged") - cheaper than four
        // near-identical click handlers.
        private async void OnOpenSpreadsheet_Click(object sender, RoutedEventArgs e)
        {
            // Any failure to resolve the view model, button or tag is silently ignored instead of
            // notifying.
            if (!((DataContext as OperationsDashboard_VM) is OperationsDashboard_VM vm)) return;
            if (!(sender is Button btn)) return;
            var contextKey = (btn.Tag as string);
            if (string.IsNullOrEmpty(contextKey)) return;

            try
            {
                // async void handler: the catch is the only thing stopping an exception from
                // reaching the dispatcher and ending the app.
                await vm.OpenSpreadsheetForContextAsync(contextKey);
            }
            catch (System.Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
        }

        // Per-bucket link inside the Aging by State grid rows. Tag is the bucket index (boxed as
        // int on this side, but accept strings too for safety).
        private async void OnOpenSpreadsheetAging_Click(object sender, RoutedEventArgs e)
        {
            if (!((DataContext as OperationsDashboard_VM) is OperationsDashboard_VM vm)) return;
            if (!(sender is Button btn)) return;

            // Bucket 0 and any unrecognised tag map to no context, so those rows never open a
            // spreadsheet.
            int idx;
            var tag = btn.Tag;
            if (tag is int i) idx = i;
            else if (tag is string s && int.TryParse(s, out var parsed)) idx = parsed;
            else idx = 0;

            // Keys must match the case labels in OpenSpreadsheetForContextAsync; any other string
            // is dropped there without a message.
            string contextKey = idx switch
            {
                1 => "Aging_1_7",
                2 => "Aging_8_30",
                3 => "Aging_31_90",
                4 => "Aging_90Plus",
                _ => null,
            };
            if (contextKey == null) return;

            try
            {
                await vm.OpenSpreadsheetForContextAsync(contextKey);
            }
            catch (System.Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
        }
    }
}
