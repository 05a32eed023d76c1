using System.Windows;
using System.Windows.Controls;
using CustomChromeLibrary;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown;

/// <summary>
/// A read-only detail window of every user on the active project, with their teams and role.
/// </summary>
public partial class TeamMembersWindow : CustomChromeWindow
{
    private TeamMembersWindow()
    {
        InitializeComponent();
        // The main window owns the dialog, so the dialog stays above it.
        Owner = Application.Current.MainWindow;
        DataContext = _vm;
        btnClose.Click += (_, _) => Close();
        btnExport.Click += async (_, _) => await _vm.ExportAsync();
        // Reading starts once the window is shown, so the busy status has something to appear on.
        Loaded += async (_, _) => await _vm.LoadAsync();
    }

    public static void Open() => CustomChromeLibrary.ModalDialog.Show(new TeamMembersWindow());

    private readonly TeamMembers_VM _vm = new TeamMembers_VM();
}
