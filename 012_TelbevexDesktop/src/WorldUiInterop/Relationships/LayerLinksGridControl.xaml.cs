/*
 * Code-behind for a Grid-derived control that builds its XAML layout on construction and exposes a
 * public group-box height constant of 75 for other code to read.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.BindableMVVMGrid;
using static System.Windows.Controls.Grid;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.Relationships{
/// <summary>
/// Interaction logic for LayerLinksGridControl.xaml
/// </summary>
public partial class LayerLinksGridControl : Grid
{
  public const double GRPBOX_HEIGHT = 75;
  public LayerLinksGridControl()
  {
    InitializeComponent();
  }
}
}
