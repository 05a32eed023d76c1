/*
 * Cell view model that carries either a text caption or an icon image; each constructor sets only
 * one, leaving the other null.
 */
using System.Windows.Media;
using Telbevex.UI.Core.Cells;
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.Relationships{
public class LayerLinksCell_VM : BaseCell_VM
{
  public string ValueString {get; set;}
  public ImageSource Icon {get; set;}
  public LayerLinksCell_VM(string caption)
  {
    ValueString = caption;
  }
  public LayerLinksCell_VM(ImageSource icon)
  {
    Icon = icon;
  }
}
}
