using System;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ProjectSelection
{
    /// <summary>
    /// The focused project's detail: its names and one button per team the user can open it in.
    /// </summary>
    public partial class ProjectSelectionDetail : UserControl
    {
        public ProjectSelectionDetail()
        {
            InitializeComponent();
        }

        /// <summary>Shows the project of the tile, or hides the detail for null.</summary>
        public void Show(ProjectSelectionTile_VM vm)
        {
            txtError.Visibility = Visibility.Collapsed;
            DataContext = vm;
            Visibility = vm == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private async void OnRowGo_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not ProjectSelectionTileRow_VM row) return;
            txtError.Visibility = Visibility.Collapsed;
            try
            {
                await row.GoClicked();
            }
            catch (Exception ex)
            {
                // The tile rethrows a failed opening; it is shown here, under the teams.
                txtError.Text = ex.Message;
                txtError.Visibility = Visibility.Visible;
            }
        }
    }
}
