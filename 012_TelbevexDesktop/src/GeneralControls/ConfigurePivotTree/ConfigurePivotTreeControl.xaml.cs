/*
 * Code-behind for a user control that edits pivot tree levels through the ConfigurePivotTree_VM
 * held in DataContext. Reordering items in arrangePanel asks the view model to renumber the
 * levels. The Add button raises the view model's busy flag, builds a blank level, passes it to the
 * view model and then lowers the flag.
 */
using Telbevex.Base.Objects.PivotTree;
using Telbevex.WpfInterop.ResequenceItems;
using CustomChromeLibrary;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
    /// <summary>
    /// Interaction logic for ConfigurePivotTreeControl.xaml
    /// </summary>
    public partial class ConfigurePivotTreeControl : UserControl
    {
        public ConfigurePivotTreeControl()
        {
            InitializeComponent();
            // The null-conditional call means a reorder made before a view model is bound does
            // nothing.
            arrangePanel.OrderChanged += (s, e) => (DataContext as ConfigurePivotTree_VM)?.RenumberDisplay(this);
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ConfigurePivotTree_VM;
            if (vm.IsBusy)
                return;
            if (!vm.CanAddLevel)
                return;

            // The busy flag is set before the await, so a second click during AddLevel returns at
            // the IsBusy check.
            vm.Update_Busy_Status(true);

            var plvl = new PivotTreeLevel() { B = PivotTreeLevel.Category.None };
            // Indexing [0] relies on PivotTreeLevel creating at least one system attribute; that
            // attribute is given an empty string-typed value.
            plvl.SystemAtts[0].DataRec = new Base.Objects.DataRec()
            {
                dt = Telbevex.Base.Objects.DataAtt.DataTypes.String,
                v = ""
            };
            await vm.AddLevel(this, new Level_VM(plvl));

            vm.Update_Busy_Status(false);
        }
        private void BtnAddSimHierarchyScope_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
