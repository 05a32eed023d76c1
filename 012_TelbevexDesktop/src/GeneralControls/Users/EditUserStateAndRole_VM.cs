/*
 * A view model for a dialog that edits a user's status and role in a parent team or project.
 * InitFromUserAndParentAsync fills the display fields, loads the existing relation, and sets the
 * status; that status change cascades into role defaults and description texts. Each status and
 * role value has an Is…Checked bool for radio-button binding: true forwards to SelectedStatus or
 * SelectedRole, and false is ignored. A role can only be chosen while the status is Approved.
 * Leaving Approved resets the role to None, and entering Approved restores the stored role or
 * ViewOnly. The description texts come from a temporary relation object of the matching parent
 * type.
 */
using Material.Icons;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.Users
{
    public class EditUserStateAndRole_VM : WpfInterop.Base_VM
    {
        private string _displayName = "";
        private string _email       = "";
        private string _parentName  = "";

        /// <summary>
        /// These options stay hidden until initialisation decides whether the user's starting
        /// status is one of them.
        /// </summary>
        private Visibility _noStatusVisibility = Visibility.Collapsed;
        private Visibility _newVisibility      = Visibility.Collapsed;

        /// <summary>
        /// These start enabled, but initialisation always switches all three off.
        /// </summary>
        private bool _isNoStatusEnabled = true;
        private bool _isNewEnabled      = true;
        private bool _isPendingEnabled  = true;

        private Base.Rel.Rel_Parent_User.enStatus _selectedStatus = Base.Rel.Rel_Parent_User.enStatus.NoStatus;
        /// <summary>
        /// The role from the existing relation. UpdateRoleDefaults uses it when the status becomes
        /// Approved while no role is selected.
        /// </summary>
        private Base.Rel.Rel_Parent_User.enRole   _storedRole;

        /// <summary>
        /// This is null when the user has no relation with the parent.
        /// </summary>
        public Base.Rel.Rel_Parent_User Rel { get; set; }

        public Base.Objects.User User { get; private set; }
        public Base.Objects.Obj Parent { get; private set; }

        public string DisplayName
        {
            get           => _displayName;
            set { _displayName = value; RaisePropertyChanged(nameof(DisplayName)); }
        }

        public string Email
        {
            get           => _email;
            set { _email = value; RaisePropertyChanged(nameof(Email)); }
        }

        public string ParentName
        {
            get           => _parentName;
            set { _parentName = value; RaisePropertyChanged(nameof(ParentName)); }
        }

        private Base.Objects.ObjTypes _parentObjType;
        public Base.Objects.ObjTypes ParentObjType
        {
            get => _parentObjType;
            // The texts, icon and role-panel visibilities are all computed from this type, so each
            // of them is re-raised here.
            set {
                _parentObjType = value;
                RaisePropertyChanged(nameof(ParentObjType));
                RaisePropertyChanged(nameof(TeamRolesVisibility));
                RaisePropertyChanged(nameof(ProjectRolesVisibility));
                RaisePropertyChanged(nameof(ParentJoinText));
                RaisePropertyChanged(nameof(ParentIconKind));
            }
        }

        public string ParentJoinText
        {
            // Project gives "on the project", and every other parent type gives "with".
            get => _parentObjType == Base.Objects.ObjTypes.Project ? "on the project" : "with";
        }

        public Material.Icons.MaterialIconKind ParentIconKind
        {
            get => _parentObjType == Base.Objects.ObjTypes.Project ? MaterialIconKind.Folder : MaterialIconKind.Account;
        }

        public Visibility NoStatusVisibility
        {
            get           => _noStatusVisibility;
            set { _noStatusVisibility = value; RaisePropertyChanged(nameof(NoStatusVisibility)); }
        }

        public Visibility NewVisibility
        {
            get           => _newVisibility;
            set { _newVisibility = value; RaisePropertyChanged(nameof(NewVisibility)); }
        }

        private Visibility _pendingVisibility = Visibility.Collapsed;
        public Visibility PendingVisibility
        {
            get           => _pendingVisibility;
            set { _pendingVisibility = value; RaisePropertyChanged(nameof(PendingVisibility)); }
        }

        public bool IsNoStatusEnabled
        {
            get           => _isNoStatusEnabled;
            set { _isNoStatusEnabled = value; RaisePropertyChanged(nameof(IsNoStatusEnabled)); }
        }

        public bool IsNewEnabled
        {
            get           => _isNewEnabled;
            set { _isNewEnabled = value; RaisePropertyChanged(nameof(IsNewEnabled)); }
        }

        public bool IsPendingEnabled
        {
            get           => _isPendingEnabled;
            set { _isPendingEnabled = value; RaisePropertyChanged(nameof(IsPendingEnabled)); }
        }

        public Base.Rel.Rel_Parent_User.enStatus SelectedStatus
        {
            get           => _selectedStatus;
            set { if (_selectedStatus != value) { _selectedStatus = value; OnStatusChanged(); } }
        }

        /// <summary>
        /// The notifications are raised before UpdateRoleDefaults runs. That method may change
        /// SelectedRole, which calls OnRoleChanged and thus UpdateDescriptions. The call that
        /// follows then recomputes the descriptions with the final role.
        /// </summary>
        private void OnStatusChanged()
        {
            
            RaisePropertyChanged(nameof(SelectedStatus));
            RaisePropertyChanged(nameof(IsNoStatusChecked));
            RaisePropertyChanged(nameof(IsNewChecked));
            RaisePropertyChanged(nameof(IsPendingChecked));
            RaisePropertyChanged(nameof(IsApprovedChecked));
            RaisePropertyChanged(nameof(IsDeniedChecked));
            RaisePropertyChanged(nameof(IsBlockedChecked));
            RaisePropertyChanged(nameof(RolesEnabled));

            UpdateRoleDefaults();
            UpdateDescriptions();
        }

        public bool IsNoStatusChecked
        {
            get           => _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.NoStatus;
            // When WPF radio buttons share a group, checking one pushes false into the others.
            // Ignoring false keeps those pushes from overwriting the new value.
            set           { if (value) SelectedStatus = Base.Rel.Rel_Parent_User.enStatus.NoStatus; }
        }
        public bool IsNewChecked
        {
            get           => _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.New;
            set           { if (value) SelectedStatus = Base.Rel.Rel_Parent_User.enStatus.New; }
        }
        public bool IsPendingChecked
        {
            get           => _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.RequestPending;
            set           { if (value) SelectedStatus = Base.Rel.Rel_Parent_User.enStatus.RequestPending; }
        }

        public bool IsApprovedChecked
        {
            get           => _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.Approved;
            set           { if (value) SelectedStatus = Base.Rel.Rel_Parent_User.enStatus.Approved; }
        }
        public bool IsDeniedChecked
        {
            get           => _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.Denied;
            set           { if (value) SelectedStatus = Base.Rel.Rel_Parent_User.enStatus.Denied; }
        }
        public bool IsBlockedChecked
        {
            get           => _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.DeniedAndBlocked;
            set           { if (value) SelectedStatus = Base.Rel.Rel_Parent_User.enStatus.DeniedAndBlocked; }
        }

        /// <summary>
        /// Role radio buttons are enabled only for Approved. The same test drives
        /// UpdateRoleDefaults.
        /// </summary>
        public bool RolesEnabled => _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.Approved;

        private Base.Rel.Rel_Parent_User.enRole  _selectedRole;
        public Base.Rel.Rel_Parent_User.enRole SelectedRole
        {
            get           => _selectedRole;
            set { if (_selectedRole != value) { _selectedRole = value; OnRoleChanged(); } }
        }

        private void OnRoleChanged()
        {
            
            RaisePropertyChanged(nameof(SelectedRole));
            RaisePropertyChanged(nameof(IsRoleNoneChecked));
            RaisePropertyChanged(nameof(IsRoleViewOnlyChecked));
            RaisePropertyChanged(nameof(IsRoleEditChecked));
            RaisePropertyChanged(nameof(IsRoleEditAndApproveChecked));
            RaisePropertyChanged(nameof(IsRoleEditAndApproveAndConfigureChecked));

            UpdateDescriptions();
        }

        public bool IsRoleNoneChecked
        {
            get           => _selectedRole == Base.Rel.Rel_Parent_User.enRole.None;
            set           { if (value) SelectedRole = Base.Rel.Rel_Parent_User.enRole.None; }
        }

        public bool IsRoleViewOnlyChecked
        {
            get           => _selectedRole == Base.Rel.Rel_Parent_User.enRole.ViewOnly;
            set           { if (value) SelectedRole = Base.Rel.Rel_Parent_User.enRole.ViewOnly; }
        }
        public bool IsRoleEditChecked
        {
            get           => _selectedRole == Base.Rel.Rel_Parent_User.enRole.Edit;
            set           { if (value) SelectedRole = Base.Rel.Rel_Parent_User.enRole.Edit; }
        }

        public bool IsRoleEditAndApproveChecked
        {
            get           => _selectedRole == Base.Rel.Rel_Parent_User.enRole.EditAndApprove;
            set           { if (value) SelectedRole = Base.Rel.Rel_Parent_User.enRole.EditAndApprove; }
        }
        public bool IsRoleEditAndApproveAndConfigureChecked
        {
            get           => _selectedRole == Base.Rel.Rel_Parent_User.enRole.EditAndApproveAndConfigure;
            set           { if (value) SelectedRole = Base.Rel.Rel_Parent_User.enRole.EditAndApproveAndConfigure; }
        }

        public Visibility TeamRolesVisibility
        {
            // For parent types other than Team or Project, neither role panel is shown.
            get => _parentObjType == Base.Objects.ObjTypes.Team ? Visibility.Visible : Visibility.Collapsed;
        }

        public Visibility ProjectRolesVisibility
        {
            get => _parentObjType == Base.Objects.ObjTypes.Project ? Visibility.Visible : Visibility.Collapsed;
        }

        private string _statusDescription = "";
        public string StatusDescription
        {
            get           => _statusDescription;
            private set   { _statusDescription = value; RaisePropertyChanged(nameof(StatusDescription)); }
        }

        private string _roleDescription = "";
        public string RoleDescription
        {
            get           => _roleDescription;
            private set   { _roleDescription = value; RaisePropertyChanged(nameof(RoleDescription)); }
        }

        private void UpdateDescriptions()
        {
            // The relation class is picked from the parent type: Rel_Team_User for Team, otherwise
            // Rel_Project_User. Its status (rtB) and role (rtC) are set from the current choices
            // only to obtain its long descriptions. It is never saved.
            Base.Rel.Rel_Parent_User r = _parentObjType == Base.Objects.ObjTypes.Team
                ? new Base.Rel.Rel_Team_User() : (Base.Rel.Rel_Parent_User)new Base.Rel.Rel_Project_User();
            r.rtB = _selectedStatus;
            r.rtC = _selectedRole;

            StatusDescription = r.GetStatusLongDesc();
            RoleDescription   = r.GetRoleLongDesc();
        }

        private void UpdateRoleDefaults()
        {
            // For example, with status Approved, role None and stored role Edit, the role becomes
            // Edit. With a stored role of None, it becomes ViewOnly. A non-None role is kept. Any
            // other status forces the role to None.
            if (RolesEnabled)
            {
                if (_selectedRole == Base.Rel.Rel_Parent_User.enRole.None)
                    SelectedRole = _storedRole != Base.Rel.Rel_Parent_User.enRole.None
                        ? _storedRole
                        : Base.Rel.Rel_Parent_User.enRole.ViewOnly;
            }
            else
                SelectedRole = Base.Rel.Rel_Parent_User.enRole.None;
        }

        public async Task InitFromUserAndParentAsync(Base.Objects.User user, Base.Objects.Obj parent)
        {
            User              = user;
            Parent            = parent;
            DisplayName       = user.D;
            Email             = user.GetEmail();
            ParentName        = parent.D;
            // This must be set before the status, so that the descriptions built during the status
            // change use the right relation class.
            ParentObjType     = parent.A;

            Rel               = await Tools.Telbevex.GetUserRelWithParentAsync(parent.A, parent.id, user.id);

            if (Rel == null)
                SelectedStatus = Base.Rel.Rel_Parent_User.enStatus.NoStatus;
            else
            {
                // The stored role is set before the status, so the UpdateRoleDefaults triggered by
                // the status setter can restore it.
                _storedRole    = Rel.rtC;
                SelectedStatus = Rel.rtB;
            }

            // Only the option among NoStatus, New and Pending that matches the loaded status is
            // shown, so the dialog can display the current value.
            NoStatusVisibility = _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.NoStatus    ? Visibility.Visible : Visibility.Collapsed;
            NewVisibility      = _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.New     ? Visibility.Visible : Visibility.Collapsed;
            PendingVisibility  = _selectedStatus == Base.Rel.Rel_Parent_User.enStatus.RequestPending ? Visibility.Visible : Visibility.Collapsed;

            // All three are disabled, so none of these statuses can be picked anew. The visible
            // one still shows as checked.
            IsNoStatusEnabled  = false;
            IsNewEnabled       = false;
            IsPendingEnabled   = false;

            UpdateDescriptions();
        }
    }
}
