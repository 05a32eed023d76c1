using Telbevex.Base;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Desktop.DesktopTreeMVVM;
using Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace Telbevex.Desktop.Spreadsheet
{
  /// <summary>
  /// Interaction logic for SpreadsheetsControl.xaml
  /// </summary>
  public partial class SpreadsheetsControl : UserControl, IDisposable
  {
    public List<SpreadsheetControl> controls { get; private set; } = new List<SpreadsheetControl>();
    public SpreadsheetsControl()
    {
      InitializeComponent();

      //Set up event handler for when TabbedNavigatorControls are changed.
      tabs.SelectionChanged += Tabs_SelectionChanged;

      DataContext = new Spreadsheets_VM();
    }

    public async Task<SpreadsheetControl> AddSpreadsheet(ActivitySubsetDefinition_VM subset)
    {
      Spreadsheets_VM vm = (Spreadsheets_VM)DataContext;
      // The caption is the running counter, not the tab position, so captions keep rising after
      // tabs close: opening three sheets and closing one gives captions 1, 2, 3, then 4 next.
      Spreadsheet_VM spreadsheet_vm = new Spreadsheet_VM(subset, $"{vm.CurrentIndex}");

      vm.spreadsheet_vms.Add(spreadsheet_vm);
      vm.CurrentIndex++;

      //Important that the following is awaited.
      SpreadsheetControl sc = new SpreadsheetControl();
      // The control is added before the view model is used elsewhere, keeping controls and
      // spreadsheet_vms at matching indexes; the remove handlers rely on that pairing.
      controls.Add(sc);
      await sc.Init_RefreshAfterThis(spreadsheet_vm);

      // Whether the picker starts collapsed depends on how the sheet was opened.
      var exportOpenPath = subset.savedScope != null
                           && subset.savedScope.C == Telbevex.Base.Objects.PivotTree.SavedScope.ScopeSource.PivotTree;
      if (SpreadsheetSheetRules.PickerStartsCollapsed(subset.sso != null,
                                                      exportOpenPath,
                                                      subset.IsWholeTreeOfCurrentApp))
        sc.CollapsePickerAtOpen();

      //Important that we do NOT await the next 3 statements
      sc.RemoveThisSpreadsheet += Sc_RemoveThisSpreadsheet;
      sc.RemoveAllSpreadsheets += Sc_RemoveAllSpreadsheets;
      // Selecting the new last tab raises SelectionChanged, which shows this control in
      // grdContent.
      tabs.SelectedIndex = tabs.Items.Count - 1;
      if (subset.sso != null) await sc.Refresh(true);
      else                    await sc.Refresh(false);

      return sc;
    }

    private async void Sc_RemoveThisSpreadsheet(object sender, EventArgs e)
    {
      // The selected tab is the one closed, whichever sheet raised the event.
      int zero_based_index = tabs.SelectedIndex;
      if (zero_based_index < 0 || zero_based_index >= controls.Count)
        return;

      var closing = controls[zero_based_index];
      if (closing != null && closing.HasUnsavedEdits())
        if (!CloseSheetsWindow.Confirm("Close spreadsheet",
                SpreadsheetSheetRules.CloseOnePrompt(SheetName(zero_based_index)), "Close")) return;

      if (closing != null)
      {
        await closing.ClosePreparation();
        closing.Dispose();
      }

      // Checked again after the awaits, since the list can have changed while ClosePreparation
      // ran.
      if (zero_based_index >= controls.Count)
        return;

      // Both lists are removed at the same index so they stay paired.
      controls.RemoveAt(zero_based_index);
      (DataContext as Spreadsheets_VM).spreadsheet_vms.RemoveAt(zero_based_index);

      if (zero_based_index > 0)
        tabs.SelectedIndex = zero_based_index - 1; //Will trigger a change and remove spreadsheet via control index change.
      else //From above we should never have zero_based_index == -1, so it must be zero. And therefore we have no tabs left so Collapse the SpreadhseetControl.
        Tabs_SelectionChanged(tabs, null); //Will trigger a change and remove spreadsheet via control index change, and will return early because we have no tabs.
      // A forced collection after closing, to release the disposed sheet's memory.
      GC.Collect();
    }
    private async void Sc_RemoveAllSpreadsheets(object sender, EventArgs e)
    {
      var unsaved = new List<string>();
      for (int i = 0; i < controls.Count; i++)
        if (controls[i] != null && controls[i].HasUnsavedEdits()) unsaved.Add(SheetName(i));
      // One prompt covers all sheets, listing the ones with unsaved edits; cancelling leaves every
      // sheet open.
      if (!CloseSheetsWindow.Confirm("Close all spreadsheets",
              SpreadsheetSheetRules.CloseAllPrompt(controls.Count, unsaved), "Close all")) return;

      (DataContext as Spreadsheets_VM).spreadsheet_vms.Clear(); //Prevent Manage_VM event from firing which will cause this non-existent SpreadsheetControl to become automatically selected later on
      foreach (SpreadsheetControl sc in controls)
      {
        if (sc != null)
        {
          await sc.ClosePreparation();
          sc.Dispose();
        }
      }
      controls.Clear();
      GC.Collect();
    }

    // The tab name, for the unsaved-changes prompt.
    private string SheetName(int zero_based_index)
    {
      var sheets = (DataContext as Spreadsheets_VM);
      var vm = zero_based_index < sheets.spreadsheet_vms.Count ? sheets.spreadsheet_vms[zero_based_index] : null;
      // Falls back to the one-based position when the view model is missing.
      return SpreadsheetSheetRules.SheetName(vm?.tabCaption ?? $"{zero_based_index + 1}", vm?.subset?.vm_Context?.LineWhere);
    }

    //used by ManageControl to figure out if newly selected Spreadsheet is contained here
    public bool Contains(Spreadsheet_VM vm) { return vm != null && (DataContext as Spreadsheets_VM)?.spreadsheet_vms.Contains(vm) == true; }
    public bool Select (Spreadsheet_VM vm)
    {
      if (!Contains(vm))
        return false;

      tabs.SelectedItem = vm;
      return true;
    }
    private void ChangeActiveSpreadsheet(int zero_based_index)
    {
      grdContent.Children.Clear();
      // A negative index, as when no tab is selected, leaves the content area empty.
      if (zero_based_index < 0)
        return;

      if (zero_based_index > controls.Count - 1)
        throw new IndexOutOfRangeException("Controls array.");

      grdContent.Children.Add(controls[zero_based_index]);
    }

    public void Dispose()
    {
      grdContent.Children.Clear();
      if (controls != null)
      {
        foreach (var c in controls)
        {
          c.RemoveThisSpreadsheet -= Sc_RemoveThisSpreadsheet;
          c.RemoveAllSpreadsheets -= Sc_RemoveAllSpreadsheets;
        }
        controls.Clear();
        // After Dispose, controls is null, so AddSpreadsheet and the remove handlers must not run
        // again.
        controls = null;
      }
    }
    private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Spreadsheet_VM vm = (Spreadsheet_VM)tabs.SelectedItem;
      // IndexOf gives -1 for a null or unknown selection, which clears the content.
      int index = (DataContext as Spreadsheets_VM).spreadsheet_vms.IndexOf(vm);

      ChangeActiveSpreadsheet(index);
    }
  }

  public class Spreadsheets_VM : Base_VM
  {
    /// <summary>
    /// Starts at 1 and only grows; it names tabs and is never reused.
    /// </summary>
    public int CurrentIndex = 1;
    public ObservableCollection<Spreadsheet_VM> spreadsheet_vms { get; private set; } = new ObservableCollection<Spreadsheet_VM>();

    public Spreadsheets_VM() { }
  }

  public class Spreadsheet_VM : Base_VM
  {
    private AppWorkflows.TrackedJob_VM _bandJob;

    public ActivitySubsetDefinition_VM subset { get; set; }
    public string tabCaption { get; private set; }
    public SSAttribsCore_VM Core { get; private set; }

    // Titles for the PDF export; null when none were set.
    public string[] PdfTitles { get; set; }

    // Page setup for the PDF export; null when none was chosen.
    public SpreadsheetPageSetup? PdfPageSetup { get; set; }

    // The scope name shown for this sheet's jobs: the subset's Line selection.
    public string JobScopeName => subset?.vm_Context?.LineWhere;

    // The job shown in this sheet's band; null when there is none.
    public AppWorkflows.TrackedJob_VM BandJob
    {
      get => _bandJob;
      set
      {
        // Same instance is a no-op, so no change notifications fire.
        if (ReferenceEquals(_bandJob, value)) return;
        _bandJob = value;
        RaisePropertyChanged(nameof(BandJob));
        // HasBandJob derives from BandJob, so both are raised together.
        RaisePropertyChanged(nameof(HasBandJob));
      }
    }
    public bool HasBandJob => _bandJob != null;

    // Whether a backend job currently locks this sheet.
    bool _isJobLocked;
    public bool IsJobLocked
    {
      get { return _isJobLocked; }
      set { if (_isJobLocked == value) return; _isJobLocked = value; RaisePropertyChanged(nameof(IsJobLocked)); }
    }
    public Spreadsheet_VM(ActivitySubsetDefinition_VM subset, string tabCaption)
    {
      this.subset = subset;
      this.tabCaption = tabCaption;

      Update_Busy_Status(true, "Initialising...");

      Core = new SSAttribsCore_VM();
    }
  }
}
