/*
 * Row control for the layer-links grid. On initialization it asks its data-context row model to
 * add its columns to the row's Grid, and afterwards it can report one width per column so a caller
 * can auto-fit them. A right-click on the background rectangle builds a context menu for the row's
 * object and opens it once the menu is prepared. The right-click handler is attached in the
 * constructor and detached by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telbevex.Base.Objects;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.Desktop.WorldUiInterop.ContextFunctions;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.Relationships{
/// <summary>
/// Interaction logic for LayerLinksRowControl.xaml
/// </summary>
public partial class LayerLinksRowControl : Grid, IRowControl, IDisposable
{
  #region Constructors
  public LayerLinksRowControl()
  {
    InitializeComponent();
    rectBG.MouseRightButtonDown += Row_MouseRightButtonDown;
  }
  #endregion
  //===================================================
  #region Dispose Pattern
  private bool disposedValue = false;
  /// <summary>
  /// disposedValue makes repeated Dispose calls do nothing, and only the disposing path detaches
  /// the right-click handler.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if(!disposedValue)
    {
      if(disposing)
      {
        rectBG.MouseRightButtonDown -= Row_MouseRightButtonDown;
      }
      disposedValue = true;
    }
  }
  public void Dispose()
  {
    Dispose(disposing: true);
    GC.SuppressFinalize(this);
  }
  #endregion
  //===================================================
  #region Handle Grid Initialization
  Grid _myGrid = null;
  private void Grid_Initialized(object? sender, EventArgs e)
  {
    // Only the first Initialized event that has a sender captures the grid.
    if(_myGrid == null && sender != null)
    {
      _myGrid = (Grid)sender;
      // The cast throws if DataContext is some other type. A null DataContext skips column
      // creation, and because _myGrid is already set, a later Initialized event will not retry.
      BaseRow_VM baseRow = (BaseRow_VM)this.DataContext;
      if(baseRow != null) 
        baseRow.AddColumnsToGrid(_myGrid, true);
    }
  }
  #endregion
  #region Create Column Definitions
  /// <summary>
  /// Returns one width per child of the captured grid, in child order. The list is empty before
  /// Grid_Initialized has run or when the grid has no children.
  /// </summary>
  public List<double> GetAutoFitColumnMeasurements()
  {
    List<double> measuredWidths = new List<double>();
    if(_myGrid!=null && _myGrid.Children.Count > 0)
    {
      foreach(var contentPresenter in _myGrid.Children)
      {
        // Each child must be a ContentPresenter. Its first visual child's DesiredSize, from the
        // last layout measure, is the starting width.
        UIElement child = (UIElement)VisualTreeHelper.GetChild((ContentPresenter)contentPresenter,0);
        double maxWidth = child.DesiredSize.Width;
        if(child is TextBox)
        {
          TextBox tb = (TextBox)child;
          // Text longer than 10 characters is measured as one unwrapped line plus the left and
          // right margins, and that width wins when it is larger. For example, a box with a
          // desired width of 120 whose text spans 300 on one line, with margins of 4 and 4,
          // reports 308.
          if(tb.Text.Length > 10)
          {
            Typeface typeface = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
            double singleLineWidth = new FormattedText(tb.Text, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, typeface, tb.FontSize, Brushes.Black).Width + tb.Margin.Left + tb.Margin.Right;
            if(singleLineWidth > maxWidth) maxWidth = singleLineWidth; 
          }
          else if(tb.Text.Length == 0)
          {
            // An empty TextBox reports 0, so it never widens its column.
            maxWidth = 0.0;
          }
        }
        measuredWidths.Add(maxWidth);
      }
    }
    return measuredWidths;
  }
  #endregion
  //====================================================
  #region Mouse events for context menus
  private async void Row_MouseRightButtonDown(object? sender, MouseButtonEventArgs e)
  {
    LayerLinksRow_VM vm = (LayerLinksRow_VM)this.DataContext;
    var menu = new ContextFunctions.Menu();
    // The menu opens only when preparation for the row's object succeeds.
    if( await menu.PrepForPopupAsync(new List<Obj>{vm.item.xobj}))
    {
      menu.IsOpen = true;
    }
    // The click is marked handled whether or not the menu opened, so routing stops here.
    e.Handled = true;
  }
  #endregion
}
}
