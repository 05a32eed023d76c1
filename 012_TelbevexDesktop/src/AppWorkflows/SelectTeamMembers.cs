using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.GeneralControls.UserList;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using Telbevex.WpfInterop.List;
using static Telbevex.Base.Rel.Rel_ActivityRuleset_Teams;

using Telbevex.Desktop.AppWorkflows.TeamPicker;
using Telbevex.L4.Toolbox.AE.Tools.Activities;

namespace Telbevex.Desktop.AppWorkflows;

/// <summary>
/// Result of team member selection options.
/// </summary>
public class TeamMemberSelectionResult
{
    /// <summary>
    /// True if user cancelled the dialog.
    /// </summary>
    public bool WasCancelled { get; set; }

    /// <summary>
    /// True if "None" was selected.
    /// </summary>
    public bool IsNoneSelected { get; set; }

    /// <summary>
    /// Selected user members.
    /// </summary>
    public List<User> SelectedUsers { get; set; }

    /// <summary>
    /// Selected category string (for Category mode only).
    /// </summary>
    public string SelectedCategory { get; set; }

    /// <summary>
    /// True if users were selected.
    /// </summary>
    public bool HasUsers => SelectedUsers != null && SelectedUsers.Count > 0;

    /// <summary>
    /// True if a category was selected.
    /// </summary>
    public bool HasCategory => !string.IsNullOrEmpty(SelectedCategory);

    /// <summary>
    /// Each factory sets exactly one kind of outcome; for Users and Category, check HasUsers or
    /// HasCategory rather than testing for null.
    /// </summary>
    public static TeamMemberSelectionResult Cancelled() => new TeamMemberSelectionResult { WasCancelled = true };
    public static TeamMemberSelectionResult None() => new TeamMemberSelectionResult { IsNoneSelected = true };
    public static TeamMemberSelectionResult Users(List<User> users) => new TeamMemberSelectionResult { SelectedUsers = users };
    public static TeamMemberSelectionResult Category(string category) => new TeamMemberSelectionResult { SelectedCategory = category };
}

/// <summary>
/// Provides UI for selecting team members for attribute templates.
/// </summary>
public static class SelectTeamMembers
{
    /// <summary>
    /// Shows a users selection window for team members.
    /// </summary>
    /// <returns>Task with selected users list, or null if cancelled.</returns>
    public static async Task<List<User>> Go(Team teamTelbevex)
    {
        // teamTelbevex is not used; the window shows the same users for every team.
        var selectUsersWindow = new SelectUsersWindow
        {
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
        };
        selectUsersWindow.Init();

        var savetokenResult = ModalDialog.Show(selectUsersWindow);
        // A closed or cancelled dialog returns null, while confirming with no users returns an
        // empty list, so callers must tell the two apart.
        if (savetokenResult != true)
        {
            return null;
        }

        var vm = (UserList_VM)selectUsersWindow.DataContext;

        List<User> selectedUsers = new List<User>();
        if (vm._selecteds != null)
        {
            foreach (UserListItem_VM item in vm._selecteds)
            {
                selectedUsers.Add(item.User);
            }
        }

        return selectedUsers;
    }

    /// <summary>
    /// Shows a team member selection window with "Category" option for bulk selection.
    /// </summary>
    /// <returns>Task with TeamMemberSelectionResult; a cancelled result if the dialog was cancelled.</returns>
    public static async Task<TeamMemberSelectionResult> GoWithCategoryOption(Team teamTelbevex)
    {
        var selectWindow = new SelectUsersOrCategoryWindow
        {
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
        };
        
        // Initialize
        await selectWindow.InitAsync();

        // Anything but an explicit true, including null, counts as cancelled.
        var saveResult = ModalDialog.Show(selectWindow);
        if (saveResult != true)
        {
            return TeamMemberSelectionResult.Cancelled();
        }

        var vm = (SelectUsersOrCategory_VM)selectWindow.DataContext;

        // Check what mode was active and return appropriate result
        if (vm._selecteds == null && vm.IsTeamMemberMode)
        {
            // Team Member button clicked with empty selection - explicitly none
            return TeamMemberSelectionResult.None();
        }

        // Category Mode
        if (vm.IsCategoryMode && !string.IsNullOrEmpty(vm.SelectedCategory))
        {
            return TeamMemberSelectionResult.Category(vm.SelectedCategory);
        }

        // Team Member Mode - get selected users
        if (vm._selecteds != null && vm._selecteds.Count > 0)
        {
            List<User> selectedUsers = new List<User>();
            foreach (UserListItem_VM item in vm._selecteds)
            {
                selectedUsers.Add(item.User);
            }
            return TeamMemberSelectionResult.Users(selectedUsers);
        }

        // Empty selection - explicitly none
        return TeamMemberSelectionResult.None();
    }
}
