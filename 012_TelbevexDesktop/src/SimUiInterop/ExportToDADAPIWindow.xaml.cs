/*
 * Exports activities from a spreadsheet through an export view model. Init must be called first:
 * it stores the spreadsheet control and takes its selected activities, or selects and takes every
 * grid row when none are selected. It then sets a new view model as DataContext and initialises it
 * with the pipe, the activities and the spreadsheet's _qq and _qr. Go disables itself and hands
 * _qr to the view model's GoAsync; Close just closes the window.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Desktop.Spreadsheet;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Telbevex.Desktop.SimUiInterop
{
  public partial class ExportToDADAPIWindow : CustomChromeWindow
  {
    #region private vars

    private SpreadsheetControl _sc;

    #endregion

    #region ctors

    public ExportToDADAPIWindow()
    {
      InitializeComponent();

      this.btnClose.Click += OnBtnClose_Click;
      this.btnGo.Click += OnBtnGo_Click;
    }

    #endregion

    #region init methods

    public async void Init(SpreadsheetControl sc)
    {
      this._sc = sc;

      List<ActivityInstance> ais = sc.GetSelectedActivities();

      // Null and empty selections both fall back to all rows, and each row is marked selected so
      // the grid shows what is exported.
      if (ais == null || ais.Count == 0)
      {
        // Get all the activities on the screen
        ais = new List<ActivityInstance>();
        var vm = (Telbevex.Desktop.Spreadsheet.Editors.GridControl_VM)(sc.ediGrid.DataContext);
        foreach (var r in vm.Rows)
        {
          r.IsSelected = true;
          ais.Add(r.ai);
        }
      }

      ViewModels.ExportToDADApi_VM exportToDADApi_VM = new ViewModels.ExportToDADApi_VM();
      // Set before the await so the window is bound to the view model while it loads.
      this.DataContext = exportToDADApi_VM;
      await exportToDADApi_VM.Init(GeneralContext.pipeAE, ais, sc._qq, _sc._qr);
    }

    #endregion

    #region event handlers

    private void OnBtnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private async void OnBtnGo_Click(object sender, RoutedEventArgs e)
    {
      // Disabled before the await so the export cannot start twice; nothing here enables it again.
      btnGo.IsEnabled = false;
      var vm = (ViewModels.ExportToDADApi_VM)(this.DataContext);
      await vm.GoAsync(this._sc._qr);
    }

    #endregion
  }
}
