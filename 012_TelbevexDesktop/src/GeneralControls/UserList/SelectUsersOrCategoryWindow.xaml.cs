/*
 * A modal window that lets the user choose either a set of team members or one user category, and
 * hands the choice back through its view model. InitAsync must be awaited before the window is
 * shown: it creates SelectUsersOrCategory_VM around the embedded user list's ListView and the team
 * in GeneralContext, makes it the DataContext, and loads the categories and the member list. The
 * OK and None buttons rewrite the view model so that at most one of _selecteds and
 * SelectedCategory is set, then close with DialogResult true. Callers read the view model after a
 * true result.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List.UserList;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.UserList
{
    /// <summary>
    /// Interaction logic for SelectUsersOrCategoryWindow.xaml
    /// </summary>
    public partial class SelectUsersOrCategoryWindow : Window
    {
        /// <summary>
        /// The view model is not created here. Every button handler casts DataContext, so InitAsync
        /// has to run before any button can be clicked, or the handlers dereference null.
        /// </summary>
        public SelectUsersOrCategoryWindow()
        {
            InitializeComponent();
            btnNone.Click += OnBtnNone_Click;
            btnOk.Click   += OnOk_Click;
            btnCancel.Click += OnCancel_Click;
        }

        public async Task InitAsync()
        {
            // The list control's own ListView is passed in so that the UserList_VM created later
            // drives the control this window actually displays.
            SelectUsersOrCategory_VM vm = new SelectUsersOrCategory_VM(usersControl.GetListView(), GeneralContext.teamTelbevex);
            this.DataContext = vm;
            // Categories and UserListVM are replaced inside this call after DataContext is already
            // set, so the bindings only see them through the change notifications raised at its
            // end.
            await vm.InitAsync();

        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OnBtnNone_Click(object sender, RoutedEventArgs e)
        {
            var vm = (SelectUsersOrCategory_VM)this.DataContext;
            // None clears both kinds of selection and falls back to team-member mode. It still
            // returns true, which lets the caller tell "cleared" apart from Cancel (false).
            vm._selecteds = null;
            vm.SelectedCategory = null;
            vm.IsTeamMemberMode = true;

            this.DialogResult = true;
            this.Close();

        }

        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            var vm = (SelectUsersOrCategory_VM)this.DataContext;

            // In category mode a non-empty category is required. If validation fails, the method
            // returns without setting DialogResult, so the dialog stays open.
            if (vm.IsCategoryMode)
            {
                if (string.IsNullOrEmpty(vm.SelectedCategory))
                {
                    MessageBox.Show("Please select a category.", "Validation",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Any leftover user selection is dropped so that only the category is reported.
                vm._selecteds = null;
            }
            else
            {
                // This copies the live selection out of the list view model. If UserListVM is
                // still null, _selecteds keeps its previous value, which may be null.
                if (vm.UserListVM != null)
                    vm._selecteds = vm.UserListVM._selecteds;
                vm.SelectedCategory = null;
            }

            this.DialogResult = true;
            this.Close();
        }
    }

    /// <summary>
    /// Holds the mode flag, the category choice and the nested user list for the window above. Its
    /// InitAsync fills Categories and UserListVM and then announces both.
    /// </summary>
    public class SelectUsersOrCategory_VM : WpfInterop.Base_VM
    {
        private readonly Base.Objects.Team      _teamTelbevex;
        private readonly System.Windows.Controls.ListView _listView;

        /// <summary>
        /// InitAsync replaces this collection rather than filling it, which is why change
        /// notification for Categories is raised by hand.
        /// </summary>
        public  ObservableCollection<string>    Categories { get; private set; } = new();
        public  UserList_VM                     UserListVM { get; private set; }
        /// <summary>
        /// This is only filled when the dialog closes. While the dialog is open, the live user
        /// selection sits in UserListVM._selecteds.
        /// </summary>
        public  System.Collections.IList?       _selecteds  { get; set; }

        private bool    _isTeamMemberMode = true;
        /// <summary>
        /// IsTeamMemberMode and IsCategoryMode are two views of one flag. Each setter raises both
        /// names, so radio buttons bound to either one stay in step.
        /// </summary>
        public bool IsTeamMemberMode
        {
            get => _isTeamMemberMode;
            set
            {
                if (_isTeamMemberMode != value)
                {
                    _isTeamMemberMode = value;
                    RaisePropertyChanged(nameof(IsTeamMemberMode));
                    RaisePropertyChanged(nameof(IsCategoryMode));
                }
            }
        }
        public  bool    IsCategoryMode
        {
            get => !_isTeamMemberMode;
            set
            {
                // The flag is stored inverted. For example, setting IsCategoryMode to true while
                // _isTeamMemberMode is true makes the test true and stores false. Setting it to
                // true while already in category mode does nothing.
                if (_isTeamMemberMode == value)
                {
                    _isTeamMemberMode = !value;
                    RaisePropertyChanged(nameof(IsTeamMemberMode));
                    RaisePropertyChanged(nameof(IsCategoryMode));
                }
            }
        }

        private string? _selectedCategory;
        public string? SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (_selectedCategory != value)
                {
                    _selectedCategory = value;
                    RaisePropertyChanged(nameof(SelectedCategory));
                }
            }
        }

        public bool IsEnabled => true;

        public SelectUsersOrCategory_VM(
            ListView            lvw,
            Base.Objects.Team   teamTelbevex)
        {
            _listView  = lvw;
            _teamTelbevex   = teamTelbevex;

            _isTeamMemberMode = true;

        }

        public async Task InitAsync()
        {
            // The categories are the distinct category values on this team's Team_User relations.
            // A null result becomes an empty list, so the combo box never binds to null.
            var categories  = await Tools.AE.GetDistinctUserCategoryValuesAsync(Base.Rel.RelTypes.Team_User, _teamTelbevex.id);
            Categories      = new ObservableCollection<string>(categories ?? new List<string>());

            // Only approved members are listed, and the per-row menu button is hidden.
            UserListVM = new UserList_VM(_listView, _teamTelbevex, approvedOnly: true, showMenuButton: false);
            await UserListVM.Init();

            RaisePropertyChanged(nameof(Categories));
            RaisePropertyChanged(nameof(UserListVM));
        }
    }
}
