/*
 * Code-behind for the status overview card. Clicks on legend rows and donut slices go to the view
 * model's Pick. A click on a folder row goes to OpenAsync, and any failure is shown as an error
 * notification. On each resize the grid switches between a side-by-side and a stacked layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.StatusOverview
{
  public partial class StatusOverviewCard : UserControl
  {
    public StatusOverviewCard()
    {
      InitializeComponent();
      // StackBelow decides from the new width whether to stack.
      SizeChanged += (_, e) => ApplyLayout(StatusBreakdownRules.StackBelow(e.NewSize.Width));
    }

    /// <summary>
    /// Holds the layout last applied, so ApplyLayout changes the grid only when that layout flips.
    /// </summary>
    bool _stacked;

    StatusOverview_VM Vm => DataContext as StatusOverview_VM;

    void LegendRow_Click(object sender, RoutedEventArgs e)
    {
      if ((sender as FrameworkElement)?.DataContext is StatusLegendRow_VM row)
        Vm?.Pick(row.BucketIndex);
    }

    void Slice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if ((sender as FrameworkElement)?.DataContext is DonutSlice_VM slice)
      {
        Vm?.Pick(slice.BucketIndex);
        // Marks the routed event handled so it stops bubbling.
        e.Handled = true;
      }
    }

    async void FolderRow_Click(object sender, RoutedEventArgs e)
    {
      // This handler is async void and nothing awaits it, so exceptions from OpenAsync must be
      // caught here.
      if ((sender as FrameworkElement)?.DataContext is not StatusFolderRow_VM row || Vm == null) return;
      try { await Vm.OpenAsync(row); }
      catch (Exception ex) { Display.Notify("Could not open the folder", ex.Message, Display2.Category.Error); }
    }

    void ApplyLayout(bool stacked)
    {
      if (stacked == _stacked) return;
      _stacked = stacked;
      // When stacked, the left column fills the width but its panel is capped at 300, and the
      // right panel moves under it into row 1, column 0. Otherwise the left column is a fixed 300
      // and the right panel fills the rest.
      colLeft.Width = stacked ? new GridLength(1, GridUnitType.Star) : new GridLength(300);
      colRight.Width = stacked ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
      leftPanel.MaxWidth = stacked ? 300 : double.PositiveInfinity;
      Grid.SetRow(rightPanel, stacked ? 1 : 0);
      Grid.SetColumn(rightPanel, stacked ? 0 : 1);
      rightPanel.Margin = stacked ? new Thickness(0, 18, 0, 0) : new Thickness(32, 0, 0, 0);
    }
  }
}
