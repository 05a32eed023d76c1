/*
 * Holds an empty dashboard-view editing view model that carries only the behavior inherited from
 * Base_VM.
 */
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PublishedViews
{
    public class EditDashboardView_VM  : Telbevex.WpfInterop.Base_VM
    {

        public EditDashboardView_VM() 
        {
        }
    }
}
