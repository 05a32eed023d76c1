/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop.Progress
{
    /// <summary>
    /// ProgressView logic...
    /// </summary>

    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }

    }
}
