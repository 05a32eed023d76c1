/*
 * Code-behind for a list of container children. A right-click on the list selects the row under
 * the pointer if that row is not already selected. It then collects every selected item as an XObj
 * and opens a context menu, but only once the menu reports it is ready. Two buttons ask the view
 * model in DataContext to export to Excel with option 1 or option 2.
 */
using Telbevex.Desktop.WorldUiInterop.ContextFunctions;
using Telbevex.UI.Core.ActivityDetails.External;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Telbevex.Desktop.WorldUiInterop.Relationships.ContainerChildren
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

        #region Menu
        /// <summary>
        /// Fires for any mouse button but acts only on the right one; the casts below assume the
        /// sender is a ListView and every selected item is an XObj.
        /// </summary>
        private async void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton != MouseButtonState.Pressed)
                return;

            var border = (ListView)sender;

            if (e.OriginalSource is DependencyObject dep) {
                // ContainerFromElement walks up from the clicked element to its row container; a
                // click on empty space yields null and leaves the selection unchanged.
                var listViewItem = ItemsControl.ContainerFromElement(border, dep) as ListViewItem;

                // A row that is already selected keeps the multi-selection intact, so
                // right-clicking one of several selected rows opens the menu for all of them.
                if (listViewItem != null && !listViewItem.IsSelected)
                {
                    border.SelectedItems.Clear();      // optional: single‑select behaviour
                    listViewItem.IsSelected = true;
                }
            }

            if (border.SelectedItems.Count == 0)
                return;

            ContextFunctions.Menu _menu = new ContextFunctions.Menu();
            List<Telbevex.Base.External.XObj> _selected = new List<Base.External.XObj>();

            foreach (var node in border.SelectedItems)
            {
                _selected.Add((Telbevex.Base.External.XObj)node);
            }
            // The menu is shown only when preparation for the selected items returns true.
            if (await _menu.PrepForPopupAsync(_selected))
                _menu.IsOpen = true;

        }
        #endregion

        #region Excel Export
        /// <summary>
        /// DataContext must be a ContainerChildren_VM, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        private void btnExcel1_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerChildren_VM)this.DataContext).ExportToExcel(1);
        }

        private void btnExcel2_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerChildren_VM)this.DataContext).ExportToExcel(2);
        }
        #endregion
    }
}
