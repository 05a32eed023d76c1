/*
 * Code-behind for a WPF user control that only builds its layout from the XAML and has no logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.EditDashboardView
{
    /// <summary>
    /// Interaction logic for EditDashboardViewControl.xaml
    /// </summary>
    public partial class EditDashboardViewControl : UserControl
    {
        public EditDashboardViewControl()
        {
            InitializeComponent();
        }
    }

}
