/*
 * Hosts the main tab control of a context area and lets other code switch it to the insights,
 * reports or spreadsheet tab by looking up that tab item's index in tabsContent. A selection
 * handler is attached in the constructor and removed on dispose; it shows the 3D model view when
 * its tab is chosen. Dispose also disposes that view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.Dashboard;
using Telbevex.Desktop.GeneralControls.QuickSearch;
using Telbevex.Desktop.Spreadsheet;


namespace Telbevex.Desktop
{
    public partial class GenericContextWindow : UserControl, IDisposable
    {
        private bool disposedValue;
        /// <summary>
        /// Starts at -1, so the first real selection always passes the guard in the handler.
        /// </summary>
        private int _selectedIndex = -1;

        public GenericContextWindow()
        {
            InitializeComponent();
            tabsContent.SelectionChanged += OnTabsContent_SelectionChanged;
        }

        public PivotTree ScopedToPivotTree { get; set; }
        public List<PivotNode_VM> ScopedToPivotTreeNodes { get; set; }

        public void Init()
        {

        }

        public async Task SwitchContext_Insights()
        {
            // Failures while changing tabs are shown as an error notification instead of reaching
            // the caller.
            try
            {
                if (tabsContent.SelectedIndex != tabsContent.Items.IndexOf(tiInsights2))
                {
                    tabsContent.SelectedIndex = tabsContent.Items.IndexOf(tiInsights2);
                }
            }
            catch (Exception e1)
            {
                Display.Notify("Error", e1.Message, WpfInterop.Display2.Category.Error);
            }
        }

        public void SwitchContext_Reports()
        {
            tabsContent.SelectedIndex = tabsContent.Items.IndexOf(tiQueryAndReports);
        }

        public void SwitchContext_Spreadsheet(bool SwitchMainTab = true)
        {
            // The spreadsheet tab is made visible first, so it becomes available even when the
            // caller passes false and stays on the current tab.
            tiSpreadsheet2.Visibility = Visibility.Visible;
            if (SwitchMainTab)
                tabsContent.SelectedIndex = tabsContent.Items.IndexOf(tiSpreadsheet2);
        }

        // When the user switches to the 3D Model tab, show the model view.
        private async void OnTabsContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from selectors inside the
            // tabs, so events that leave the tab index unchanged are ignored.
            if (tabsContent.SelectedIndex == _selectedIndex) return;
            _selectedIndex = tabsContent.SelectedIndex;
            if (tabsContent.SelectedItem == tiModel)
                modelView.Show();
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue turns repeated Dispose calls into no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    tabsContent.SelectionChanged -= OnTabsContent_SelectionChanged;
                    modelView.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
