using Telbevex.Base.ViewModels.Dashboard;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard
{
    /// <summary>
    /// In-pane empty state shown when the dashboard's visible scope contains
    /// no activities.
    ///
    /// Copy is resolved at Loaded time rather than at construction time.
    /// </summary>
    public partial class NoActivitiesEmptyState : UserControl
    {
        public NoActivitiesEmptyState()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The role and the create permission are read on every load, so the text follows changes
        /// made after construction.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var role = App.CurrentRole;
            // With no scope container, the body text is chosen as if activities can't be created.
            var canCreateActivity = App.CurrentScopeContainer?.CanRaiseActivity ?? false;

            txtTitle.Text = DashboardEmptyState.Title(role);
            txtBody.Text = DashboardEmptyState.Body(role, canCreateActivity);
        }
    }
}
