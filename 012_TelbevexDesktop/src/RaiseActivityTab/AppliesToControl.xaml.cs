using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Base.Business;
using Telbevex.WpfInterop;

using CustomChromeLibrary;

namespace Telbevex.Desktop.RaiseActivityTab
{
  public partial class AppliesToControl : UserControl
  {
    private AppliesTo_VM? _vm;

    public AppliesToControl()
    {
      InitializeComponent();
      // The view model can be swapped at any time, so the handler is moved over each time.
      DataContextChanged += (_, _) => Wire();
    }

    /// <summary>
    /// Tracks the DataContext being set so that we can handle dialog requests
    /// </summary>
    private void Wire()
    {
      // Unhooking the previous view model keeps one request from opening a dialog twice.
      if (_vm != null)
        _vm.DialogRequested -= OnDialogRequested;

      _vm = DataContext as AppliesTo_VM;

      if (_vm != null)
        _vm.DialogRequested += OnDialogRequested;
    }

    /// <summary>
    /// Handles the different dialog requests and updates the view model in line with the results of the dialog
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="kind"></param>
    private void OnDialogRequested(object? sender, AppliesToRules.Kind kind)
    {
      if (_vm == null) return;
      try
      {
        // Spreadsheet and None are not handled here and do nothing.
        switch (kind)
        {
          case AppliesToRules.Kind.Items:
            {
              var win = new SelectAssetItemsWindow(_vm.SelectedObjects.ToList());
              if (ModalDialog.Show(win, null).GetValueOrDefault())
              {
                // Only a confirmed dialog changes the choice; cancelling leaves it as it was.
                _vm.SetItems(win.Items);
              }
            }
            break;

          case AppliesToRules.Kind.Descriptions:
            {
              var win = new DescribeActivityWindow(_vm.AdhocDescriptions);
              if (ModalDialog.Show(win, null).GetValueOrDefault())
              {
                _vm.SetDescriptions(win.Descriptions);
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        Display.Notify("Error", ex.Message, Display2.Category.Error);
      }
    }
  }
}
