/*
 * Fills the team members tab, showing the team code and binding a user list view model for the
 * current team.
 */
using System.Windows.Controls;
using Telbevex.Desktop.GeneralControls.UserList;

namespace Telbevex.Desktop.TeamLeader.Configure;

public partial class TeamMembersList : UserControl
{
    public TeamMembersList()
    {
        InitializeComponent();
    }

    public void Init()
    {
        // Reads the first system attribute of the team as the code; the team must have at least
        // one, and a missing value shows as empty.
        txtCode.Text = GeneralContext.teamTelbevex!.SystemAtts[0].DataRec?.vString() ?? "";
        var vm = new UserList_VM(usersControl!.GetListView(), GeneralContext.teamTelbevex!, false, true);
        vm.Init();
        this.DataContext = vm;     
    }
}
