/*
 * Code-behind for a breakdown view with an Excel export button and two buttons that copy a chart
 * to the clipboard. Every handler needs an AllDashboards_VM as DataContext and does nothing when
 * it is null. The copy buttons save the pie or bar visual as a PNG in the documents temp folder
 * and put it on the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.Dashboard.Insights;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Dashboard;

namespace Telbevex.Desktop.Insights2.Breakdown
{
    /// <summary>
    /// Interaction logic for BreakdownControl.xaml
    /// </summary>
    public partial class BreakdownControl : UserControl
    {
        public BreakdownControl()
        {
            InitializeComponent();
            btnExcel1.Click += BtnExcel_Click;
            btnCopy0.Click += BtnCopy0ToClipboard_Click;
            btnCopy1.Click += BtnCopy1ToClipboard_Click;
        }
        private async void BtnExcel_Click(object sender, RoutedEventArgs e)
        {
            // A DataContext of another type throws InvalidCastException here instead of returning.
            AllDashboards_VM vm = (AllDashboards_VM)DataContext;
            if (vm == null) 
                return;

            // The previous header is restored afterwards and the busy state cleared, even if the
            // export throws.
            string oldHeader = vm.ProgressHeader;
            vm.ProgressHeader = "Exporting to Excel...";
            vm.Update_Busy_Status(true, "Processing...");
            try
            {
                await DashboardExporter.ExportToExcel(vm);
            }
            catch (Exception ex)
            {
                Display.Notify("Export Failed", ex.Message, Display2.Category.Error);
            }
            finally
            {
                vm.Update_Busy_Status(false, "");
                vm.ProgressHeader = oldHeader;
            }
        }
        
        private void BtnCopy0ToClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (((AllDashboards_VM)DataContext) == null)
                return;

            // The suffix runs from 1000000 to 9999998, because Next's upper bound is exclusive, so
            // repeated copies nearly always get different file names.
            Random r = new Random();
            string randomNumbers = $"{r.Next(1000000, 9999999)}";
            var imagePath = App.MyDocumentsTemp() + "\\barpie_" + randomNumbers + ".png";
            Telbevex.Desktop.Dashboard.Helpers.SaveVisualToPngAndClipboard(pie, imagePath);
            Display.Notify("Copy Success", "Chart copied to clipboard successfully.", Display2.Category.Info);
        }

        /// <summary>
        /// The same steps as the pie copy, but for the bar visual and with a bar_ file prefix.
        /// </summary>
        private void BtnCopy1ToClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (((AllDashboards_VM)DataContext) == null)
                return;

            Random r = new Random();
            string randomNumbers = $"{r.Next(1000000, 9999999)}";
            var imagePath = App.MyDocumentsTemp() + "\\bar_" + randomNumbers + ".png";
            Telbevex.Desktop.Dashboard.Helpers.SaveVisualToPngAndClipboard(bar, imagePath);
            Display.Notify("Copy Success", "Chart copied to clipboard successfully.", Display2.Category.Info);
        }
    }
}
