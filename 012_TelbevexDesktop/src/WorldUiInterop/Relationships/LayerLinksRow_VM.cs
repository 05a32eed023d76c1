/*
 * View model for one row of the layer-links grid. It copies the display text fields from a
 * relationships item and resolves an icon kind and brush for it, and the row height is a fixed
 * constant.
 */
using System.Windows;
using System.Windows.Media;
using Telbevex.Base.Objects;
using static Telbevex.Base.Objects.DbConnInfo;
using Telbevex.Base.Objects.Dad;
using Telbevex.UI.Core.Cells;
using Telbevex.WpfInterop.Icons;
using Material.Icons;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.Relationships{
public class LayerLinksRow_VM
{
  public const double ROW_HEIGHT = 31.0;
  #region Public properties
  public Relationships_Item item {get; private set;}
  #endregion
  public double RowHeight {get{return ROW_HEIGHT;}}
  public MaterialIconKind IconKind {get; set;}
  public Brush IconBrush {get; set;}
  public string D {get; set;}
  public string Location {get; set;}
  public string Type {get; set;}
  public LayerLinksRow_VM(Relationships_Item source_item, CachedImages ci)
  {
    this.item = source_item;
    // The icon style is chosen from Category.Unknown plus the item object's B and C values, and
    // the brush is then resolved from that same style.
    IconStyle style = IconCatalog.ForXObj(Category.Unknown, item.xobj.B, item.xobj.C);
    IconKind = style.Kind;
    IconBrush = IconBrushKeys.ResolveBrush(style);
    D = item.D;
    Location = item.Location;
    Type = item.Type;
  }
}
}
