/*
 * A modal picker for team members built on an approved-only UserList_VM, which Init creates as
 * DataContext and must be awaited before the window is shown. OK and None close with true, Cancel
 * with false. The public _selected and _selecteds fields are written only by None, which nulls
 * them together with the list's own selection. After OK, the selection remains inside the view
 * model for the caller to read.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List.UserList;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace Telbevex.Desktop.GeneralControls.UserList
{
    /// <summary>
    /// Interaction logic for SelectUsersWindow.xaml
    /// </summary>
    public partial class SelectUsersWindow : Window
    {
        public Obj?                     _selected;
        public List<Obj>?               _selecteds;

        public SelectUsersWindow()
        {
            InitializeComponent();
            btnNone.Click   += OnBtnNone_Click;
            btnOk.Click     += OnOk_Click;
            btnCancel.Click += OnCancel_Click;
        }

        public async Task Init()
        {
            UserList_VM vm = new UserList_VM(usersControl.GetListView(), GeneralContext.teamTelbevex , approvedOnly: true, showMenuButton: false);
            this.DataContext = vm;
            await vm.Init();
        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OnBtnNone_Click(object sender, RoutedEventArgs e)
        {
            _selected   = null;
            _selecteds  = null;
            // SelectTeamMembers.Go reads the list's own selection, so that is cleared too.
            ((UserList_VM)this.DataContext)._selecteds = null;
            this.DialogResult = true;
            this.Close();
        }

        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is copied here. The chosen users stay in the UserList_VM that is the
            // DataContext.
            this.DialogResult = true;
            this.Close();
        }
    }
}
