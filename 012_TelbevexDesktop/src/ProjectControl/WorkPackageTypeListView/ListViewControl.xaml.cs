using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.DesktopTreeMVVM.WorkPackageTypes;
using Telbevex.Desktop.ProjectControl.WorkPackageTypeListView.ContextFunctions;

namespace Telbevex.Desktop.ProjectControl.WorkPackageTypeListView;

public partial class ListViewControl : UserControl
{
    public Obj _proj_or_team;

    /// <summary>
    /// The menu handler is attached here, but it needs Init to have set DataContext first.
    /// </summary>
    public ListViewControl()
    {
        InitializeComponent();
        btnMenu.Click += BtnMenu_Click;
    }

    /// <summary>
    /// Has no await, so it runs synchronously. With a null argument the DataContext is left as it
    /// was, and a Menu click then does nothing.
    /// </summary>
    public async Task Init(Obj proj_or_team)
    {
        _proj_or_team = proj_or_team;

        if (proj_or_team == null) return;
        var vm = new WorkPackageTypes_VM(proj_or_team);
        vm.menu = new ContextFunctions.Menu(vm);
        // The back-reference from the menu to the control is set after construction, so the Menu
        // constructor cannot use control.
        vm.menu.control = this;
        DataContext = vm;
    }

    private void BtnMenu_Click(object sender, RoutedEventArgs e)
    {
        (DataContext as WorkPackageTypes_VM)?.ShowMenu();
    }
}
