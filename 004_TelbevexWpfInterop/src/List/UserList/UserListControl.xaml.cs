/*
 * Hosts the list view for a GenericList_VM held in DataContext. It forwards menu-button clicks and
 * right-button presses to the view model, and copies the list's selection into the view model's
 * _selected and _selecteds on every change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.WpfInterop.List.UserList
{
    public partial class UserListControl : UserControl
    {
        public UserListControl()
        {
            InitializeComponent();
            btnMenu.Click += OnBtnMenu_Click;
            lvw.SelectionChanged += OnLvw_SelectionChanged;
            lvw.PreviewMouseRightButtonDown += OnLvw_MouseRightButtonDown;
        }

        public ListView GetListView() => lvw;

        private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            GenericList_VM vw = (GenericList_VM)this.DataContext;
            vw.MenuButtonClicked();
        }

        private async void OnLvw_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            GenericList_VM vw = (GenericList_VM)this.DataContext;
            vw.RightMouseButtonDown();
        }



        //#############################     PRIVATE METHODS                 ###############################

        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            GenericList_VM vm = (GenericList_VM)this.DataContext;

            // An empty selection clears both fields rather than leaving a stale list behind.
            if (lvw.SelectedItem == null)
            {
                vm._selected = null;
                vm._selecteds = null;
                return;
            }
            vm._selected = (GenericListItem_VM)lvw.SelectedItem;
            // A new list is built on every change, so anything still holding the old list keeps
            // the old selection; with three rows selected it gets three items, the primary one
            // among them.
            vm._selecteds = new System.Collections.Generic.List<GenericListItem_VM>();
            foreach (var item in lvw.SelectedItems)
            {
                vm._selecteds.Add((GenericListItem_VM)item);
            }

        }
    }
}
