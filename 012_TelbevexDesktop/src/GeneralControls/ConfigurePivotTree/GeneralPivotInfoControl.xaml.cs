/*
 * Code-behind for a user control whose only work is loading its XAML-defined layout through
 * InitializeComponent.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.MainInterface.CurrentContext;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
    /// <summary>
    /// Interaction logic for GeneralPivotInfoControl.xaml
    /// </summary>
    public partial class GeneralPivotInfoControl : UserControl
    {
        public GeneralPivotInfoControl()
        {
            InitializeComponent();
        }
    }
}
