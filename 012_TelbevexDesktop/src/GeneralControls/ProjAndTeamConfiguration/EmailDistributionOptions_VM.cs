/*
 * Adds nothing to Base_VM; the distribution options control uses its busy-status and progress
 * members.
 */
using Base = Telbevex.Base;
using Telbevex.WpfInterop;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public class EmailDistributionOptions_VM : Base_VM
    {
        public EmailDistributionOptions_VM() : base()
        {
            
        }

    }
}
