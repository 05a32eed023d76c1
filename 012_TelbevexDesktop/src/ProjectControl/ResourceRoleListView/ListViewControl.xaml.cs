/*
 * Code-behind for the resource role list control. Init builds the view model for a project or
 * team, attaches a context menu that points back to this control, and sets the view model as the
 * data context. The menu button then asks that view model to show its menu.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.WpfInterop;
using Telbevex.Base.Objects;
using Telbevex.Desktop.DesktopTreeMVVM.ResourceRoles;
using Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView
{
    public partial class ListViewControl : System.Windows.Controls.UserControl
   {
      public Obj _proj_or_team;

      public ListViewControl()
      {
         InitializeComponent();
         this.btnMenu.Click += BtnMenu_Click;
      }

      public async Task Init(Obj proj_or_team)
      {
         _proj_or_team = proj_or_team;

         if (proj_or_team == null)
            return;

         var vm = new Telbevex.Desktop.DesktopTreeMVVM.ResourceRoles.ResourceRoles_VM(proj_or_team);
         // The menu is created after the view model because its constructor takes the view model.
         vm.menu = new Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions.Menu(vm);
         vm.menu.control = this;
         this.DataContext = vm;
      }

      private void BtnMenu_Click(object sender, RoutedEventArgs e)
      {
         (this.DataContext as ResourceRoles_VM)?.ShowMenu();
      }
   }
}
