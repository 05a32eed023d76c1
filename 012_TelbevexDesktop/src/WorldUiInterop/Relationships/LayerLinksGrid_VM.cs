/*
 * Builds the view model for one relationships layer: the constructor copies the layer name and
 * wraps each item of the layer in a row view model, passing the same image cache object to every
 * row.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;
using static Telbevex.Base.Objects.DbConnInfo;
using Telbevex.Base.Objects.Dad;
using Telbevex.UI.Core.Cells;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.Relationships{
public class LayerLinksGrid_VM
{
  #region Public Properties
  public string Layer_Name {get; private set;}
  #endregion
  Relationships_Layer _item;
  public List<LayerLinksRow_VM> Rows {get; set;} = new List<LayerLinksRow_VM>();
  public LayerLinksGrid_VM(Relationships_Layer source_item, CachedImages ci)
  {
    _item = source_item;
    // A null source leaves Layer_Name null and Rows as an empty list.
    if(_item == null) return;
    this.Layer_Name = _item.Layer_Name;
    int i = 0;
    // A layer whose Items is null yields zero rows.
    if(_item.Items != null)
    {
      foreach(Relationships_Item item in _item.Items)
      {
        this.Rows.Add(new LayerLinksRow_VM(item, ci));
        i++;
      }
    }
  }
}
}
