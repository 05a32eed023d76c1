/*
 * Code-behind for the team-member page. It binds the list control to the SelectTeamMembers_VM's
 * Items and adds users picked from the current team through the Add dialog. After every dialog it
 * replaces the VM's result with the listed rows.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public partial class SelectTeamMembers : UserControl
    {
        public SelectTeamMembers()
        {
            InitializeComponent();

            lvw.btnAddRow.Click += OnBtnAddRows_Click;
            this.DataContextChanged += SelectControl_DataContextChanged;
        }

        private void SelectControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A hard cast, so any other non-null DataContext type throws here. Null is ignored.
            var vm = (SelectTeamMembers_VM)DataContext;
            if (vm == null)
                return;

            try
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    lvw.Init(vm.Items, vm.AllowMultiple, vm.NoneSelectedCaption, System.Windows.Controls.Orientation.Vertical);
                }));
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        private async void OnBtnAddRows_Click(object sender, RoutedEventArgs e)
        {
            var vm = (SelectTeamMembers_VM)this.DataContext;

            // The picker is given the current team from the general context.
            var ss = await AppWorkflows.SelectTeamMembers.Go(GeneralContext.teamTelbevex);
            // Cancelling or choosing nobody keeps the result in line with the rows already listed.
            if (ss == null || ss.Count == 0)
            {
                // Example: with two rows listed and the dialog cancelled, the VM still gets those
                // two users. With no rows, it gets null.
                vm.SetResult(this.lvw._currentItems.Any() ? this.lvw._currentItems.ToList() : null);
                return;
            }

            // Users that are already listed are not added again, so repeated picks do not create
            // duplicates.
            foreach (User o in ss)
            {
                this.lvw.AddIfNotAlready(o);
            }

            vm.SetResult(this.lvw._currentItems.ToList());
        }
    }
}
