/*
 * Code-behind for a project selection tile that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ProjectSelection
{
    /// <summary>
    /// Interaction logic for ProjectSelectionTile2.xaml
    /// </summary>
    public partial class ProjectSelectionTile2 : UserControl
    {
        public ProjectSelectionTile2()
        {
            InitializeComponent();
        }
    }
}
