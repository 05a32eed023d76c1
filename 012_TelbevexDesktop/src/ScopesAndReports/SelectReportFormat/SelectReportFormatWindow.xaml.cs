/*
 * Hosts the report-format picker. The view-model's CloseRequested sets DialogResult to true, which
 * closes the dialog as accepted, while Cancel closes it without setting DialogResult.
 */
using Telbevex.Base.Objects.PivotTree;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using CustomChromeLibrary;
using Material.Icons;
using System.Windows;
using System.Windows.Controls;
using static Telbevex.Base.Objects.ObjTypes;

namespace Telbevex.Desktop.ScopesAndReports.SelectReportFormat
{
    /// <summary>Modal, tree-based picker for selecting a report format.</summary>
    public partial class SelectReportFormatWindow : CustomChromeWindow
    {
        public SelectReportFormatWindow()
        {
            InitializeComponent();
            var vm = new SelectReportFormat_VM();
            // This callback is wired before DataContext is assigned.
            vm.CloseRequested = () => { DialogResult = true; };
            DataContext = vm;
        }

        public void Init(Window owner) => this.Owner = owner;

        private void btnCancel_Click(object sender, RoutedEventArgs e) => this.Close();

        private async void btnSave_Click(object sender, RoutedEventArgs e) { }
    }
}
