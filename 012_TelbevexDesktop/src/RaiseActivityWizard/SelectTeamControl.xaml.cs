/*
 * Code-behind for the team picker page. When it receives a SelectTeams_VM, it binds the VM's Items
 * collection to the embedded list control. The Add button opens a team selection dialog, adds the
 * chosen teams to the list, and pushes the list back to the VM with SetResult, which raises the
 * VM's status event.
 */
using static Telbevex.Base.TelbevexConstants;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.AppWorkflows;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public partial class SelectTeamControl : UserControl
    {
        public SelectTeamControl()
        {
            InitializeComponent();

            lvw.btnAddRow.Click += OnBtnAddRows_Click;
            this.DataContextChanged += SelectControl_DataContextChanged;
        }

        private void SelectControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A hard cast, so a DataContext of any other non-null type throws here. Null, as
            // during teardown, is ignored.
            var vm = (SelectTeams_VM)this.DataContext;
            if (vm == null)
                return;

            try
            {
                // Invoke blocks until the list is initialised on the UI thread, so the list is
                // bound before the subscription below is made.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    lvw.Init(vm.Items, vm.AllowMultiple, vm.NoneSelectedCaption, System.Windows.Controls.Orientation.Vertical);
                }));
                // A reset from the raise tab (SetResult on a new activity type) empties the shared
                // list; Add, disabled once a single team was listed, is enabled again.
                vm.ControlStatusChanged += (_, _) => lvw.UpdateUI();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        private async void OnBtnAddRows_Click(object sender, RoutedEventArgs e)
        {
            var vm = (SelectTeams_VM)this.DataContext;

            var context = vm.Context;
            var AddNoneOption = true;
            // The tooltip for the "none" choice follows the context: execution team for
            // ForCompletion, sign-off team otherwise.
            var noneOption = vm.Context == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion ? "Raise it with no execution team" : "Raise it with no sign-off team";

            var ss = await SelectTeams.SelectTeamAEs(context, allowNone: AddNoneOption, noneTooltip: noneOption);
            // Null means the dialog was cancelled, so the list and the VM are left unchanged.
            if (ss == null)
                return;

            // An empty selection means the "none" option was chosen. The rows are cleared and the
            // VM receives null, which SetResult treats as no items.
            if (ss.Count == 0)
            {
                this.lvw._currentItems.Clear();
                this.lvw.UpdateUI();
                vm.SetResult(null);
                return;
            }

            if (vm.Context == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion)
            {
                // Only the first chosen team is added for ForCompletion. A second pick adds
                // another row only if it is not already listed, so Items can still end up with
                // more than one team.
                this.lvw.AddIfNotAlready(ss[0]);
            }
            else if (vm.Context == Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking)
            {
                foreach (Team o in ss)
                {
                    this.lvw.AddIfNotAlready(o);
                }
            }

            // ToList snapshots the rows before SetResult clears the VM's Items and copies them
            // back in.
            vm.SetResult(this.lvw._currentItems.ToList());
        }
    }
}
