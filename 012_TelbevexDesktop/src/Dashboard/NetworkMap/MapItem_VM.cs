using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telbevex.Base.Business;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>One dependency map: its selector cards (<see cref="Nodes"/>) and the links between
  /// them (<see cref="Linkers"/>), with the saved identity and the active flag that puts it on the
  /// composed network.</summary>
  public sealed class MapItem_VM : Base_VM
  {
    /// <summary>Raised when <see cref="IsActive"/> changes through its setter (not through
    /// <see cref="SetActiveQuiet"/>).</summary>
    public event Action ActiveChanged;

    public string Name
    {
      get => _name;
      set
      {
        _name = value;
        RaisePropertyChanged(nameof(Name));
        RaisePropertyChanged(nameof(CurrentName));
      }
    }
    private string _name = "";

    /// <summary>The name with " *" while the map differs from what was last saved or loaded.</summary>
    public string CurrentName => IsDirty ? Name + " *" : Name;

    public string AccentHex { get; set; } = "#0E7C86";

    /// <summary>Active maps are composed into the network.</summary>
    public bool IsActive
    {
      get => _isActive;
      set
      {
        if (_isActive == value) return;
        _isActive = value;
        RaisePropertyChanged(nameof(IsActive));
        ActiveChanged?.Invoke();
      }
    }
    private bool _isActive = true;

    /// <summary>Sets the active flag without raising <see cref="ActiveChanged"/>.</summary>
    public void SetActiveQuiet(bool active)
    {
      _isActive = active;
      RaisePropertyChanged(nameof(IsActive));
    }

    public ObservableCollection<SelectorRef_VM> Nodes { get; } = new();

    public ObservableCollection<Linker_VM> Linkers { get; } = new();

    /// <summary>Activity-to-activity edges drawn by hand, outside the linker patterns.</summary>
    public List<(int FromActivityId, int ToActivityId)> ExplicitEdges { get; } = new();

    public bool ShowWeightFactors
    {
      get => _showWeightFactors;
      set
      {
        _showWeightFactors = value;
        RaisePropertyChanged(nameof(ShowWeightFactors));
      }
    }
    private bool _showWeightFactors;

    /// <summary>The saved NetworkMap object's id; 0 until the map is saved.</summary>
    public int PersistId { get; set; }

    /// <summary>Built in memory from sample data; never saved.</summary>
    public bool IsSample { get; set; }

    /// <summary>False for a saved map loaded header-only, until its node details are read.</summary>
    public bool IsHydrated { get; set; } = true;

    public bool IsSaved => PersistId > 0;

    public bool IsDirty => !IsSaved || _baseline != Signature();

    /// <summary>Takes the current content as the saved baseline.</summary>
    public void MarkSaved()
    {
      _baseline = Signature();
      RaisePropertyChanged(nameof(IsDirty));
      RaisePropertyChanged(nameof(CurrentName));
    }
    private string _baseline;

    private string Signature()
    {
      var index = Nodes.Select((n, i) => (n, i)).ToDictionary(p => p.n, p => p.i);
      var nodes = Nodes.Select(n => string.Join("|", n.Title, n.IsGate, n.CanvasX, n.CanvasY, n.WeightFactor,
        string.Join(",", n.SavedScopeIds), n.PendingScopes.Count, string.Join(",", n.AddedActivityIds)));
      var links = Linkers.Select(l => string.Join("|",
        l.Source != null && index.TryGetValue(l.Source, out var s) ? s : -1,
        l.Target != null && index.TryGetValue(l.Target, out var t) ? t : -1,
        l.Pattern, l.Edge, l.LagDays, l.MatchKeyName));
      return Name + "#" + string.Join(";", nodes) + "#" + string.Join(";", links);
    }
  }
}
