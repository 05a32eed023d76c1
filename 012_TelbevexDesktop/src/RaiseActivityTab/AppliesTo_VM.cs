/*
 * Holds what a new activity applies to: picked objects, ad hoc descriptions, a spreadsheet, or
 * nothing yet (Kind None). SetItems, SetDescriptions, SetSpreadsheet and ClearChoice each reset
 * the other kind's data and then assign Kind. The Kind setter calls NotifyStatusChanged, which
 * rebuilds Chips, raises change notifications for the derived properties and fires StatusChanged.
 * The commands open no dialogs themselves: they raise DialogRequested or invoke
 * SpreadsheetRequested, and a dialog's result comes back through SetItems or SetDescriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

using Prism.Commands;

namespace Telbevex.Desktop.RaiseActivityTab
{
  public class AppliesTo_VM : Base_VM
  {
    public ObservableCollection<Obj> SelectedObjects { get; } = new ObservableCollection<Obj>();

    public List<string> AdhocDescriptions { get; private set; } = new List<string>();

    public ObservableCollection<string> Chips { get; } = new ObservableCollection<string>();

    public AppliesTo_VM()
    {
      ChooseItemsCommand = new DelegateCommand(() => DialogRequested?.Invoke(this, AppliesToRules.Kind.Items));
      ChooseDescriptionsCommand = new DelegateCommand(() => DialogRequested?.Invoke(this, AppliesToRules.Kind.Descriptions));
      // The spreadsheet choice is committed before SpreadsheetRequested runs, so its handler
      // already sees Kind as Spreadsheet, and the kind switches even with no handler set.
      ChooseSpreadsheetCommand = new DelegateCommand(() => { SetSpreadsheet(); SpreadsheetRequested?.Invoke(); });

      ChangeCommand = new DelegateCommand(() =>
      {
        // Reopens the current choice: Spreadsheet invokes SpreadsheetRequested, Items or
        // Descriptions raise DialogRequested with that kind, and None does nothing.
        if (Kind == AppliesToRules.Kind.Spreadsheet)
          SpreadsheetRequested?.Invoke();
        else if (Kind != AppliesToRules.Kind.None)
          DialogRequested?.Invoke(this, Kind);
      });

      ChooseDifferentlyCommand = new DelegateCommand(ClearChoice);
    }

    public DelegateCommand ChooseItemsCommand { get; }
    public DelegateCommand ChooseDescriptionsCommand { get; }
    public DelegateCommand ChooseSpreadsheetCommand { get; }
    public DelegateCommand ChangeCommand { get; }
    public DelegateCommand ChooseDifferentlyCommand { get; }

    public event EventHandler<AppliesToRules.Kind>? DialogRequested;
    /// <summary>
    /// A settable delegate rather than an event, so each assignment replaces the previous handler.
    /// </summary>
    public Action? SpreadsheetRequested { get; set; }
    public event EventHandler? StatusChanged;

    public AppliesToRules.Kind Kind
    {
      get => _kind;
      // The old value is not compared, so setting the same kind again still rebuilds the chips and
      // raises every notification.
      private set
      {
        _kind = value;
        NotifyStatusChanged();
      }
    }
    private AppliesToRules.Kind _kind = AppliesToRules.Kind.None;

    public int SelectedOption
    {
      get
      {
        switch (Kind)
        {
          case AppliesToRules.Kind.Descriptions: return 1;
          case AppliesToRules.Kind.Items: return 2;
          case AppliesToRules.Kind.Spreadsheet: return 3;
          default: return 0;
        }
      }
    }

    public bool IsSpreadsheetOption => Kind == AppliesToRules.Kind.Spreadsheet;
    /// <summary>
    /// Only the active kind's collection is counted; Spreadsheet and None give 0. For example,
    /// Items with three selected objects gives 3.
    /// </summary>
    private int Count =>
      Kind == AppliesToRules.Kind.Items ? SelectedObjects.Count :
      Kind == AppliesToRules.Kind.Descriptions ? AdhocDescriptions.Count : 0;

    /// <summary>
    /// Always false for Spreadsheet and None, whatever the validation message says.
    /// </summary>
    public bool IsOk => (Kind == AppliesToRules.Kind.Items || Kind == AppliesToRules.Kind.Descriptions) && ValidationMessage.Length == 0;

    /// <summary>
    /// Unlike Count, this always passes the object count and the descriptions, whatever the Kind.
    /// </summary>
    public string ValidationMessage => AppliesToRules.ValidationMessage(Kind, SelectedObjects.Count, AdhocDescriptions);

    public string FooterText => AppliesToRules.FooterText(Kind, Count);

    public string RaiseButtonText => AppliesToRules.RaiseButtonText(Kind, Count);

    public bool ShowChoices => Kind == AppliesToRules.Kind.None;
    public bool ShowSummary => Kind != AppliesToRules.Kind.None;
    public bool CanChange => Kind == AppliesToRules.Kind.Items || Kind == AppliesToRules.Kind.Descriptions;
    public string SummaryTitle => AppliesToRules.SummaryTitle(Kind, Count);
    public bool IsItems => Kind == AppliesToRules.Kind.Items;
    public bool IsDescriptions => Kind == AppliesToRules.Kind.Descriptions;

    /// <summary>
    /// Refreshes the description of the currently selected items
    /// </summary>
    private void RefreshChips()
    {
      Chips.Clear();
      if (Kind == AppliesToRules.Kind.Items)
      {
        foreach (var item in SelectedObjects)
          Chips.Add(item?.D ?? "");
      }
      else if (Kind == AppliesToRules.Kind.Descriptions)
      {
        foreach (var description in AdhocDescriptions)
          Chips.Add(description);
      }
    }

    public void SetItems(IEnumerable<Obj> items)
    {
      SelectedObjects.Clear();
      // Drops nulls and duplicates by id, keeping the first occurrence in the given order, so ids
      // 4, 7, 4 become 4, 7.
      foreach (var o in items)
        if (o != null && !SelectedObjects.Any(x => x.id == o.id))
          SelectedObjects.Add(o);

      // The list is replaced, not cleared, so a list handed out earlier keeps its old contents.
      AdhocDescriptions = new List<string>();
      // Kind is assigned last, so the notification it triggers sees the final collections.
      Kind = AppliesToRules.Kind.Items;
    }

    public void SetDescriptions(IEnumerable<string> descriptions)
    {
      AdhocDescriptions = AppliesToRules.CleanDescriptions(descriptions);
      SelectedObjects.Clear();
      Kind = AppliesToRules.Kind.Descriptions;
    }

    public void SetSpreadsheet()
    {
      SelectedObjects.Clear();
      AdhocDescriptions = new List<string>();
      Kind = AppliesToRules.Kind.Spreadsheet;
    }

    public void ClearChoice()
    {
      SelectedObjects.Clear();
      AdhocDescriptions = new List<string>();
      Kind = AppliesToRules.Kind.None;
    }

    public void NotifyStatusChanged()
    {
      // Chips are rebuilt before the notifications, so bindings that read them get the new state.
      RefreshChips();
      foreach (var name in new[] { nameof(Kind), nameof(SelectedOption), nameof(IsSpreadsheetOption),
                                   nameof(IsOk), nameof(ValidationMessage), nameof(FooterText),
                                   nameof(RaiseButtonText), nameof(ShowChoices), nameof(ShowSummary),
                                   nameof(CanChange), nameof(SummaryTitle), nameof(IsItems),
                                   nameof(IsDescriptions) })
        RaisePropertyChanged(name);

      StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    /* Each new activity starts from a clean slate */
    public void Reset()
    {
      ClearChoice();
    }
  }
}
