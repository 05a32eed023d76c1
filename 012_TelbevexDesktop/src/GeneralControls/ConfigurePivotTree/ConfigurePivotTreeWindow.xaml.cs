/*
 * Dialog window that hosts the pivot tree control and drives the same ConfigurePivotTree_VM from
 * its DataContext. The caller sets DataContext, awaits Init with the tree to edit, or with null
 * for a new one, and then shows the window. Type-filter buttons forward to the view model. OK
 * saves through the view model and closes the window only on success. History opens a modal for
 * trees that are already saved.
 */
using Telbevex.Base.Objects.PivotTree;
using CustomChromeLibrary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.TextFormatting;
using LiveChartsCore.Drawing;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
    /// <summary>
    /// Interaction logic for ConfigurePivotTreeWindow.xaml
    /// </summary>
    public partial class ConfigurePivotTreeWindow : CustomChromeWindow
    {
        PivotTree _pt;
        public ConfigurePivotTreeWindow()
        {
            InitializeComponent();
            btnCancel.Click += OnBtnCancel_Click;
            btnOk.Click += OnBtnOk_Click;
            btnHistory.Click += OnBtnHistory_Click;
            // The async lambda awaits the filter chooser, so its exceptions surface through the
            // lambda rather than being dropped.
            btnChooseTypes.Click += async (_, _) => await ((ConfigurePivotTree_VM)DataContext).ChooseTypeFilterAsync(this);
            btnClearTypes.Click += (_, _) => ((ConfigurePivotTree_VM)DataContext).ClearTypeFilter();
        }

        /// <summary>
        /// The DataContext must already hold a ConfigurePivotTree_VM, because the cast fails
        /// otherwise; the view model receives the hosted control as well as the tree.
        /// </summary>
        public async Task Init( PivotTree pt)
        {
            _pt = pt;

            await ((ConfigurePivotTree_VM)DataContext).Init(newPivotTreeControl, pt);

            // A tree counts as existing only when it is non-null with a positive id. Null or id 0
            // hides spExisting and puts focus on the name box with its text selected.
            bool existing = pt != null && pt.id > 0;
            spExisting.Visibility = existing ? Visibility.Visible : Visibility.Collapsed;

            if (!existing)
            {
                txtName.Focus();
                txtName.SelectAll();
            }
        }

        void OnBtnCancel_Click(object sender, RoutedEventArgs e)
            => Close();

        // Edit history for the tree being edited (window-level, not the control).
        void OnBtnHistory_Click(object sender, RoutedEventArgs e)
        {
            var vm = (ConfigurePivotTree_VM)DataContext;
            // History needs a saved tree, so a new or unsaved one makes the button do nothing.
            if (vm.pt == null || vm.pt.id <= 0) return;
            var w = new PivotTreeHistoryWindow();
            w.Init(vm.pt);
            CustomChromeLibrary.ModalDialog.Show(w, this);
        }

        async void OnBtnOk_Click(object sender, RoutedEventArgs e)
        {
            var vm = (ConfigurePivotTree_VM)DataContext;
            if (!vm.CanSave) return;
            // DialogResult is set only when Save returns true; on false the window stays open for
            // the user to correct input.
            bool saved = await vm.Save(newPivotTreeControl);
            if (saved)
                DialogResult = true;
        }
    }
}
