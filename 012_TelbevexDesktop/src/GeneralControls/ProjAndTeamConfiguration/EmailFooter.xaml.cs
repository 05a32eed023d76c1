/*
 * Builds the footer user control from its markup and adds no behaviour.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public partial class EmailFooter : UserControl
    {
        public EmailFooter()
        {
            InitializeComponent();
        }

    }
}
