/*
 * Code-behind for the progress-over-time control; it only loads the layout defined in XAML and
 * adds no logic of its own.
 */
using Telbevex.Desktop.Dashboard;
using Telbevex.Base.ViewModels.Dashboard;
using LiveChartsCore.SkiaSharpView.WPF;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Insights2.ProgressOverTime
{
    /// <summary>
    /// Interaction logic for ProgressControl.xaml
    /// </summary>
    public partial class ProgressControl : System.Windows.Controls.UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
        }
    }
}
