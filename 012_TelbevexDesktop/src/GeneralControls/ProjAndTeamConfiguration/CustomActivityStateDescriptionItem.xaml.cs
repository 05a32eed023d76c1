/*
 * Creates a user control from its XAML markup; the code-behind only runs InitializeComponent and
 * adds no other behaviour.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    /// <summary>
    /// Interaction logic for CustomActivityStateDescriptionItem.xaml
    /// </summary>
    public partial class CustomActivityStateDescriptionItem : UserControl
    {
        public CustomActivityStateDescriptionItem()
        {
            InitializeComponent();
        }
    }
}
