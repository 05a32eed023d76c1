/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityTab
{
  public partial class RaiseActivityTab : UserControl
  {
    public RaiseActivityTab()
    {
      InitializeComponent();
    }
  }
}
