using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Telbevex.Base.Business;
using Telbevex.WpfInterop;

using Prism.Commands;

namespace Telbevex.Desktop.RaiseActivityTab
{
  /// <summary>
  /// One slot on the add-unlisted screen
  /// </summary>
  public class DescriptionLine_VM : Base_VM
  {
    private readonly Action<DescriptionLine_VM, string> _onText;
    private string _text;

    public DescriptionLine_VM(string text, Action<DescriptionLine_VM, string> onText)
    {
      _text = text;
      _onText = onText;
    }

    public string Text
    {
      get => _text;
      set
      {
        // Null is stored as empty so IsBlank and the counts never see null.
        if (value == null) value = "";
        if (value == _text) return;

        _text = value;
        RaisePropertyChanged(nameof(Text));
        RaisePropertyChanged(nameof(CountText));
        RaisePropertyChanged(nameof(IsOver));
        RaisePropertyChanged(nameof(IsBlank));

        // Runs after the notifications so the owner sees the new text.
        _onText(this, value);
      }
    }

    public string CountText => AppliesToRules.CountText(_text);
    public bool IsOver => AppliesToRules.IsOverLength(_text);
    public bool IsBlank => _text.Trim().Length == 0;

    public DelegateCommand? RemoveCommand { get; set; }

    public void RefreshBlank() => RaisePropertyChanged(nameof(IsBlank));
  }

  /// <summary>
  /// View model for the add-unlisted screen, one description per slot
  /// </summary>
  public class DescribeActivity_VM : Base_VM
  {
    /// <summary>
    /// Suppresses the recursion caused by splitting while a slot is still settling
    /// </summary>
    private bool _splitting;

    public ObservableCollection<DescriptionLine_VM> Lines { get; } = new ObservableCollection<DescriptionLine_VM>();

    public DescribeActivity_VM(IEnumerable<string> current)
    {
      foreach (var description in AppliesToRules.CleanDescriptions(current))
        Lines.Add(NewLine(description));

      EnsureTrailingBlank();
      Refresh();
    }

    /// <summary>
    /// The descriptions entered so far, cleaned
    /// </summary>
    public List<string> Descriptions =>
      AppliesToRules.CleanDescriptions(Lines.Select(l => l.Text));

    public bool CanAccept => AppliesToRules.CanUseDescriptions(Lines.Select(l => l.Text));

    private string _summary = "";
    public string Summary
    {
      get => _summary;
      private set { _summary = value; RaisePropertyChanged(nameof(Summary)); }
    }

    private string _okText = "";
    public string OkText
    {
      get => _okText;
      private set { _okText = value; RaisePropertyChanged(nameof(OkText)); }
    }

    private DescriptionLine_VM NewLine(string text)
    {
      var line = new DescriptionLine_VM(text, OnText);
      line.RemoveCommand = new DelegateCommand(() => Remove(line));
      return line;
    }

    /// <summary>
    /// Splits the entry into slots as soon as a ';' is typed
    /// </summary>
    private void OnText(DescriptionLine_VM line, string text)
    {
      // Set while SplitInto assigns the first part, so that assignment does not split again or
      // tidy slots mid-insert.
      if (_splitting) return;

      if (text.Contains(';'))
        SplitInto(line, text);

      EnsureTrailingBlank();
      Refresh();
    }

    /// <summary>
    /// A paste can cover several slots at once instead of one keystroke at a time
    /// </summary>
    public void PasteInto(DescriptionLine_VM line, string pasted)
    {
      var existing = line.Text;
      // A blank slot takes the paste as it is; otherwise the paste is joined after the existing
      // text on a new line, so both become separate entries.
      SplitInto(line, existing.Trim().Length == 0 ? pasted : existing + "\n" + pasted);

      EnsureTrailingBlank();
      Refresh();
    }

    private void SplitInto(DescriptionLine_VM line, string text)
    {
      var parts = AppliesToRules.SplitDescriptions(text);
      // With nothing to split into, the slot is left unchanged.
      if (parts.Count == 0) return;

      _splitting = true;
      try
      {
        // Found before the text changes so the new slots go straight after this one: "a;b;c"
        // leaves "a" here and inserts "b" and "c" at at+1 and at+2.
        var at = Lines.IndexOf(line);

        line.Text = parts[0];

        for (var i = 1; i < parts.Count; i++)
          Lines.Insert(at + i, NewLine(parts[i]));
      }
      finally
      {
        _splitting = false;
      }
    }

    private void Remove(DescriptionLine_VM line)
    {
      Lines.Remove(line);
      EnsureTrailingBlank();
      Refresh();
    }

    /// <summary>
    /// There is always one empty slot at the end to type into.
    /// Any other empty slots are collapsed away so there are no gaps.
    /// </summary>
    private void EnsureTrailingBlank()
    {
      //* Drop empty slots from the middle
      for (var i = Lines.Count - 2; i >= 0; i--)
      {
        if (Lines[i].IsBlank && Lines.Count > 1)
          Lines.RemoveAt(i);
      }

      // Adds a blank only when the last slot is not already blank, so there is never more than one
      // at the end.
      if (Lines.Count == 0 || !Lines[Lines.Count - 1].IsBlank)
        Lines.Add(NewLine(""));
    }

    private void Refresh()
    {
      var l = Lines.Select(x => x.Text).ToList();

      Summary = AppliesToRules.DescriptionsSummary(l);
      // Clamped to at least 1, so the button reads as for one description even when none are
      // entered.
      OkText = AppliesToRules.UseButtonText(AppliesToRules.Kind.Descriptions, Math.Max(1, Descriptions.Count));

      RaisePropertyChanged(nameof(CanAccept));

      // Blank state is re-raised on every slot because slots may have been added or removed.
      foreach (var line in Lines)
        line.RefreshBlank();
    }
  }
}
