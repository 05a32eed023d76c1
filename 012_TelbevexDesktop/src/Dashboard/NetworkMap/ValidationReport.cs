using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telbevex.Base.Business;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>One validation finding, shaped for display: the glyph and accent color follow
  /// <see cref="Severity"/>, so the panel's template needs no converter of its own.</summary>
  public sealed class Finding
  {
    public FindingSeverity Severity { get; init; }
    public string Title { get; init; } = "";
    public string Detail { get; init; } = "";

    /// <summary>
    /// Any severity other than Blocker or Warning falls to the info glyph.
    /// </summary>
    public string Glyph => Severity switch
    {
      FindingSeverity.Error => "⛔",
      FindingSeverity.Warning => "⚠",
      _ => "ℹ",
    };

    /// <summary>Accent drawn on the row's left border.</summary>
    public string AccentHex => Severity switch
    {
      FindingSeverity.Error => "#C0392B",
      FindingSeverity.Warning => "#D98A2B",
      _ => "#0E7C86",
    };
  }

  /// <summary>The validation panel's view-model: a headline above the
  /// <see cref="Findings"/> list, clean when there are no blockers or warnings.</summary>
  public sealed class ValidationReport_VM : Base_VM
  {
    private string _headline = "";
    private bool _isClean;

    public ObservableCollection<Finding> Findings { get; } = new();

    /// <summary>One-line verdict above the list.</summary>
    public string Headline
    {
      get => _headline;
      set
      {
        _headline = value;
        RaisePropertyChanged(nameof(Headline));
      }
    }

    public bool IsClean
    {
      get => _isClean;
      set
      {
        _isClean = value;
        RaisePropertyChanged(nameof(IsClean));
      }
    }

    public void Set(string headline, IEnumerable<Finding> findings)
    {
      // Set replaces the whole list, never appends; the collection raises a reset and then one add
      // per finding.
      Findings.Clear();
      var blockers = 0;
      var warnings = 0;
      foreach (var finding in findings)
      {
        Findings.Add(finding);
        // Info-level findings are listed but counted in neither tally, so a list of only info
        // findings still reports clean.
        if (finding.Severity == FindingSeverity.Error)
        {
          blockers++;
        }
        else if (finding.Severity == FindingSeverity.Warning)
        {
          warnings++;
        }
      }

      Headline = headline;
      // An empty findings sequence gives IsClean true whatever the headline says.
      IsClean = blockers == 0 && warnings == 0;
    }
  }
}
