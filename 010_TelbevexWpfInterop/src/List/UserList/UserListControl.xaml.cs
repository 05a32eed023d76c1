/*
 * Code-behind for the list control of a GenericList_VM. The menu button and right-click forward to
 * the view model's abstract handlers, and every selection change is copied into the view model's
 * _selected and _selecteds.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.WpfInterop.List.UserList
{
    /// <summary>
    /// Interaction logic for UserListControl.xaml
    /// </summary>
    public partial class UserListControl : UserControl
    {
        public UserListControl()
        {
            InitializeComponent();
            btnMenu.Click += OnBtnMenu_Click;
            lvw.SelectionChanged += OnLvw_SelectionChanged;
            // The Preview event tunnels, so this handler runs before the ListView's own
            // right-button handling.
            lvw.PreviewMouseRightButtonDown += OnLvw_MouseRightButtonDown;
        }

        public ListView GetListView()
        {
            return lvw;
        }

        private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            var vm = (GenericList_VM)DataContext;
            vm.MenuButtonClicked();
        }

        private async void OnLvw_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var vm = (GenericList_VM)DataContext;
            vm.RightMouseButtonDown();
        }

        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenericList_VM vm = (GenericList_VM)DataContext;
            // Having no current item is recorded as null in both fields rather than as an empty
            // list.
            if (lvw.SelectedItem == null)
            {
                vm._selected = null;
                vm._selecteds = null;
            }
            else
            {
                vm._selected = (GenericListItem_VM)lvw.SelectedItem;
                // A fresh list is built on each change, holding every selected row including the
                // current one.
                vm._selecteds = new List<GenericListItem_VM>();
                foreach (GenericListItem_VM ul in lvw.SelectedItems)
                {
                    vm._selecteds.Add(ul);
                }
            }
        }
    }
}
