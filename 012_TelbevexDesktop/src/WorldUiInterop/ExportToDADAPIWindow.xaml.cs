/*
 * Window that prepares an export of spreadsheet activities to the dad API and runs it when Go is
 * clicked. Init takes the spreadsheet's selected activities, or every row when none are selected,
 * and hands them with the spreadsheet's _qq and _qr to a new ExportToDADApi_VM set as DataContext.
 * Go later reuses that view model and _qr, so Init must run before Go is clicked.
 */
using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.Desktop.WorldUiInterop.ViewModels;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Search;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.WorldUiInterop;

public partial class ExportToDADAPIWindow : CustomChromeWindow
{
    private SpreadsheetControl _sc;

    public ExportToDADAPIWindow()
    {
        this.InitializeComponent();
        this.btnClose.Click += OnBtnClose_Click;
        this.btnGo.Click += OnBtnGo_Click;
    }

    /// <summary>
    /// async void: an error in vm.Init is shown here and Go is turned off; the window may be
    /// shown before the view model finishes loading.
    /// </summary>
    public async void Init(SpreadsheetControl sc)
    {
        _sc = sc;

        List <ActivityInstance>? selectedai = sc.GetSelectedActivities();

        // With nothing selected, every grid row is marked selected and added, so the export covers
        // the whole sheet.
        if(selectedai == null || selectedai.Count == 0)
        {
            selectedai = new List<ActivityInstance>();
            EditorGrid_VM eg = (EditorGrid_VM)sc.ediGrid.DataContext;
            foreach (ColumnarRow_VM r in eg.Rows)
            {
                r.IsSelected = true;
                selectedai.Add(r.ai);
            }
        }

        ExportToDADApi_VM vm = new ExportToDADApi_VM();
        this.DataContext = vm;
        try
        {
            await vm.Init(selectedai, sc._qq, _sc._qr);
        }
        catch (Exception ex)
        {
            // A failed load leaves the window open but without a way to start the export.
            this.btnGo.IsEnabled = false;
            Display2.ErrorDialog("Export to DAD", ex.Message);
        }

        return;
    }

    private void OnBtnClose_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void OnBtnGo_Click(object sender, RoutedEventArgs e)
    {
        // Block repeated clicks and async reentrancy while the export runs.
        this.btnGo.IsEnabled = false;
        // The cast relies on Init having set this view model; this handler does not re-enable the
        // button after GoAsync finishes.
        ExportToDADApi_VM vm = (ExportToDADApi_VM)this.DataContext;

        await vm.GoAsync(_sc._qr);
        return;
    }
}
