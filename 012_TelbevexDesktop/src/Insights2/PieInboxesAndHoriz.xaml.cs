/*
 * Code-behind for a dashboard card that pairs a pie chart with a feed panel, which moves below the
 * chart on narrow widths. On each SizeChanged, StatusTabLayoutRules.StackBelow decides whether to
 * stack, and ApplySplit rearranges the grid only when that answer differs from _stacked. Two
 * buttons either export the AllDashboards_VM to Excel or copy the pie card to the clipboard as a
 * PNG.
 */
using Telbevex.Desktop.Dashboard;
using static Telbevex.Desktop.Dashboard.Helpers;
using Telbevex.Desktop.Dashboard.StatusOverview;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.WpfInterop;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Insights2
{
    public partial class PieInboxesAndHoriz : System.Windows.Controls.UserControl
    {
        private bool _stacked;

        public PieInboxesAndHoriz()
        {
            InitializeComponent();

            btnCopy1.Click += BtnCopyToClipboard_Click;
            btnExcel1.Click += BtnExcel_Click;
            splitGrid.SizeChanged += (_, e) =>
                ApplySplit(Telbevex.Base.ViewModels.Dashboard.StatusTabLayoutRules.StackBelow(e.NewSize.Width));
        }

        private void ApplySplit(bool stacked)
        {
            // _stacked starts false, so a first call with false changes nothing and the layout
            // from the XAML stays as it is.
            if (stacked == _stacked)
                return;

            _stacked = stacked;

            colGap.Width = new GridLength(stacked ? 0 : 10);
            colFeed.Width = stacked ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            rowStackGap.Height = new GridLength(stacked ? 10 : 0);

            Grid.SetRow(feedHost, stacked ? 2 : 0);
            Grid.SetColumn(feedHost, stacked ? 0 : 2);
            Grid.SetColumnSpan(feedHost, stacked ? 3 : 1);
            feedHost.MinHeight = stacked ? 0 : 300;

            // In the side-by-side layout, NaN lets the feed size itself automatically; when
            // stacked it gets a fixed height of 520.
            feedHost.Height = stacked ? 520 : double.NaN;
        }

        private async void BtnExcel_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not Dashboard.AllDashboards_VM vm)
                return;

            // The previous header is kept so the finally block can restore it whether the export
            // succeeds or throws.
            string old = vm.ProgressHeader;
            vm.ProgressHeader = "Exporting to Excel...";
            vm.Update_Busy_Status(true, "Processing...");

            try
            {
                await DashboardExporter.ExportToExcel(vm);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Excel Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                vm.Update_Busy_Status(false, "");
                vm.ProgressHeader = old;
            }
        }

        private void BtnCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            var rnd = new Random();
            // A seven-digit random name, for example pie_4821937.png, makes repeated copies write
            // separate files in the temp folder.
            string imgName = $"{rnd.Next(1000000, 9999999)}";
            string fileName = App.MyDocumentsTemp() + "\\pie_" + imgName + ".png";

            SaveVisualToPngAndClipboard(pieCard, fileName);

            Display.Notify("Copy Success", "Chart copied to clipboard successfully.", Display2.Category.Success);
        }
    }
}
