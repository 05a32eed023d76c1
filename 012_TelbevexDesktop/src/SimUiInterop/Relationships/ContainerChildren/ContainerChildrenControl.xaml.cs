/*
 * Code-behind for a list view of objects. A right-click opens a context menu for the selected
 * objects, and two buttons ask the view model to export one of its two collections to a
 * spreadsheet.
 */
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.SimUiInterop.ContextFunctions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.SimUiInterop.Relationships.ContainerChildren
{
    /// <summary>
    /// Interaction logic for ContainerChildrenControl.xaml
    /// </summary>
    public partial class ContainerChildrenControl : UserControl
    {
        public ContainerChildrenControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs for any mouse button but acts only on a right-click with at least one selected
        /// item. The selection is copied into a List&lt;XObj&gt; because the menu is prepared from
        /// a list. The menu opens only if PrepForPopupAsync returns true.
        /// </summary>
        private async void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.RightButton != MouseButtonState.Pressed) return;

            ListView lv = (ListView)sender;

            if (lv.SelectedItems.Count == 0) return;

            Telbevex.Desktop.SimUiInterop.ContextFunctions.Menu _menu = new Telbevex.Desktop.SimUiInterop.ContextFunctions.Menu();

            List<XObj> xobjs = new List<XObj>();
            foreach(XObj xobj in lv.SelectedItems)
                xobjs.Add(xobj);

            // Show the context menu
            if(await _menu.PrepForPopupAsync(xobjs))
                _menu.IsOpen = true;
        }

        /// <summary>
        /// The DataContext must be a ContainerChildren_VM or the cast throws. Source 1 exports
        /// ComponentItems.
        /// </summary>
        private void btnExcel1_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerChildren_VM)this.DataContext).ExportToExcel(1);
        }

        /// <summary>
        /// Source 2 exports ConnectorItems.
        /// </summary>
        private void btnExcel2_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerChildren_VM)this.DataContext).ExportToExcel(2);
        }
    }
}
