/*
 * Code-behind for the ruleset list control. The constructor wires the menu button. Init then
 * builds a Rulesets_VM for a project or team, attaches a ContextFunctions.Menu that holds both the
 * view model and this control, and sets the view model as the data context. The menu button opens
 * that menu, so it does nothing until Init has run.
 */
using System.Windows;
using System.Windows.Controls;

using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView
{
    /// <summary>
    /// Interaction logic for ListViewControl.xaml
    /// </summary>
    public partial class ListViewControl : UserControl
    {
        public Obj? _proj_or_team = null;

        public ListViewControl()
        {
            InitializeComponent();
            btnMenu.Click += BtnMenu_Click;
        }

        public async Task Init(Obj proj_or_team)
        {
            _proj_or_team = proj_or_team;
            // A null argument is stored, but the data context is left unchanged.
            if (proj_or_team is null) return;

            var vm = new Rulesets_VM(proj_or_team);
            vm.menu = new ContextFunctions.Menu(vm);
            vm.menu.control = this;
            DataContext = vm;
        }

        /// <summary>
        /// Does nothing if Init has not set a Rulesets_VM as the data context.
        /// </summary>
        private void BtnMenu_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as Rulesets_VM)?.ShowMenu();
        }
    }
}
