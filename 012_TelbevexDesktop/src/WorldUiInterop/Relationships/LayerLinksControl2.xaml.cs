/*
 * Code-behind for a Grid-derived control whose constructor calls InitializeComponent, which builds
 * the element tree declared in the matching XAML before the control is used.
 */
using System.Windows;
using System.Windows.Controls;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.Relationships{
/// <summary>
/// Interaction logic for LayerLinksControl2.xaml
/// </summary>
public partial class LayerLinksControl2 : Grid
{
  public LayerLinksControl2()
  {
    InitializeComponent();
  }
  public void AutoSizeAllColumns()
  {
  }
  public void ContextIdleCall(ItemsControl itemsPanel)
  {
  }
}
}
