/*
 * An empty view model that has only a parameterless constructor and holds no state.
 */
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
    internal class GeneralPivotInfo_VM
    {
        public GeneralPivotInfo_VM() { }

    }

}
