using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.WpfInterop;
using System;
using System.Threading.Tasks;
using static Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class Cell_VM : BaseCell_VM
  {
    public string? header_text { get; set; }

    public string? verbose_text { get; set; }

    public bool header_visible { get; set; } = true;

    /// <summary>
    /// This actually means that the cell span 2 cell WIDTHS. 
    /// For example, if CellWidth = 100, and this bool is true, then this cell will span 200.
    /// </summary>
    public bool IsFullWidthCell { get; set; } = false;

    /// <summary>
    /// Does nothing by default. Subclasses override it to load content asynchronously.
    /// </summary>
    public virtual async Task Init()
    {
    }

    #region BaseClass Implementation

    public override void CalcMyWidthUsingVM()
    {
      CellWidth = 20;
    }

    #endregion

    #region StaticMethods

    /// <summary>
    /// Null passes through. Otherwise RemoveFromEnd is applied first, then each remaining delim
    /// becomes a line break.
    /// </summary>
    public static string? GetWrapValue(string? v, string delim)
    {
      if (v != null)
      {
        v = Telbevex.Base.Helpers.RemoveFromEnd(v, delim);
        v = v.Replace(delim, Environment.NewLine);
      }
      return v;
    }

    #endregion
  }
}
