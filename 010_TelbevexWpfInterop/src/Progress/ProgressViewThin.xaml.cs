/*
 * Code-behind for a user control; the constructor does nothing beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop.Progress
{
    /// <summary>
    /// ProgressViewThin logic...
    /// </summary>

    public partial class ProgressViewThin : UserControl
    {
        public ProgressViewThin()
        {
            InitializeComponent();
        }
    }
}
