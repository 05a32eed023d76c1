using Telbevex.UI.Core.ActivityDetails;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ActivityDetails.ActivityHistory
{
    /// <summary>
    /// Desktop host for the user-driven change log. Renders the shared <see cref="HistoryListViewModel"/>
    /// (in Telbevex.UI.Core), loaded via <see cref="InitAsync"/>.
    /// </summary>
    public partial class UserDrivenEventHistoryListView : UserControl
    {
        /// <summary>
        /// Defaults to false. Each InitAsync copies it into the shared model before loading, so a
        /// change after a load takes effect only on the next load.
        /// </summary>
        public static readonly DependencyProperty IsAttachmentsOnlyProperty =
                        DependencyProperty.Register("IsAttachmentsOnly", typeof(bool), typeof(UserDrivenEventHistoryListView), new PropertyMetadata(false));

        // Passed on to the shared model before each load.
        public bool IsAttachmentsOnly { get => (bool)GetValue(IsAttachmentsOnlyProperty); set => SetValue(IsAttachmentsOnlyProperty, value); }

        public static readonly DependencyProperty IsWorldAttachmentsOnlyProperty =
                        DependencyProperty.Register("IsWorldAttachmentsOnly", typeof(bool), typeof(UserDrivenEventHistoryListView), new PropertyMetadata(false));

        public bool IsWorldAttachmentsOnly { get => (bool)GetValue(IsWorldAttachmentsOnlyProperty); set => SetValue(IsWorldAttachmentsOnlyProperty, value); }

        // Shared model.
        private readonly UI.Core.ActivityDetails.HistoryListViewModel _vm = new UI.Core.ActivityDetails.HistoryListViewModel(
            Tools.AE, Desktop.Interop.CoreServices.Files, Desktop.Interop.CoreServices.Session,
            Desktop.Interop.CoreServices.Dialogs, Desktop.Interop.CoreServices.Notifications, Desktop.Interop.CoreServices.Navigator,
            Desktop.Interop.CoreServices.Attachments);

        public UserDrivenEventHistoryListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the shared model's list itself. After a load it is the same list that is set as
        /// itemsList's ItemsSource.
        /// </summary>
        public List<UI.Core.ActivityDetails.HistoryItemViewModel> _userDrivenEvents => _vm.Items;

        /// <summary>Loads the shared change/history list for <paramref name="ai"/>, renders it and shows its path.</summary>
        public async Task InitAsync(Base.Objects.ActivityInstance ai, bool showImagePreview)
        {
            // Copied before the await so the model loads with the flag's current value.
            _vm.IsAttachmentsOnly = IsAttachmentsOnly;
            await _vm.InitAsync(ai, showImagePreview);
            // Set only after the load completes, so the list binds to the items from this load.
            itemsList.ItemsSource = _vm.Items;
            ShowPath();
        }

        /// <summary>The breadcrumb path computed for the loaded card.</summary>
        public List<Base.ViewModels.ActivityDetails.ChangeLogPathStep> _path => _vm.Path;

        /// <summary>Binds the card's path breadcrumb strip and shows it only when the path has more than one step.</summary>
        private void ShowPath()
        {
            pathStrip.DataContext = _vm.Path;
            // Collapsed for zero or one step and shown from two steps upward.
            pathStrip.Visibility = _vm.Path.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Loads the change/history list for a wrapped object.</summary>
        public async Task InitAsync(Base.CompositeObjects.DadObjectWrapper sow)
        {
            _vm.IsAttachmentsOnly = IsAttachmentsOnly;
            await _vm.InitAsync(sow);
            itemsList.ItemsSource = _vm.Items;
        }

        /// <summary>Number of history items rendered for the loaded card.</summary>
        public int ItemCount => _vm.Items?.Count ?? 0;

        /// <summary>Renders the history list for a pivot tree.</summary>
        public async Task InitAsync(Base.Objects.PivotTree.PivotTree pt, bool showImagePreview)
        {
            _vm.IsAttachmentsOnly = IsAttachmentsOnly;
            await _vm.InitAsync(pt, showImagePreview);
            itemsList.ItemsSource = _vm.Items;
        }

        /// <summary>Renders the history list for a ruleset.</summary>
        public async Task InitAsync(Base.Objects.ActivityRuleset ar, bool showImagePreview)
        {
            _vm.IsAttachmentsOnly = IsAttachmentsOnly;
            await _vm.InitAsync(ar, showImagePreview);
            itemsList.ItemsSource = _vm.Items;
        }
    }
}
