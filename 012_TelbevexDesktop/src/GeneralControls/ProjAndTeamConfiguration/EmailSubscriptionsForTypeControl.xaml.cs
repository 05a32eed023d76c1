/*
 * Builds a user control from its markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public partial class EmailSubscriptionsForTypeControl : UserControl
    {
        public EmailSubscriptionsForTypeControl()
        {
            InitializeComponent();
        }

    }
}
